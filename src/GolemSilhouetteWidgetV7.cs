/*
 * A golem portrait widget that fixes its texture type before base initialization and then loads a
 * golem's icon.
 */
using GolemArcana;
using UnityEngine;

public class GolemSilhouetteWidgetV7 : GenericPortraitWidgetV7
{
    protected override void Awake()
    {
        type = TextureManager.TextureType.GolemPortrait;
        base.Awake();
    }

    public void SetData(Golem golem)
    {
        this.GetTexture(golem.uiRep.icon);
    }
}
