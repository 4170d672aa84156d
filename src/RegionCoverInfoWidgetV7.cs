/*
 * Shows a region's cover and the cover value it gives each of three golem classes. The column for
 * the current golem's class is highlighted. SetData stores the region and golem, writes the cover
 * heading and applies the highlight. LateUpdate then recalculates the three values every frame
 * while a region is set.
 */
using UnityEngine;
using GolemArcana;

public class RegionCoverInfoWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private UILabel coverAmountText;
    [SerializeField]
    private UISprite[] coverCircles;
    [SerializeField]
    private UILabel[] coverValues;
    [SerializeField]
    private UILabel[] coverText;

    private Region region;
    private Golem golem;

    /// <summary>
    /// Faded sprites keep their colour at half alpha. Faded text stays opaque but turns grey.
    /// </summary>
    static private Color highlightSpriteColor = new Color(1f, 1f, 1f, 1f);
    static private Color fadedSpriteColor = new Color(1f, 1f, 1f, 0.5f);
    static private Color highlightTextColor = new Color(1f, 1f, 1f, 1f);
    static private Color fadedTextColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    public void SetData(Region region, Golem golem)
    {
        this.region = region;
        this.golem = golem;

        string regionHasCover = Localize.Strings.T("Cover: {0}", new object[] { region.GetRegionCoverString() });
        // Each space becomes a line break, so "Cover:" and every word of the cover string appear
        // on separate lines, in upper case.
        regionHasCover = regionHasCover.Replace(" ", "\n");
        coverAmountText.text = regionHasCover.ToUpperInvariant();
        
        SetHighlightForClass();
    }

    public override void LateUpdate()
    {
        // Before SetData there is no region, so the values are not calculated.
        if (region == null)
        {
            return;
        }

        // Recalculating every frame means changes to the region or golem show up without another
        // SetData call.
        HandleCover();
    }

    private void HandleCover()
    {
        // Index 0 is warsprite, 1 is ogre and 2 is titan, so coverValues must have at least three
        // entries.
        int warCover = Rules.GetRegionInfoCoverValue(region, GolemClass.GolemClass_Warsprite, golem);
        int ogreCover = Rules.GetRegionInfoCoverValue(region, GolemClass.GolemClass_Ogre, golem);
        int titanCover = Rules.GetRegionInfoCoverValue(region, GolemClass.GolemClass_Titan, golem);

        coverValues[0].text = string.Format("{0}", warCover);
        coverValues[1].text = string.Format("{0}", ogreCover);
        coverValues[2].text = string.Format("{0}", titanCover);
    }

    public void SetHighlightForClass()
    {
        GolemClass currentClass = GolemClass.GolemClass_None;
        if(golem != null)
        {
            currentClass = golem.golemClass;
        }

        // A result of -1 highlights every column. Otherwise only the matching index stays bright;
        // for example, an enum value of 2 gives index 1, so only the second circle, value and
        // label are highlighted.
        int classIndex = ((int)currentClass) - 1;

        for (int i = 0; i < coverCircles.Length; ++i)
        {
            coverCircles[i].color = (classIndex == -1 || classIndex == i) ? highlightSpriteColor : fadedSpriteColor;
        }

        for (int i = 0; i < coverValues.Length; ++i)
        {
            coverValues[i].color = (classIndex == -1 || classIndex == i) ? highlightTextColor : fadedTextColor;
        }

        for (int i = 0; i < coverText.Length; ++i)
        {
            coverText[i].color = (classIndex == -1 || classIndex == i) ? highlightTextColor : fadedTextColor;
        }
    }
}
