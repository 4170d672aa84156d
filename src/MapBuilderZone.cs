/*
 * Marks one zone in the map builder and shows the icon for its type: deployment, control (capture)
 * or mana well. It holds a deployment location, a capture zone and a mana rule, and moves all
 * three together when the zone is placed. Awake finds the icon parts by child name if none were
 * assigned, and takes its own material instances for tinting. SetData picks the visible icon and
 * then colours it by the owning army; the Set*Data methods copy values from another zone and place
 * it.
 */
using UnityEngine;

using GolemArcana;

public class MapBuilderZone : MonoBehaviour
{
    private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("MapBuilderZone");
    /// <summary>
    /// Static, so the missing-icon warnings are logged only for the first zone that wakes up,
    /// across all instances.
    /// </summary>
    private static bool errorsEncountered = false;

    [System.NonSerialized]
    public ZoneType zoneType;

    [System.NonSerialized]
    public ManaDistributionRule manaRule;

    [System.NonSerialized]
    public DeploymentLocation deploymentData;

    [System.NonSerialized]
    public CaptureZone captureData;
    
    public GameObject manaIcon;
    public MeshRenderer manaBackgroundRenderer;
    public MeshRenderer manaIconRenderer;

    public GameObject deploymentIcon;
    public MeshRenderer deploymentBackgroundRenderer;
    public MeshRenderer deploymentIconRenderer;

    public GameObject captureIcon;
    public MeshRenderer captureBackgroundRenderer;
    public MeshRenderer captureIconRenderer;

    /// <summary>
    /// Accessing renderer.material in Awake gives each zone its own copy, so tinting one zone does
    /// not change the others.
    /// </summary>
    private Material deploymentBackgroundMat;
    private Material deploymentIconMat;
    private Material captureBackgroundMat;
    private Material captureIconMat;


    [System.NonSerialized]
    public GridPoint zoneLocation;
    public Transform thisTransform;

    /// <summary>
    /// Looks up any unassigned icon by fixed child names; if a child is missing, the lookup fails.
    /// </summary>
    void Awake()
    {
        thisTransform = this.transform;

        if (manaIcon == null)
        {
            if (!errorsEncountered)
            log.Warn("Manaicon null");

            manaIcon = thisTransform.FindChild("ManaIcon").gameObject;
            manaBackgroundRenderer = manaIcon.transform.FindChild("ManaFrame").GetComponent<MeshRenderer>();
            manaIconRenderer = manaIcon.transform.FindChild("ManaPortrait").GetComponent<MeshRenderer>();
        }

        if (deploymentIcon == null)
        {
            if (!errorsEncountered)
            log.Warn("deploymentIcon null");

            deploymentIcon = thisTransform.FindChild("DeploymentIcon").gameObject;
            deploymentBackgroundRenderer = deploymentIcon.transform.FindChild("DeploymentFrame").GetComponent<MeshRenderer>();
            deploymentIconRenderer = deploymentIcon.transform.FindChild("DeploymentPortrait").GetComponent<MeshRenderer>();
        }

        if (captureIcon == null)
        {
            if (!errorsEncountered) log.Warn("captureIcon null");
            captureIcon = thisTransform.FindChild("CaptureIcon").gameObject;
            captureBackgroundRenderer = captureIcon.transform.FindChild("CaptureFrame").GetComponent<MeshRenderer>();
            captureIconRenderer = captureIcon.transform.FindChild("CapturePortrait").GetComponent<MeshRenderer>();
        }
        // Set after the first Awake, whether or not any warning was logged.
        if (!errorsEncountered)  errorsEncountered = true;

        deploymentBackgroundMat = deploymentBackgroundRenderer.material;
        deploymentIconMat = deploymentIconRenderer.material;
        captureBackgroundMat = captureBackgroundRenderer.material;
        captureIconMat = captureIconRenderer.material;
    }

    /// <summary>
    /// Stores all four values, shows only the icon for the zone type, then recolours it. Any other
    /// zone type leaves the icons as they were.
    /// </summary>
    public void SetData(   ZoneType zoneType
                        ,  DeploymentLocation deploymentData
                        ,  CaptureZone captureData
                        ,  ManaDistributionRule manaRule
                       )
    {
        this.zoneType = zoneType;
        this.deploymentData = deploymentData;
        this.captureData = captureData;
        this.manaRule = manaRule;

        switch (zoneType)
        {
            case ZoneType.ZoneType_Deployment:
                this.manaIcon.SetActive(false);
                this.deploymentIcon.SetActive(true);
                this.captureIcon.SetActive(false);
                break;

            case ZoneType.ZoneType_Control:
                this.manaIcon.SetActive(false);
                this.deploymentIcon.SetActive(false);
                this.captureIcon.SetActive(true);
                break;

            case ZoneType.ZoneType_ManaWell:
                this.manaIcon.SetActive(true);
                this.deploymentIcon.SetActive(false);
                this.captureIcon.SetActive(false);
                break;

            default:
                break;
        }
        this.RefreshZoneColor();
    }

    /// <summary>
    /// Writes the position into all three data objects, so each must already exist. The world
    /// position is the grid point scaled by Tile.TILE_SCALE at height 0.
    /// </summary>
    public void SetPosition(GridPoint position)
    {
        zoneLocation = position;
        this.manaRule.position = position;
        this.deploymentData.position = position;
        this.captureData.position = position;
        thisTransform.position = new Vector3(zoneLocation.x * Tile.TILE_SCALE, 0, zoneLocation.y * Tile.TILE_SCALE);
    }

    /// <summary>
    /// Moves the zone to the other location's position first, then copies its name and army
    /// bitfield.
    /// </summary>
    public void SetDeploymentData( DeploymentLocation otherLocation )
    {
        this.SetPosition(otherLocation.position);
        this.deploymentData.name = otherLocation.name;
        this.deploymentData.applicableArmyIdx = otherLocation.applicableArmyIdx;
    }

    /// <summary>
    /// Deep-copies the capture rules into a new array, so later edits to the source rules do not
    /// reach this zone.
    /// </summary>
    public void SetCaptureData( CaptureZone otherCaptureZone )
    {
        this.SetPosition(otherCaptureZone.position);
        this.captureData.name = otherCaptureZone.name;
        this.captureData.captureData = new CaptureRule[otherCaptureZone.captureData.Length];
        for (int i = 0; i < this.captureData.captureData.Length; i++)
        {
            CaptureRule captureData = otherCaptureZone.captureData[i];
            CaptureRule rule = new CaptureRule();

            rule.applicableArmyIdx = captureData.applicableArmyIdx;
            rule.generalVP = captureData.generalVP;
            rule.warspriteVP = captureData.warspriteVP;
            rule.ogreVP = captureData.ogreVP;
            rule.titanVP = captureData.titanVP;
            rule.colossusVP = captureData.colossusVP;

            this.captureData.captureData[i] = rule;
        }
    }

    /// <summary>
    /// Copies each field of the mana rule, then places the zone at the copied position.
    /// </summary>
    public void SetManaRule( ManaDistributionRule otherManaRule )
    {
        this.manaRule.name = otherManaRule.name;
        this.manaRule.isActive = otherManaRule.isActive;
        this.manaRule.largeSideMana = otherManaRule.largeSideMana;
        this.manaRule.manaState = otherManaRule.manaState;
        this.manaRule.position = otherManaRule.position;
        this.manaRule.smallSideMana = otherManaRule.smallSideMana;
        this.manaRule.visibleAtStart = otherManaRule.visibleAtStart;
        this.manaRule.wellDegrades = otherManaRule.wellDegrades;
        this.SetPosition(this.manaRule.position);
    }

    /// <summary>
    /// Deployment and control icons take a player's colour only when exactly one army applies, and
    /// stay white otherwise; mana wells are never tinted.
    /// </summary>
    public void RefreshZoneColor()
    {
        Color colorToApply = Color.white;

        switch (zoneType)
        {
            case ZoneType.ZoneType_Deployment:
                // Deployment stores armies as a bitfield, which is turned into player indexes; for
                // example, a bitfield with one set bit gives one index and that player's colour.
                int[] pidDeployment = GolemUtils.ConvertFromBitfield(this.deploymentData.applicableArmyIdx);

                if (pidDeployment.Length == 1)
                {
                    colorToApply = GolemUtils.GetColorForPlayerIndex(pidDeployment[0]);
                }

                deploymentBackgroundMat.color = colorToApply;
                deploymentIconMat.color = colorToApply;
                break;

            case ZoneType.ZoneType_Control:
                if (this.captureData.captureData == null)
                    log.Error("RefreshZoneColor: captureData null!");
                
                else
                {
                    // Here the single rule's applicableArmyIdx is passed straight to the colour
                    // lookup, with no bitfield conversion.
                    if (this.captureData.captureData.Length == 1)
                    {
                        colorToApply = GolemUtils.GetColorForPlayerIndex(this.captureData.captureData[0].applicableArmyIdx);
                    }

                    captureBackgroundMat.color = colorToApply;
                    captureIconMat.color = colorToApply;
                    break;
                }
                break;

            case ZoneType.ZoneType_ManaWell:
                // ManaZone does not need colorizing
                break;

            default:
                break;
        }
    }
}
