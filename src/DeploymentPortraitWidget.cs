/*
 * Fills a deployment card by creating its portrait widget on first use, passing it the texture
 * type and image name, and setting the title and name labels.
 */
using GolemArcana;
using UnityEngine;

public class DeploymentPortraitWidget : UIModuleWidget {

    [SerializeField]
    private GenericPortraitWidgetAnchorV7 portraitAnchor;
    [SerializeField]
    private UILabel titleLabel;
    [SerializeField]
    private UILabel nameLabel;

    public void SetData(TextureManager.TextureType textureType, string portraitName, string title, string name)
    {
        if(!portraitAnchor.ObjectCreated)
        {
            portraitAnchor.CreateObject();
        }
        portraitAnchor.Widget.SetData(textureType, portraitName);
        titleLabel.text = title;
        nameLabel.text = name;
    }
}
