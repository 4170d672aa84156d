/*
 * Sends an INFO_MORE button message, tagged with the fake pen device name, to the UI manager from
 * MoreInfoClicked.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UIWidget))]
public class MoreInfoButton : MonoBehaviour 
{
    public void MoreInfoClicked()
    {
        UIManager.Instance.DeployMessage(new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME,InputAction.INFO_MORE,false));
    }

}
