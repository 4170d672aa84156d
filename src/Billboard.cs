using UnityEngine;

// Script is executed when you load any prefab in, runs in the editor and game
[ExecuteInEditMode()]
public class Billboard : MonoBehaviour
{
    // reference to the camera we are looking at, assign in the editor, or script will try to find main camera
    public Camera billboardCam;
    public bool lockYAxis = true;
    public bool autoDestruct = false;
    public bool traditionalBillboard = false;

    // for relative distance scaling to the camera
    private Vector3 initialScale;
    public float objectScale = 1.0f;
    public bool scaleRelativeToCamera = false;
    public bool findCamera = false;
    public string cameraName;

    // caching the camera and transform
    private Transform camTransform;
    private Transform billboardTransform;

    /*
     * At the start we assign the camera and object transforms, and set the initial scale.
     * SetBillboardCamera function lets you set the camera the overlay will look towards, call when changing scenes.
     */
    void Start()
    {
        SetBillboardCamera(billboardCam);
        DoBillboard();
    }


    /*
     * On every frame, we orientate the object towards where the camera is looking.
     * We override the rotation using the LookAt() function.  
     */
    void Update()
    {
        DoBillboard();
    }

    public void SetBillboardCamera(Camera cam)
    {
        billboardCam = cam;
        if (billboardCam == null)
        {
            // A set camera name takes priority over the main camera; if no object has that name
            // the camera stays null.
            if (!string.IsNullOrEmpty(cameraName))
            {
                GameObject newCam = GameObject.Find(cameraName);
                if (newCam != null)
                {
                    billboardCam = newCam.GetComponent<Camera>();
                }
            }
            else
            {
                billboardCam = Camera.main;
            }
        }
        if (billboardCam != null)
        {
            camTransform = billboardCam.transform;
        }

        if (billboardTransform == null)
        {
            billboardTransform = this.transform;
            // Captured only the first time the camera is set, so later calls keep the original
            // size as the base.
            initialScale = billboardTransform.localScale;
        }
    }

    public void DoBillboard()
    {
        if (billboardCam != null)
        {
            if (traditionalBillboard)
            {
                billboardTransform.LookAt(camTransform.position);
            }
            else if (lockYAxis)
            {
                // For the overlay wand, override the y axis so it doesn't rotate to face the camera
                // (as this would interfere with the rotation when selecting a wand)
                billboardTransform.LookAt(new Vector3(camTransform.position.x, 0, camTransform.position.z));
            }
            else
            {
                // Alternative LookAt, in which we transform the forward vec and use that as the LookAt posn
                billboardTransform.LookAt(billboardTransform.position + camTransform.rotation * Vector3.forward,
                        camTransform.rotation * Vector3.up);
            }

            // Scale the object based on its distance from the camera (i.e. same apparent size at any distance)
            if (scaleRelativeToCamera && camTransform != null && billboardTransform != null)
            {
                // Distance is measured along the camera's view direction, not straight-line, so
                // objects off to the side keep the same size as ones ahead at equal depth. Behind
                // the camera it goes negative and flips the scale.
                Plane plane = new Plane(camTransform.forward, camTransform.position);
                float distance = plane.GetDistanceToPoint(billboardTransform.position);
                // Z keeps its initial value, so only the flat face grows. Example: initial x 0.5,
                // distance 10, objectScale 0.2 gives x 1.0.
                billboardTransform.localScale = new Vector3(initialScale.x * distance * objectScale,
                                                           initialScale.y * distance * objectScale,
                                                           initialScale.z);
            }
            else
            {
                billboardTransform.localScale = initialScale;

            }
            if (autoDestruct)
            {
                // Removes only this component after one orientation and scale pass; the object
                // keeps that pose.
                Destroy(this);
            }
        }
        else
        {
            // Without a camera nothing is rotated or scaled; the search repeats each update until
            // one is found, then stops.
            if (findCamera)
            {
                if (billboardCam == null)
                {
                    if (!string.IsNullOrEmpty(cameraName))
                    {
                        GameObject newCam = GameObject.Find(cameraName);
                        if (newCam != null)
                        {
                            billboardCam = newCam.GetComponent<Camera>();
                        }
                    }
                    else
                    {
                        billboardCam = Camera.main;
                    }
                }
                if (billboardCam != null)
                {
                    camTransform = billboardCam.transform;
                    findCamera = false;
                }
            }
        }
    }
}
