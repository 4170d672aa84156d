/// <summary>
/// Exposes the anchored BannerBasicWidgetV7 through Widget, fetching it on first read and caching
/// it.
/// </summary>
public class BannerBasicWidgetAnchorV7 : UIWidgetAnchor {
  private BannerBasicWidgetV7 cachedObject;

  public BannerBasicWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<BannerBasicWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
