/// <summary>
/// Exposes the anchored ticker widget through Widget, fetched on first read and cached. After base
/// creation, CreateObject copies this anchor's ticker speed, origin-info, vertical and auto-scroll
/// settings onto the new widget. It also passes the default width and height, which are 150 by 150
/// unless changed in the inspector.
/// </summary>
public class StatusEffectTickerWidgetAnchorV7 : UIWidgetAnchor {
  private StatusEffectTickerWidgetV7 cachedObject;

  public StatusEffectTickerWidgetV7 Widget {
    get {
      if(cachedObject == null) {
        cachedObject = GetWidget<StatusEffectTickerWidgetV7>();
      }
      
      return cachedObject;
    }
  }
  
  public int defaultWidth = 150;
  public int defaultHeight = 150;
  public float tickerSpeed = 150f;
  public bool showOriginInfo = false;
  public bool isVertical = false;
  public bool autoScroll = false;
  
  public override void CreateObject() {
    base.CreateObject();
    
    Widget.tickerSpeed = tickerSpeed;
    Widget.showOriginInfo = showOriginInfo;
    Widget.isVertical = isVertical;
    Widget.AutoScroll = autoScroll;
    
    Widget.SetDefaultDimensions(defaultWidth, defaultHeight);
  }
}
