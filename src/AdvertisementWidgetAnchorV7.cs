/// <summary>
/// Exposes the anchored AdvertisementWidgetV7 through Widget, fetching it with GetWidget on first
/// read and caching it.
/// </summary>
public class AdvertisementWidgetAnchorV7 : UIWidgetAnchor {
  private AdvertisementWidgetV7 cachedObject;

  public AdvertisementWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<AdvertisementWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
