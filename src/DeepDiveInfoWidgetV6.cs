/*
 * Fills a name and value row; the doAnimation flag only shows or hides the total-line sprite, with
 * no animation started here.
 */
using UnityEngine;

public class DeepDiveInfoWidgetV6 : UIModuleWidget
{
    [SerializeField] private UILabel nameLabel;
    [SerializeField] private UILabel valueLabel;
    [SerializeField] private UISprite totalLine;

    public void SetData(string name, string value, bool doAnimation = false)
    {
        this.nameLabel.text = name;
        this.valueLabel.text = value;
        if (doAnimation)
            this.totalLine.enabled = true;
        else
            totalLine.enabled = false;
    }
}
