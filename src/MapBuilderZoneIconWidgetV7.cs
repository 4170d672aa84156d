/*
 * Shows one zone type (mana well, deployment zone or capture zone) in the map builder palette and
 * starts dragging a new zone onto the map. SetData shows the icon that matches the zone type and
 * sets its title. The hover and select handlers follow the same press, move-right and release flow
 * as the tile palette entries, using the touch state shared on the parent zones tab. ItemSelected
 * asks the map module to create the zone and then drag it to the current pointer position.
 */
using UnityEngine;
using GolemArcana;
using static MapBuilderModuleV7;

public class MapBuilderZoneIconWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private Transform rootTransform;
    [SerializeField]
    private UIWidget rootWidget;
    [SerializeField]
    private UISprite deploymentZoneIcon;
    [SerializeField]
    private UISprite controlZoneIcon;
    [SerializeField]
    private UISprite manaWellIcon;
    [SerializeField]
    private UISprite background;
    [SerializeField]
    private UILabel title;
    
    private ZoneType zoneType;
    private MapBuilderZonesTabModuleV7 parentTab;

    //------------------------------------------------------------------------
    // set data!
    public void SetData(MapBuilderZonesTabModuleV7 parentTab, ZoneType zoneType)
    {
        this.zoneType = zoneType;
        this.parentTab = parentTab;

        // Exactly one of the three icons is enabled for a known type. Any other value changes no
        // icon and no title, so the entry keeps whatever it showed before.
        switch (this.zoneType)
        {
            case ZoneType.ZoneType_ManaWell:
                manaWellIcon.enabled = true;
                deploymentZoneIcon.enabled = false;
                controlZoneIcon.enabled = false;
                title.text = "Mana Well";
                break;
            case ZoneType.ZoneType_Deployment:
                manaWellIcon.enabled = false;
                deploymentZoneIcon.enabled = true;
                controlZoneIcon.enabled = false;
                title.text = "Deployment Zone";
                break;
            case ZoneType.ZoneType_Control:
                manaWellIcon.enabled = false;
                deploymentZoneIcon.enabled = false;
                controlZoneIcon.enabled = true;
                title.text = "Capture Zone";
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// There is no selected flag here, so the only thing that stops a second zone from being
    /// created during one gesture is the map module's isDragging check.
    /// </summary>
    public void ItemSelected() {
        if(!parentTab.touchOriginatedHere || MapBuilder.MapModule.isDragging || Input.touchCount > 1) {
            return;
        }

        Vector3 initialTouchPos = parentTab.initialTouchPos;
        Vector3 mousePos = Input.mousePosition;
        
        // The drag counts only if the pointer has moved to the right and is still between the
        // entry's bottom and top edges in screen pixels.
        Vector3 toDrag = mousePos - initialTouchPos;
        Vector3[] corners = rootWidget.worldCorners;
        
        Vector3 bottomLeft = corners[0];
        Vector3 topRight = corners[2];
        
        // The corners are converted from world space to screen space so they can be compared with
        // Input.mousePosition.
        bottomLeft = UICamera.currentCamera.WorldToScreenPoint(bottomLeft);
        topRight = UICamera.currentCamera.WorldToScreenPoint(topRight);
        
        float width = topRight.x - bottomLeft.x;
        float height = topRight.y - bottomLeft.y;
        float threshold = topRight.x * 0.8f;
        
        if (toDrag.x <= 0
            || mousePos.y > topRight.y
            || mousePos.y < bottomLeft.y)        
        {
            return;
        }

        MapBuilder.MapModule.CreateZone(zoneType, true);
        MapBuilder.MapModule.DragZone(mousePos);
    }

    public void OnHoverOver()
    {
        // Stores the press position and marks that the touch began on this tab; ItemSelected reads
        // both values later.
        parentTab.initialTouchPos = Input.mousePosition;
        parentTab.touchOriginatedHere = true;

        Embiggen();
    }

    public void OnHoverOut()
    {
        // The map module handles the release only when the touch began here and the pointer has
        // left the tab's bounds.
        if (parentTab.touchOriginatedHere && !parentTab.touchIsWithinBounds)
        {
            MapBuilder.MapModule.HandleRelease();
        }

        Unembiggen();
    }

    private void Embiggen()
    {
        rootTransform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
    }

    private void Unembiggen()
    {
        rootTransform.localScale = Vector3.one;
    }
}
