/*
 * Shows the movement-point cost, sub-region occupancy, terrain icon and capture-point and
 * deployment-zone markers for one region. SetData only caches the region, golem and movement, and
 * nothing is drawn until the next LateUpdate. LateUpdate then reruns all five handlers every frame
 * against live region state, so the widget follows changes without further SetData calls. A null
 * region makes LateUpdate skip everything. Marker sprites take an army colour only when a game
 * model is loaded and exactly one army applies; otherwise they are white.
 */
using UnityEngine;
using GolemArcana;

/// <summary>
/// Widget for holding info about the selected region/mecha
/// </summary>
public class RegionInfoWidgetV7 : UIModuleWidget 
{
    private const string TERRAINICON_HILL = "icon_TerrainHill";
    private const string TERRAINICON_SHALLOWS = "icon_TerrainShallows";
    private const string TERRAINICON_DEEPS = "icon_TerrainDeeps";
    private const string TERRAINICON_PIT = "icon_TerrainPit";
    private const string TERRAINICON_FLAT = "icon_TerrainFlat";
    private const string TERRAINICON_MOUNTAIN = "icon_TerrainMountain";
    private const string TERRAINICON_SWAMP = "icon_TerrainSwamp";

    [SerializeField]
    private UILabel MPLabel = null;

    [SerializeField]
    private UILabel occupyLabel = null;

    /// <summary>
    /// HandleOccupy indexes elements 0 to 3, so this array needs at least four entries.
    /// </summary>
    [SerializeField]
    private UISprite[] occupySprites;

    [SerializeField]
    private UISprite regionTypeSprite;

    [SerializeField]
    private UISprite capturePointSprite;

    [SerializeField]
    private UISprite deploymentZoneSprite;

    [SerializeField]
    private UILabel regionTypeLabel = null;

    /// <summary>
    /// Set only by SetData and read every frame. Golem and movement may be null; a null golem makes
    /// the MP cost use GolemClass_None.
    /// </summary>
    private Region region;
    private Golem golem;
    private GolemMovement movement;

    public void SetData(Region region, Golem golem , GolemMovement movement )
    {
        this.region = region;
        this.golem = golem;
        this.movement = movement;
    }
	
	// Update is called once per frame
	public override void LateUpdate() 
    {
        // Nothing has been assigned yet, or the caller cleared the region, so every handler is
        // skipped because all of them dereference it.
        if (region == null)
        {
            return;
        }

        HandleMPCost();
        HandleOccupy();
        HandleRegionType();
        HandleCaptureLocation();
        HandleDeploymentZone();
	}

    private void HandleRegionType()
    {
        regionTypeLabel.text = RegionInfoModuleV7.TypeString(region);

        // Several terrains share an icon: Void and Pit both use the pit icon, and Wastes and
        // Swamps both use the swamp icon. Any terrain type not listed falls through to the flat
        // icon.
        switch (region.CurrentTerrainType)
        {
            case TerrainType.TerrainType_Hills:
                regionTypeSprite.spriteName = TERRAINICON_HILL;
                break;
            case TerrainType.TerrainType_Shallows:
                regionTypeSprite.spriteName = TERRAINICON_SHALLOWS;
                break;
            case TerrainType.TerrainType_Deeps:
                regionTypeSprite.spriteName = TERRAINICON_DEEPS;
                break;
            case TerrainType.TerrainType_Mountains:
                regionTypeSprite.spriteName = TERRAINICON_MOUNTAIN;
                break;
            case TerrainType.TerrainType_Wastes:
                regionTypeSprite.spriteName = TERRAINICON_SWAMP;
                break;
            case TerrainType.TerrainType_Void:
                regionTypeSprite.spriteName = TERRAINICON_PIT;
                break;
            case TerrainType.TerrainType_Pit:
                regionTypeSprite.spriteName = TERRAINICON_PIT;
                break;
            case TerrainType.TerrainType_Swamps:
                regionTypeSprite.spriteName = TERRAINICON_SWAMP;
                break;
            default:
                regionTypeSprite.spriteName = TERRAINICON_FLAT;
                break;
        }

        // The sprite is resized to the native size of the newly chosen icon, so icons of different
        // sizes are not stretched to the previous one.
        this.regionTypeSprite.MakePixelPerfect();
    }

    private void HandleCaptureLocation()
    {
        // Visibility is set before the model check, so the marker tracks the region even with no
        // model loaded; in that case its colour keeps its previous value.
        this.capturePointSprite.enabled = region.IsCapturePoint;

        if (!GameModelAccessors.HasModel)
        {
            return;
        }

        Color spriteColor = Color.white;

        if (this.region.IsCapturePoint)
        {
            // Only a capture point with exactly one capture entry is tinted. Zero or several
            // entries, or an index with no army, leave it white.
            if (this.region.CaptureData.captureData.Length == 1)
            {
                int armyIndex = this.region.CaptureData.captureData[0].applicableArmyIdx;
                Army army = GameModelAccessors.Model.GetArmyByIndex(armyIndex);

                if (army != null)
                {
                    spriteColor = army.ArmyColor;
                }
            }
        }

        this.capturePointSprite.color = spriteColor;
    }

    private void HandleDeploymentZone()
    {
        this.deploymentZoneSprite.enabled = region.IsDeploymentZone;

        if (!GameModelAccessors.HasModel)
        {
            return;
        }

        Color spriteColor = Color.white;

        if (this.region.IsDeploymentZone)
        {
            // The applicable-army field is expanded into an array of army indices. As with capture
            // points, only a single applicable army tints the sprite.
            int[] armyIndices = GolemArcana.GolemUtils.ConvertFromBitfield(this.region.DeploymentData.applicableArmyIdx);

            if (armyIndices.Length == 1)
            {
                int armyIndex = armyIndices[0];
                Army army = GameModelAccessors.Model.GetArmyByIndex(armyIndex);

                if (army != null)
                {
                    spriteColor = army.ArmyColor;
                }
            }
        }

        this.deploymentZoneSprite.color = spriteColor;
    }

    private void HandleMPCost()
    {
        GolemClass golemClass = GolemClass.GolemClass_None;

        if (golem != null)
        {
            golemClass = golem.golemClass;
        }

        int cost = Rules.GetRegionInfoMPCost(region, movement, golemClass);

        // Costs of 999 or more show as dashes. For example, 3 shows "3" and 999 shows "--".
        if (cost < 999)
        {
            MPLabel.text = string.Format("{0}", cost);
        }
        else
        {
            MPLabel.text = "--";
        }
    }

    private void HandleOccupy()
    {
        int occupied = region.OccupiedSubRegions;
        occupyLabel.text = string.Format("{0}", occupied);

        // The count is lowered by one so that sprite i lights while i is below the original count.
        // For example, 2 occupied gives 1, so sprites 0 and 1 are on and 2 and 3 are off; 0
        // occupied gives -1, so all four are off; counts above 4 light all four. The label already
        // shows the unmodified count.
        occupied--;

        for (int i = 0; i < 4; ++i)
        {
            occupySprites[i].enabled = (i <= occupied);
        }
    }
}
