using UnityEngine;
using System;
using System.Collections.Generic;

using GolemArcana;

/// <summary>
/// Scrollable popup listing a golem's widget, each knight portrait with its passive and other
/// abilities, then the relic when one is carried. Every row is created fresh on each SetData.
/// </summary>
public class GolemDeploymentDetailsPopup : UIModule
{
    [SerializeField]
    private UIScrollView scrollView;

    [SerializeField]
    private UITable table;

    // prefabs to load
    [SerializeField]
    private GameObject golemInfoWidgetPrefab;

    [SerializeField]
    private GameObject portraitPrefab;

    [SerializeField]
    private GameObject abilityPrefab;

    private Golem golem;
    private List<GameObject> items = new List<GameObject>();

    private static string prefabName = "UIPrefabs/GolemDeploymentDetailsPopup";

    public static GolemDeploymentDetailsPopup CreateMe()
    {
        return GetModuleByType<GolemDeploymentDetailsPopup>(prefabName);
    }

    // functions
    public void SetData(Golem golem)
    {
        this.golem = golem;
        ClearData();

        SetGolemData();
        
        for (int i = 0; i < golem.KnightCount; i++)
        {
            Knight knight = golem.GetKnight(i);
            SetKnightData(knight);
        }

        if (golem.IsCarryingRelic)
        {
            SetRelicData(golem.CarriedRelic);
        }

        // this is pretty hacky, but the table seems to like taking a lot of frames for layout
        this.table.onReposition = () =>
        {
            this.scrollView.ResetPosition();
        };
        this.table.repositionNow = true;
    }

    // private sub functions
    private void SetGolemData()
    {
        GameObject go = UnityEngine.Object.Instantiate(this.golemInfoWidgetPrefab) as GameObject;
        GolemInfoWidgetV6 gol = go.GetComponent<GolemInfoWidgetV6>();
        gol.SetData(this.golem, false, true);

        // always clear it out because the table doesn't like having disabled children
        items.Add(go);
        // Parenting is done after instantiation, so local position and scale are reset to fit the
        // table.
        gol.transform.parent = table.transform;
        gol.transform.localPosition = Vector3.zero;
        gol.transform.localScale = Vector3.one;
    }

    private void SetKnightData(Knight knight)
    {
        // Null knights are skipped, so the row count can be lower than KnightCount would suggest.
        if (knight == null)
        {
            return;
        }

        // knight portriat
        GameObject go = UnityEngine.Object.Instantiate(this.portraitPrefab) as GameObject;
        DeploymentPortraitWidget portraitWidget = go.GetComponent<DeploymentPortraitWidget>();
        portraitWidget.SetData(TextureManager.TextureType.KnightPortrait, knight.uiRep.icon, 
            Localize.Strings.T("Golem Knight").ToUpperInvariant(), knight.NameLocalize.ToUpperInvariant());

        // always clear it out because the table doesn't like having disabled children
        items.Add(go);
        portraitWidget.transform.parent = table.transform;
        portraitWidget.transform.localPosition = Vector3.zero;
        portraitWidget.transform.localScale = Vector3.one;

        // passive ability
        if (knight.passiveAbility != null)
        {
            go = UnityEngine.Object.Instantiate(this.abilityPrefab) as GameObject;
            DeploymentAbilityWidget abil = go.GetComponent<DeploymentAbilityWidget>();
            abil.SetData(knight, knight.passiveAbility);

            // always clear it out because the table doesn't like having disabled children
            items.Add(go);
            abil.transform.parent = table.transform;
            abil.transform.localPosition = Vector3.zero;
            abil.transform.localScale = Vector3.one;
        }

        // regular ol' abilities
        for (int i = 0; i < knight.AbilityCount; i++)
        {
            go = UnityEngine.Object.Instantiate(this.abilityPrefab) as GameObject;
            DeploymentAbilityWidget abil = go.GetComponent<DeploymentAbilityWidget>();
            abil.SetData(knight, knight.GetAbility(i));

            // always clear it out because the table doesn't like having disabled children
            items.Add(go);
            abil.transform.parent = table.transform;
            abil.transform.localPosition = Vector3.zero;
            abil.transform.localScale = Vector3.one;
        }
    }

    private void SetRelicData(Relic relic)
    {
        if (relic == null)
        {
            return;
        }


        // relic portrait
        GameObject go = UnityEngine.Object.Instantiate(this.portraitPrefab) as GameObject;
        DeploymentPortraitWidget portraitWidget = go.GetComponent<DeploymentPortraitWidget>();
        portraitWidget.SetData(TextureManager.TextureType.RelicPortrait, relic.uiRep.icon,
            Localize.Strings.T("Relic").ToUpperInvariant(), relic.NameLocalize.ToUpperInvariant());

        // always clear it out because the table doesn't like having disabled children
        items.Add(go);
        portraitWidget.transform.parent = table.transform;
        portraitWidget.transform.localPosition = Vector3.zero;
        portraitWidget.transform.localScale = Vector3.one;

        // passive ability
        if (relic.passiveAbility != null)
        {
            go = UnityEngine.Object.Instantiate(this.abilityPrefab) as GameObject;
            DeploymentAbilityWidget abil = go.GetComponent<DeploymentAbilityWidget>();
            abil.SetData(relic, relic.passiveAbility);

            // always clear it out because the table doesn't like having disabled children
            items.Add(go);
            abil.transform.parent = table.transform;
            abil.transform.localPosition = Vector3.zero;
            abil.transform.localScale = Vector3.one;
        }

        // regular ol' abilities
        for (int i = 0; i < relic.AbilityCount; i++)
        {
            go = UnityEngine.Object.Instantiate(this.abilityPrefab) as GameObject;
            DeploymentAbilityWidget abil = go.GetComponent<DeploymentAbilityWidget>();
            abil.SetData(relic, relic.GetAbility(i));

            // always clear it out because the table doesn't like having disabled children
            items.Add(go);
            abil.transform.parent = table.transform;
            abil.transform.localPosition = Vector3.zero;
            abil.transform.localScale = Vector3.one;
        }

    }


    /// <summary>
    /// Destroy is deferred in Unity, so the old rows stay as table children until the end of the
    /// frame.
    /// </summary>
    public void ClearData()
    {
        while (this.items.Count > 0)
        {
            GameObject item = this.items[0];
            this.items.RemoveAt(0);
            UnityEngine.Object.Destroy(item);
        }
    }

    /// <summary>
    /// All messages are consumed, nothing should get through.
    /// </summary>
    /// <param name="coreMessage"></param>
    public override void HandleMessage(UIMessage coreMessage)
    {
        // Only render updates pass on unconsumed; every other message stops at this popup.
        coreMessage.Consumed = coreMessage as UIRenderUpdateMessage == null;
        base.HandleMessage(coreMessage);
    }

    public void HandleClose()
    {
        Pool();
    }
}
