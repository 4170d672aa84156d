/*
 * Animates a flipbook texture on one material of the renderer and adds a steady UV scroll on top.
 * Start scales the texture to one cell, Update steps the cell offset, and LateUpdate applies it.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour
{
    public float iX;
    public float iY = 1;

    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
    public Vector2 frameOffset = Vector2.zero;
    private Vector2 uvOffset = Vector2.zero;

    public string textureName = "_MainTex";

    public int materialIndex;

    private Vector2 _size;
    public int xFrames;
    public int yFrames;
    public float _fps = 10;
    private int _lastIndex = -1;
    public int _index = 0;

    //------------------------

    void Start()
    {
        // One cell's share of the texture; xFrames 4 and yFrames 2 give a scale of (0.25, 0.5).
        _size = new Vector2(1.0f / xFrames, 1.0f / yFrames);

        if (GetComponent<Renderer>().enabled)
        {
            GetComponent<Renderer>().materials[materialIndex].SetTextureScale(textureName, _size);
        }
    }

    //------------------------

    void Update()
    {
        // Only a change in this time-based index advances the cell; at _fps 10 and 1.23 s it is 12
        // % 8 = 4. The cell shown comes from iX and iY.
        int index = (int)(Time.timeSinceLevelLoad * _fps) % (xFrames * yFrames);
        _index = index;

        if (index != _lastIndex)
        {
            // split into horizontal and vertical index
            frameOffset = new Vector2(iX * _size.x, 1.0f - _size.y * iY);

            // build offset
            iX++;

            // Holds when the float iX reaches xFrames; the row then advances and wraps back to 1
            // after passing yFrames.
            if (iX / xFrames == 1)
            {
                if (yFrames != 1)
                {
                    iY++;
                }
                iX = 0;

                if (iY > yFrames)
                {
                    iY = 1;
                }
            }

            _lastIndex = index;
        }
    }

	void LateUpdate ()
	{
	    // Move the offset
	    uvOffset += uvAnimationRate*Time.deltaTime;

        if (GetComponent<Renderer>().enabled)
        {
            GetComponent<Renderer>().materials[materialIndex].SetTextureOffset(textureName, frameOffset + uvOffset);
        }
	}
}
