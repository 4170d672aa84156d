/*
 * Declares two direction enums: eight-way Facing plus Error and Auto, and eight compass points.
 */
using UnityEngine;

public enum Facing {
	posZ,
	posZ_posX,
	posX,
	negZ_posX,
	negZ,
	negZ_negX,
	negX,
	negX_posZ,
	Error,
	Auto
}

public enum OrdinalDir {
	NW, N, NE, E, SE, S, SW, W
}
