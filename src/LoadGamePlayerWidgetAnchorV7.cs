/// <summary>
/// Exposes the anchored LoadGamePlayerWidgetV7 through Widget, fetching it with GetWidget on first
/// read and caching it.
/// </summary>
public class LoadGamePlayerWidgetAnchorV7 : UIWidgetAnchor {
  private LoadGamePlayerWidgetV7 cachedObject;

  public LoadGamePlayerWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<LoadGamePlayerWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
