/// <summary>
/// Exposes the anchored GenericPortraitWidgetV7 through Widget, fetching it with GetWidget on first
/// read and caching it.
/// </summary>
public class GenericPortraitWidgetAnchorV7 : UIWidgetAnchor {
  private GenericPortraitWidgetV7 cachedObject;

  public GenericPortraitWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<GenericPortraitWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
