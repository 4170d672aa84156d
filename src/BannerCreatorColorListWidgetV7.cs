/*
 * List entry for one banner color: SetData stores the creator, index and color and tints the
 * swatch. Select highlights the entry and passes it to OnColorItemClicked, while Deselect only
 * removes the highlight.
 */
using UnityEngine;

public class BannerCreatorColorListWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private UISprite image;

    [SerializeField]
    private UISprite highlight;

    [SerializeField]
    private UILabel itemText;

    public Color chosenColor;

    public int itemIndex;

    private BannerCreatorModuleV7 bannerCreator;

    public void SetData(BannerCreatorModuleV7 bannerCreator, Color color, int idx, string text)
    {
        this.bannerCreator = bannerCreator;
        this.itemIndex = idx;
        this.chosenColor = color;

        this.image.color = chosenColor;
    }

    public void Select()
    {
        highlight.enabled = true;
        this.bannerCreator.OnColorItemClicked(this);
    }

    public void Deselect()
    {
        highlight.enabled = false;
    }
}
