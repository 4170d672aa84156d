/*
 * Names the input axes: main X and Y, mouse X and Y, and the mouse wheel's Y.
 */
using UnityEngine;

public enum InputAxis {
	MAIN_X,
	MAIN_Y,
	MOUSE_X,
	MOUSE_Y,
	MOUSEWHEEL_Y
}
