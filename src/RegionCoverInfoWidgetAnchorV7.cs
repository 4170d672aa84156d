/// <summary>
/// Exposes the anchored RegionCoverInfoWidgetV7 through Widget, fetching it with GetWidget on first
/// read and caching it.
/// </summary>
public class RegionCoverInfoWidgetAnchorV7 : UIWidgetAnchor {
  private RegionCoverInfoWidgetV7 cachedObject;

  public RegionCoverInfoWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<RegionCoverInfoWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
