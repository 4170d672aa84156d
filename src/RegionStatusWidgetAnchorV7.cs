/// <summary>
/// Exposes the anchored RegionStatusWidgetV7 through Widget, fetching it with GetWidget on first
/// read and caching it.
/// </summary>
public class RegionStatusWidgetAnchorV7 : UIWidgetAnchor {
  private RegionStatusWidgetV7 cachedObject;

  public RegionStatusWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<RegionStatusWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
