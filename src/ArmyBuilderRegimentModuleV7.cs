/*
 * Builds a regiment list panel under a grid. Each SetData call destroys the rows from the previous
 * call, refills the name list with fixed entries and instantiates one row per name, set to its off
 * state. The nested RegimentReference holds either a regiment makeup tagged as cloud or local, or
 * an account with an index, which is always local.
 */
using System.Collections.Generic;
using UnityEngine;
using Parse;

public class ArmyBuilderRegimentModuleV7 : UIModule
{
    [SerializeField]
    private GameObject listItemPrefab;

    [SerializeField]
    private GameObject leftSection;

    [SerializeField]
    private UILabel headerLabel;

    [SerializeField]
    private UIGrid listGrid;

    Account workingAccount;

    List<string> regiments = new List<string>();
    List<ArmyBuilderListItemWidgetV7> regimentsListItems = new List<ArmyBuilderListItemWidgetV7>();

    private static readonly string prefabName = "UIPrefabs/ArmyBuilderRegimentModuleV7";
    public static ArmyBuilderRegimentModuleV7 CreateMe()
    {
        return UIModule.GetModuleByType<ArmyBuilderRegimentModuleV7>(prefabName);
    }

    public void SetData(ArmyBuilderModuleV7 parentModule, Account workingAccount)
    {
        this.workingAccount = workingAccount;

        headerLabel.text = Localize.Strings.T("REGIMENTS");

        // Destroy list items
        for (int i = 0; i < regimentsListItems.Count; i++)
        {
            GameObject go = regimentsListItems[i].gameObject;
            go.SetActive(false);
            // Destroy only takes effect at the end of the frame, so the row is also hidden and
            // detached from the grid right away.
            go.transform.parent = null;
            GameObject.Destroy(go);
        }
        regimentsListItems.Clear();

        regiments.Clear();

        // One "NEW" entry followed by five names, giving six rows in all.
        regiments.Add("NEW");
        regiments.Add("MEAN GUDANNAS");
        regiments.Add("NICE GUDANNAS");
        regiments.Add("DURANI DARK LORDS");
        regiments.Add("DURANI SETH BRUNDLE EMPIRE");
        regiments.Add("DURANI");

        // Regiments.
        for (int i = 0; i < regiments.Count; i++)
        {
            GameObject go = Instantiate(listItemPrefab) as GameObject;
            go.transform.parent = listGrid.transform;
            // Setting the parent keeps the world transform, so the local position and scale are
            // reset to fit the grid.
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            ArmyBuilderListItemWidgetV7 item = go.GetComponent<ArmyBuilderListItemWidgetV7>();
            regimentsListItems.Add(item);
            // Each row gets only its name, then is switched off.
            item.SetData((string)regiments[i], string.Empty, null, false);
            item.SetOff();
        }
    }

    #region RegimentReference

    /// <summary>
    /// Only the constructor used decides which fields are filled.
    /// </summary>
    public class RegimentReference
    {
        public enum ReferenceState { CLOUD, LOCAL }

        Account workingAccount;
        /// <summary>
        /// Stays -1 when the makeup constructor is used.
        /// </summary>
        int workingIndex = -1;
        GolemArcana.RegimentMakeup makeup;
        ReferenceState state;

        /// <summary>
        /// Leaves the account null and the index at -1.
        /// </summary>
        public RegimentReference(GolemArcana.RegimentMakeup makeup, ReferenceState state)
        {
            this.makeup = makeup;
            this.state = state;
        }

        /// <summary>
        /// Leaves the makeup null and always marks the reference LOCAL.
        /// </summary>
        public RegimentReference(Account workingAccount, int workingIndex)
        {
            this.workingAccount = workingAccount;
            this.workingIndex = workingIndex;
            this.state = ReferenceState.LOCAL;
        }

        public int WorkingIndex
        {
            get { return workingIndex; }
        }

        public GolemArcana.RegimentMakeup Makeup
        {
            get { return makeup; }
        }

        public ReferenceState State
        {
            get { return state; }
        }
    }

    #endregion
}
