using UnityEngine;



/**
 * Changes the manual height of the added UIRoot script according to the aspect ratio of the screen:
 * aspect ratio      | not wide   wide (exactly 3:2)   wide (other)
 * manual height     | 1536       1360                 1280
 */
public class AspectRatioDeterminer : MonoBehaviour {

	/// <summary>
	/// Lower bound for "not wide": 1.33333 sits just under 4/3 (1.3333…), so a 4:3 screen computes
	/// slightly above it and falls through to the closest-match test rather than the early return.
	/// </summary>
	private const float aspectSquare = 1.33333f;
	private const float aspectWide = 1.5f;

	//Constants for the default screen-size (1.33..) and wide screens
	public const int DEFAULT_HEIGHT = 1536;
	public const int WIDE_SCREEN_HEIGHT = 1280;
	public const int WIDE_SCREEN4x3_HEIGHT = 1360;

	/// <summary>
	/// Stays 0 if no UIRoot is present.
	/// </summary>
	public static int UsedHeight {get;private set;}

	/**
	 * Determines if the aspect ratio is wide or not by comparing
	 * the aspect ratio of the hardware with 4:3 and 3:2
	 */
	public static bool IsWide{
		get{
			float aspect = (float)Screen.width / (float)Screen.height;
			if(aspect <= aspectSquare) {
				return false; //As it is smaller or equal to 4:3 it is not wide at all
			}
			if (aspect >= aspectWide) {
				return true; //As it is bigger or equal to 3:2 it is wide as hell
			}

			//Determine what it is closer to
			float d1 = aspect - aspectSquare;
			float d2 = aspectWide - aspect;

			// Ties (equal distance) count as not wide.
			if (d1 > d2) {
				return true;
			}
			return false;
		}
	}

	// Use this for initialization
	void Awake () {
		UIRoot root = gameObject.GetComponent<UIRoot> ();
		if (root != null) {
			if (IsWide) {
				// Exact float equality: only a ratio that divides to exactly 1.5 (e.g. 960/640)
				// gets 1360; any rounding drift gets 1280.
				if ((float)Screen.width / (float)Screen.height == aspectWide) {
					UsedHeight = WIDE_SCREEN4x3_HEIGHT;
				} else {
					UsedHeight = WIDE_SCREEN_HEIGHT;
				}
			} else {
				UsedHeight = DEFAULT_HEIGHT;
			}
			root.manualHeight = UsedHeight;
		}
		// Runs once; the component removes itself even without a UIRoot.
		Destroy (this);
	}
}
