/*
 * Shows an ancient one's upper-cased name and description as name and title. It creates the
 * portrait widget on first use and passes the same ancient one to it.
 */
using UnityEngine;

public class AncientOneInfoWidgetV6 : UIModuleWidget {
  #pragma warning disable 0649
  [SerializeField] private AncientOnePortraitWidgetAnchorV7 portraitAnchor;
  
  [SerializeField] private UILabel nameLabel;
  [SerializeField] private UILabel titleLabel;
  #pragma warning restore 0649
  
  public void SetData(GolemArcana.AncientOne ancientOne) {
    nameLabel.text = ancientOne.NameLocalize.ToUpperInvariant();
    titleLabel.text = ancientOne.DescriptionLocalize.ToUpperInvariant();
    
    // The portrait widget is created only once, and later SetData calls reuse it.
    if(!portraitAnchor.ObjectCreated) {
      portraitAnchor.CreateObject();
    }
    
    portraitAnchor.Widget.SetData(ancientOne);
  }
}
