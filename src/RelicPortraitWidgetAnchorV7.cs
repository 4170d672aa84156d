/// <summary>
/// Exposes the anchored RelicPortraitWidgetV7 through Widget, fetching it with GetWidget on first
/// read and caching it.
/// </summary>
public class RelicPortraitWidgetAnchorV7 : UIWidgetAnchor {
  private RelicPortraitWidgetV7 cachedObject;

  public RelicPortraitWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<RelicPortraitWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
