/// <summary>
/// Exposes the anchored BannerWidgetV7 through Widget, fetching it on first read and caching it.
/// </summary>
public class BannerWidgetAnchorV7 : UIWidgetAnchor {
  private BannerWidgetV7 cachedObject;

  public BannerWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<BannerWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
