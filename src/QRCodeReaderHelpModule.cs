/*
 * Help panel for the QR reader that shows a description. When OK is pressed it returns itself to
 * the manager's sleeping modules, then runs the callback passed to Initialize.
 */
using UnityEngine;

public class QRCodeReaderHelpModule : UIModule
{
    private const string PREFAB_NAME = "UIPrefabs/QRCodeReaderHelpModule";

    public delegate void OnOKClickedCallback();

    [SerializeField]
    private UILabel descriptionLabel;

    private OnOKClickedCallback callback;

    public static QRCodeReaderHelpModule CreateMe()
    {
        return GetModuleByType<QRCodeReaderHelpModule>(PREFAB_NAME);
    }

    public void Initialize(OnOKClickedCallback okClickedCallback, string description)
    {
        this.callback = okClickedCallback;
        this.descriptionLabel.text = description;
    }

    public void OKClicked()
    {
        // The module is handed back before the callback runs; with no callback set, nothing more
        // happens.
        manager.AddToSleepingModules(this);

        if (callback != null)
        {
            callback();
        }
    }
}
