/*
 * Scene representation of an ancient one; it adds nothing to GameRepresentation.
 */
using UnityEngine;

namespace GolemArcana
{
    public class AncientOneRepresentation : GameRepresentation
    {
    }
}
