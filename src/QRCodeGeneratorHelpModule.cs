/*
 * Help panel for the QR generator that shows a description and an image caption. CreateMe fetches
 * it by prefab path, Initialize fills both labels, and OKClicked hands it back to the manager's
 * sleeping modules.
 */
using UnityEngine;

public class QRCodeGeneratorHelpModule : UIModule
{
    private const string PREFAB_NAME = "UIPrefabs/QRCodeGeneratorHelpModule";

    [SerializeField]
    private UILabel imageTextLabel;

    [SerializeField]
    private UILabel descriptionLabel;

    public static QRCodeGeneratorHelpModule CreateMe()
    {
        return GetModuleByType<QRCodeGeneratorHelpModule>(PREFAB_NAME);
    }

    public void Initialize(string description, string imageText)
    {
        descriptionLabel.text = description;
        imageTextLabel.text = imageText;
    }

    public void OKClicked()
    {
        manager.AddToSleepingModules(this);
    }
}
