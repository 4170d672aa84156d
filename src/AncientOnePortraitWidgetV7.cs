/// <summary>
/// Portrait that fixes its texture type before base Awake runs and loads an ancient one's icon.
/// </summary>
public class AncientOnePortraitWidgetV7 : GenericPortraitWidgetV7 {
  protected override void Awake() {
    type = GolemArcana.TextureManager.TextureType.AncientOnePortrait;
    
    base.Awake();
  }
  
  public void SetData(GolemArcana.AncientOne ancient) {
    GetTexture(ancient.uiRep.icon);
  }
}
