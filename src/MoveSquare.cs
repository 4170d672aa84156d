/*
 * A component with no members, adding nothing beyond MonoBehaviour.
 */
using UnityEngine;

public class MoveSquare : MonoBehaviour
{
}
