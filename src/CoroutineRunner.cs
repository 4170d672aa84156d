using UnityEngine;

// A class for running static coroutines (i.e. when you don't have an explicit monbehavior ref to start a coroutine)
public class CoroutineRunner : MonoBehaviour {
}
