/*
 * Toggles a dot inside an always-visible holder: true shows both sprites, false leaves only the
 * empty holder.
 */
using UnityEngine;

public class CooldownDotWidgetV6 : MonoBehaviour
{
    [SerializeField] private UISprite holder;
    [SerializeField] private UISprite dot;

    public void SetData(bool isDot)
    {
        if (isDot)
        {
            this.holder.enabled = true;
            this.dot.enabled = true;
        }
        else
        {
            this.holder.enabled = true;
            this.dot.enabled = false;
        }
    }
}
