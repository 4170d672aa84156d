/*
 * Shows one tile in the map builder's tile palette and starts a tile drag onto the map. SetData
 * fills in the label, the image and the id string and integer key from the tile reference and its
 * material. OnHoverOver records where the press began on the parent tab and enlarges the entry.
 * TileSelected starts the drag only if the pointer has moved right from that point and stays
 * inside the entry's vertical screen span. The press position and the origin and bounds flags live
 * on the parent tab, so every entry on that tab reads and writes the same touch state.
 */
using UnityEngine;
using GolemArcana;
using static MapBuilderModuleV7;

public class MapBuilderTileWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private Transform rootTransform;
    [SerializeField]
    private UIWidget rootWidget;
    [SerializeField]
    private UILabel tileName;
    [SerializeField]
    private UITexture tileImage;
    [SerializeField]
    private UISprite highlight;
    
    private MapBuilderTilesTabModuleV7 parentTab;

    [System.NonSerialized]            // this is so unity serialization doesn't break
    public TileReference tileRef;     // serializer cannot serialize the references in TileReference
    
    public Material tileMat;
    public string tileID;
    public string displayName;
    public int tileNumber;
    
    private bool isSelected = false;
    
    /// <summary>
    /// The entry may be reused for another tile, so selection and highlight are cleared first. If
    /// tileRef.id is a string, it must be numeric, because Convert.ToInt32 throws on other text.
    /// </summary>
    public void SetData(MapBuilderTilesTabModuleV7 parentTab, TileReference tileRef, Material tileMat)
    {
        isSelected = false;
        highlight.enabled = false;

        this.parentTab = parentTab;
        this.tileRef = tileRef;
        this.tileMat = tileMat;

        tileNumber = System.Convert.ToInt32(tileRef.id);            // the dict in mapbuilderdata uses intIds as its keys.  it's a hack
        // With setName "Forest", setID 2 and id 7, tileID is "Forest-2_7", but the display name
        // puts id first and reads "Tile 7-2".
        tileID = string.Format("{0}-{1}_{2}", this.tileRef.setName, tileRef.setID, tileRef.id);
        displayName = Localize.Strings.T("Tile {0}-{1}", new object[] { tileRef.id, tileRef.setID });
        tileName.text = displayName;
        SetImage(tileMat.mainTexture);
    }
    
    private void SetImage(Texture texture)
    {
        tileImage.mainTexture = texture;
        tileImage.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        tileImage.MakePixelPerfect();
        // Forcing 256x256 after MakePixelPerfect keeps every tile image the same size on screen,
        // whatever its source texture is.
        tileImage.width = 256;        // need to force size since it doesn't change when we replace image with same sized one
        tileImage.height = 256;
    }
    
    /// <summary>
    /// Returns early if this entry is already selected, if the map is already dragging, if the
    /// press did not begin on this tab, or if more than one finger is down.
    /// </summary>
    public void TileSelected()
    {
        if (isSelected
            || MapBuilderModuleV7.MapBuilder.MapModule.isDragging
            || !parentTab.touchOriginatedHere
            || Input.touchCount > 1)
        {
            return;
        }

        Vector3 initialTouchPos = parentTab.initialTouchPos;
        Vector3 mousePos = Input.mousePosition;

        // Only a rightward move from the press point counts (toDrag.x > 0), so vertical scrolling
        // of the palette does not create a tile.
        Vector3 toDrag = mousePos - initialTouchPos;
        Vector3[] corners = rootWidget.worldCorners;

        Vector3 bottomLeft = corners[0];
        Vector3 topRight = corners[2];

        // worldCorners index 0 is bottom-left and index 2 is top-right. They are converted to
        // screen pixels to match Input.mousePosition. For example, if the entry spans y 100 to 356
        // on screen, a pointer at y 400 is rejected.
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
        
        // Marking the entry selected first makes any later call return at the guard, so one
        // gesture creates only one tile.
        SetSelectedState(true);
        MapBuilder.MapModule.CreateTile(tileID, tileRef, tileMat);
        MapBuilder.MapModule.DragTile(mousePos);
    }
    
    public void SetSelectedState(bool selected)
    {
        if (selected == isSelected)
        {
            return;
        }
        
        isSelected = selected;
        highlight.enabled = isSelected;
    }

    public void OnHoverOver()
    {
        parentTab.initialTouchPos = Input.mousePosition;
        parentTab.touchOriginatedHere = true;

        Embiggen();
    }

    /// <summary>
    /// If the press began on the tab but the tab reports that the pointer is now outside its
    /// bounds, the map module is told to handle the release before the scale is restored.
    /// </summary>
    public void OnHoverOut()
    {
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
