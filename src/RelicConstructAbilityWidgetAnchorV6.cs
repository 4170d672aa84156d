/// <summary>
/// Exposes the anchored RelicConstructAbilityWidgetV6 through Widget, fetching it with GetWidget on
/// first read and caching it for later reads.
/// </summary>
public class RelicConstructAbilityWidgetAnchorV6 : UIWidgetAnchor {
  private RelicConstructAbilityWidgetV6 cachedObject;

  public RelicConstructAbilityWidgetV6 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<RelicConstructAbilityWidgetV6>();
      }
      
      return cachedObject;
    }
  }
}
