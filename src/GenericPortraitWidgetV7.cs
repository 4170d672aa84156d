/*
 * Loads one portrait image into a UITexture and can mirror it horizontally. Each SetData variant
 * finds an icon name and passes it to GetTexture. GetTexture asks TextureManager for the image of
 * the current type and applies the texture when it arrives. A request counter discards replies
 * that are no longer wanted.
 */
using UnityEngine;
using System.Collections;
using GolemArcana;

public class GenericPortraitWidgetV7 : UIModuleWidget {

    [SerializeField]
    protected UITexture portrait;

    protected TextureManager.TextureType type;

    /// <summary>
    /// Counts texture requests, so each callback can tell whether it is still the newest one.
    /// </summary>
    private int requestId;

    /// <summary>
    /// Uses the type last set by the two-argument SetData. A flipX of "-1" mirrors the portrait,
    /// and anything else resets its scale.
    /// </summary>
    public void SetData(UIRep uiRep) {
		GetTexture(uiRep.icon);

		if(!string.IsNullOrEmpty(uiRep.flipX) && uiRep.flipX == "-1")
		{
			this.portrait.transform.localScale = new Vector3(-1,1,1);
		}
		else
		{
            portrait.transform.localScale = Vector3.one;
		}
    }

    public void SetData(TextureManager.TextureType type, string imageName)
    {
        this.type = type;
        GetTexture(imageName);
        portrait.transform.localScale = Vector3.one;
    }

    public void SetColor(Color color)
    {
        portrait.color = color;
    }

    /// <summary>
    /// Reads the icon and flipX from a nested "uiRep" table. If that key is missing, neither the
    /// portrait nor its scale changes.
    /// </summary>
    public void SetData(Hashtable json) {
		if (json.ContainsKey("uiRep")) {
			Hashtable uiRep = (Hashtable)json["uiRep"];
			if (uiRep.ContainsKey("icon")) {
				GetTexture((string)uiRep["icon"]);
			}
			if(uiRep.ContainsKey("flipX") && (string)uiRep["flipX"] == "-1")
			{
				this.portrait.transform.localScale = new Vector3(-1,1,1);
			}
			else
			{
                portrait.transform.localScale = Vector3.one;
			}
		}
    }

    protected void SetTexture(Texture2D texture)
    {
        if (portrait != null)
        {
            portrait.enabled = true;
            portrait.mainTexture = texture;
            // The widget is sized to the texture's own dimensions before being made pixel perfect.
            portrait.SetDimensions(texture.width, texture.height);
            portrait.MakePixelPerfect();
        }
    }

    protected void GetTexture(string icon)
    {
        // The counter goes up even for an empty icon, so a load that is still in flight is
        // dropped. For example, request 1 followed by request 2 means the reply for 1 sees 1 != 2
        // and returns.
        int id = ++requestId;
        if (string.IsNullOrEmpty(icon) && portrait != null)
        {
            portrait.enabled = false;
            return;
        }
        TextureManager.RequestTextureByType(type, icon, (texture) =>
        {
            if (id != requestId)
            {
                return;
            }
            // A failed load hides the portrait and logs the icon name.
            if (texture == null)
            {
                portrait.enabled = false;
                Debug.Error("portrait load failed " + icon);
                return;
            }
            SetTexture(texture);
        });
    }
}
