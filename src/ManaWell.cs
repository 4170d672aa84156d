/*
 * Tracks one mana well in a region, seeded from a ManaDistributionRule: whether it is active, its
 * position, the mana paid on its large and small side, its size state, and whether it shrinks when
 * used. Each of these is a StatisticSimple built from the rule, which ResetManaWell returns to its
 * base value. CollectMana returns the amount for the current state and may then shrink the well
 * from Large to Small to Off; UpgradeManaWell grows it the other way.
 */
using System;
using GolemArcana;

[Serializable]
public class ManaWell
{
	public enum ManaWellState
	{
		ManaWellState_Off = 0,
		ManaWellState_Small = 1,
		ManaWellState_Large = 2
	};

	//MUST BE SIMPLE CLASSES
	public Region parentRegion;
	public StatisticSimple<ManaWellType> wellType;
	public StatisticSimple<bool> isActive;
	public StatisticSimple<GridPoint> position;
	public StatisticSimple<int> largeSideMana;
	public StatisticSimple<int> smallSideMana;
	public StatisticSimple<ManaWellState> manaState;
	public StatisticSimple<bool> wellDegrades;
	public StatisticSimple<bool> visibleAtStart;

	ManaDistributionRule manaRule = new ManaDistributionRule();

	public ManaWell(ManaDistributionRule manaRule, Region parentRegion)
	{
		this.manaRule = manaRule;
		this.parentRegion = parentRegion;
		this.isActive = new StatisticSimple<bool>(manaRule.isActive);
		this.position = new StatisticSimple<GridPoint>(manaRule.position);
		this.largeSideMana = new StatisticSimple<int>(manaRule.largeSideMana);
		this.smallSideMana = new StatisticSimple<int>(manaRule.smallSideMana);
		this.manaState = new StatisticSimple<ManaWellState>(manaRule.manaState);
		this.wellDegrades = new StatisticSimple<bool>(manaRule.wellDegrades);
		this.visibleAtStart = new StatisticSimple<bool>(manaRule.visibleAtStart);
	}

	public ManaDistributionRule ManaRule { get { return manaRule; } }

	public string Name { get { return manaRule.name; } }

	/// <summary>
	/// An inactive well reports Off but keeps its stored state, so reactivating it restores the
	/// earlier size.
	/// </summary>
	public ManaWellState CurrentState
	{
		get
		{
			if (isActive.Current == false)
			{
				return ManaWellState.ManaWellState_Off;
			}
			return manaState.Current;
		}
	}

	/// <summary>
	/// For example, an active well in Large with largeSideMana 3 yields 3, in Small it yields
	/// smallSideMana, and in Off or when inactive it yields 0.
	/// </summary>
	public int CurrentMana
	{
		get
		{
			if (isActive.Current == false)
			{
				return 0;
			}

			int mana = 0;
			switch (manaState.Current)
			{
				case ManaWellState.ManaWellState_Large:
					mana = largeSideMana.Current;
					break;
				case ManaWellState.ManaWellState_Small:
					mana = smallSideMana.Current;
					break;
			}

			return mana;
		}
	}

	/// <summary>
	/// The amount is read before the well degrades, so collecting from a Large well returns the
	/// large-side mana and then leaves it at Small.
	/// </summary>
	public int CollectMana(GolemClass golemClass, bool dontDepleteWell)
	{
		int mana = CurrentMana;
		mana *= 1;

		if (!dontDepleteWell)
		{
			DegradeManaWell();
		}

		return mana;
	}

	/// <summary>
	/// Steps down one size per call only when wellDegrades is set or force is true; Off stays Off.
	/// </summary>
	public void DegradeManaWell(bool force=false)
	{
		if (!wellDegrades.Current && !force)
		{
			return;
		}

		switch (manaState.Current)
		{
			case ManaWellState.ManaWellState_Large:
				manaState.Current = ManaWellState.ManaWellState_Small;
				break;
			case ManaWellState.ManaWellState_Small:
				manaState.Current = ManaWellState.ManaWellState_Off;
				break;
		}
	}

	/// <summary>
	/// Steps up one size regardless of wellDegrades or isActive; Large stays Large.
	/// </summary>
	public void UpgradeManaWell()
	{
		switch (manaState.Current)
		{
			case ManaWellState.ManaWellState_Off:
				manaState.Current = ManaWellState.ManaWellState_Small;
				break;
			case ManaWellState.ManaWellState_Small:
				manaState.Current = ManaWellState.ManaWellState_Large;
				break;
		}
	}

	public void ResetManaWell()
	{
		isActive.ResetToBase();
		position.ResetToBase();
		largeSideMana.ResetToBase();
		smallSideMana.ResetToBase();
		manaState.ResetToBase();
		wellDegrades.ResetToBase();
		visibleAtStart.ResetToBase();
	}

	/// <summary>
	/// Sets the size directly, with no stepping.
	/// </summary>
	public void SetState(ManaWellState state)
	{
		this.manaState.Current = state;
	}
}
