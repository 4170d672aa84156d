/// <summary>
/// Exposes the anchored SavedGameEntryWidgetV7 through Widget, fetching it with GetWidget on first
/// read and caching it.
/// </summary>
public class SavedGameEntryWidgetAnchorV7 : UIWidgetAnchor {
  private SavedGameEntryWidgetV7 cachedObject;

  public SavedGameEntryWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<SavedGameEntryWidgetV7>();
      }
      
      return cachedObject;
    }
  }
}
