/*
 * Builds a detailed breakdown panel for one use of a golem ability against its targets. SetData
 * stores the golem using the ability, the ability, the targeting result and a charging flag, then
 * SetTarget fills every section for one chosen target. SetTarget reads two histories per target,
 * numeric values keyed by name and multi-line text traces. It turns the numbers into summary rows
 * and parses the text into step-by-step rows for accuracy, dodge, cover, damage and armor. Each
 * row goes into a pre-placed anchor whose widget is created on first use and reused afterwards,
 * and rows past an anchor array's end are skipped. HandleMessage cycles the shown target on the
 * info button and pools the module on cancel, confirm, or info with a single target.
 */
using UnityEngine;
using System;
using Localize;
using GolemArcana;

/// <summary>
/// Module for rollover/select deeper dive info on the character
/// </summary>
public class GolemAbilityTargetingDeepDiveInfoModuleV6 : UIModule
{
    // This public methods allows creation of the tooltip from any point in the UI system
    // that has access to its parent.
    private static readonly String prefabName = "UIPrefabs/GolemAbilityTargetingDeepDiveInfoModuleV6";
    /// <summary>
    /// Returns whatever GetModuleByType yields for the prefab path; the caller must then call
    /// SetData before any label or anchor holds content.
    /// </summary>
    public static GolemAbilityTargetingDeepDiveInfoModuleV6 CreateMe()
    {
        var toolTipModule = UIModule.GetModuleByType<GolemAbilityTargetingDeepDiveInfoModuleV6>( prefabName );
        return toolTipModule;
    }
    /// <summary>
    /// Title shows the ability's localized name in upper case; totals shows a fixed localized
    /// heading.
    /// </summary>
    [SerializeField]
    private UILabel titleLabel;
    [SerializeField]
    private UILabel totalsLabel;

    /// <summary>
    /// Anchor for the large widget showing the golem using the ability against the current target;
    /// it is re-filled on every SetTarget.
    /// </summary>
    [SerializeField]
    private GolemTargetingInfoWidgetAnchorV6 golemAnchor;

    /// <summary>
    /// Summary rows for hitting, filled in a fixed order (net accuracy, net dodge, net cover, final
    /// accuracy), at most as many as the anchors array holds.
    /// </summary>
    [SerializeField]
    private GameObject topToHitSection;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] topToHitInfoAnchors;

    /// <summary>
    /// Summary rows for damage: net damage, an optional crit multiplier, net armor and final
    /// damage, in that order.
    /// </summary>
    [SerializeField]
    private GameObject topDamageSection;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] topDamageInfoAnchors;

    /// <summary>
    /// Each breakdown section below pairs a heading label with an anchor array; SetTarget fills
    /// anchors from index 0 upward and then clears the ones past the last filled index.
    /// </summary>
    [SerializeField]
    private GameObject damageSection;
    [SerializeField]
    private UILabel damageLabel;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] damageInfoAnchors;

    [SerializeField]
    private GameObject accuracySection;
    [SerializeField]
    private UILabel accuracyLabel;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] accuracyInfoAnchors;

    [SerializeField]
    private GameObject armorSection;
    [SerializeField]
    private UILabel armorLabel;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] armorInfoAnchors;

    [SerializeField]
    private GameObject dodgeSection;
    [SerializeField]
    private UILabel dodgeLabel;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] dodgeInfoAnchors;

    [SerializeField]
    private GameObject coverSection;
    [SerializeField]
    private UILabel coverLabel;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] coverInfoAnchors;

    /// <summary>
    /// Shown only when the targeting result has more than one target; each anchor lists one of the
    /// targets not currently in focus.
    /// </summary>
    [SerializeField]
    private GameObject targetedGolemsSection;
    [SerializeField]
    private GolemTargetingInfoSimpleWidgetAnchorV6[] targetedAnchors;

    /// <summary>
    /// Both close buttons are hidden or shown together by UpdateCloseButtonState.
    /// </summary>
    [SerializeField]
    private GameObject closeButtonObject;
    [SerializeField]
    private GameObject closeButtonObject_X;

    /// <summary>
    /// Kept from SetData so SetTarget and HandleMessage can rebuild the panel for another target
    /// without the caller passing the data again.
    /// </summary>
    private GolemArcana.Golem attacker;
    private GolemArcana.Ability ability;
    private GolemArcana.TargetingInfo targetInfo;
    private bool isCharging;

    /// <summary>
    /// Position in targetInfo.Targets of the target now on display; HandleMessage advances it and
    /// wraps it back to 0.
    /// </summary>
    private int index;

    /// <summary>
    /// Stores the inputs, sets the heading texts and always opens on the first target, so
    /// targetInfo.Targets must hold at least one entry or SetTarget's first read fails.
    /// </summary>
    public void SetData( GolemArcana.Golem attacker, GolemArcana.Ability ability, GolemArcana.TargetingInfo targetInfo, bool isCharging = false )
    {
        this.attacker = attacker;
        this.ability = ability;
        this.targetInfo = targetInfo;
        this.isCharging = isCharging;

        titleLabel.text = ability.NameLocalize.ToUpperInvariant();
        totalsLabel.text = Strings.T( "TOTALS" );

        index = 0;
        SetTarget( index );
    }

    /// <summary>
    /// Redraws the whole panel for targetInfo.Targets[index]; the parameter hides the field of the
    /// same name, so the field is set only by SetData and HandleMessage. Each section follows the
    /// same pattern: keep a counter, fill the anchor at that counter only while it is within the
    /// array, create the widget lazily, then clear the rest.
    /// </summary>
    public void SetTarget( int index )
    {
        GolemArcana.TargetingInfo.TargetInfo target = targetInfo.Targets[ index ];

        // Widgets are created only once per anchor, so switching targets reuses the same widget
        // objects and only rewrites their data.
        if( !golemAnchor.ObjectCreated )
        {
            golemAnchor.CreateObject();
        }
        // The target is cast to Golem; a non-golem target reaches SetData as null.
        golemAnchor.Widget.SetData( attacker, ability, target.target as Golem, isCharging );
        golemAnchor.Widget.SetToResults( targetInfo, target );

        // Other targets are packed into the anchors in list order, skipping the one in focus.
        // Example: with 4 targets, 2 anchors and index 1, the anchors show targets 0 and 2 and
        // target 3 is not listed.
        if( targetInfo.Targets.Count > 1 )
        {
            targetedGolemsSection.SetActive( true );
            int targetCounter = 0;
            for( int i = 0; i < targetInfo.Targets.Count; ++i )
            {
                if( i == index )
                {
                    continue;
                }
                if( targetCounter < targetedAnchors.Length )
                {
                    GolemTargetingInfoSimpleWidgetAnchorV6 targetedAnchor = targetedAnchors[ targetCounter ];
                    if( !targetedAnchor.ObjectCreated )
                    {
                        targetedAnchor.CreateObject();
                    }
                    targetedAnchor.Widget.SetData( targetInfo.Targets[ i ].target as Golem );
                    ++targetCounter;
                }
            }
        }
        else
        {
            targetedGolemsSection.SetActive( false );
        }

        // Get relevant info dictionaries
        GolemArcana.TargetingInfo.ToHitHistory toHitHistory = target.toHitHistory;
        GolemArcana.TargetingInfo.DamageHistory damageHistory = target.damageHistory;


        // To Hit summary
        int accuracyBase = 0;
        if( toHitHistory.historyDouble.ContainsKey( "accuracyBase" ) )
        {
            accuracyBase += ( int )toHitHistory.historyDouble[ "accuracyBase" ];
        }
        int accuracyBonus = 0;
        if( toHitHistory.historyDouble.ContainsKey( "accuracyBonus" ) )
        {
            accuracyBonus += ( int )toHitHistory.historyDouble[ "accuracyBonus" ];
        }
        int contestedRange = 0;
        if( toHitHistory.historyDouble.ContainsKey( "contestedRange" ) )
        {
            contestedRange += ( int )toHitHistory.historyDouble[ "contestedRange" ];
        }
        int dodge = 0;
        if( toHitHistory.historyDouble.ContainsKey( "dodge" ) )
        {
            dodge += ( int )toHitHistory.historyDouble[ "dodge" ];
        }
        int terrainCover = 0;
        if( toHitHistory.historyDouble.ContainsKey( "terrainCover" ) )
        {
            terrainCover += ( int )toHitHistory.historyDouble[ "terrainCover" ];
        }
        int coverBonus = 0;
        if( toHitHistory.historyDouble.ContainsKey( "coverBonus" ) )
        {
            coverBonus += ( int )toHitHistory.historyDouble[ "coverBonus" ];
        }
        // The stored coverModifier is treated as an offset from 1, so a missing key gives a factor
        // of exactly 1 and a stored 0.5 gives 1.5.
        double coverModifier = 1;
        if( toHitHistory.historyDouble.ContainsKey( "coverModifier" ) )
        {
            coverModifier += toHitHistory.historyDouble[ "coverModifier" ];
        }
        int interveningCover = 0;
        if( toHitHistory.historyDouble.ContainsKey( "interveningCover" ) )
        {
            interveningCover += ( int )toHitHistory.historyDouble[ "interveningCover" ];
        }
        int shadowCover = 0;
        if( toHitHistory.historyDouble.ContainsKey( "shadowCover" ) )
        {
            shadowCover += ( int )toHitHistory.historyDouble[ "shadowCover" ];
        }
        int occupationCover = 0;
        if( toHitHistory.historyDouble.ContainsKey( "occupationCover" ) )
        {
            occupationCover += ( int )toHitHistory.historyDouble[ "occupationCover" ];
        }
        // The final to-hit figure comes straight from the history and is not recomputed from the
        // parts above.
        int totalToHit = 0;
        if( toHitHistory.historyDouble.ContainsKey( "total" ) )
        {
            totalToHit += ( int )toHitHistory.historyDouble[ "total" ];
        }

        int topToHitCounter = 0;
        // Net Accuracy
        if( topToHitCounter < topToHitInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = topToHitInfoAnchors[ topToHitCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            // Net accuracy is the accuracy bonus minus the contested range, shifted by
            // Rules.BASE_TO_HIT; for example a bonus of 3 and a contested range of 1 show 2 +
            // BASE_TO_HIT.
            anchor.Widget.SetData( Strings.T( "Net Accuracy" ), ( ( accuracyBonus - contestedRange ) + Rules.BASE_TO_HIT ).ToString(), false );
            ++topToHitCounter;
        }
        // Net Dodge
        if( topToHitCounter < topToHitInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = topToHitInfoAnchors[ topToHitCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            // Dodge and cover count against the hit, so their values are negated before
            // PositiveNegativeNumber formats them.
            anchor.Widget.SetData( Strings.T( "Net Dodge" ), Utilities.PositiveNegativeNumber( -dodge ), false );
            ++topToHitCounter;
        }
        // Net Cover
        int netCover = 0;
        // Terrain cover and cover bonus are scaled together by the modifier and truncated toward
        // zero, then the other cover kinds are added unscaled. Example: terrain 2, bonus 1, stored
        // modifier 0.5 gives (2 + 1) * 1.5 = 4.5, cast to 4; adding intervening 1 and shadow 1
        // makes 6, shown here as a negative and in the cover section as 6.
        netCover += terrainCover;
        netCover += coverBonus;
        netCover = ( int )( netCover * coverModifier );
        netCover += interveningCover;
        netCover += shadowCover;
        netCover += occupationCover;
        if( topToHitCounter < topToHitInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = topToHitInfoAnchors[ topToHitCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData( Strings.T( "Net Cover" ), Utilities.PositiveNegativeNumber( -netCover ), false );
            ++topToHitCounter;
        }
        // Final To Hit
        if( topToHitCounter < topToHitInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = topToHitInfoAnchors[ topToHitCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData( Strings.T( "Final Accuracy" ), totalToHit.ToString(), true );
            ++topToHitCounter;
        }

        // To Hit
        accuracyLabel.text = Strings.T( "ACCURACY" );
        // Add accuracyBonus string
        int accuracyCounter = 0;
        if( toHitHistory.historyString.ContainsKey( "accuracyBonus" ) )
        {
            string CalculationsOne = toHitHistory.historyString[ "accuracyBonus" ];
            string[] accuracyBonusStringArray = CalculationsOne.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            // Base Accuracy
            if( accuracyCounter < accuracyInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = accuracyInfoAnchors[ accuracyCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                string[] split = accuracyBonusStringArray[ 1 ].Split( new char[] { ':' } );
                // The base value must parse as an integer, and it is shown shifted by BASE_TO_HIT
                // so it lines up with the net accuracy row.
                int baseAccuracy = int.Parse( split[ 1 ].Trim() );
                anchor.Widget.SetData( Strings.T( "Base Accuracy" ), ( baseAccuracy + Rules.BASE_TO_HIT ).ToString(), false );
                ++accuracyCounter;
            }
            // Contested Range
            if( contestedRange != 0 )
            {
                if( accuracyCounter < accuracyInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = accuracyInfoAnchors[ accuracyCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    anchor.Widget.SetData( Strings.T( "Contested Range" ), Utilities.PositiveNegativeNumber( -contestedRange ), false );
                    ++accuracyCounter;
                }
            }
            // Other History Here
            for( int i = 2; i < accuracyBonusStringArray.Length - 1; ++i )
            {
                string step = accuracyBonusStringArray[ i ];
                if( accuracyCounter < accuracyInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = accuracyInfoAnchors[ accuracyCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    // A step has either one colon, where the text after it is used, or two, where
                    // the text after the second colon is used. That text is split on spaces: the
                    // first token is the operation turned into a sign by DeepDiveHelpers and the
                    // second is the amount. The row's label is the text before the first colon.
                    string[] split = step.Split( ':' );
                    string[] contents;
                    if( split.Length == 2 )
                    {
                        contents = split[ 1 ].Trim().Split( ' ' );
                    }
                    else
                    {
                        contents = split[ 2 ].Trim().Split( ' ' );
                    }
                    string stepSign = DeepDiveHelpers.GetSignFromOperation( contents[ 0 ] );
                    anchor.Widget.SetData( split[ 0 ], stepSign + contents[ 1 ], false );
                    ++accuracyCounter;
                }
            }

            // Net Accuracy
            string endString = accuracyBonusStringArray[ accuracyBonusStringArray.Length - 1 ];
            if( accuracyCounter < accuracyInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = accuracyInfoAnchors[ accuracyCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                string[] split = endString.Split( ':' );
                int finalAccuracyBonus = int.Parse( split[ 1 ].Trim() );
                anchor.Widget.SetData( Strings.T( "Net Accuracy" ), ( ( finalAccuracyBonus - contestedRange ) + Rules.BASE_TO_HIT ).ToString(), true );
                ++accuracyCounter;
            }
        }

        // Runs even when the accuracy trace is missing, so rows left from a previous target do not
        // linger.
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors( accuracyInfoAnchors, accuracyCounter );

        // Dodge
        dodgeLabel.text = Strings.T( "DODGE" );
        // Add contents to dodgeCounter
        int dodgeCounter = 0;
        // Dodge uses the same trace layout as accuracy, but base and net values are shown as their
        // raw text after the colon, with no parsing or BASE_TO_HIT shift.
        if( toHitHistory.historyString.ContainsKey( "dodge" ) )
        {
            string dodgeString = toHitHistory.historyString[ "dodge" ];
            string[] dodgeStringArray = dodgeString.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            // False base dodge line
            if( dodgeCounter < dodgeInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = dodgeInfoAnchors[ dodgeCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                string[] split = dodgeStringArray[ 1 ].Split( new char[] { ':' } );
                anchor.Widget.SetData( Strings.T( "Base Dodge" ), split[ 1 ].Trim(), false );
                ++dodgeCounter;
            }
            // Other History Here
            for( int i = 2; i < dodgeStringArray.Length - 1; ++i )
            {
                string step = dodgeStringArray[ i ];
                if( dodgeCounter < dodgeInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = dodgeInfoAnchors[ dodgeCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    string[] split = step.Split( ':' );
                    string[] contents;
                    if( split.Length == 2 )
                    {
                        contents = split[ 1 ].Trim().Split( ' ' );
                    }
                    else
                    {
                        contents = split[ 2 ].Trim().Split( ' ' );
                    }
                    string stepSign = DeepDiveHelpers.GetSignFromOperation( contents[ 0 ] );
                    anchor.Widget.SetData( split[ 0 ], stepSign + contents[ 1 ], false );
                    ++dodgeCounter;
                }
            }
            // False dodge end line
            if( dodgeCounter < dodgeInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = dodgeInfoAnchors[ dodgeCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                string[] split = dodgeStringArray[ dodgeStringArray.Length - 1 ].Split( new char[] { ':' } );
                anchor.Widget.SetData( Strings.T( "Net Dodge" ), split[ 1 ].Trim(), true );
                ++dodgeCounter;
            }
        }
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors( dodgeInfoAnchors, dodgeCounter );

        // Cover
        coverLabel.text = Strings.T( "COVER" );
        // Add contents to coverCounter
        int coverCounter = 0;
        // The terrain text is split on '-' and its first part is matched against RegionCover value
        // names; an unmatched name leaves the label as "Terrain" followed by a space and nothing
        // else. The number shown is the terrainCover value from the number map, not from this
        // text.
        if( toHitHistory.historyString.ContainsKey( "terrainCover" ) )
        {
            if( coverCounter < coverInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = coverInfoAnchors[ coverCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                string terrainCoverString = toHitHistory.historyString[ "terrainCover" ];
                string[] terrainCoverStringArray = terrainCoverString.Split( new char[] { '-' } );
                string terrainType = string.Empty;
                if( terrainCoverStringArray[ 0 ] == RegionCover.RegionCover_Ground.ToString() )
                {
                    terrainType = Strings.T( "Ground" );
                }
                else if( terrainCoverStringArray[ 0 ] == RegionCover.RegionCover_Medium.ToString() )
                {
                    terrainType = Strings.T( "Medium" );
                }
                else if( terrainCoverStringArray[ 0 ] == RegionCover.RegionCover_Heavy.ToString() )
                {
                    terrainType = Strings.T( "Heavy" );
                }
                else if( terrainCoverStringArray[ 0 ] == RegionCover.RegionCover_None.ToString() )
                {
                    terrainType = Strings.T( "None" );
                }
                anchor.Widget.SetData( Strings.T( "Terrain" ) + " " + terrainType, Utilities.PositiveNegativeNumber( terrainCover ), false );
                ++coverCounter;
            }
        }
        // Only the step lines of the cover bonus trace are shown; its base and final lines (index
        // 1 and the last) are skipped.
        if( toHitHistory.historyString.ContainsKey( "coverBonus" ) )
        {
            string CalculationsTwo = toHitHistory.historyString[ "coverBonus" ];
            string[] coverBonusStringArray = CalculationsTwo.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            for( int i = 2; i < coverBonusStringArray.Length - 1; ++i )
            {
                if( coverCounter < coverInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = coverInfoAnchors[ coverCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    string[] split = coverBonusStringArray[ i ].Split( new char[] { ':' } );
                    string[] contents;
                    if( split.Length == 2 )
                    {
                        contents = split[ 1 ].Trim().Split( ' ' );
                    }
                    else
                    {
                        contents = split[ 2 ].Trim().Split( ' ' );
                    }
                    string contentsSign = DeepDiveHelpers.GetSignFromOperation( contents[ 0 ] );
                    anchor.Widget.SetData( split[ 0 ], contentsSign + contents[ 1 ], false );
                    ++coverCounter;
                }
            }
        }
        // Shows the effective factor, for example "x1.5", and only when it differs from the
        // neutral 1.
        if( coverModifier != 1 )
        {
            if( coverCounter < coverInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = coverInfoAnchors[ coverCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                anchor.Widget.SetData( Strings.T( "Cover Modifier" ), "x" + coverModifier.ToString(), false );
                ++coverCounter;
            }
        }
        // The shadow text is read only when shadowCover is non-zero and must be two integers
        // joined by '>'; the label shows their difference, so "5>3" gives "Shadow Elevation 2".
        if( shadowCover != 0 )
        {
            if( coverCounter < coverInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = coverInfoAnchors[ coverCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                string CalculationsSix = toHitHistory.historyString[ "shadowCover" ];
                string[] shaodwCoverStringArray = CalculationsSix.Split( new char[] { '>' } );
                int shadowElevation = int.Parse( shaodwCoverStringArray[ 0 ] );
                int shadowedElevation = int.Parse( shaodwCoverStringArray[ 1 ] );
                anchor.Widget.SetData( Strings.T( "Shadow Elevation" ) + " " + ( shadowElevation - shadowedElevation ), Utilities.PositiveNegativeNumber( shadowCover ), false );
                ++coverCounter;
            }
        }
        // Each non-empty line of the occupation text is "ClassName-amount"; the class is matched
        // against three GolemClass names, and the raw amount text is formatted by
        // PositiveNegativeNumberString.
        if( occupationCover != 0 )
        {
            string CalculationsNine = toHitHistory.historyString[ "occupationCover" ];
            string[] occupationCoverStringArray = CalculationsNine.Split( new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries );
            for( int i = 0; i < occupationCoverStringArray.Length; ++i )
            {
                if( coverCounter < coverInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = coverInfoAnchors[ coverCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    string step = occupationCoverStringArray[ i ];
                    string[] contents = step.Split( new char[] { '-' } );
                    string golemType = string.Empty;
                    if( contents[ 0 ] == GolemClass.GolemClass_Ogre.ToString() )
                    {
                        golemType = Strings.T( "Ogre" );
                    }
                    else if( contents[ 0 ] == GolemClass.GolemClass_Titan.ToString() )
                    {
                        golemType = Strings.T( "Titan" );
                    }
                    else if( contents[ 0 ] == GolemClass.GolemClass_Colossus.ToString() )
                    {
                        golemType = Strings.T( "Colossus" );
                    }
                    anchor.Widget.SetData( Strings.T( "Occupation {0}", new object[] { golemType } ), Utilities.PositiveNegativeNumberString( contents[ 1 ] ), false );
                    ++coverCounter;
                }
            }
        }
        // Same per-line "Name-amount" layout as occupation cover, with the name matched against
        // three RegionCover kinds; an unmatched name leaves the type empty.
        if( interveningCover != 0 )
        {
            string CalculationsTen = toHitHistory.historyString[ "interveningCover" ];
            string[] interveningCoverStringArray = CalculationsTen.Split( new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries );
            for( int i = 0; i < interveningCoverStringArray.Length; ++i )
            {
                if( coverCounter < coverInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = coverInfoAnchors[ coverCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    string step = interveningCoverStringArray[ i ];
                    string[] contents = step.Split( new char[] { '-' } );
                    string terrainType = string.Empty;
                    if( contents[ 0 ] == RegionCover.RegionCover_Ground.ToString() )
                    {
                        terrainType = Strings.T( "Ground" );
                    }
                    else if( contents[ 0 ] == RegionCover.RegionCover_Medium.ToString() )
                    {
                        terrainType = Strings.T( "Medium" );
                    }
                    else if( contents[ 0 ] == RegionCover.RegionCover_Heavy.ToString() )
                    {
                        terrainType = Strings.T( "Heavy" );
                    }
                    anchor.Widget.SetData( Strings.T( "Intervening {0}", new object[] { terrainType } ), Utilities.PositiveNegativeNumberString( contents[ 1 ] ), false );
                    ++coverCounter;
                }
            }
        }
        // Net Cover
        if( coverCounter < coverInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = coverInfoAnchors[ coverCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            // This closing row shows the same netCover computed for the top summary, but without
            // the sign flip.
            anchor.Widget.SetData( Strings.T( "Net Cover" ), netCover.ToString(), true );
            ++coverCounter;
        }
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors( coverInfoAnchors, coverCounter );


        // To Damage
        int damageBase = 0;
        if( damageHistory.historyDouble.ContainsKey( "damageBase" ) )
        {
            damageBase += ( int )damageHistory.historyDouble[ "damageBase" ];
        }
        else
        {
            damageBase += ability.AssumedBaseDamage;
        }
        int netDamage = 0;
        if( damageHistory.historyDouble.ContainsKey( "netDamage" ) )
        {
            netDamage += ( int )damageHistory.historyDouble[ "netDamage" ];
        }
        else
        {
            netDamage += ability.CurrentBaseDamage;
            damageHistory.historyString[ "damageBonus" ] = ability.damageBonus.History();
            damageHistory.historyString[ "damageMod" ] = ability.damageMod.History();
        }
        // Zero means no crit row is shown; the multiplier is displayed but does not enter the
        // fallback total below.
        double critMultiplier = 0;
        if( damageHistory.historyDouble.ContainsKey( "critMultiplier" ) )
        {
            critMultiplier += damageHistory.historyDouble[ "critMultiplier" ];
        }
        int armor = 0;
        if( damageHistory.historyDouble.ContainsKey( "armor" ) )
        {
            armor += ( int )damageHistory.historyDouble[ "armor" ];
        }
        else
        {
            // The fallback reads armor from the target cast to Golem and also stores its armor
            // trace under "armor" for the armor section.
            Golem targetedGolem = target.target as Golem;
            armor += targetedGolem.CurrentArmor;
            damageHistory.historyString[ "armor" ] = targetedGolem.GetStatisticArmor().History();
        }
        int ignoreArmor = 0;
        if( damageHistory.historyDouble.ContainsKey( "ignoreArmor" ) )
        {
            ignoreArmor += ( int )damageHistory.historyDouble[ "ignoreArmor" ];
        }
        else
        {
            ignoreArmor += attacker.AttackIgnoresArmor( ability.CurrentAbilityKeyword );
        }
        // Ignored armor can at most cancel armor, never go below it: armor 2 with ignore 5 gives
        // 0, armor 5 with ignore 2 gives 3.
        int netArmor = Mathf.Clamp( armor - ignoreArmor, 0, int.MaxValue );
        int totalDamage = 0;
        if( damageHistory.historyDouble.ContainsKey( "total" ) )
        {
            totalDamage += ( int )damageHistory.historyDouble[ "total" ];
        }
        else
        {
            // Without a recorded total, final damage is net damage minus net armor, for example 6
            // - 3 = 3.
            totalDamage += netDamage - netArmor;
        }

        int topDamageCounter = 0;
        // Net Damage
        if( topDamageCounter < topDamageInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = topDamageInfoAnchors[ topDamageCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData( Strings.T( "Net Damage" ), netDamage.ToString(), false );
            ++topDamageCounter;
        }
        // Crit Multiplier
        if( critMultiplier != 0 )
        {
            if( topDamageCounter < topDamageInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = topDamageInfoAnchors[ topDamageCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                anchor.Widget.SetData( Strings.T( "Crit Multiplier" ), "x" + critMultiplier.ToString(), false );
                ++topDamageCounter;
            }
        }
        // Net Armor
        if( topDamageCounter < topDamageInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = topDamageInfoAnchors[ topDamageCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData( Strings.T( "Net Armor" ), Utilities.PositiveNegativeNumber( -netArmor ), false );
            ++topDamageCounter;
        }

        // Final Damage
        if( topDamageCounter < topDamageInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = topDamageInfoAnchors[ topDamageCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData( Strings.T( "Final Damage" ), totalDamage.ToString(), true );
            ++topDamageCounter;
        }
        // Top-damage anchors past the filled ones are cleared, since the crit row may or may not
        // take a slot for each target.
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors( topDamageInfoAnchors, topDamageCounter );

        damageLabel.text = Strings.T( "DAMAGE" );
        int damageCounter = 0;
        // Base Damage
        if( damageBase != 0 )
        {
            if( damageCounter < damageInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = damageInfoAnchors[ damageCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                anchor.Widget.SetData( Strings.T( "Base Damage" ), damageBase.ToString(), false );
                ++damageCounter;
            }
        }
        // Add contents to damageBonus
        if( damageHistory.historyString.ContainsKey( "damageBonus" ) )
        {
            string damageBonusString = damageHistory.historyString[ "damageBonus" ];
            string[] damageBonusStringArray = damageBonusString.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            // Bonus and modifier traces show only their step lines (index 2 to next-to-last),
            // parsed with the same colon and space rules as the accuracy steps.
            for( int i = 2; i < damageBonusStringArray.Length - 1; ++i )
            {
                if( damageCounter < damageInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = damageInfoAnchors[ damageCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    string[] split = damageBonusStringArray[ i ].Split( new char[] { ':' } );
                    string[] contents;
                    if( split.Length == 2 )
                    {
                        contents = split[ 1 ].Trim().Split( ' ' );
                    }
                    else
                    {
                        contents = split[ 2 ].Trim().Split( ' ' );
                    }
                    string contentsSign = DeepDiveHelpers.GetSignFromOperation( contents[ 0 ] );
                    anchor.Widget.SetData( split[ 0 ], contentsSign + contents[ 1 ], false );
                    ++damageCounter;
                }
            }
        }
        if( damageHistory.historyString.ContainsKey( "damageMod" ) )
        {
            string damageModString = damageHistory.historyString[ "damageMod" ];
            string[] damageModStringArray = damageModString.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            for( int i = 2; i < damageModStringArray.Length - 1; ++i )
            {
                if( damageCounter < damageInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = damageInfoAnchors[ damageCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    string[] split = damageModStringArray[ i ].Split( new char[] { ':' } );
                    string[] contents;
                    if( split.Length == 2 )
                    {
                        contents = split[ 1 ].Trim().Split( ' ' );
                    }
                    else
                    {
                        contents = split[ 2 ].Trim().Split( ' ' );
                    }
                    string contentsSign = DeepDiveHelpers.GetSignFromOperation( contents[ 0 ] );
                    // Modifier steps are labelled through the localized "Mod {0}" pattern to set
                    // them apart from bonus steps of the same name.
                    anchor.Widget.SetData( Strings.T( "Mod {0}", new object[] { split[ 0 ] } ), contentsSign + contents[ 1 ], false );
                    ++damageCounter;
                }
            }
        }
        // Net Damage
        if( damageCounter < damageInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = damageInfoAnchors[ damageCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            // Closes the section with the same netDamage value shown in the top summary.
            anchor.Widget.SetData( Strings.T( "Net Damage" ), netDamage.ToString(), true );
            ++damageCounter;
        }
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors( damageInfoAnchors, damageCounter );

        armorLabel.text = Strings.T( "ARMOR" );
        int armorCounter = 0;
        // Add contents to armorCounter
        if( damageHistory.historyString.ContainsKey( "armor" ) )
        {
            string StatisticsNine = damageHistory.historyString[ "armor" ];
            string[] armorStringArray = StatisticsNine.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            // Add false base armor line
            if( armorCounter < armorInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = armorInfoAnchors[ armorCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                string[] split = armorStringArray[ 1 ].Split( new char[] { ':' } );
                anchor.Widget.SetData( Strings.T( "Base Armor" ), split[ 1 ].Trim(), false );
                ++armorCounter;
            }
            // Loop other history here
            for( int i = 2; i < armorStringArray.Length - 1; ++i )
            {
                if( armorCounter < armorInfoAnchors.Length )
                {
                    DeepDiveInfoWidgetAnchorV6 anchor = armorInfoAnchors[ armorCounter ];
                    if( !anchor.ObjectCreated )
                    {
                        anchor.CreateObject();
                    }
                    string[] split = armorStringArray[ i ].Split( ':' );
                    string[] contents;
                    if( split.Length == 2 )
                    {
                        contents = split[ 1 ].Trim().Split( ' ' );
                    }
                    else
                    {
                        contents = split[ 2 ].Trim().Split( ' ' );
                    }
                    string stepSign = DeepDiveHelpers.GetSignFromOperation( contents[ 0 ] );
                    anchor.Widget.SetData( split[ 0 ], stepSign + contents[ 1 ], false );
                    ++armorCounter;
                }
            }
        }
        // Ignore Armor
        if( ignoreArmor != 0 )
        {
            if( armorCounter < armorInfoAnchors.Length )
            {
                DeepDiveInfoWidgetAnchorV6 anchor = armorInfoAnchors[ armorCounter ];
                if( !anchor.ObjectCreated )
                {
                    anchor.CreateObject();
                }
                anchor.Widget.SetData( Strings.T( "Ignore Armor" ), Utilities.PositiveNegativeNumber( -ignoreArmor ), false );
                ++armorCounter;
            }
        }
        // Add false end armor line
        if( armorCounter < armorInfoAnchors.Length )
        {
            DeepDiveInfoWidgetAnchorV6 anchor = armorInfoAnchors[ armorCounter ];
            if( !anchor.ObjectCreated )
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData( Strings.T( "Net Armor" ), netArmor.ToString(), true );
            ++armorCounter;
        }
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors( armorInfoAnchors, armorCounter );
    }

    /// <summary>
    /// Any button message is consumed here, whatever button it carries, and gesture messages are
    /// consumed as well. Both are still passed to the base handler afterwards.
    /// </summary>
    public override void HandleMessage( UIMessage coreMessage )
    {
        ButtonMessage buttonMessage = coreMessage as ButtonMessage;

        if( buttonMessage != null )
        {
            if( buttonMessage.InfoClicked )
            {
                // With one target the info button closes the panel; with several it steps to the
                // next target and wraps, so 3 targets at index 2 go back to 0.
                if( targetInfo.Targets.Count <= 1 )
                {
                    Pool();
                }
                else
                {
                    index = index == targetInfo.Targets.Count - 1 ? 0 : index + 1;
                    SetTarget( index );
                }
            }
            else if( buttonMessage.CancelClicked || buttonMessage.ConfirmClicked )
            {
                // just close the module, game will do the change
                Pool();
            }

            coreMessage.Consumed = true;
            // don't let anything above us in the visual hierarchy process this button message
        }
        UIGestureMessage gestureMessage = coreMessage as UIGestureMessage;
        if( gestureMessage != null )
        {
            coreMessage.Consumed = true;
        }
        base.HandleMessage( coreMessage );
    }

    /// <summary>
    /// Both close buttons start hidden and are shown only when the root is a GameRoot whose model
    /// has an active scenario that allows screen taps; any null along that chain keeps them hidden.
    /// </summary>
    private void UpdateCloseButtonState()
    {
        closeButtonObject.SetActive( false );
        closeButtonObject_X.SetActive( false );
        GameRoot rootGame = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        if( rootGame != null )
        {
            GameModel gameModel = rootGame.GetGameModel();
            if( gameModel != null )
            {
                Scenario playableScenario = gameModel.activeScenario;
                if( playableScenario != null )
                {
                    closeButtonObject.SetActive( playableScenario.AllowScreenTaps );
                    closeButtonObject_X.SetActive( playableScenario.AllowScreenTaps );
                }
            }
        }
    }

    /// <summary>
    /// Returns the module to its pool; nothing else is reset, and SetData refills all state on the
    /// next use.
    /// </summary>
    public void CloseButtonCallback()
    {
        Pool();
    }
}
