/// <summary>
/// Exposes the anchored StylusWidgetV7 through Widget, fetching it on first read and caching it.
/// </summary>
public class StylusWidgetAnchorV7 : UIWidgetAnchor {
  private StylusWidgetV7 cachedObject;

  public StylusWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<StylusWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
