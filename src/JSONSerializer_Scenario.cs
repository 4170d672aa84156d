/*
 * Builds a JSON-ready Hashtable from a Scenario: it copies scalar fields, writes enums by name,
 * and turns each rule dictionary and struct array into an ArrayList of tables produced by
 * JSONSerializer_Structs. SerializeToString then encodes that table as a JSON string with
 * NGUIJson.
 */
using UnityEngine;
using System;
using System.Collections;
using GolemArcana;

public class JSONSerializer_Scenario : MonoBehaviour {
	
	public static Hashtable SerializeToHashtable(Scenario obj){
		Hashtable json = new Hashtable();
		
		json.Add("uiRep", JSONSerializer_Structs.SerializeToHashtable_UIRep(obj.uiRep));
		
		json.Add("developmentState", obj.developmentState.ToString());
		json.Add("scenarioID", obj.scenarioID);
		// These settings are written as fixed values rather than read from obj:
		// allowManualDiceEntry is always true, and isTutorial and allowScreenTaps are always
		// false.
		bool isSandbox = true;
		json.Add("allowManualDiceEntry", isSandbox);
		bool isTutorial = false;
		json.Add("isTutorial", isTutorial);
		bool isInputlocked = false;
		json.Add("allowScreenTaps", isInputlocked);
		json.Add("isUserScenario", obj.isUserScenario);
		json.Add("roundLimit", obj.roundLimit);
		json.Add("numberOfArmies", obj.numberOfArmies);
		// deploymentType is always written as the AllOn name and deploymentRoundLimit as -1,
		// whatever obj holds.
		DeploymentType dtype = DeploymentType.DeploymentType_AllOn;
		json.Add("deploymentType", dtype.ToString());
		int deployturnlimit = -1;
		json.Add("deploymentRoundLimit", deployturnlimit);
		json.Add("deploymentOrder", obj.deploymentOrder.ToString());
		
		// Only the rule values are written, in the dictionary's key enumeration order; this method
		// does not add the round-number keys.
		ArrayList vps = new ArrayList(obj.victoryPointRules.Keys.Count);
		foreach (int roundNumber in obj.victoryPointRules.Keys){
			VictoryPointRule vpRule = obj.victoryPointRules[roundNumber];
			Hashtable rule = JSONSerializer_Structs.SerializeToHashtable_VictoryPointRule(vpRule);
			vps.Add(rule);
		}
		json.Add("victoryPointRules", vps);
		
		ArrayList mana = new ArrayList(obj.armyManaRules.Keys.Count);
		foreach (int armyNo in obj.armyManaRules.Keys){
			ArmyManaRule rule = obj.armyManaRules[armyNo];
			Hashtable jRule = JSONSerializer_Structs.SerializeToHashtable_ArmyManaRule(rule);
			mana.Add(jRule);
		}
		json.Add("armyManaRules", mana);
		
		ArrayList makeups = new ArrayList(obj.armyMakeupRules.Keys.Count);
		foreach (int armyNo in obj.armyMakeupRules.Keys){
			ArmyMakeupRule rule = obj.armyMakeupRules[armyNo];
			Hashtable jRule = JSONSerializer_Structs.SerializeToHashtable_ArmyMakeupRule(rule);
			makeups.Add(jRule);
		}
		json.Add("armyMakeupRules", makeups);
		
		// Arrays are copied in index order. Each is read through Length, so these fields must be
		// non-null, and an empty array gives an empty list.
		ArrayList maptiles = new ArrayList(obj.requiredMapTiles.Length);
		for (int i=0; i<obj.requiredMapTiles.Length; i++){
			TileInstance tile = obj.requiredMapTiles[i];
			Hashtable jTile = JSONSerializer_Structs.SerializeToHashtable_TileInstance(tile);
			maptiles.Add(jTile);
		}
		json.Add("requiredMapTiles", maptiles);
		
		ArrayList spawns = new ArrayList(obj.deploymentLocations.Length);
		for (int i=0; i<obj.deploymentLocations.Length; i++){
			DeploymentLocation loc = obj.deploymentLocations[i];
			Hashtable jLoc = JSONSerializer_Structs.SerializeToHashtable_DeploymentLocation(loc);
			spawns.Add(jLoc);
		}
		json.Add("deploymentLocations", spawns);
		
		ArrayList capZones = new ArrayList(obj.captureLocations.Length);
		for (int i=0; i<obj.captureLocations.Length; i++){
			CaptureZone zone = obj.captureLocations[i];
			Hashtable jZone = JSONSerializer_Structs.SerializeToHashtable_CaptureZone(zone);
			capZones.Add(jZone);
		}
		json.Add("captureLocations", capZones);
		
		ArrayList manaDists = new ArrayList(obj.manaDistributionRules.Length);
		for (int i=0; i<obj.manaDistributionRules.Length; i++){
			ManaDistributionRule rule = obj.manaDistributionRules[i];
			Hashtable jRule = JSONSerializer_Structs.SerializeToHashtable_ManaDistributionRule(rule);
			manaDists.Add(jRule);
		}
		json.Add("manaDistributionRules", manaDists);
		
		return json;
	}
	
	public static string SerializeToString(Scenario obj){
		Hashtable json = SerializeToHashtable(obj);
		return NGUIJson.jsonEncode(json);
	}
}
