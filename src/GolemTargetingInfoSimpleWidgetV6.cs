/*
 * Shows a compact target summary made of a banner, a silhouette and a class label, all set once in
 * SetData with no per-frame update. The silhouette texture type and the class text depend on
 * whether the target is a construct. The army color tints both the silhouette and the class label.
 */
using GolemArcana;
using Localize;
using UnityEngine;

public class GolemTargetingInfoSimpleWidgetV6 : UIModuleWidget
{
    [SerializeField]
    private GenericPortraitWidgetAnchorV7 silhouetteAnchor;

    [SerializeField]
    private UILabel classLabel;

    [SerializeField]
    private BannerBasicWidgetAnchorV7 bannerWidgetAnchor;

    private Golem target;

    private bool targetIsConstruct;

    public void SetData(Golem target)
    {
        this.target = target;
        this.targetIsConstruct = (target is Construct);
        if (!this.bannerWidgetAnchor.ObjectCreated)
        {
            this.bannerWidgetAnchor.CreateObject();
        }
        bannerWidgetAnchor.Widget.SetData(target);
        if (!this.silhouetteAnchor.ObjectCreated)
        {
            this.silhouetteAnchor.CreateObject();
        }

        if (this.targetIsConstruct)
        {
            this.silhouetteAnchor.Widget.SetData(TextureManager.TextureType.ConstructSilhouette, target.uiRep.icon);
        }
        else
        {
            this.silhouetteAnchor.Widget.SetData(TextureManager.TextureType.GolemPortrait, target.uiRep.icon);
        }
        // HandleClass runs last because it tints the silhouette widget, which must already exist
        // by then.
        this.HandleClass();
    }

    private void HandleClass()
    {
        if (this.targetIsConstruct)
        {
            // Unlike GolemInfoWidgetV6, the construct text here is passed through Strings.T.
            this.classLabel.text = Strings.T("CONST");
        }
        else
        {
            switch (this.target.golemClass)
            {
                case (GolemClass.GolemClass_Warsprite):
                    this.classLabel.text = Strings.T("WARSPRITE");
                    break;
                case (GolemClass.GolemClass_Ogre):
                    this.classLabel.text = Strings.T("OGRE");
                    break;
                case (GolemClass.GolemClass_Titan):
                    this.classLabel.text = Strings.T("TITAN");
                    break;
                case (GolemClass.GolemClass_Colossus):
                    this.classLabel.text = Strings.T("COLOSSUS");
                    break;
                default:
                    this.classLabel.text = string.Empty;
                    break;
            }
        }
        // Without an army, neither the silhouette nor the label changes color.
        if (this.target.Army != null)
        {
            Color armyColor = this.target.Army.ArmyColor;
            this.silhouetteAnchor.Widget.SetColor(armyColor);
            this.classLabel.color = armyColor;
        }
    }
}
