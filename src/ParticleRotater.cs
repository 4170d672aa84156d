/*
 * Spins and drifts the object every frame: each axis whose flag is true turns at rotationSpeed
 * degrees per second, and the translation fields move it per second in local space.
 */
using UnityEngine;
using System;

public class ParticleRotater : MonoBehaviour
{
    public bool X;
    public bool Y;
    public bool Z;

    private float rotationSpeedX;
    private float rotationSpeedY;
    private float rotationSpeedZ;

    public float rotationSpeed;

    public float translationX;
    public float translationY;
    public float translationZ;


    // Use this for initialization
    void Start ()
    {

	}

    // Update is called once per frame
    void Update()
    {
        // Convert.ToSingle maps true to 1 and false to 0, so with rotationSpeed 90 and only Y set
        // the speeds are 0, 90, 0.
        rotationSpeedX = Convert.ToSingle(X) * rotationSpeed;
        rotationSpeedY = Convert.ToSingle(Y) * rotationSpeed;
        rotationSpeedZ = Convert.ToSingle(Z) * rotationSpeed;

        transform.Rotate(rotationSpeedX * Time.deltaTime, rotationSpeedY * Time.deltaTime, rotationSpeedZ * Time.deltaTime);
        transform.Translate(translationX * Time.deltaTime, translationY * Time.deltaTime, translationZ * Time.deltaTime, Space.Self);

    }
}
