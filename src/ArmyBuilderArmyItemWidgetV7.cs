/*
 * Renders one entry of an army list, showing either a golem with its knight and relic or an
 * ancient one, together with build-point totals and indicator sprites. One of the SetData or
 * SetMissing methods binds the entry to its parent module and resets indicators. LateUpdate then
 * redraws the entry every frame from whichever of golem or ancient is set, summing build points
 * into the total label. Knight ownership is checked against the parent module's
 * playerInventoryInfo only while knightStatusChecked is false, and the result toggles the warning
 * icon. OnEdit and OnRemove pass the entry back to the parent module.
 */
using UnityEngine;
using GolemArcana;

public class ArmyBuilderArmyItemWidgetV7 : MonoBehaviour
{
    /// <summary>
    /// Exposed through DragView so a containing scroll view can be assigned to it.
    /// </summary>
    [SerializeField] UIDragScrollView dragView;
    [SerializeField] UILabel          nameLabel;
    [SerializeField] UILabel          editButtonLabel;

    [SerializeField] GameObject                       golemSection;
    [SerializeField] GolemSilhouetteWidgetAnchorV7    g_silhouetteAnchor;
    [SerializeField] UISprite                         g_golemMissing;
    [SerializeField] UISprite                         g_golemMissing_X;
    [SerializeField] UILabel                          g_classLabel;
    [SerializeField] KnightPortraitWidgetAnchorV7     g_knightPortraitAnchor;
    [SerializeField] GenericPortraitWidgetAnchorV7    g_relicPortraitAnchor;
    [SerializeField] UISprite                         g_knightMissing;
    [SerializeField] UISprite                         g_knightMissing_X;
    [SerializeField] UISprite                         g_relic;
    [SerializeField] UISprite                         g_relicMissing;
    [SerializeField] UISprite                         g_relicMissing_X;
    [SerializeField] UILabel                          g_totalLabel;
    [SerializeField] UILabel                          g_golemAPLabel;
    [SerializeField] UILabel                          g_golemUpdatedLabel;
    [SerializeField] UILabel                          g_knightAPLabel;
    [SerializeField] UILabel                          g_knightUpdatedLabel;
    [SerializeField] UILabel                          g_relicAPLabel;
    [SerializeField] UILabel                          g_relicUpdatedLabel;
    [SerializeField] UILabel                          g_totalAPLabel;

    [SerializeField] GameObject                        ancientSection;
    [SerializeField] UISprite                          a_ancient;
    [SerializeField] UILabel                           a_classLabel;
    [SerializeField] AncientOnePortraitWidgetAnchorV7  a_ancientPortraitAnchor;
    [SerializeField] UISprite                          a_ancientMissing;
    [SerializeField] UISprite                          a_ancientMissing_X;
    [SerializeField] UILabel                           a_totalAPLabel;
    [SerializeField] UILabel                           a_updatedLabel;
    [SerializeField] UISprite                          warningIcon;

    /// <summary>
    /// Every binding method sets this. Ownership checks, the knight and relic handlers, OnEdit and
    /// OnRemove all dereference it, so a binding method must run first.
    /// </summary>
    private ArmyBuilderArmyModuleV7 parentModule;

    /// <summary>
    /// LateUpdate tests golem before ancient, so when both are set only the golem section is drawn.
    /// </summary>
    [System.NonSerialized] public Golem golem;
    [System.NonSerialized] public AncientOne ancient;

    /// <summary>
    /// While false, the next LateUpdate runs CheckKnightPurchaseStatus; knightsAreValid holds that
    /// check's outcome.
    /// </summary>
    public bool knightStatusChecked;
    public bool knightsAreValid;

    public UIDragScrollView DragView
    {
        get { return dragView; }
    }

    /// <summary>
    /// Resets the ownership check and indicators for a new golem. The name, class and AP texts are
    /// left for LateUpdate to fill on the next frame.
    /// </summary>
    public void SetData(ArmyBuilderArmyModuleV7 parentModule, Golem golem)
    {
        this.parentModule = parentModule;
        this.golem        = golem;
        knightsAreValid = true;
        knightStatusChecked = false;
        warningIcon.enabled = false;

        SetIsGolemUpdated(false);
        SetIsKnightUpdated(false);
        SetIsRelicUpdated(false);

        SetIsGolemMissing(false);
        SetIsKnightMissing(false);
        SetIsRelicMissing(false);

        editButtonLabel.text = Localize.Strings.T("REMOVE");
        g_totalLabel.text = Localize.Strings.T("TOTAL");
        g_classLabel.enabled = true;
        g_golemAPLabel.enabled = true;
        g_totalLabel.enabled = true;
        g_totalAPLabel.enabled = true;

        // Portrait anchors are created lazily and reused when the same widget is bound again.
        if (!g_silhouetteAnchor.ObjectCreated)
        {
            g_silhouetteAnchor.CreateObject();
        }
        g_silhouetteAnchor.Widget.SetData(golem);

        if (!g_knightPortraitAnchor.ObjectCreated)
        {
            g_knightPortraitAnchor.CreateObject();
        }
        // Hiding the knight portrait forces a refresh, because HandleG_Knight only calls SetData
        // on it while it is inactive.
        g_knightPortraitAnchor.Widget.ThisGameObject.SetActive(false);

        if (!g_relicPortraitAnchor.ObjectCreated)
        {
            g_relicPortraitAnchor.CreateObject();
        }
        // The relic portrait gets fresh data from HandleG_Relic every frame; hiding it here only
        // resets its visibility until a relic is found.
        g_relicPortraitAnchor.Widget.ThisGameObject.SetActive(false);
		
    }

    /// <summary>
    /// Unlike the golem overload, this leaves knightStatusChecked, knightsAreValid and the warning
    /// icon as they were.
    /// </summary>
    public void SetData(ArmyBuilderArmyModuleV7 parentModule, AncientOne ancient)
    {
        this.parentModule = parentModule;
        this.ancient      = ancient;

        SetIsAncientUpdated(false);

        SetIsAncientMissing(false);

        a_classLabel.text = Localize.Strings.T("AO");
        a_ancient.enabled = true;
        a_classLabel.enabled = true;
        a_totalAPLabel.enabled = true;

        if (!a_ancientPortraitAnchor.ObjectCreated)
        {
            a_ancientPortraitAnchor.CreateObject();
        }
        a_ancientPortraitAnchor.Widget.SetData(ancient);
    }

    /// <summary>
    /// Shows a placeholder for an absent golem. With both golem and ancient null, LateUpdate
    /// returns at once, so the texts and visibility set here stay on screen.
    /// </summary>
    public void SetMissingGolemData(ArmyBuilderArmyModuleV7 parentModule)
    {
        this.parentModule = parentModule;

        golem = null;

        SetIsGolemUpdated(false);
        SetIsKnightUpdated(false);
        SetIsRelicUpdated(false);

        SetIsGolemMissing(true);
        SetIsKnightMissing(false);
        SetIsRelicMissing(false);

        nameLabel.text = Localize.Strings.T("MISSING GOLEM");
        editButtonLabel.text = Localize.Strings.T("REMOVE");

        // Sections are switched here because LateUpdate's early return never reaches its own
        // section toggling.
        golemSection.SetActive(true);
        ancientSection.SetActive(false);

        g_classLabel.enabled = false;
        g_golemAPLabel.enabled = false;
        g_knightAPLabel.enabled = false;
        g_relic.enabled = false;
        g_relicAPLabel.enabled = false;
        g_totalLabel.enabled = false;
        g_totalAPLabel.enabled = false;
    }

    /// <summary>
    /// Ancient-one counterpart of SetMissingGolemData. It clears ancient so LateUpdate's early
    /// return keeps this placeholder if no golem is set either.
    /// </summary>
    public void SetMissingAncientData(ArmyBuilderArmyModuleV7 parentModule)
    {
        this.parentModule = parentModule;

        ancient = null;

        SetIsAncientUpdated(false);

        SetIsAncientMissing(true);

        nameLabel.text = Localize.Strings.T("MISSING ANCIENT ONE");
        editButtonLabel.text = Localize.Strings.T("REMOVE");

        golemSection.SetActive(false);
        ancientSection.SetActive(true);

        a_ancient.enabled = false;
        a_classLabel.enabled = false;
        a_totalAPLabel.enabled = false;
    }

    /// <summary>
    /// Starts from valid and only turns invalid when a figure number is a key in
    /// playerInventoryInfo whose value is false; numbers that are not keys count as valid. Example:
    /// knights A and B with inventory {A: true, B: false} gives false, so the warning icon is
    /// shown. The stored values are cast to bool.
    /// </summary>
    private void CheckKnightPurchaseStatus()
    {
        knightsAreValid = true;
        string knightFigureNumber;

        if (golem != null)
        {
            for (int i = 0; i < golem.knights.Count; ++i)
            {
                Knight knight = golem.knights[i];
                knightFigureNumber = knight.FigureNumber;
                if (parentModule.playerInventoryInfo.ContainsKey(knightFigureNumber))
                {
                    if (!(bool)parentModule.playerInventoryInfo[knightFigureNumber])
                    {
                        knightsAreValid = false;
                    }
                }
            }
        }

        // The ancient one's own figure number goes through the same inventory lookup as a golem's
        // knights.
        if (ancient != null)
        {
            knightFigureNumber = ancient.FigureNumber;
            if (parentModule.playerInventoryInfo.ContainsKey(knightFigureNumber))
            {
                if (!(bool)parentModule.playerInventoryInfo[knightFigureNumber])
                {
                    knightsAreValid = false;
                }
            }
        }

        if (knightsAreValid)
        {
            warningIcon.enabled = false;
        }
        else
        {
            warningIcon.enabled = true;
        }

        // Set last so LateUpdate skips further checks until UpdateValidStatus clears it.
        knightStatusChecked = true;
    }

    /// <summary>
    /// Marks the ownership result as stale; the next LateUpdate recomputes it and refreshes the
    /// warning icon.
    /// </summary>
    public void UpdateValidStatus()
    {
        knightStatusChecked = false;
    }

    /// <summary>
    /// Runs every frame so that edits to the bound golem or ancient show without an explicit
    /// refresh call.
    /// </summary>
    void LateUpdate()
    {
        if (golem == null && ancient == null)
        {
            return;
        }

        if (golem != null)
        {
            golemSection.SetActive(true);
            ancientSection.SetActive(false);

            HandleG_Name();
            // Golem, knight and relic points are summed in turn. For example, a golem with 10,
            // knights totalling 4 and a relic with 2 shows 16.
            int total = 0;
            total += HandleG_Golem();
            HandleG_Class();
            total += HandleG_Knight();
            total += HandleG_Relic();
            HandleG_Total(total);

            // The ownership check waits until the golem holds its full knight count: 3 for a
            // Colossus, 1 for every other class. A Colossus with two knights is not checked yet.
            int knightCount = 1;
            if (golem.golemClass == GolemClass.GolemClass_Colossus)
            {
                knightCount = 3;
            }
            if (!knightStatusChecked && golem.KnightCount == knightCount)
            {
                CheckKnightPurchaseStatus();
            }
        }
        else if (ancient != null)
        {
            golemSection.SetActive(false);
            ancientSection.SetActive(true);

            HandleA_Name();
            // An ancient one's total is its own build points alone.
            int total = 0;
            total += HandleA_Ancient();
            HandleA_Total(total);

            // checking AncientOne knights is handled in CheckKnightPurchaseStatus()
            if (!knightStatusChecked && ancient != null)
            {
                CheckKnightPurchaseStatus();
            }
        }
    }

    /// <summary>
    /// The name is upper-cased first, so any name containing "VALKALI (" is shortened to just
    /// "VALKALI".
    /// </summary>
    private void HandleG_Name()
    {
        string displayName = golem.NameLocalize.ToUpperInvariant();
        if (displayName.Contains("VALKALI ("))
        {
            displayName = "VALKALI";
        }
        nameLabel.text = displayName;
    }

    private int HandleG_Golem()
    {
        g_golemAPLabel.text = golem.TotalBuildPoints.ToString();

        return golem.TotalBuildPoints;
    }

    private void HandleG_Class()
    {
        // Classes not listed here show an empty class label.
        switch (golem.golemClass)
        {
            case GolemClass.GolemClass_Warsprite:
                g_classLabel.text = Localize.Strings.T("WARSPRITE");
                break;
            case GolemClass.GolemClass_Ogre:
                g_classLabel.text = Localize.Strings.T("OGRE");
                break;
            case GolemClass.GolemClass_Titan:
                g_classLabel.text = Localize.Strings.T("TITAN");
                break;
            case GolemClass.GolemClass_Colossus:
                g_classLabel.text = Localize.Strings.T("COLOSSUS");
                break;
            default:
                g_classLabel.text = string.Empty;
                break;
        }
    }

    /// <summary>
    /// The portrait shows only the first knight, and it is set only when the portrait is inactive.
    /// The AP label sums every knight. The updated marker shows if CheckUpdated is true for any
    /// knight's figure number against the selected army's version numbers.
    /// </summary>
    private int HandleG_Knight()
    {
        if (golem.KnightCount > 0)
        {
            if (!g_knightPortraitAnchor.Widget.ThisGameObject.activeSelf)
            {
                g_knightPortraitAnchor.Widget.SetData(golem.GetKnight(0));
                g_knightPortraitAnchor.Widget.ThisGameObject.SetActive(true);
            }
            g_knightAPLabel.enabled = true;

            int knightBP = 0;
            bool updated = false;

            for (int i = 0; i < golem.KnightCount; ++i)
            {
                knightBP += golem.GetKnight(i).TotalBuildPoints;

                if (parentModule.CheckUpdated(((GolemArcana.ArmyReference)parentModule.selectedArmy.data).Makeup.selectedVersionNumbers, golem.GetKnight(i).FigureNumber))
                {
                    updated = true;
                }
            }

            g_knightAPLabel.text = knightBP.ToString();

            SetIsKnightUpdated(updated);
            return knightBP;
        }
        else
        {
            g_knightPortraitAnchor.Widget.ThisGameObject.SetActive(false);
            g_knightAPLabel.enabled = false;

            SetIsKnightUpdated(false);
            return 0;
        }
    }

    private int HandleG_Relic()
    {
        // A relic with a non-empty icon name gets the portrait and hides the plain g_relic sprite;
        // without an icon the plain sprite is shown. Either way its AP label and updated marker
        // are refreshed.
        if (golem.CarriedRelic != null)
        {
            if (golem.CarriedRelic.uiRep.icon != string.Empty)
            {
                if (!g_relicPortraitAnchor.Widget.ThisGameObject.activeSelf)
                {
                    g_relicPortraitAnchor.Widget.ThisGameObject.SetActive(true);
                }
                g_relicPortraitAnchor.Widget.SetData(golem.CarriedRelic.uiRep);
                g_relic.enabled = false;
            }
            else
            {
                g_relic.enabled = true;
            }
            g_relicAPLabel.enabled = true;

            g_relicAPLabel.text = golem.CarriedRelic.TotalBuildPoints.ToString();

            bool updated = parentModule.CheckUpdated(((GolemArcana.ArmyReference)parentModule.selectedArmy.data).Makeup.selectedVersionNumbers, golem.CarriedRelic.FigureNumber);
            SetIsRelicUpdated(updated);

            return golem.CarriedRelic.TotalBuildPoints;
        }
        else
        {
            // With no relic, its portrait, sprite, AP label and updated marker are all hidden, and
            // it adds 0 to the total.
            g_relicPortraitAnchor.Widget.ThisGameObject.SetActive(false);
            g_relic.enabled = false;
            g_relicAPLabel.enabled = false;

            SetIsRelicUpdated(false);
            return 0;
        }
    }

    private void HandleG_Total(int total)
    {
        g_totalAPLabel.text = total.ToString();
    }

    /// <summary>
    /// Builds the content key from "ancient_" plus the figure number plus "_desc", passes
    /// uiRep.name and the figure number as further arguments to T, and upper-cases the result.
    /// </summary>
    private void HandleA_Name()
    {
        nameLabel.text = Localize.ContentStrings.T("ancient_" + ancient.FigureNumber + "_desc",
                                                   ancient.uiRep.name,
                                                   ancient.FigureNumber).ToUpperInvariant();
    }

    /// <summary>
    /// Sets no label of its own; the value reaches the screen only through HandleA_Total.
    /// </summary>
    private int HandleA_Ancient()
    {
        return ancient.TotalBuildPoints;
    }

    private void HandleA_Total(int total)
    {
        a_totalAPLabel.text = total.ToString();
    }

    /// <summary>
    /// Hands this widget to the parent module, which receives the widget itself rather than the
    /// golem or ancient.
    /// </summary>
    public void OnEdit()
    {
        parentModule.OnEditArmyItem(this);
    }

    /// <summary>
    /// Removal is also delegated to the parent module, which receives this widget.
    /// </summary>
    public void OnRemove()
    {
        parentModule.RemoveArmyItem(this);
    }

    /// <summary>
    /// Each SetIs...Updated method toggles one "updated" label. LateUpdate overwrites the knight
    /// and relic ones every frame, but the golem and ancient ones are only set by callers.
    /// </summary>
    public void SetIsGolemUpdated(bool updated)
    {
        g_golemUpdatedLabel.enabled = updated;
    }

    public void SetIsKnightUpdated(bool updated)
    {
        g_knightUpdatedLabel.enabled = updated;
    }

    public void SetIsRelicUpdated(bool updated)
    {
        g_relicUpdatedLabel.enabled = updated;
    }

    public void SetIsAncientUpdated(bool updated)
    {
        a_updatedLabel.enabled = updated;
    }

    /// <summary>
    /// Each SetIs...Missing method toggles a missing sprite together with its X overlay, so both
    /// always share one state.
    /// </summary>
    public void SetIsGolemMissing(bool missing)
    {
        g_golemMissing.enabled = missing;
        g_golemMissing_X.enabled = missing;
    }

    public void SetIsKnightMissing(bool missing)
    {
        g_knightMissing.enabled = missing;
        g_knightMissing_X.enabled = missing;
    }

    public void SetIsRelicMissing(bool missing)
    {
        g_relicMissing.enabled = missing;
        g_relicMissing_X.enabled = missing;
    }

    public void SetIsAncientMissing(bool missing)
    {
        a_ancientMissing.enabled   = missing;
        a_ancientMissing_X.enabled = missing;
    }

    /// <summary>
    /// Sets the warning icon directly. The next CheckKnightPurchaseStatus run overwrites this from
    /// knightsAreValid.
    /// </summary>
    public void SetWarningIcon(bool state)
    {
        warningIcon.enabled = state;
    }
}
