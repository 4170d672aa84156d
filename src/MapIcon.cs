/*
 * Shows a sigil texture on an army's map icon. SetData picks a banner id from the army's custom
 * banner data or from its declared faction, then requests that id's sigil entry. SigilDataLoaded
 * turns the reply into a texture name and requests the texture. AssignSigilTexture applies the
 * texture and shows the renderer.
 */
using UnityEngine;
using System.Collections;

public class MapIcon : MonoBehaviour
{
    public MeshRenderer sigilRenderer;

    /// <summary>
    /// Hidden until a texture arrives; an army with no banner data and no faction keeps it hidden.
    /// </summary>
    void Awake()
    {
        sigilRenderer.enabled = false;
    }

    public void SetData(GolemArcana.Army army)
    {
        int bannerIdToUse = -1;
        
        if (army.ArmyMakeup.bannerData != null)
            bannerIdToUse = (int)army.ArmyMakeup.bannerData[3];

        GolemArcana.Faction declaredFaction = army.ArmyMakeup.declaredFaction;

        if (bannerIdToUse >= 0)
        {
            GolemArcana.BannerUtils.GetBannerData(bannerIdToUse, GolemArcana.BannerPart.BannerPart_Sigil, new GolemArcana.BannerUtils.BannerDataRequestCallback(SigilDataLoaded));
        }
        // Not using a 'custom' banner, still need to display sigil.
        else if (declaredFaction != GolemArcana.Faction.Faction_None)
        {
            // Get the Sigil texture using the Faction declared
            int   factionBanner = ((int)declaredFaction + GolemArcana.BannerUtils.FACTION_INDEX_OFFSET);
            
            GolemArcana.BannerUtils.GetBannerData(factionBanner, GolemArcana.BannerPart.BannerPart_Sigil, new GolemArcana.BannerUtils.BannerDataRequestCallback(SigilDataLoaded));
        }
    }

    private void SigilDataLoaded(Hashtable data)
    {
        // Used when the banner lookup returns null.
        string sigilToLoad = "Default";

        if (data != null)
            sigilToLoad = (string)data["Filename"];

        GolemArcana.TextureManager.RequestBannerSigilTexture(sigilToLoad, new GolemArcana.TextureManager.TextureLoadCallback(AssignSigilTexture));
    }

    private void AssignSigilTexture(Texture2D texture)
    {
        sigilRenderer.material.mainTexture = texture;
        sigilRenderer.enabled = true;
    }
}
