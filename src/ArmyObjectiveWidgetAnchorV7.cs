/// <summary>
/// Exposes the anchored ArmyObjectiveWidgetV7 through Widget, fetching it with GetWidget on first
/// read and caching it.
/// </summary>
public class ArmyObjectiveWidgetAnchorV7 : UIWidgetAnchor {
  private ArmyObjectiveWidgetV7 cachedObject;

  public ArmyObjectiveWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<ArmyObjectiveWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
