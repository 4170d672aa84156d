/// <summary>
/// Exposes the anchored RegionStatusDeepDiveInfoWidgetV7 through Widget, fetching it with GetWidget
/// on first read and caching it for later reads.
/// </summary>
public class RegionStatusDeepDiveInfoWidgetAnchorV7 : UIWidgetAnchor {
  private RegionStatusDeepDiveInfoWidgetV7 cachedObject;

  public RegionStatusDeepDiveInfoWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<RegionStatusDeepDiveInfoWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
