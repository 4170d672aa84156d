/// <summary>
/// Exposes the anchored BaseEventWidget through Widget, fetching it on first read and caching it.
/// </summary>
public class BaseEventWidgetAnchor : UIWidgetAnchor {
  private BaseEventWidget cachedObject;

  public BaseEventWidget Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<BaseEventWidget>();
      }
      
      return cachedObject;
    }
  }
}
