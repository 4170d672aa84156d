/*
 * Drives one row of an army list, showing a golem entry (silhouette, class, first knight portrait,
 * relic and summed AP), an Ancient One entry, or a placeholder for a missing one. A SetData or
 * SetMissing method stores the entry and resets the visuals. LateUpdate then redraws from the
 * stored golem or ancient every frame, and returns early when both are null. Knight ownership is
 * checked lazily, once per assignment, against playerInventory; UpdateValidStatus clears the flag
 * so the next LateUpdate checks again. Rows are reused, so each setter re-enables or hides the
 * elements the other setters may have changed.
 */
using UnityEngine;
using System.Collections.Generic;
using GolemArcana;

public class ArmySelectionArmyItemWidgetV7 : MonoBehaviour 
{
	[SerializeField] private UIDragScrollView dragView = null;
	[SerializeField] private UILabel nameLabel = null;
	[SerializeField] private GameObject golemSection = null;
	[SerializeField] private GolemSilhouetteWidgetAnchorV7 g_silhouetteAnchor = null;
	[SerializeField] private UISprite g_golemMissing = null;
	[SerializeField] private UISprite g_golemMissing_X = null;
	[SerializeField] private UILabel g_classLabel = null;
	[SerializeField] private KnightPortraitWidgetAnchorV7 g_knightPortraitAnchor = null;
	[SerializeField] private UISprite g_knightMissing = null;
	[SerializeField] private UISprite g_knightMissing_X = null;
	[SerializeField] private UISprite g_relic = null;
	[SerializeField] private UISprite g_relicMissing = null;
	[SerializeField] private UISprite g_relicMissing_X = null;
	[SerializeField] private UILabel g_totalLabel = null;
	[SerializeField] private UILabel g_golemAPLabel = null;
	[SerializeField] private UILabel g_knightAPLabel = null;
	[SerializeField] private UILabel g_relicAPLabel = null;
	[SerializeField] private UILabel g_totalAPLabel = null;
	[SerializeField] private GameObject ancientSection = null;
	[SerializeField] private UISprite a_ancient = null;
	[SerializeField] private UISprite a_ancientMissing = null;
	[SerializeField] private UISprite a_ancientMissing_X = null;
	[SerializeField] private UILabel a_classLabel = null;
	[SerializeField] private AncientOnePortraitWidgetAnchorV7 a_ancientPortraitAnchor = null;
	[SerializeField] private UILabel a_totalAPLabel = null;
	[SerializeField] private UISprite warningIcon = null;
	
	private ArmySelectionArmyModuleV7 parentModule		= null;
    private Golem golem									= null;
	private AncientOne ancient							= null;
	/// <summary>
	/// When true, CheckKnightPurchaseStatus skips the inventory lookup and the entry stays valid.
	/// </summary>
	private bool wasQRImported; 
	/// <summary>
	/// Cleared by both SetData overloads and by UpdateValidStatus; LateUpdate runs the purchase
	/// check only while this is false, so the check happens once per reset.
	/// </summary>
	public bool knightStatusChecked; 
	public bool knightsAreValid;
	/// <summary>
	/// Maps figure numbers to ownership and must be assigned before LateUpdate checks a
	/// non-imported entry.
	/// </summary>
	public Dictionary<string, bool> playerInventory;
	
	public UIDragScrollView DragView
	{
		get { return this.dragView; }
	}
	
    public void SetData(ArmySelectionArmyModuleV7 parentModule, Golem golem, bool wasQRImported) 
	{		
		this.wasQRImported = wasQRImported;
		this.parentModule = parentModule;
        this.golem = golem;
		this.ancient = null;
		// The entry is assumed valid until the next check, and the warning icon is hidden at the
		// end to match.
		knightsAreValid = true;
		this.SetIsGolemMissing(false);
		this.SetIsKnightMissing(false);
		this.SetIsRelicMissing(false);
		
		// Re-enables elements that SetMissingGolemData may have disabled on this reused row.
		this.g_classLabel.enabled = true;
		this.g_golemAPLabel.enabled = true;
		this.g_knightAPLabel.enabled = true;
		this.g_relic.enabled = true;
		this.g_relicAPLabel.enabled = true;
		this.g_totalLabel.enabled = true;
		this.g_totalAPLabel.enabled = true;
	
		this.g_totalLabel.text = Localize.Strings.T("TOTAL");
		
		// Golem silhouette
        if (!this.g_silhouetteAnchor.ObjectCreated)
        {
            this.g_silhouetteAnchor.CreateObject();
        }
        this.g_silhouetteAnchor.Widget.SetData(golem);
		this.g_silhouetteAnchor.gameObject.SetActive(true);
		
		// Knight portrait
		if (!this.g_knightPortraitAnchor.ObjectCreated)
		{
			this.g_knightPortraitAnchor.CreateObject();
		}
		// The portrait is hidden on purpose: HandleG_Knight fills it only while it is inactive, so
		// the next LateUpdate shows this golem's first knight.
		this.g_knightPortraitAnchor.gameObject.SetActive(false);

		knightStatusChecked = false;
		this.warningIcon.enabled = false;
    }
	
	public void SetData(ArmySelectionArmyModuleV7 parentModule, AncientOne ancient, bool wasQRImported) 
	{		
		this.wasQRImported = wasQRImported;
		this.parentModule = parentModule;
        this.golem = null;
		this.ancient = ancient;
		knightsAreValid = true;
		this.SetIsAncientMissing(false);
		
		// Re-enables elements that SetMissingAncientData may have hidden on a reused row.
		this.a_ancient.enabled = true;
		this.a_classLabel.enabled = true;
		this.a_totalAPLabel.enabled = true;
	
		this.a_classLabel.text = Localize.Strings.T("AO");
		
		// Ancient portrait
        if (!this.a_ancientPortraitAnchor.ObjectCreated)
        {
            this.a_ancientPortraitAnchor.CreateObject();
        }
        this.a_ancientPortraitAnchor.Widget.SetData(ancient);
		this.a_ancientPortraitAnchor.gameObject.SetActive(true);

		// Unlike the golem overload, this leaves the warning icon alone until the check in
		// LateUpdate sets it.
		knightStatusChecked = false;
    }

    /// <summary>
    /// Both golem and ancient must end up null for LateUpdate to leave this static view untouched;
    /// both are cleared here, since rows can be reused.
    /// </summary>
    public void SetMissingGolemData(ArmySelectionArmyModuleV7 parentModule) 
	{		
		this.parentModule = parentModule;
        this.golem = null;
		this.ancient = null;
		this.SetIsGolemMissing(true);
		this.SetIsKnightMissing(false);
		this.SetIsRelicMissing(false);
		
		this.nameLabel.text = Localize.Strings.T("MISSING GOLEM");
		this.golemSection.SetActive(true);
		this.ancientSection.SetActive(false);
		this.g_silhouetteAnchor.gameObject.SetActive(false);
		this.g_knightPortraitAnchor.gameObject.SetActive(false);
		this.g_classLabel.enabled = false;
		this.g_golemAPLabel.enabled = false;
		this.g_knightAPLabel.enabled = false;
		this.g_relic.enabled = false;
		this.g_relicAPLabel.enabled = false;
		this.g_totalLabel.enabled = false;
		this.g_totalAPLabel.enabled = false;
    }
	
	public void SetMissingAncientData(ArmySelectionArmyModuleV7 parentModule) 
	{		
		this.parentModule = parentModule;
		this.golem = null;
		this.ancient = null;
		this.SetIsAncientMissing(true);
		
		this.nameLabel.text = Localize.Strings.T("MISSING ANCIENT ONE");
		this.golemSection.SetActive(false);
		this.ancientSection.SetActive(true);
		this.a_ancientPortraitAnchor.gameObject.SetActive(false);
		this.a_ancient.enabled = false;
		this.a_classLabel.enabled = false;
		this.a_totalAPLabel.enabled = false;
    }
	
	/// <summary>
	/// Call after playerInventory changes so that the next LateUpdate runs the ownership check
	/// again.
	/// </summary>
	public void UpdateValidStatus()
	{
		knightStatusChecked = false;
	}
	
	/// <summary>
	/// A figure marks the entry invalid only when playerInventory lists it with false; figure
	/// numbers that are not listed count as owned. For example, knights A and B with {A: true, B:
	/// false} make the entry invalid and show the warning, while {A: true} alone keeps it valid.
	/// The loop does not stop early, and one unowned figure is enough.
	/// </summary>
	private void CheckKnightPurchaseStatus()
	{
		knightsAreValid = true;
		if(wasQRImported == false)
		{
			if(golem != null)
			{
				foreach(Knight k in golem.knights)
				{
					string figNum = k.FigureNumber;
					if(playerInventory.ContainsKey(figNum) && playerInventory[figNum] == false)
					{
						knightsAreValid = false;
					}
				}
			}
			if(ancient != null)
			{
				string figNum = ancient.FigureNumber;
				if(playerInventory.ContainsKey(figNum) && playerInventory[figNum] == false)
				{
					knightsAreValid = false;
				}
			}
		}
		
		if(knightsAreValid == true)
		{
			this.warningIcon.enabled = false;
		}
		else
		{
			this.warningIcon.enabled = true;
		}
		knightStatusChecked = true;
	}
	
	/// <summary>
	/// The golem branch takes precedence, and the sections are toggled every frame so a reused row
	/// always shows the matching one.
	/// </summary>
	private void LateUpdate()
	{
		if(golem == null && ancient == null)
		{
			return;
		}
		
		if(golem != null)
		{
			this.golemSection.SetActive(true);
			this.ancientSection.SetActive(false);
			this.HandleG_Name();
			
			// Sums the golem, knight and relic AP; for example, golem 10, knights 4 and 3, and
			// relic 2 give a total of 19.
			int totalAP = 0;
			totalAP += this.HandleG_Golem();
			this.HandleG_Class();
			totalAP += this.HandleG_Knight();
			totalAP += this.HandleG_Relic();
			this.HandleG_Total(totalAP);
			
			// A golem with no knights is never checked; SetData hides the warning for a new
			// entry.
			if(knightStatusChecked == false && golem.KnightCount > 0)
			{
				this.CheckKnightPurchaseStatus();
			}
		}
		else if(ancient != null)
		{
			this.golemSection.SetActive(false);
			this.ancientSection.SetActive(true);
			this.HandleA_Name();
			
			int totalAP = 0;
			totalAP += this.HandleA_Ancient();
			this.HandleA_Total(totalAP);
			
			if(knightStatusChecked == false && ancient != null)
			{
				this.CheckKnightPurchaseStatus();
			}
		}
	}
	
	private void HandleG_Name()
	{
		// The name is upper-cased first so the literal match works, and any name containing the
		// longer Valkali form is shortened to the bare name.
		string toSet = this.golem.NameLocalize.ToUpperInvariant();
		if(toSet.Contains("VALKALI ("))
		{
			toSet = "VALKALI";
		}
		this.nameLabel.text = toSet;
	}
	
	private int HandleG_Golem()
	{
		this.g_golemAPLabel.text = this.golem.TotalBuildPoints.ToString();
		return this.golem.TotalBuildPoints;
	}
	
	private void HandleG_Class()
	{
		// Classes without a case here leave the label empty.
		switch(this.golem.golemClass)
		{
		case GolemClass.GolemClass_Warsprite:
			this.g_classLabel.text = Localize.Strings.T("WARSPRITE");
			break; 
		case GolemClass.GolemClass_Ogre:
			this.g_classLabel.text = Localize.Strings.T("OGRE");
			break;
		case GolemClass.GolemClass_Titan:
			this.g_classLabel.text = Localize.Strings.T("TITAN");
			break;
		case GolemClass.GolemClass_Colossus:
			this.g_classLabel.text = Localize.Strings.T("COLOSSUS");
			break;
		default:
			this.g_classLabel.text = string.Empty;
			break;
		}
	}
	
	private int HandleG_Knight()
	{
		if(this.golem.KnightCount > 0)
		{
			// Portrait data is set only when the portrait becomes active, using knight 0; SetData
			// deactivates it so that each new golem refreshes it.
			if(!this.g_knightPortraitAnchor.gameObject.activeSelf)
			{
				this.g_knightPortraitAnchor.Widget.SetData(this.golem.GetKnight(0));
				this.g_knightPortraitAnchor.gameObject.SetActive(true);
			}
			this.g_knightAPLabel.enabled = true;
			
			int totalKnightAP = 0;
			// The AP of every knight is summed, not just the one pictured.
			for(int i = 0; i < this.golem.KnightCount; i++)
			{
				totalKnightAP += this.golem.GetKnight(i).TotalBuildPoints;
			}
			this.g_knightAPLabel.text = totalKnightAP.ToString();
			return totalKnightAP;
		}
		
		this.g_knightPortraitAnchor.gameObject.SetActive(false);
		this.g_knightAPLabel.enabled = false;
		return 0;
	}
	
	private int HandleG_Relic()
	{
		// Without a relic, the icon and AP label are hidden and nothing is added to the total.
		if(this.golem.CarriedRelic != null)
		{
			this.g_relic.enabled = true;
			this.g_relicAPLabel.enabled = true;
			this.g_relicAPLabel.text = this.golem.CarriedRelic.TotalBuildPoints.ToString();
			return this.golem.CarriedRelic.TotalBuildPoints;
		}

		this.g_relic.enabled = false;
		this.g_relicAPLabel.enabled = false;
		return 0;
	}
	
	private void HandleG_Total(int total)
	{
		this.g_totalAPLabel.text = total.ToString();
	}
	
	private void HandleA_Name()
	{
		// The lookup key is built from the figure number, so figure 12 gives "ancient_12_desc";
		// the uiRep name and the figure number are passed as extra arguments.
		string name = Localize.ContentStrings.T(string.Format("ancient_{0}_desc", this.ancient.FigureNumber), this.ancient.uiRep.name, this.ancient.FigureNumber);
		this.nameLabel.text = name.ToUpperInvariant();
	}
	
	private int HandleA_Ancient()
	{
		// The ancient's AP is the whole total for this row, since there are no knights or relic to
		// add.
		return this.ancient.TotalBuildPoints;
	}
	
	private void HandleA_Total(int total)
	{
		this.a_totalAPLabel.text = total.ToString();
	}
	
	/// <summary>
	/// Each missing marker is a pair of sprites that are toggled together.
	/// </summary>
	public void SetIsGolemMissing(bool missing)
	{
		this.g_golemMissing.enabled = missing;
		this.g_golemMissing_X.enabled = missing;
	}
	public void SetIsKnightMissing(bool missing)
	{
		this.g_knightMissing.enabled = missing;
		this.g_knightMissing_X.enabled = missing;
	}
	public void SetIsRelicMissing(bool missing)
	{
		this.g_relicMissing.enabled = missing;
		this.g_relicMissing_X.enabled = missing;
	}
	public void SetIsAncientMissing(bool missing)
	{
		this.a_ancientMissing.enabled = missing;
		this.a_ancientMissing_X.enabled = missing;
	}
}
