/*
 * Shows one of an army's ancient ones with left and right arrows for stepping between them.
 * SetData draws the name and description and lights each arrow by the index's position in the
 * army's list. Arrow clicks are passed on as named messages to OnClickReceiver, with this widget
 * as the argument.
 */
using UnityEngine;

public class AncientOneSelectionWidget : UIModuleWidget {
  #pragma warning disable 0649
  [SerializeField] private float normalWidgetAlpha;
  [SerializeField] private float cantAffordWidgetAlpha;
  
  [SerializeField] private Color normalLabelColor;
  [SerializeField] private Color cantAffordLabelColor;
  
  [SerializeField] private UILabel nameLabel;
  
  [SerializeField] private UILabel descriptionLabel;
  
  [SerializeField] private UISprite arrowLeftOff;
  [SerializeField] private UISprite arrowLeftOn;
  [SerializeField] private UISprite arrowRightOff;
  [SerializeField] private UISprite arrowRightOn;
  
  [SerializeField] private UISprite arrowIcon;
  
  [SerializeField] private UISprite ancientOnePictureRing;
  
  [SerializeField] private UISprite ancientOnePicture;
  #pragma warning restore 0649
  
  private GolemArcana.Army currentArmy;
  private GolemArcana.AncientOne currentAncientOne;
  
  public void SetData(GolemArcana.Army army, GolemArcana.AncientOne ancientOne, int ancientOneIdx, bool infoOnly) {
    currentArmy = army;
    currentAncientOne = ancientOne;
    
    nameLabel.text = ancientOne.NameLocalize;
    descriptionLabel.text = ancientOne.DescriptionLocalize;
    
    // Arrow rules: with fewer than two ancient ones both arrows are off. Index 0 lights only the
    // right arrow, and the last index lights only the left. Any other index lights both. For
    // example, with three ancient ones, index 1 lights both arrows and index 2 lights only the
    // left.
    var ancientOnes = currentArmy.GetAncientOnes();
    
    if(ancientOnes.Count < 2) {
      SetLeftArrowStatus(false);
      SetRightArrowStatus(false);
    }
    else {
      if(ancientOneIdx == 0) {
        SetLeftArrowStatus(false);
        SetRightArrowStatus(true);
      }
      else if(ancientOneIdx == ancientOnes.Count - 1) {
        SetLeftArrowStatus(true);
        SetRightArrowStatus(false);
      }
      else {
        SetLeftArrowStatus(true);
        SetRightArrowStatus(true);
      }
    }
  }
  
  /// <summary>
  /// Each arrow has separate on and off sprites, and exactly one of each pair is enabled at a time.
  /// </summary>
  private void SetLeftArrowStatus(bool isOn) {
    arrowLeftOff.enabled = !isOn;
    arrowLeftOn.enabled = isOn;
  }
  
  private void SetRightArrowStatus(bool isOn) {
    arrowRightOff.enabled = !isOn;
    arrowRightOn.enabled = isOn;
  }
  
  public void LeftArrowClicked() {
    // Without a receiver, the click is dropped.
    if(OnClickReceiver != null) {
      OnClickReceiver.SendMessage("SelectionClickedLeft", this);
    }
  }
  
  public void RightArrowClicked() {
    if(OnClickReceiver != null) {
      OnClickReceiver.SendMessage("SelectionClickedRight", this);
    }
  }
}
