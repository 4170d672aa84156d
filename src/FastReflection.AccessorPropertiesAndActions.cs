/*
 * Builds a table of hand-written wrappers that let a script engine call game functions and read or
 * write game properties by name, using direct compiled calls rather than runtime reflection
 * lookups. The constructor registers each static method of GameModelAccessors as a call, each
 * static property as a getter, and a few instance properties of action classes as getters and
 * setters. It also registers one static damage helper as a call. Every nested class derives from
 * PsuedoReflector and overrides Call, Get and Set, but only the member matching its registration
 * does any work: the other two return null or do nothing. Call wrappers unpack a positional object
 * array, converting text and numbers with Convert and casting game objects directly. Static
 * getters ignore both instance and index, while instance getters and setters cast the instance
 * with "as", so they depend on the caller passing an object of the registered type.
 */
using UnityEngine;
using System;
using ActionEngine;
using GolemArcana;

public partial class FastReflection : FastReflectionBase
{
	/// <summary>
	/// All registrations happen eagerly inside this constructor, so every entry exists as soon as a
	/// FastReflection is built. Each registration creates its own wrapper object, and none of the
	/// wrappers keep fields. The Type array passed with each call lists parameter types in the
	/// order the wrapper's Call reads them from inputs. If an entry is added, its Type array and
	/// the indices used in Call must be kept in step, or a script passing arguments in the
	/// advertised order will feed the wrong slot.
	/// </summary>
	public FastReflection()
	{
		//add calls
		AddCallReflector (typeof(GameModelAccessors), "ShowEncounterPopup", new Type[]{typeof(string),typeof(string),typeof(string),typeof(string),typeof(string),typeof(string),typeof(string),typeof(Region),typeof(Region),typeof(Region),typeof(Region)} ,new GameModelAccessorsShowEncounterPopupSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringRegionRegionRegionRegion ());

		// Seven string slots only, unlike the encounter popup which adds four Region slots. A
		// script that supplies fewer than seven inputs makes Call throw IndexOutOfRangeException
		// when it reaches the missing index, while extra inputs are never read.
		AddCallReflector (typeof(GameModelAccessors), "ShowFullscreenPopup", new Type[]{typeof(string),typeof(string),typeof(string),typeof(string),typeof(string),typeof(string),typeof(string)} ,new GameModelAccessorsShowFullscreenPopupSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringSystemString ());

		// An empty Type array, and the matching Call never touches inputs, so this entry works
		// even if the script passes a null or empty argument array.
		AddCallReflector (typeof(GameModelAccessors), "CloseScenarioPopups", new Type[]{} ,new GameModelAccessorsCloseScenarioPopups ());

		// ModifyVictoryPoints and SetVictoryPoints are registered with identical Type arrays, so
		// only the member name distinguishes them. Each gets its own wrapper class that calls the
		// corresponding static method.
		AddCallReflector (typeof(GameModelAccessors), "ModifyVictoryPoints", new Type[]{typeof(GolemArcana.ICombatParticipant),typeof(int),typeof(string)} ,new GameModelAccessorsModifyVictoryPointsGolemArcanaICombatParticipantSystemInt32SystemString ());

		// Same amount and text slots as the participant form, but slot 0 is typed as Army, and the
		// wrapper casts it to Army.
		AddCallReflector (typeof(GameModelAccessors), "ModifyVictoryPointsForArmy", new Type[]{typeof(GolemArcana.Army),typeof(int),typeof(string)} ,new GameModelAccessorsModifyVictoryPointsForArmyGolemArcanaArmySystemInt32SystemString ());

		AddCallReflector (typeof(GameModelAccessors), "SetVictoryPoints", new Type[]{typeof(GolemArcana.ICombatParticipant),typeof(int),typeof(string)} ,new GameModelAccessorsSetVictoryPointsGolemArcanaICombatParticipantSystemInt32SystemString ());

		// Two winner entries exist side by side: this one takes an ICombatParticipant, the next
		// one an Army. Scripts must pick the name that matches the object they hold, since neither
		// wrapper converts between the two.
		AddCallReflector (typeof(GameModelAccessors), "DeclareGameWinner", new Type[]{typeof(GolemArcana.ICombatParticipant),typeof(string)} ,new GameModelAccessorsDeclareGameWinnerGolemArcanaICombatParticipantSystemString ());

		AddCallReflector (typeof(GameModelAccessors), "DeclareGameWinnerArmy", new Type[]{typeof(GolemArcana.Army),typeof(string)} ,new GameModelAccessorsDeclareGameWinnerArmyGolemArcanaArmySystemString ());

		// No parameters; like CloseScenarioPopups, the wrapper never reads inputs.
		AddCallReflector (typeof(GameModelAccessors), "EndGame", new Type[]{} ,new GameModelAccessorsEndGame ());

		// Registers an empty Type array for GameModelAccessors in typev. Its members are reached
		// only through the static entries registered here, with no instance needed.
		typev [typeof(GameModelAccessors)] = new Type[]{ };

		//add getprops
		AddGetReflector (typeof(GameModelAccessors), "Model",new GameModelAccessorsModelGameModel());

		// Each static getter is registered under the exact property name it reads. Because the
		// wrappers ignore instance, a caller can pass null for it.
		AddGetReflector (typeof(GameModelAccessors), "ActiveScenario",new GameModelAccessorsActiveScenarioScenario());

		// The registration name and the property read are the same, so a script asking for
		// "NullValue" gets exactly what GameModelAccessors.NullValue holds at that moment.
		AddGetReflector (typeof(GameModelAccessors), "NullValue",new GameModelAccessorsNullValueSystemObject());

		// ToHit and Damage come back boxed as Int32. Scripts comparing them with other numbers
		// must unbox to int, not long or double.
		AddGetReflector (typeof(GameModelAccessors), "ToHit",new GameModelAccessorsToHitSystemInt32());

		AddGetReflector (typeof(GameModelAccessors), "Damage",new GameModelAccessorsDamageSystemInt32());

		// CurrentActiveArmy and ActiveArmy are two separate entries that each read their own
		// static property. Nothing here ties their values together.
		AddGetReflector (typeof(GameModelAccessors), "CurrentActiveArmy",new GameModelAccessorsCurrentActiveArmyGolemArcanaArmy());

		AddGetReflector (typeof(GameModelAccessors), "ActiveGolem",new GameModelAccessorsActiveGolemGolemArcanaGolem());

		AddGetReflector (typeof(GameModelAccessors), "TargetGolem",new GameModelAccessorsTargetGolemGolemArcanaGolem());

		AddGetReflector (typeof(GameModelAccessors), "ActiveArmy",new GameModelAccessorsActiveArmyGolemArcanaArmy());

		AddGetReflector (typeof(GameModelAccessors), "TargetArmy",new GameModelAccessorsTargetArmyGolemArcanaArmy());

		AddGetReflector (typeof(GameModelAccessors), "ActiveRelic",new GameModelAccessorsActiveRelicGolemArcanaRelic());

		AddGetReflector (typeof(GameModelAccessors), "TargetRelic",new GameModelAccessorsTargetRelicGolemArcanaRelic());

		AddGetReflector (typeof(GameModelAccessors), "TargetRegion",new GameModelAccessorsTargetRegionRegion());

		AddGetReflector (typeof(GameModelAccessors), "TargetParticipant",new GameModelAccessorsTargetParticipantGolemArcanaICombatParticipant());

		AddGetReflector (typeof(GameModelAccessors), "ActiveParticipant",new GameModelAccessorsActiveParticipantGolemArcanaICombatParticipant());

		AddGetReflector (typeof(GameModelAccessors), "CurrentRegion",new GameModelAccessorsCurrentRegionRegion());

		AddGetReflector (typeof(GameModelAccessors), "ActiveAbility",new GameModelAccessorsActiveAbilityGolemArcanaAbility());

		AddGetReflector (typeof(GameModelAccessors), "ActiveStatusEffect",new GameModelAccessorsActiveStatusEffectGolemArcanaStatusEffect());

		AddGetReflector (typeof(GameModelAccessors), "TriggeringStatusEffect",new GameModelAccessorsTriggeringStatusEffectGolemArcanaStatusEffect());

		AddGetReflector (typeof(GameModelAccessors), "TargetInfo",new GameModelAccessorsTargetInfoGolemArcanaTargetingInfo());

		// The Preview entries form their own group, each wrapper reading a distinct Preview
		// property. They are not derived from ToHit, ActiveGolem and the like.
		AddGetReflector (typeof(GameModelAccessors), "PreviewToHit",new GameModelAccessorsPreviewToHitSystemInt32());

		AddGetReflector (typeof(GameModelAccessors), "PreviewActiveGolem",new GameModelAccessorsPreviewActiveGolemGolemArcanaGolem());

		AddGetReflector (typeof(GameModelAccessors), "PreviewTargetGolem",new GameModelAccessorsPreviewTargetGolemGolemArcanaGolem());

		AddGetReflector (typeof(GameModelAccessors), "PreviewTargetRegion",new GameModelAccessorsPreviewTargetRegionRegion());

		AddGetReflector (typeof(GameModelAccessors), "PreviewTargetParticipant",new GameModelAccessorsPreviewTargetParticipantGolemArcanaICombatParticipant());

		AddGetReflector (typeof(GameModelAccessors), "PreviewCurrentRegion",new GameModelAccessorsPreviewCurrentRegionRegion());

		AddGetReflector (typeof(GameModelAccessors), "PreviewActiveAbility",new GameModelAccessorsPreviewActiveAbilityGolemArcanaAbility());

		// The Last entries likewise read their own static properties, one wrapper per property,
		// alongside the current and Preview groups.
		AddGetReflector (typeof(GameModelAccessors), "LastToHit",new GameModelAccessorsLastToHitSystemInt32());

		AddGetReflector (typeof(GameModelAccessors), "LastActiveGolem",new GameModelAccessorsLastActiveGolemGolemArcanaGolem());

		AddGetReflector (typeof(GameModelAccessors), "LastTargetGolem",new GameModelAccessorsLastTargetGolemGolemArcanaGolem());

		AddGetReflector (typeof(GameModelAccessors), "LastTargetRegion",new GameModelAccessorsLastTargetRegionRegion());

		AddGetReflector (typeof(GameModelAccessors), "LastTargetParticipant",new GameModelAccessorsLastTargetParticipantGolemArcanaICombatParticipant());

		AddGetReflector (typeof(GameModelAccessors), "LastCurrentRegion",new GameModelAccessorsLastCurrentRegionRegion());

		AddGetReflector (typeof(GameModelAccessors), "LastActiveAbility",new GameModelAccessorsLastActiveAbilityGolemArcanaAbility());

		// The Modification entries expose the modification in progress and the participants,
		// ability and region tied to it, each through a separate static property read.
		AddGetReflector (typeof(GameModelAccessors), "ActiveModification",new GameModelAccessorsActiveModificationGolemArcanaModification());

		AddGetReflector (typeof(GameModelAccessors), "ModificationTarget",new GameModelAccessorsModificationTargetGolemArcanaICombatParticipant());

		AddGetReflector (typeof(GameModelAccessors), "ModificationCreator",new GameModelAccessorsModificationCreatorGolemArcanaICombatParticipant());

		AddGetReflector (typeof(GameModelAccessors), "ModificationOriginalTarget",new GameModelAccessorsModificationOriginalTargetGolemArcanaICombatParticipant());

		AddGetReflector (typeof(GameModelAccessors), "ModificationTargetCurrentLocation",new GameModelAccessorsModificationTargetCurrentLocationRegion());

		AddGetReflector (typeof(GameModelAccessors), "ModificationTargetAbility",new GameModelAccessorsModificationTargetAbilityGolemArcanaAbility());

		AddGetReflector (typeof(GameModelAccessors), "ModificationOwner",new GameModelAccessorsModificationOwnerGolemArcanaICombatParticipant());

		AddGetReflector (typeof(GameModelAccessors), "ModificationSource",new GameModelAccessorsModificationSourceGolemArcanaAbility());

		AddGetReflector (typeof(GameModelAccessors), "ModificationTargetGolem",new GameModelAccessorsModificationTargetGolemGolemArcanaGolem());

		AddGetReflector (typeof(GameModelAccessors), "LastGolemSelected",new GameModelAccessorsLastGolemSelectedGolemArcanaGolem());

		AddGetReflector (typeof(GameModelAccessors), "LastManaWellUsed",new GameModelAccessorsLastManaWellUsedManaWell());

		// HasModel returns a boxed bool.
		AddGetReflector (typeof(GameModelAccessors), "HasModel",new GameModelAccessorsHasModelSystemBoolean());

		// TriggeringAbility is the final static getter.
		AddGetReflector (typeof(GameModelAccessors), "TriggeringAbility",new GameModelAccessorsTriggeringAbilityGolemArcanaAbility());

		// From here on, the getters read instance members. They need a non-null instance of the
		// registered type, or the "as" cast in Get yields null and the read throws.
		AddGetReflector (typeof(ActionEngine.Action), "conditionalDescription",new ActionEngineActionconditionalDescriptionActionEngineConditionalDescription());

		// ResultType is registered separately on AddGameRule, ChargeAction,
		// ColossusObliterateAction, CreateConstruct, ModStat and CreateStatusEffect. Each entry
		// uses a wrapper that casts to that exact type. Passing an instance of a different action
		// class through one of these entries makes the "as" cast produce null, and the property
		// read then throws NullReferenceException.
		AddGetReflector (typeof(AddGameRule), "ResultType",new GolemArcanaAddGameRuleResultTypeSystemType());

		// ModStat.Duration appears both here and among the setters. Each registration constructs a
		// separate instance of the same wrapper class, and that class implements both Get and Set.
		AddGetReflector (typeof(ModStat), "Duration",new GolemArcanaModStatDurationSystemInt32());

		// Name, Floatie, ShortDescription and ChildCount are read through the ActionEngine.Action
		// base type, so any instance that is an Action works for reading them.
		AddGetReflector (typeof(ActionEngine.Action), "Name",new ActionEngineActionNameSystemString());

		AddGetReflector (typeof(ActionEngine.Action), "Floatie",new ActionEngineActionFloatieSystemString());

		AddGetReflector (typeof(ActionEngine.Action), "ShortDescription",new ActionEngineActionShortDescriptionSystemString());

		// ChildCount has no setter registration; its wrapper's Set body is empty.
		AddGetReflector (typeof(ActionEngine.Action), "ChildCount",new ActionEngineActionChildCountSystemInt32());

		AddGetReflector (typeof(ChargeAction), "ResultType",new GolemArcanaChargeActionResultTypeSystemType());

		AddGetReflector (typeof(ColossusObliterateAction), "ResultType",new GolemArcanaColossusObliterateActionResultTypeSystemType());

		AddGetReflector (typeof(CreateConstruct), "ResultType",new GolemArcanaCreateConstructResultTypeSystemType());

		AddGetReflector (typeof(ModStat), "ResultType",new GolemArcanaModStatResultTypeSystemType());

		AddGetReflector (typeof(CreateStatusEffect), "ResultType",new GolemArcanaCreateStatusEffectResultTypeSystemType());

		// Both ResultType and Duration are exposed for CreateStatusEffect, and Duration is also
		// registered as a setter further down.
		AddGetReflector (typeof(CreateStatusEffect), "Duration",new GolemArcanaCreateStatusEffectDurationSystemInt32());

//add setprops
		AddSetReflector (typeof(AddGameRule), "ResultType",new GolemArcanaAddGameRuleResultTypeSystemType());

		// Setter registrations reuse the wrapper classes from the getters, each with a new
		// instance. The setter path calls the same class's Set with the instance and value.
		AddSetReflector (typeof(ModStat), "Duration",new GolemArcanaModStatDurationSystemInt32());

		// Name, Floatie and ShortDescription setters are registered on AddGameRule only, which
		// matches the AddGameRule cast inside their Set methods.
		AddSetReflector (typeof(AddGameRule), "Name",new ActionEngineActionNameSystemString());

		// The same class that reads Floatie through Action writes it through AddGameRule, so set
		// and get for this name go through different casts.
		AddSetReflector (typeof(AddGameRule), "Floatie",new ActionEngineActionFloatieSystemString());

		AddSetReflector (typeof(AddGameRule), "ShortDescription",new ActionEngineActionShortDescriptionSystemString());

		AddSetReflector (typeof(ChargeAction), "ResultType",new GolemArcanaChargeActionResultTypeSystemType());

		AddSetReflector (typeof(ColossusObliterateAction), "ResultType",new GolemArcanaColossusObliterateActionResultTypeSystemType());

		AddSetReflector (typeof(CreateConstruct), "ResultType",new GolemArcanaCreateConstructResultTypeSystemType());

		// ModStat ends up with setter entries for both ResultType and Duration, matching its two
		// getter entries.
		AddSetReflector (typeof(ModStat), "ResultType",new GolemArcanaModStatResultTypeSystemType());

		AddSetReflector (typeof(CreateStatusEffect), "ResultType",new GolemArcanaCreateStatusEffectResultTypeSystemType());

		// The CreateStatusEffect Duration setter unboxes the value with (int), so scripts must
		// supply a boxed Int32 here.
		AddSetReflector (typeof(CreateStatusEffect), "Duration",new GolemArcanaCreateStatusEffectDurationSystemInt32());

		// The only call registered on a type other than GameModelAccessors. The Type array
		// declares a Golem then an Int32, which match inputs[0] and inputs[1] in the wrapper's
		// Call.
		AddCallReflector (typeof(GolemArcana.GolemUtils), "DamageGolem", new Type[]{typeof(GolemArcana.Golem),typeof(int)} ,new GolemArcanaGolemUtilsDamageGolemGolemArcanaGolemSystemInt32 ());

	}

	/// <summary>
	/// Call wrapper for the static ShowEncounterPopup. Get and Set are inert because this entry is
	/// only registered as a call.
	/// </summary>
	class GameModelAccessorsShowEncounterPopupSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringRegionRegionRegionRegion : PsuedoReflector
	{
		/// <summary>
		/// The constructor is empty because the wrapper has no fields. All its work uses only the
		/// arguments passed to Call.
		/// </summary>
		public GameModelAccessorsShowEncounterPopupSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringRegionRegionRegionRegion()
		{
		}
		/// <summary>
		/// The instance argument is never used, since the target is a static method.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{

			// Seven text arguments then four regions, matching the Type array in the constructor.
			// Convert.ToString turns any object, including numbers, into text instead of rejecting
			// it. The Region arguments are plain casts, so null is passed through and a wrong type
			// throws InvalidCastException.
			GameModelAccessors.ShowEncounterPopup(Convert.ToString(inputs[0]),Convert.ToString(inputs[1]),Convert.ToString(inputs[2]),Convert.ToString(inputs[3]),Convert.ToString(inputs[4]),Convert.ToString(inputs[5]),Convert.ToString(inputs[6]),(Region)inputs[7],(Region)inputs[8],(Region)inputs[9],(Region)inputs[10]);
			// Static void methods have no result, so every call wrapper returns null to the script
			// engine.
			return null;
		}
		/// <summary>
		/// Reading this entry as a property returns null instead of throwing, so a script that
		/// confuses a call name with a property name gets a null value rather than an error.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return null;
		}
		/// <summary>
		/// Writing to this entry is silently ignored.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Call wrapper for ShowFullscreenPopup, with the same text conversion as the encounter popup
	/// but without the four Region slots.
	/// </summary>
	class GameModelAccessorsShowFullscreenPopupSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringSystemString : PsuedoReflector
	{
		public GameModelAccessorsShowFullscreenPopupSystemStringSystemStringSystemStringSystemStringSystemStringSystemStringSystemString()
		{
		}
		/// <summary>
		/// Like every call wrapper here, instance is not read.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{

			// Seven text arguments, each converted with Convert.ToString, so non-string values
			// from a script become their text form.
			GameModelAccessors.ShowFullscreenPopup(Convert.ToString(inputs[0]),Convert.ToString(inputs[1]),Convert.ToString(inputs[2]),Convert.ToString(inputs[3]),Convert.ToString(inputs[4]),Convert.ToString(inputs[5]),Convert.ToString(inputs[6]));
			return null;
		}
		public override object Get(object instance, int index)
		{
			return null;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Wrapper for a parameterless static call; Get and Set are inert.
	/// </summary>
	class GameModelAccessorsCloseScenarioPopups : PsuedoReflector
	{
		public GameModelAccessorsCloseScenarioPopups()
		{
		}
		/// <summary>
		/// Neither instance nor inputs is read, so both may be null.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{

			GameModelAccessors.CloseScenarioPopups();
			return null;
		}
		public override object Get(object instance, int index)
		{
			return null;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Call wrapper for ModifyVictoryPoints with participant, amount and text slots in that order.
	/// </summary>
	class GameModelAccessorsModifyVictoryPointsGolemArcanaICombatParticipantSystemInt32SystemString : PsuedoReflector
	{
		public GameModelAccessorsModifyVictoryPointsGolemArcanaICombatParticipantSystemInt32SystemString()
		{
		}
		/// <summary>
		/// Worked example: inputs of a participant, the string "3" and a reason give
		/// ModifyVictoryPoints(participant, 3, reason). A null amount becomes 0 through
		/// Convert.ToInt32, and a non-numeric string such as "three" throws FormatException.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{

			// The participant is a direct cast, which lets null through and throws on other types.
			// The amount uses Convert.ToInt32, so numeric strings and other numeric types are
			// accepted and rounded, and out-of-range values throw OverflowException.
			GameModelAccessors.ModifyVictoryPoints((GolemArcana.ICombatParticipant)inputs[0],Convert.ToInt32(inputs[1]),Convert.ToString(inputs[2]));
			return null;
		}
		public override object Get(object instance, int index)
		{
			return null;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Call wrapper for the Army form of victory point changes.
	/// </summary>
	class GameModelAccessorsModifyVictoryPointsForArmyGolemArcanaArmySystemInt32SystemString : PsuedoReflector
	{
		public GameModelAccessorsModifyVictoryPointsForArmyGolemArcanaArmySystemInt32SystemString()
		{
		}
		/// <summary>
		/// A null in inputs[1] reaches the method as 0, because Convert.ToInt32 maps null to zero.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{

			// Same conversions as ModifyVictoryPoints, but the first argument must be an Army
			// rather than an ICombatParticipant.
			GameModelAccessors.ModifyVictoryPointsForArmy((GolemArcana.Army)inputs[0],Convert.ToInt32(inputs[1]),Convert.ToString(inputs[2]));
			return null;
		}
		public override object Get(object instance, int index)
		{
			return null;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Call wrapper for SetVictoryPoints, which shares its argument layout with ModifyVictoryPoints
	/// but calls a different static method.
	/// </summary>
	class GameModelAccessorsSetVictoryPointsGolemArcanaICombatParticipantSystemInt32SystemString : PsuedoReflector
	{
		public GameModelAccessorsSetVictoryPointsGolemArcanaICombatParticipantSystemInt32SystemString()
		{
		}
		/// <summary>
		/// Example: an amount passed as the boxed double 4.0 converts to 4; a boxed bool true would
		/// convert to 1 under Convert.ToInt32.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{

			// Same argument layout as ModifyVictoryPoints: participant, amount, text. The Int32
			// conversion rules are the same.
			GameModelAccessors.SetVictoryPoints((GolemArcana.ICombatParticipant)inputs[0],Convert.ToInt32(inputs[1]),Convert.ToString(inputs[2]));
			return null;
		}
		public override object Get(object instance, int index)
		{
			return null;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Call wrapper for DeclareGameWinner with a participant and a text slot.
	/// </summary>
	class GameModelAccessorsDeclareGameWinnerGolemArcanaICombatParticipantSystemString : PsuedoReflector
	{
		public GameModelAccessorsDeclareGameWinnerGolemArcanaICombatParticipantSystemString()
		{
		}
		public override object Call(object instance, object[] inputs)
		{

			// The winner is cast directly, so null passes into DeclareGameWinner unchanged. The
			// reason text goes through Convert.ToString.
			GameModelAccessors.DeclareGameWinner((GolemArcana.ICombatParticipant)inputs[0],Convert.ToString(inputs[1]));
			return null;
		}
		public override object Get(object instance, int index)
		{
			return null;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Call wrapper for DeclareGameWinnerArmy with an Army and a text slot.
	/// </summary>
	class GameModelAccessorsDeclareGameWinnerArmyGolemArcanaArmySystemString : PsuedoReflector
	{
		public GameModelAccessorsDeclareGameWinnerArmyGolemArcanaArmySystemString()
		{
		}
		public override object Call(object instance, object[] inputs)
		{

			// Army variant of DeclareGameWinner; a non-Army first argument throws
			// InvalidCastException.
			GameModelAccessors.DeclareGameWinnerArmy((GolemArcana.Army)inputs[0],Convert.ToString(inputs[1]));
			return null;
		}
		public override object Get(object instance, int index)
		{
			return null;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Wrapper for the parameterless EndGame call; Get and Set are inert.
	/// </summary>
	class GameModelAccessorsEndGame : PsuedoReflector
	{
		public GameModelAccessorsEndGame()
		{
		}
		/// <summary>
		/// inputs is never read, so a null or empty array is fine.
		/// </summary>
		public override object Call(object instance, object[] inputs)
		{

			GameModelAccessors.EndGame();
			return null;
		}
		public override object Get(object instance, int index)
		{
			return null;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Getter for the static Model. It ignores instance and index.
	/// </summary>
	class GameModelAccessorsModelGameModel : PsuedoReflector
	{
		public GameModelAccessorsModelGameModel()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Reads the static property each time it is called, so it reflects the current value and
		/// never a value cached at registration.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.Model;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Getter for the static ActiveScenario; Call returns null and Set is ignored.
	/// </summary>
	class GameModelAccessorsActiveScenarioScenario : PsuedoReflector
	{
		public GameModelAccessorsActiveScenarioScenario()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Like all the static getters, instance and index are ignored.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ActiveScenario;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Exposes GameModelAccessors.NullValue so a script can obtain that value by name, as a literal
	/// to pass into calls.
	/// </summary>
	class GameModelAccessorsNullValueSystemObject : PsuedoReflector
	{
		public GameModelAccessorsNullValueSystemObject()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Returns the static value as is, with no conversion.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.NullValue;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Getter for the static ToHit; Call and Set are inert.
	/// </summary>
	class GameModelAccessorsToHitSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsToHitSystemInt32()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// Int32 results are boxed on return, so callers receive an object that unboxes with
			// (int).
			return GameModelAccessors.ToHit;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsDamageSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsDamageSystemInt32()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Boxed Int32, read fresh on every call.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.Damage;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsCurrentActiveArmyGolemArcanaArmy : PsuedoReflector
	{
		public GameModelAccessorsCurrentActiveArmyGolemArcanaArmy()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Reads CurrentActiveArmy only; the separate ActiveArmy entry has its own wrapper.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.CurrentActiveArmy;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsActiveGolemGolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsActiveGolemGolemArcanaGolem()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Returns whatever ActiveGolem currently holds, including null, without checking it.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ActiveGolem;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsTargetGolemGolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsTargetGolemGolemArcanaGolem()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Same pattern as ActiveGolem, reading TargetGolem.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.TargetGolem;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsActiveArmyGolemArcanaArmy : PsuedoReflector
	{
		public GameModelAccessorsActiveArmyGolemArcanaArmy()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Reads ActiveArmy, which is a different property from CurrentActiveArmy.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ActiveArmy;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsTargetArmyGolemArcanaArmy : PsuedoReflector
	{
		public GameModelAccessorsTargetArmyGolemArcanaArmy()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.TargetArmy;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsActiveRelicGolemArcanaRelic : PsuedoReflector
	{
		public GameModelAccessorsActiveRelicGolemArcanaRelic()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// Relic getters, like the golem getters, return the stored reference as is.
			return GameModelAccessors.ActiveRelic;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsTargetRelicGolemArcanaRelic : PsuedoReflector
	{
		public GameModelAccessorsTargetRelicGolemArcanaRelic()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.TargetRelic;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsTargetRegionRegion : PsuedoReflector
	{
		public GameModelAccessorsTargetRegionRegion()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// TargetRegion is returned as a Region reference with no conversion.
			return GameModelAccessors.TargetRegion;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsTargetParticipantGolemArcanaICombatParticipant : PsuedoReflector
	{
		public GameModelAccessorsTargetParticipantGolemArcanaICombatParticipant()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// Returns the target as the participant interface value stored in TargetParticipant.
			return GameModelAccessors.TargetParticipant;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsActiveParticipantGolemArcanaICombatParticipant : PsuedoReflector
	{
		public GameModelAccessorsActiveParticipantGolemArcanaICombatParticipant()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ActiveParticipant;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsCurrentRegionRegion : PsuedoReflector
	{
		public GameModelAccessorsCurrentRegionRegion()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// CurrentRegion is read independently of TargetRegion.
			return GameModelAccessors.CurrentRegion;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsActiveAbilityGolemArcanaAbility : PsuedoReflector
	{
		public GameModelAccessorsActiveAbilityGolemArcanaAbility()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// ActiveAbility is read on each Get.
			return GameModelAccessors.ActiveAbility;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsActiveStatusEffectGolemArcanaStatusEffect : PsuedoReflector
	{
		public GameModelAccessorsActiveStatusEffectGolemArcanaStatusEffect()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ActiveStatusEffect;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsTriggeringStatusEffectGolemArcanaStatusEffect : PsuedoReflector
	{
		public GameModelAccessorsTriggeringStatusEffectGolemArcanaStatusEffect()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// TriggeringStatusEffect is a separate property from ActiveStatusEffect, each with its
			// own wrapper.
			return GameModelAccessors.TriggeringStatusEffect;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsTargetInfoGolemArcanaTargetingInfo : PsuedoReflector
	{
		public GameModelAccessorsTargetInfoGolemArcanaTargetingInfo()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// TargetInfo is returned by reference, so a script that changes fields on it is
			// changing the object GameModelAccessors returned.
			return GameModelAccessors.TargetInfo;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsPreviewToHitSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsPreviewToHitSystemInt32()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// PreviewToHit is boxed as Int32 like ToHit, but read from its own property.
			return GameModelAccessors.PreviewToHit;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsPreviewActiveGolemGolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsPreviewActiveGolemGolemArcanaGolem()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// Reads PreviewActiveGolem only; it does not fall back to ActiveGolem when empty.
			return GameModelAccessors.PreviewActiveGolem;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsPreviewTargetGolemGolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsPreviewTargetGolemGolemArcanaGolem()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.PreviewTargetGolem;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsPreviewTargetRegionRegion : PsuedoReflector
	{
		public GameModelAccessorsPreviewTargetRegionRegion()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.PreviewTargetRegion;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsPreviewTargetParticipantGolemArcanaICombatParticipant : PsuedoReflector
	{
		public GameModelAccessorsPreviewTargetParticipantGolemArcanaICombatParticipant()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.PreviewTargetParticipant;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsPreviewCurrentRegionRegion : PsuedoReflector
	{
		public GameModelAccessorsPreviewCurrentRegionRegion()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// PreviewCurrentRegion is read independently of CurrentRegion.
			return GameModelAccessors.PreviewCurrentRegion;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsPreviewActiveAbilityGolemArcanaAbility : PsuedoReflector
	{
		public GameModelAccessorsPreviewActiveAbilityGolemArcanaAbility()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.PreviewActiveAbility;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastToHitSystemInt32 : PsuedoReflector
	{
		public GameModelAccessorsLastToHitSystemInt32()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// LastToHit is boxed as Int32 and read from its own property.
			return GameModelAccessors.LastToHit;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastActiveGolemGolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsLastActiveGolemGolemArcanaGolem()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// LastActiveGolem is read directly with no fallback.
			return GameModelAccessors.LastActiveGolem;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastTargetGolemGolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsLastTargetGolemGolemArcanaGolem()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.LastTargetGolem;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastTargetRegionRegion : PsuedoReflector
	{
		public GameModelAccessorsLastTargetRegionRegion()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.LastTargetRegion;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastTargetParticipantGolemArcanaICombatParticipant : PsuedoReflector
	{
		public GameModelAccessorsLastTargetParticipantGolemArcanaICombatParticipant()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.LastTargetParticipant;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastCurrentRegionRegion : PsuedoReflector
	{
		public GameModelAccessorsLastCurrentRegionRegion()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.LastCurrentRegion;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastActiveAbilityGolemArcanaAbility : PsuedoReflector
	{
		public GameModelAccessorsLastActiveAbilityGolemArcanaAbility()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// LastActiveAbility is the final entry of the Last group.
			return GameModelAccessors.LastActiveAbility;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsActiveModificationGolemArcanaModification : PsuedoReflector
	{
		public GameModelAccessorsActiveModificationGolemArcanaModification()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// ActiveModification is returned as stored.
			return GameModelAccessors.ActiveModification;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsModificationTargetGolemArcanaICombatParticipant : PsuedoReflector
	{
		public GameModelAccessorsModificationTargetGolemArcanaICombatParticipant()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// ModificationTarget and ModificationOriginalTarget are separate reads, so a script
			// can compare them to see whether the target changed.
			return GameModelAccessors.ModificationTarget;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsModificationCreatorGolemArcanaICombatParticipant : PsuedoReflector
	{
		public GameModelAccessorsModificationCreatorGolemArcanaICombatParticipant()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ModificationCreator;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsModificationOriginalTargetGolemArcanaICombatParticipant : PsuedoReflector
	{
		public GameModelAccessorsModificationOriginalTargetGolemArcanaICombatParticipant()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ModificationOriginalTarget;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsModificationTargetCurrentLocationRegion : PsuedoReflector
	{
		public GameModelAccessorsModificationTargetCurrentLocationRegion()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// Returns the Region held in ModificationTargetCurrentLocation.
			return GameModelAccessors.ModificationTargetCurrentLocation;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsModificationTargetAbilityGolemArcanaAbility : PsuedoReflector
	{
		public GameModelAccessorsModificationTargetAbilityGolemArcanaAbility()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ModificationTargetAbility;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsModificationOwnerGolemArcanaICombatParticipant : PsuedoReflector
	{
		public GameModelAccessorsModificationOwnerGolemArcanaICombatParticipant()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.ModificationOwner;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsModificationSourceGolemArcanaAbility : PsuedoReflector
	{
		public GameModelAccessorsModificationSourceGolemArcanaAbility()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// ModificationSource is returned as stored, with no conversion.
			return GameModelAccessors.ModificationSource;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsModificationTargetGolemGolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsModificationTargetGolemGolemArcanaGolem()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// ModificationTargetGolem is read separately from ModificationTarget.
			return GameModelAccessors.ModificationTargetGolem;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastGolemSelectedGolemArcanaGolem : PsuedoReflector
	{
		public GameModelAccessorsLastGolemSelectedGolemArcanaGolem()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return GameModelAccessors.LastGolemSelected;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsLastManaWellUsedManaWell : PsuedoReflector
	{
		public GameModelAccessorsLastManaWellUsedManaWell()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// LastManaWellUsed is returned as stored, possibly null.
			return GameModelAccessors.LastManaWellUsed;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsHasModelSystemBoolean : PsuedoReflector
	{
		public GameModelAccessorsHasModelSystemBoolean()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// Returns a boxed bool. A script can test it before reading Model-dependent getters.
			return GameModelAccessors.HasModel;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	class GameModelAccessorsTriggeringAbilityGolemArcanaAbility : PsuedoReflector
	{
		public GameModelAccessorsTriggeringAbilityGolemArcanaAbility()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// TriggeringAbility is read separately from ActiveAbility.
			return GameModelAccessors.TriggeringAbility;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Instance property wrapper for Action.conditionalDescription with a working Get and Set.
	/// </summary>
	class ActionEngineActionconditionalDescriptionActionEngineConditionalDescription : PsuedoReflector
	{
		public ActionEngineActionconditionalDescriptionActionEngineConditionalDescription()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// The same reflector serves both get and set for conditionalDescription. Only the get
			// side is registered in the constructor, so Set is reached only if a caller uses this
			// object directly.
			return (instance as ActionEngine.Action).conditionalDescription;
		}
		/// <summary>
		/// The value is cast directly to ConditionalDescription, so null is stored as null and any
		/// other type throws InvalidCastException. A non-Action instance makes the "as" cast null
		/// and the assignment throws NullReferenceException.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as ActionEngine.Action).conditionalDescription = (ActionEngine.ConditionalDescription)value;
		}
	}

	/// <summary>
	/// Getter for AddGameRule.ResultType, registered for both get and set.
	/// </summary>
	class GolemArcanaAddGameRuleResultTypeSystemType : PsuedoReflector
	{
		public GolemArcanaAddGameRuleResultTypeSystemType()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// ResultType is returned as the stored System.Type. Callers compare it, so the value
			// must not be converted to text.
			return (instance as GolemArcana.AddGameRule).ResultType;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Instance wrapper for ModStat.Duration with both Get and Set implemented.
	/// </summary>
	class GolemArcanaModStatDurationSystemInt32 : PsuedoReflector
	{
		public GolemArcanaModStatDurationSystemInt32()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// The read goes through a ModStat cast, so the instance must be a ModStat or Get
			// throws NullReferenceException.
			return (instance as GolemArcana.ModStat).Duration;
		}
		/// <summary>
		/// The value must be a boxed Int32: 3 sets Duration to 3, while "3" or a boxed long throws
		/// InvalidCastException, and null throws NullReferenceException on unboxing.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as GolemArcana.ModStat).Duration = (int)value;
		}
	}

	/// <summary>
	/// Wrapper for Name that reads through Action and writes through AddGameRule.
	/// </summary>
	class ActionEngineActionNameSystemString : PsuedoReflector
	{
		public ActionEngineActionNameSystemString()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Any Action subclass satisfies this cast, so reading Name works on every action type
		/// registered under Action.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return (instance as ActionEngine.Action).Name;
		}
		/// <summary>
		/// This setter casts to AddGameRule, while Get reads through the Action base. The same
		/// object is registered as a getter on Action and as a setter on AddGameRule, so it must
		/// only be handed AddGameRule instances when setting.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as GolemArcana.AddGameRule).Name = (string)value;
		}
	}

	class ActionEngineActionFloatieSystemString : PsuedoReflector
	{
		public ActionEngineActionFloatieSystemString()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		/// <summary>
		/// Reads Floatie through the Action base, accepting any Action.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return (instance as ActionEngine.Action).Floatie;
		}
		/// <summary>
		/// The (string) cast accepts null, but throws InvalidCastException for any non-string
		/// value. No conversion is done the way Convert.ToString does in the call wrappers.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as GolemArcana.AddGameRule).Floatie = (string)value;
		}
	}

	class ActionEngineActionShortDescriptionSystemString : PsuedoReflector
	{
		public ActionEngineActionShortDescriptionSystemString()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// Reads ShortDescription through the Action base, accepting any Action.
			return (instance as ActionEngine.Action).ShortDescription;
		}
		/// <summary>
		/// Same rule as the other string setters: the value must already be a string or null, and
		/// the instance must be an AddGameRule or the "as" cast yields null.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as GolemArcana.AddGameRule).ShortDescription = (string)value;
		}
	}

	/// <summary>
	/// Read-only wrapper for Action.ChildCount.
	/// </summary>
	class ActionEngineActionChildCountSystemInt32 : PsuedoReflector
	{
		public ActionEngineActionChildCountSystemInt32()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// ChildCount is read-only here; only a getter is registered.
			return (instance as ActionEngine.Action).ChildCount;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Getter for ChargeAction.ResultType, registered for both get and set.
	/// </summary>
	class GolemArcanaChargeActionResultTypeSystemType : PsuedoReflector
	{
		public GolemArcanaChargeActionResultTypeSystemType()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// The cast is to ChargeAction only, so this entry cannot read ResultType from a
			// sibling action class.
			return (instance as GolemArcana.ChargeAction).ResultType;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Getter for ColossusObliterateAction.ResultType.
	/// </summary>
	class GolemArcanaColossusObliterateActionResultTypeSystemType : PsuedoReflector
	{
		public GolemArcanaColossusObliterateActionResultTypeSystemType()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// Only ColossusObliterateAction instances pass the "as" cast here.
			return (instance as GolemArcana.ColossusObliterateAction).ResultType;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Getter for CreateConstruct.ResultType.
	/// </summary>
	class GolemArcanaCreateConstructResultTypeSystemType : PsuedoReflector
	{
		public GolemArcanaCreateConstructResultTypeSystemType()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.CreateConstruct).ResultType;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Getter for ModStat.ResultType; ModStat's Duration has its own wrapper.
	/// </summary>
	class GolemArcanaModStatResultTypeSystemType : PsuedoReflector
	{
		public GolemArcanaModStatResultTypeSystemType()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.ModStat).ResultType;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Getter for CreateStatusEffect.ResultType.
	/// </summary>
	class GolemArcanaCreateStatusEffectResultTypeSystemType : PsuedoReflector
	{
		public GolemArcanaCreateStatusEffectResultTypeSystemType()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			return (instance as GolemArcana.CreateStatusEffect).ResultType;
		}
		public override void Set(object instance, int index, object value)
		{
		}
	}

	/// <summary>
	/// Instance wrapper for CreateStatusEffect.Duration with both Get and Set implemented.
	/// </summary>
	class GolemArcanaCreateStatusEffectDurationSystemInt32 : PsuedoReflector
	{
		public GolemArcanaCreateStatusEffectDurationSystemInt32()
		{
		}
		public override object Call(object instance, object[] inputs)
		{
			return null;
		}
		public override object Get(object instance, int index)
		{
			// The instance is cast with "as", so an object of another type becomes null and the
			// property read throws NullReferenceException rather than InvalidCastException.
			return (instance as GolemArcana.CreateStatusEffect).Duration;
		}
		/// <summary>
		/// Unboxing with (int) only accepts a boxed Int32. A boxed long, short or double from a
		/// script throws InvalidCastException here, even though Call paths accept them through
		/// Convert.ToInt32.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
			(instance as GolemArcana.CreateStatusEffect).Duration = (int)value;
		}
	}

	/// <summary>
	/// Wraps the static GolemUtils.DamageGolem so scripts can damage a unit by name. It is the only
	/// call registered after the setters, and it needs an instance of this class to do it.
	/// </summary>
	class GolemArcanaGolemUtilsDamageGolemGolemArcanaGolemSystemInt32 : PsuedoReflector
	{
		/// <summary>
		/// Stateless like every wrapper here, so nothing carries over between calls.
		/// </summary>
		public GolemArcanaGolemUtilsDamageGolemGolemArcanaGolemSystemInt32()
		{
		}
		public override object Call(object instance, object[] inputs)
		{

			// The golem is a direct cast, so a null input reaches DamageGolem as null, and a
			// non-Golem throws InvalidCastException. The amount goes through Convert.ToInt32, so a
			// boxed long, double or numeric string is accepted. Convert rounds halves to even, so
			// 2.5 becomes 2 and 3.5 becomes 4. Values outside Int32 range throw OverflowException.
			GolemArcana.GolemUtils.DamageGolem((GolemArcana.Golem)inputs[0],Convert.ToInt32(inputs[1]));
			return null;
		}
		/// <summary>
		/// Reading DamageGolem as a property yields null rather than an error.
		/// </summary>
		public override object Get(object instance, int index)
		{
			return null;
		}
		/// <summary>
		/// Writing to this entry is silently ignored.
		/// </summary>
		public override void Set(object instance, int index, object value)
		{
		}
	}

}
