using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

/// <summary>
/// The banner designer of the army builder: lists of presets, frames, patterns, colours and sigils
/// from the banner data, a preview of the banner being made, and the army's point value. Save hands
/// the chosen banner back; close drops it.
/// </summary>
public class BannerCreatorModuleV7 : UIModule
{
	// Slots of the banner data, as the army makeup stores it.
	private const int FRAME = 0;
	private const int PATTERN = 1;
	private const int COLOR = 2;
	private const int SIGIL = 3;
	private const int BANNER_DATA_LENGTH = 6;

	/// <summary>
	/// Armies over this many points are shown in red, as in the army builder.
	/// </summary>
	private const int MAX_ARMY_POINTS = 3000;

	private static string prefabName = "UIPrefabs/BannerCreatorModuleV7";

	[SerializeField] private UILabel armyNameLabel;
	[SerializeField] private UILabel armyPointsLabel;
	[SerializeField] private BannerWidgetAnchorV7 bannerAnchor;

	[SerializeField] private UIGrid presetGrid;
	[SerializeField] private UIGrid frameGrid;
	[SerializeField] private UIGrid patternGrid;
	[SerializeField] private UIGrid colorGrid;
	[SerializeField] private UIGrid sigilGrid;

	[SerializeField] private GameObject presetItemPrefab;
	[SerializeField] private GameObject partItemPrefab;
	[SerializeField] private GameObject colorItemPrefab;

	private ComponentPool<BannerCreatorPresetListWidgetV7> presetItems;
	private ComponentPool<BannerCreatorPartListWidgetV7> frameItems;
	private ComponentPool<BannerCreatorPartListWidgetV7> patternItems;
	private ComponentPool<BannerCreatorColorListWidgetV7> colorItems;
	private ComponentPool<BannerCreatorPartListWidgetV7> sigilItems;

	private int[] bannerData;
	private Faction faction;
	private Action closedCallback;
	private Action<int[]> savedCallback;

	public static BannerCreatorModuleV7 CreateMe()
	{
		return GetModuleByType<BannerCreatorModuleV7>(prefabName);
	}

	/// <summary>
	/// Opens the designer on the army's banner (all -1 when it has none yet) and fills the lists.
	/// </summary>
	public void SetData(string armyName, int[] currentBannerData, Faction faction, Action closedCallback, Action<int[]> savedCallback)
	{
		this.faction = faction;
		this.closedCallback = closedCallback;
		this.savedCallback = savedCallback;

		bannerData = new int[BANNER_DATA_LENGTH];
		for (int i = 0; i < BANNER_DATA_LENGTH; i++)
		{
			bannerData[i] = (currentBannerData != null && i < currentBannerData.Length) ? currentBannerData[i] : -1;
		}

		armyNameLabel.text = armyName;

		if (presetItems == null)
		{
			presetItems = new ComponentPool<BannerCreatorPresetListWidgetV7>(presetItemPrefab);
			frameItems = new ComponentPool<BannerCreatorPartListWidgetV7>(partItemPrefab);
			patternItems = new ComponentPool<BannerCreatorPartListWidgetV7>(partItemPrefab);
			colorItems = new ComponentPool<BannerCreatorColorListWidgetV7>(colorItemPrefab);
			sigilItems = new ComponentPool<BannerCreatorPartListWidgetV7>(partItemPrefab);
		}
		PoolItems();

		foreach (KeyValuePair<int, Hashtable> preset in Sorted(BannerUtils.presetJSONData))
		{
			BannerCreatorPresetListWidgetV7 item = TakeItem(presetItems, presetGrid);
			item.SetData(this, preset.Key, ReadIndex(preset.Value, "Shape"), ReadIndex(preset.Value, "Pattern"),
				ReadIndex(preset.Value, "Color"), ReadIndex(preset.Value, "Sigil"), (string)preset.Value["Name"]);
		}
		foreach (KeyValuePair<int, Hashtable> frame in Sorted(BannerUtils.frameJSONData))
		{
			TakeItem(frameItems, frameGrid).SetData(this, BannerPart.BannerPart_Frame, frame.Key);
		}
		// The first pattern choice is "no pattern" (-1), whether or not the data lists it.
		if (!BannerUtils.patternJSONData.ContainsKey(-1))
		{
			TakeItem(patternItems, patternGrid).SetData(this, BannerPart.BannerPart_Pattern, -1);
		}
		foreach (KeyValuePair<int, Hashtable> pattern in Sorted(BannerUtils.patternJSONData))
		{
			TakeItem(patternItems, patternGrid).SetData(this, BannerPart.BannerPart_Pattern, pattern.Key);
		}
		foreach (KeyValuePair<int, Hashtable> color in Sorted(BannerUtils.colorJSONData))
		{
			Hashtable data = color.Value;
			Color swatch = new Color((int)(double)data["Red"] / 255.0f, (int)(double)data["Green"] / 255.0f, (int)(double)data["Blue"] / 255.0f, 1.0f);
			TakeItem(colorItems, colorGrid).SetData(this, swatch, color.Key, (string)data["Name"]);
		}
		foreach (KeyValuePair<int, Hashtable> sigil in Sorted(BannerUtils.sigilJSONData))
		{
			TakeItem(sigilItems, sigilGrid).SetData(this, BannerPart.BannerPart_Sigil, sigil.Key);
		}

		presetGrid.repositionNow = true;
		frameGrid.repositionNow = true;
		patternGrid.repositionNow = true;
		colorGrid.repositionNow = true;
		sigilGrid.repositionNow = true;

		HighlightCurrent();
		UpdatePreview();
	}

	/// <summary>
	/// Shows the point value of the army the banner is for.
	/// </summary>
	public void HandleArmyPointValue(List<Golem> golems, List<AncientOne> ancients)
	{
		int armyBP = 0;
		for (int i = 0; i < golems.Count; i++)
		{
			Golem golem = golems[i];
			armyBP += golem.TotalBuildPoints;
			for (int k = 0; k < golem.KnightCount; k++)
			{
				armyBP += golem.GetKnight(k).TotalBuildPoints;
			}
			if (golem.CarriedRelic != null)
			{
				armyBP += golem.CarriedRelic.TotalBuildPoints;
			}
		}
		for (int j = 0; j < ancients.Count; j++)
		{
			armyBP += ancients[j].TotalBuildPoints;
		}

		armyPointsLabel.text = armyBP.ToString();
		armyPointsLabel.color = armyBP > MAX_ARMY_POINTS ? Constants.RED_COLOR : Constants.WHITE_COLOR;
	}

	#region List items
	/// <summary>
	/// A preset sets the frame, pattern, colour and sigil at once.
	/// </summary>
	public void OnPresetItemClicked(BannerCreatorPresetListWidgetV7 item)
	{
		bannerData[FRAME] = item.frameIndex;
		bannerData[PATTERN] = item.patternIndex;
		bannerData[COLOR] = item.colorIndex;
		bannerData[SIGIL] = item.sigilIndex;
		HighlightCurrent();
		for (int i = 0; i < presetItems.active.Count; i++)
		{
			if (presetItems.active[i] != item)
			{
				presetItems.active[i].Deselect();
			}
		}
		UpdatePreview();
	}

	public void OnFrameItemClicked(BannerCreatorPartListWidgetV7 item)
	{
		bannerData[FRAME] = item.itemIndex;
		DeselectOthers(frameItems, item);
		UpdatePreview();
	}

	public void OnPatternItemClicked(BannerCreatorPartListWidgetV7 item)
	{
		bannerData[PATTERN] = item.itemIndex;
		DeselectOthers(patternItems, item);
		UpdatePreview();
	}

	public void OnSigilItemClicked(BannerCreatorPartListWidgetV7 item)
	{
		bannerData[SIGIL] = item.itemIndex;
		DeselectOthers(sigilItems, item);
		UpdatePreview();
	}

	/// <summary>
	/// The colour also tints the frame choices and the presets, so they show as they would look.
	/// </summary>
	public void OnColorItemClicked(BannerCreatorColorListWidgetV7 item)
	{
		bannerData[COLOR] = item.itemIndex;
		for (int i = 0; i < colorItems.active.Count; i++)
		{
			if (colorItems.active[i] != item)
			{
				colorItems.active[i].Deselect();
			}
		}
		for (int i = 0; i < frameItems.active.Count; i++)
		{
			frameItems.active[i].SetColor(item.chosenColor);
		}
		for (int i = 0; i < presetItems.active.Count; i++)
		{
			presetItems.active[i].SetColor(item.chosenColor);
		}
		UpdatePreview();
	}
	#endregion

	#region Buttons
	public void SaveClicked()
	{
		if (savedCallback != null)
		{
			savedCallback((int[])bannerData.Clone());
		}
	}

	public void CloseClicked()
	{
		if (closedCallback != null)
		{
			closedCallback();
		}
	}
	#endregion

	protected override void OnPooled()
	{
		PoolItems();
		closedCallback = null;
		savedCallback = null;
		base.OnPooled();
	}

	private void UpdatePreview()
	{
		if (!bannerAnchor.ObjectCreated)
		{
			bannerAnchor.CreateObject();
		}
		bannerAnchor.Widget.SetData(bannerData[FRAME], bannerData[PATTERN], bannerData[COLOR], bannerData[SIGIL], faction, -1);
	}

	/// <summary>
	/// Highlights the frame, pattern, colour and sigil that the banner holds, and no other.
	/// </summary>
	private void HighlightCurrent()
	{
		HighlightPart(frameItems, bannerData[FRAME]);
		HighlightPart(patternItems, bannerData[PATTERN]);
		HighlightPart(sigilItems, bannerData[SIGIL]);
		for (int i = 0; i < colorItems.active.Count; i++)
		{
			colorItems.active[i].Deselect();
		}
		for (int i = 0; i < colorItems.active.Count; i++)
		{
			if (colorItems.active[i].itemIndex == bannerData[COLOR])
			{
				colorItems.active[i].Select();
			}
		}
	}

	/// <summary>
	/// Select tells this module, which deselects the rest of the list.
	/// </summary>
	private void HighlightPart(ComponentPool<BannerCreatorPartListWidgetV7> items, int index)
	{
		for (int i = 0; i < items.active.Count; i++)
		{
			if (items.active[i].itemIndex == index)
			{
				items.active[i].Select();
				return;
			}
		}
		DeselectOthers(items, null);
	}

	private static void DeselectOthers(ComponentPool<BannerCreatorPartListWidgetV7> items, BannerCreatorPartListWidgetV7 selected)
	{
		for (int i = 0; i < items.active.Count; i++)
		{
			if (items.active[i] != selected)
			{
				items.active[i].Deselect();
			}
		}
	}

	private T TakeItem<T>(ComponentPool<T> pool, UIGrid grid) where T : UIModuleWidget
	{
		T item = pool.GetOrCreateComponent();
		item.ParentUIModule = this;
		item.transform.parent = grid.transform;
		item.transform.localPosition = Vector3.zero;
		item.transform.localScale = Vector3.one;
		return item;
	}

	private void PoolItems()
	{
		if (presetItems == null)
		{
			return;
		}
		presetItems.PoolAllActive();
		frameItems.PoolAllActive();
		patternItems.PoolAllActive();
		colorItems.PoolAllActive();
		sigilItems.PoolAllActive();
	}

	private static List<KeyValuePair<int, Hashtable>> Sorted(Dictionary<int, Hashtable> data)
	{
		List<KeyValuePair<int, Hashtable>> list = new List<KeyValuePair<int, Hashtable>>(data);
		list.Sort((a, b) => a.Key.CompareTo(b.Key));
		return list;
	}

	/// <summary>
	/// A preset's part index; -1 (none) when the preset leaves it out.
	/// </summary>
	private static int ReadIndex(Hashtable preset, string key)
	{
		object value = preset[key];
		return value != null ? (int)(double)value : -1;
	}
}
