/// <summary>
/// Exposes the anchored RegionInfoWidgetV7 through Widget, fetching it on first read and caching
/// it.
/// </summary>
public class RegionInfoWidgetAnchorV7 : UIWidgetAnchor {
  private RegionInfoWidgetV7 cachedObject;

  public RegionInfoWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<RegionInfoWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
