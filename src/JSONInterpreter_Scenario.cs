/*
 * Fills a Scenario from a parsed JSON Hashtable. Each key is matched by reflection to a public
 * field of Scenario. Known keys go to parsers in this class or in JSONInterpreter_Structs, and all
 * other values go to JSONInterpreter_Simple.TrySetValueType. Rule and prebuilt-army lists are
 * rebuilt as maps keyed by each entry's applicableArmyIdx. Triggers are read only when a GameModel
 * is supplied. After every key is handled, a MapReference is built from the scenario's tile and
 * deployment arrays. Hashtable enumeration order is not defined, so no branch may depend on
 * another key having been processed first. The helpers expect JSON numbers as boxed doubles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq.Expressions;
using ZENVORIA.Logging;
using UnityEngine;

// Want a class to take a Hashtable and convert it into an object

public class JSONInterpreter_Scenario : MonoBehaviour
{
    /// <summary>
    /// Keys that match no Scenario field, and keys with null values, are logged and skipped, so the
    /// field keeps its earlier value. Malformed shapes, such as a non-array where an array is
    /// expected, throw InvalidCastException out of this method. The final MapReference step reads
    /// scenario.requiredMapTiles and scenario.deploymentLocations whether or not this JSON set
    /// them, so both must be non-null arrays by then.
    /// </summary>
    public static void InterpretScenario(Hashtable json, Scenario scenario, GameModel model = null)
    {
        ILog logger = Logger.GetLogger("JSONInterpreter.Scenario");
        // Returns before activeModel is touched, so a null table leaves the scenario unchanged.
        if (json == null)
        {
            logger.Error("Cannot interpret NULL JSON");
            return;
        }
        // Assigned before the loop because the scenarioTriggers branch reads activeModel; passing
        // no model makes that branch a no-op.
        scenario.activeModel = model;
        IDictionaryEnumerator enumerator = json.GetEnumerator();
        Type scenarioType = typeof(Scenario);
        while (enumerator.MoveNext())
        {
            String jsonKey = (String)enumerator.Key;
            object jsonValue = enumerator.Value;

            // Type.GetField(string) finds only public fields and matches case-sensitively, so
            // "VictoryPointRules" would be logged as missing rather than matched.
            FieldInfo scenarioField = scenarioType.GetField(jsonKey);
            if (scenarioField == null)
            {
                logger.Warn("Could not find field " + jsonKey);
                continue;
            }
            Type fieldType = scenarioField.FieldType;
            // Tested after the field lookup, so an unknown key is reported as missing even when
            // its value is null.
            if (jsonValue == null)
            {
                logger.Warn("Null value for field " + jsonKey);
                continue;
            }
            Type jsonType = jsonValue.GetType();

            // These key-specific branches are tested before the generic enum, UIRep and value-type
            // branches. Even so, each key must still name a real Scenario field, or the lookup
            // above skips it.
            if (jsonKey == "victoryPointRules")
            {
                // Expects an ArrayList whose elements are all Hashtables; any other shape throws
                // here or in the loop.
                ArrayList jsonArray = (ArrayList)jsonValue;
                int arrayLength = jsonArray.Count;
                // Every entry is parsed before the map is cleared. If a parse throws, the previous
                // rules stay in place instead of leaving an empty map.
                GolemArcana.VictoryPointRule[] vprArray = new GolemArcana.VictoryPointRule[arrayLength];
                for (int idx = 0; idx < arrayLength; idx++)
                {
                    vprArray[idx] = InterpretVictoryPointRule((Hashtable)jsonArray[idx]);
                }
                // Clearing first means the JSON list replaces the existing rules rather than
                // merging with them.
                scenario.victoryPointRules.Clear();
                for (int idx = 0; idx < vprArray.Length; idx++)
                {
                    GolemArcana.VictoryPointRule rule = vprArray[idx];
                    // The map key is the rule's own applicableArmyIdx, so lookups are by the army
                    // index each rule names, not by its position in the JSON list.
                    scenario.victoryPointRules.Add( rule.applicableArmyIdx, rule );
                }
            }
            else if (jsonKey == "armyManaRules")
            {
                // Follows the same parse, then clear, then add sequence as victoryPointRules,
                // keyed by applicableArmyIdx.
                ArrayList jsonArray = (ArrayList)jsonValue;
                int arrayLength = jsonArray.Count;
                GolemArcana.ArmyManaRule[] vprArray = new GolemArcana.ArmyManaRule[arrayLength];
                for (int idx = 0; idx < arrayLength; idx++)
                {
                    vprArray[idx] = InterpretArmyManaRule((Hashtable)jsonArray[idx]);
                }
                scenario.armyManaRules.Clear();
                for (int idx = 0; idx < vprArray.Length; idx++)
                {
                    GolemArcana.ArmyManaRule rule = vprArray[idx];
                    scenario.armyManaRules.Add(rule.applicableArmyIdx, rule);
                }
            }
            else if (jsonKey == "armyMakeupRules")
            {
                // Follows the same sequence for makeup rules; each entry is parsed by
                // InterpretArmyMakeupRule below.
                ArrayList jsonArray = (ArrayList)jsonValue;
                int arrayLength = jsonArray.Count;
                GolemArcana.ArmyMakeupRule[] vprArray = new GolemArcana.ArmyMakeupRule[arrayLength];
                for (int idx = 0; idx < arrayLength; idx++)
                {
                    vprArray[idx] = InterpretArmyMakeupRule((Hashtable)jsonArray[idx]);
                }
                scenario.armyMakeupRules.Clear();
                for (int idx = 0; idx < vprArray.Length; idx++)
                {
                    GolemArcana.ArmyMakeupRule rule = vprArray[idx];
                    scenario.armyMakeupRules.Add(rule.applicableArmyIdx, rule);
                }
            }
            else if (jsonKey == "prebuiltArmies")
            {
                // Prebuilt armies are parsed by JSONInterpreter_Structs.InterpretArmyMakeup and
                // keyed by applicableArmyIdx, the same way the rules are.
                ArrayList jsonArray = (ArrayList)jsonValue;
                int arrayLength = jsonArray.Count;
                GolemArcana.ArmyMakeup[] makeupsArray = new GolemArcana.ArmyMakeup[arrayLength];
                for (int idx = 0; idx < arrayLength; idx++)
                {
                    makeupsArray[idx] = JSONInterpreter_Structs.InterpretArmyMakeup((Hashtable)jsonArray[idx]);
                }

                scenario.prebuiltArmies.Clear();
                for (int idx = 0; idx < makeupsArray.Length; idx++)
                {
                    GolemArcana.ArmyMakeup makeup = makeupsArray[idx];
                    scenario.prebuiltArmies.Add(makeup.applicableArmyIdx, makeup);
                }
            }
            else if (jsonKey == "requiredMapTiles")
            {
                // Reads enumerator.Value directly, which is the same object as jsonValue.
                ArrayList jsonArray = (ArrayList)enumerator.Value;
                int arrayLength = jsonArray.Count;
                GolemArcana.TileInstance[] tiles = new GolemArcana.TileInstance[arrayLength];
                for (int idx = 0; idx < arrayLength; idx++)
                {
                    // The helper receives the array being filled and the current index along with
                    // the entry. Slots after idx are still unset when it runs.
                    tiles[idx] = JSONInterpreter_Structs.InterpretTileInstance((Hashtable)jsonArray[idx], tiles, idx);
                }
                // Stores a new array through reflection, replacing any earlier tiles wholesale.
                // The MapReference at the end copies from this field.
                scenarioField.SetValue(scenario, tiles);
            }
            else if (jsonKey == "deploymentLocations" ||
                     jsonKey == "artifactLocations")
            {
                ArrayList jsonArray = (ArrayList)jsonValue;
                int arrayLength = jsonArray.Count;
                GolemArcana.DeploymentLocation[] locations = new GolemArcana.DeploymentLocation[arrayLength];
                for (int idx = 0; idx < arrayLength; idx++)
                {
                    locations[idx] = JSONInterpreter_Structs.InterpretDeploymentLocation((Hashtable)jsonArray[idx]);
                }
                scenarioField.SetValue(scenario, locations);
            }
            else if (jsonKey == "manaDistributionRules")
            {
                ArrayList jsonArray = (ArrayList)jsonValue;
                int arrayLength = jsonArray.Count;
                GolemArcana.ManaDistributionRule[] locations = new GolemArcana.ManaDistributionRule[arrayLength];
                for (int idx = 0; idx < arrayLength; idx++)
                {
                    locations[idx] = InterpretManaDistributionRule((Hashtable)jsonArray[idx]);
                }
                scenarioField.SetValue(scenario, locations);
            }
            else if (jsonKey == "captureLocations")
            {
                ArrayList jsonArray = (ArrayList)jsonValue;
                int arrayLength = jsonArray.Count;
                GolemArcana.CaptureZone[] locations = new GolemArcana.CaptureZone[arrayLength];
                for (int idx = 0; idx < arrayLength; idx++)
                {
                    locations[idx] = InterpretCaptureZone((Hashtable)jsonArray[idx]);
                }
                scenarioField.SetValue(scenario, locations);
            }
            else if (jsonKey == "scenarioTriggers")
            {
                // Triggers need activeModel.Environment to parse. Without a model this key is
                // skipped silently, with no warning logged.
                if( scenario.activeModel != null )
                {
                    ArrayList jsonArray = (ArrayList)jsonValue;
                    // The foreach casts each element to Hashtable, so a non-table entry throws
                    // InvalidCastException.
                    foreach (Hashtable trigHash in jsonArray)
                    {
                        GolemArcana.ScenarioTrigger trigger = new GolemArcana.ScenarioTrigger();
                        trigger.FromJSON(scenario.activeModel.Environment, trigHash);
                        List<GolemArcana.ScenarioTrigger> triggers = null;
                        // Each triggering event gets its own list, created the first time that
                        // event appears.
                        if (!scenario.scenarioTriggers.TryGetValue( trigger.triggeringEvent, out triggers ) )
                        {
                            triggers = new List<GolemArcana.ScenarioTrigger>();
                        }
                        triggers.Add(trigger);
                        // Writing back through the indexer stores a newly created list. For an
                        // existing list it reassigns the same reference.
                        scenario.scenarioTriggers[trigger.triggeringEvent] = triggers;
                        // These three trigger collections are never cleared here, so calling this
                        // twice with the same scenario accumulates triggers. A later trigger with
                        // a duplicate Name replaces the earlier one in namedScenarioTriggers, but
                        // both stay in allScenarioTriggers.
                        scenario.allScenarioTriggers.Add(trigger);
                        scenario.namedScenarioTriggers[trigger.Name] = trigger;
                    }
                }
            }
            else if (jsonKey == "eventUnlockCodes")
            {
                String codes = (String)jsonValue;
                // Empty pieces are dropped but whitespace is kept. For example "a,,b" gives
                // ["a","b"] and "a, b" gives ["a"," b"].
                String[] codesArray = codes.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                scenario.eventUnlockCodes = codesArray;
            }
            else if (fieldType.IsEnum)
            {
                // Enum fields take only string names. Enum.Parse is case-sensitive and throws
                // ArgumentException on a name that is not a member.
                if (jsonType != typeof(String))
                {
                    logger.Warn(fieldType.Name + " Enum: expected string value, recieved " + jsonType.Name);
                    continue;
                }
                scenarioField.SetValue(scenario, Enum.Parse(fieldType, (String)jsonValue));
            }
            else if (fieldType == typeof(GolemArcana.UIRep))
            {
                scenario.uiRep = JSONInterpreter_Structs.InterpretUIRep((Hashtable)jsonValue);
            }
            else
            {
                // TrySetValueType accepts an exact type match, or a double for int, float or
                // double fields, and converts with Convert.ChangeType. Conversion to int rounds to
                // the nearest value, with ties to even, so 2.7 becomes 3. The helpers below use
                // (int) casts instead, which truncate, so 2.7 becomes 2 there.
                JSONInterpreter_Simple.TrySetValueType(scenarioField, scenario, jsonValue, fieldType, jsonType, logger);
            }
        }

        // create a MapReference from the requiredMapTiles / deploymentLocations in this Scenario
        GolemArcana.MapReference mapRef = new GolemArcana.MapReference();
        // mapLayout gets its own array, so assigning into a slot of scenario.requiredMapTiles
        // later does not change the map reference's slots.
        mapRef.mapLayout = new GolemArcana.TileInstance[scenario.requiredMapTiles.Length];
        for (int idx = 0; idx < scenario.requiredMapTiles.Length; ++idx)
        {
            mapRef.mapLayout[idx] = scenario.requiredMapTiles[idx];
        }
        // Built the same way, with spawnLocations copied from deploymentLocations.
        mapRef.spawnLocations = new GolemArcana.DeploymentLocation[scenario.deploymentLocations.Length];
        for (int idx = 0; idx < scenario.deploymentLocations.Length; ++idx)
        {
            mapRef.spawnLocations[idx] = scenario.deploymentLocations[idx];
        }
        // Rebuilt on every call, replacing any earlier MapReference.
        scenario.mapLayout = mapRef;
    }

    /// <summary>
    /// Starts from defaults of 5 for victoryPointLimit, 0 for armyDestructionBonus and 5 for
    /// lastArmyStandingBonus, and JSON keys override them. A key must name a public
    /// VictoryPointRule field, or it is warned about and skipped. A key that names a field but has
    /// no case below is ignored silently.
    /// </summary>
    public static GolemArcana.VictoryPointRule InterpretVictoryPointRule(Hashtable json)
    {
        GolemArcana.VictoryPointRule vpRule = new GolemArcana.VictoryPointRule();
        vpRule.victoryPointLimit             = 5;
        vpRule.armyDestructionBonus          = 0;
        vpRule.lastArmyStandingBonus         = 5;

        ILog logger = Logger.GetLogger("JSONInterpreter_Scenario.InterpretVictoryPointRule");
        IDictionaryEnumerator enumerator = json.GetEnumerator();
        Type VPRType = typeof(GolemArcana.VictoryPointRule);
        // Collected here and assigned after the loop, so a rule with no descriptions key gets an
        // empty array rather than null.
        List<String> descs = new List<String>();
        while (enumerator.MoveNext())
        {
            String jsonKey = (String)enumerator.Key;
            object jsonValue = enumerator.Value;

            // The field lookup only filters keys; values are still assigned by the switch, not by
            // reflection.
            FieldInfo vprField = VPRType.GetField(jsonKey);
            if (vprField == null)
            {
                logger.Warn("Could not find field " + jsonKey);
                continue;
            }

            switch (jsonKey)
            {
                case "uiRep":
                    vpRule.uiRep = JSONInterpreter_Structs.InterpretUIRep((Hashtable)jsonValue);
                    break;
                case "applicableArmyIdx":
                    // The boxed value must be a double before the int cast, so a boxed int or a
                    // string throws InvalidCastException. The cast truncates, so 4.9 becomes 4.
                    vpRule.applicableArmyIdx = (int)((double)enumerator.Value);
                    break;
                case "victoryPointLimit":
                    vpRule.victoryPointLimit = (int)((double)enumerator.Value);
                    break;
                case "golemDestructionMultiplier":
                    // Narrowed from double to float, which may lose precision in the last digits.
                    vpRule.golemDestructionMultiplier = (float)((double)enumerator.Value);
                    break;
                case "warspriteDestructionVP":
                    vpRule.warspriteDestructionVP = (int)((double)enumerator.Value);
                    break;
                case "ogreDestructionVP":
                    vpRule.ogreDestructionVP = (int)((double)enumerator.Value);
                    break;
                case "titanDestructionVP":
                    vpRule.titanDestructionVP = (int)((double)enumerator.Value);
                    break;
                case "colossusDestructionVP":
                    vpRule.colossusDestructionVP = (int)((double)enumerator.Value);
                    break;
                case "armyDestructionBonus":
                    vpRule.armyDestructionBonus = (int)((double)enumerator.Value);
                    break;
                case "lastArmyStandingBonus":
                    vpRule.lastArmyStandingBonus = (int)((double)enumerator.Value);
                    break;
                case "artifactPickupPoints":
                    vpRule.artifactPickupPoints = (int)((double)enumerator.Value);
                    break;
                case "artifactDropoffPoints":
                    vpRule.artifactDropoffPoints = (int)((double)enumerator.Value);
                    break;
                case "descriptions":
                    // Every element must be a string; each is appended in order.
                    ArrayList jsonArray = (ArrayList)enumerator.Value;
                    int arrayLength = jsonArray.Count;
                    for (int idx = 0; idx < arrayLength; idx++)
                    {
                        descs.Add((String)jsonArray[idx]);
                    }
                    break;
                default:
                    //do nothing by default
                    break;
            }
        }
        // Push descriptions
        vpRule.descriptions = descs.ToArray();

        return vpRule;
    }

    /// <summary>
    /// Unlike the victory point rule, no defaults are set here, so absent keys keep whatever new
    /// ArmyManaRule() gives. Unknown keys are warned about and skipped; numbers are truncating
    /// casts from boxed doubles.
    /// </summary>
    public static GolemArcana.ArmyManaRule InterpretArmyManaRule(Hashtable json)
    {
        GolemArcana.ArmyManaRule amRule= new GolemArcana.ArmyManaRule();

        ILog logger = Logger.GetLogger("JSONInterpreter_Scenario.InterpretArmyManaRule");
        IDictionaryEnumerator enumerator = json.GetEnumerator();
        Type VPRType = typeof(GolemArcana.ArmyManaRule);
        while (enumerator.MoveNext())
        {
            String jsonKey = (String)enumerator.Key;

            // Only public ArmyManaRule fields pass this check; a key that passes but has no case
            // below is ignored.
            FieldInfo vprField = VPRType.GetField(jsonKey);
            if (vprField == null)
            {
                logger.Warn("Could not find field " + jsonKey);
                continue;
            }

            switch (jsonKey)
            {
                case "applicableArmyIdx":
                    amRule.applicableArmyIdx = (int)((double)enumerator.Value);
                    break;
                case "baseManaPerTurn":
                    amRule.baseManaPerTurn = (int)((double)enumerator.Value);
                    break;
                case "deadGolemManaMultiplier":
                    // Narrowed from double to float.
                    amRule.deadGolemManaMultiplier = (float)((double)enumerator.Value);
                    break;
                case "deadWarspriteMana":
                    amRule.deadWarspriteMana = (int)((double)enumerator.Value);
                    break;
                case "deadOgreMana":
                    amRule.deadOgreMana = (int)((double)enumerator.Value);
                    break;
                case "deadTitanMana":
                    amRule.deadTitanMana = (int)((double)enumerator.Value);
                    break;
                case "deadColossusMana":
                    amRule.deadColossusMana = (int)((double)enumerator.Value);
                    break;
                default:
                    //do nothing by default
                    break;
            }
        }
        return amRule;
    }

    /// <summary>
    /// Scalars are set as their keys arrive. String-list keys append to local lists that are
    /// converted to arrays on the object. A key repeated within one table cannot occur, so each
    /// list receives one JSON array at most.
    /// </summary>
    public static GolemArcana.ArmyMakeupRule InterpretArmyMakeupRule(Hashtable json)
    {
        GolemArcana.ArmyMakeupRule amr = new GolemArcana.ArmyMakeupRule();

        ILog logger = Logger.GetLogger("JSONInterpreter_Scenario.InterpretArmyMakeupRule");
        IDictionaryEnumerator enumerator = json.GetEnumerator();
        Type makeupType = typeof(GolemArcana.ArmyMakeupRule);
        // These lists live for the whole call and are copied into arrays after each key is
        // handled.
        List<String> permittedArcana = new List<String>();
        List<String> requiredGolems = new List<String>();
        List<String> requiredKnights = new List<String>();
        List<String> requiredRelics = new List<String>();
        List<String> requiredAncientOnes = new List<String>();
        List<String> bannedGolems = new List<String>();
        List<String> bannedKnights = new List<String>();
        List<String> bannedRelics = new List<String>();
        List<String> bannedAncientOnes = new List<String>();
        List<String> descriptions = new List<String>();
        while (enumerator.MoveNext() )
        {
            String jsonKey = (String)enumerator.Key;
            
            // A key without a matching public field skips the rest of the loop body, including the
            // array copy at the end of that iteration.
            FieldInfo factionField = makeupType.GetField(jsonKey);
            if (factionField == null)
            {
                logger.Warn("Could not find field " + jsonKey);
                continue;
            }

            switch (jsonKey)
            {
                case "applicableArmyIdx":
                    amr.applicableArmyIdx = (int)((double)enumerator.Value);
                    break;
                case "minBuildPoints":
                    amr.minBuildPoints = (int)((double)enumerator.Value);
                    break;
                case "maxBuildPoints":
                    amr.maxBuildPoints = (int)((double)enumerator.Value);
                    break;
                case "alliances":
                    amr.alliances = (int)((double)enumerator.Value);
                    break;
                // Reached only when ArmyMakeupRule has a public field named "description". The
                // text becomes the fourth UIRep constructor argument, with "ArmyMakeupRule" first
                // and empty strings in between.
                case "description":
                    {
                        GolemArcana.UIRep rep = new GolemArcana.UIRep(
                            "ArmyMakeupRule", string.Empty, string.Empty, (string)enumerator.Value );
                        amr.uiRep = rep;
                        break;
                    }

                case "preferedFacing":
                    // Case-sensitive parse; an unknown facing name throws ArgumentException.
                    amr.preferedFacing = (GolemArcana.GameFacing)Enum.Parse(typeof(GolemArcana.GameFacing), (string)enumerator.Value);
                    break;

                case "permittedFaction":
                    amr.permittedFactionName = (string)enumerator.Value;
                    // A null or empty name is replaced before parsing, so it resolves to
                    // Faction_None instead of throwing. The replaced name is also kept in
                    // permittedFactionName.
                    if( string.IsNullOrEmpty(amr.permittedFactionName) )
                    {
                        amr.permittedFactionName = "Faction_None";
                    }
                    amr.permittedFaction = (GolemArcana.Faction)Enum.Parse(typeof(GolemArcana.Faction), amr.permittedFactionName);
                    break;

                case "permittedArcana":
                    // jsonArray and arrayLength are declared in this section but scoped to the
                    // whole switch, so the later list cases assign them instead of redeclaring.
                    ArrayList jsonArray = (ArrayList)enumerator.Value;
                    int arrayLength = jsonArray.Count;
                    for (int idx = 0; idx < arrayLength; idx++)
                    {
                        permittedArcana.Add((String)jsonArray[idx]);
                    }
                    break;

                case "minimumWarsprites":
                    // All minimum and maximum counts below are truncating casts from boxed
                    // doubles, with no check that a minimum is at most its maximum.
                    amr.minimumWarsprites = (int)((double)enumerator.Value);
                    break;
                case "maximumWarsprites":
                    amr.maximumWarsprites = (int)((double)enumerator.Value);
                    break;
                case "minimumOgres":
                    amr.minimumOgres = (int)((double)enumerator.Value);
                    break;
                case "maximumOgres":
                    amr.maximumOgres = (int)((double)enumerator.Value);
                    break;
                case "minimumTitans":
                    amr.minimumTitans = (int)((double)enumerator.Value);
                    break;
                case "maximumTitans":
                    amr.maximumTitans = (int)((double)enumerator.Value);
                    break;
                case "minimumColossi":
                    amr.minimumColossi = (int)((double)enumerator.Value);
                    break;
                case "maximumColossi":
                    amr.maximumColossi = (int)((double)enumerator.Value);
                    break;
                case "minimumRelics":
                    amr.minimumRelics = (int)((double)enumerator.Value);
                    break;
                case "maximumRelics":
                    amr.maximumRelics = (int)((double)enumerator.Value);
                    break;
                case "minimumAncientOnes":
                    amr.minimumAncientOnes = (int)((double)enumerator.Value);
                    break;
                case "maximumAncientOnes":
                    amr.maximumAncientOnes = (int)((double)enumerator.Value);
                    break;

                case "requiredGolems":
                    // Each list case requires every element to be a string, or the cast throws.
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for (int idx = 0; idx < arrayLength; idx++)
                    {
                        requiredGolems.Add((String)jsonArray[idx]);
                    }
                    break;
                case "requiredKnights":
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for (int idx = 0; idx < arrayLength; idx++)
                    {
                        requiredKnights.Add((String)jsonArray[idx]);
                    }
                    break;
                case "requiredRelics":
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for (int idx = 0; idx < arrayLength; idx++)
                    {
                        requiredRelics.Add((String)jsonArray[idx]);
                    }
                    break;
                case "requiredAncientOnes":
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for (int idx = 0; idx < arrayLength; idx++)
                    {
                        requiredAncientOnes.Add((String)jsonArray[idx]);
                    }
                    break;

                case "bannedGolems":
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for( int idx = 0; idx < arrayLength; ++idx )
                    {
                        bannedGolems.Add((string)jsonArray[idx]);
                    }
                    break;

                case "bannedKnights":
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for( int idx = 0; idx < arrayLength; ++idx)
                    {
                        bannedKnights.Add((string)jsonArray[idx]);
                    }
                    break;

                case "bannedRelics":
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for( int idx = 0; idx < arrayLength; ++idx )
                    {
                        bannedRelics.Add((string)jsonArray[idx]);
                    }
                    break;

                case "bannedAncientOnes":
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for( int idx = 0; idx < arrayLength; ++idx )
                    {
                        bannedAncientOnes.Add((string)jsonArray[idx]);
                    }
                    break;

                case "descriptions":
                    jsonArray = (ArrayList)enumerator.Value;
                    arrayLength = jsonArray.Count;
                    for( int idx = 0; idx < arrayLength; ++idx )
                    {
                        descriptions.Add((string)jsonArray[idx]);
                    }
                    break;

                default:
                    //do nothing by default
                    break;
            }

            // This copy runs inside the loop after every accepted key, so the arrays reflect all
            // lists so far. With an empty table, or one whose keys all fail the field lookup, it
            // never runs, and the array fields keep their constructor values.
            amr.permittedArcana = permittedArcana.ToArray();
            amr.requiredGolems = requiredGolems.ToArray();
            amr.requiredKnights = requiredKnights.ToArray();
            amr.requiredRelics = requiredRelics.ToArray();
            amr.requiredAncientOnes = requiredAncientOnes.ToArray();
            amr.bannedGolems = bannedGolems.ToArray();
            amr.bannedKnights = bannedKnights.ToArray();
            amr.bannedRelics = bannedRelics.ToArray();
            amr.bannedAncientOnes = bannedAncientOnes.ToArray();
            amr.descriptions = descriptions.ToArray();
        }

        return amr;
    }

    /// <summary>
    /// Parses one mana well rule by switching on the key alone, without reflection. Non-string keys
    /// and unrecognised keys are logged and skipped, and fields not present in the table keep their
    /// constructor values.
    /// </summary>
    public static GolemArcana.ManaDistributionRule InterpretManaDistributionRule(Hashtable json)
    {
        ILog logger = Logger.GetLogger("JSONInterpreter.ManaDistributionRule");
        GolemArcana.ManaDistributionRule rule = new GolemArcana.ManaDistributionRule();

        IDictionaryEnumerator enumerator = json.GetEnumerator();
        while (enumerator.MoveNext())
        {
            // Keys are assumed to be strings only after this check. A non-string key is logged
            // with both runtime types and skipped.
            if (enumerator.Key.GetType() != typeof(String))
            {
                logger.Warn("Unexpected KEY found in JSON. KeyType: " + enumerator.Key.GetType().Name + " ValueType: " + enumerator.Value.GetType().Name);
                continue;
            }

            String jsonKey = (String)enumerator.Key;

            switch (jsonKey)
            {
                case "position":
                    // Position must be an ArrayList. The continue inside the switch moves on to
                    // the next key of the while loop.
                    if (enumerator.Value.GetType() != typeof(ArrayList))
                    {
                        logger.Warn("Unexpected VALUE found in JSON. KeyType: " + enumerator.Key.GetType().Name + " ValueType: " + enumerator.Value.GetType().Name);
                        continue;
                    }

                    ArrayList array = (ArrayList)enumerator.Value;
                    int arrayLength = array.Count;
                    int x = 0;
                    int y = 0;
                    // Only the first two elements are read. For example [3] gives (3,0), [3,4,5]
                    // gives (3,4), and [] gives (0,0).
                    for (int idx = 0; idx < arrayLength; idx++)
                    {
                        if (idx == 0)
                        {
                            x = (int)((double)array[idx]);
                        }
                        else if (idx == 1)
                        {
                            y = (int)((double)array[idx]);
                        }
                    }
                    rule.position = new GridPoint(x, y);
                    break;

                case "name":
                    rule.name = (String)enumerator.Value;
                    break;

                case "largeSideMana":
                    rule.largeSideMana = (int)((double)enumerator.Value);
                    break;

                case "smallSideMana":
                    rule.smallSideMana = (int)((double)enumerator.Value);
                    break;

                case "isActive":
                    // The value must be a boxed bool; a string such as "true" throws
                    // InvalidCastException.
                    rule.isActive = (bool)enumerator.Value;
                    break;

                case "startingSide":
                    // The JSON key "startingSide" fills manaState. Enum.Parse is case-sensitive
                    // and throws on names that are not members.
                    rule.manaState = (ManaWell.ManaWellState)Enum.Parse(typeof(ManaWell.ManaWellState), (string)enumerator.Value);
                    break;

                case "wellDegrades":
                    rule.wellDegrades = ((bool)enumerator.Value );
                    break;

                case "visibleAtStart":
                    rule.visibleAtStart = ((bool)enumerator.Value );
                    break;

                default:
                    logger.Warn("Unknown field found in JSON: " + jsonKey);
                    break;
            }
        }

        return rule;
    }

    /// <summary>
    /// Parses one capture zone, starting from a zone built with the constructor arguments below and
    /// overwriting position, name and captureData from the table. Other keys are logged and
    /// skipped.
    /// </summary>
    public static GolemArcana.CaptureZone InterpretCaptureZone(Hashtable json)
    {
        ILog logger = Logger.GetLogger("JSONInterpreter.CaptureZone");
        GolemArcana.CaptureZone zone = new GolemArcana.CaptureZone(0, string.Empty, int.MinValue, int.MaxValue );

        IDictionaryEnumerator enumerator = json.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Key.GetType() != typeof(String))
            {
                logger.Warn("Unexpected KEY found in JSON. KeyType: " + enumerator.Key.GetType().Name + " ValueType: " + enumerator.Value.GetType().Name);
                continue;
            }

            String jsonKey = (String)enumerator.Key;

            switch (jsonKey)
            {
                case "position":
                    if (enumerator.Value.GetType() != typeof(ArrayList))
                    {
                        logger.Warn("Unexpected VALUE found in JSON. KeyType: " + enumerator.Key.GetType().Name + " ValueType: " + enumerator.Value.GetType().Name);
                        continue;
                    }

                    // Same two-coordinate reading as the mana rule: missing coordinates default to
                    // 0 and extra elements are ignored.
                    ArrayList array = (ArrayList)enumerator.Value;
                    int arrayLength = array.Count;
                    int x = 0;
                    int y = 0;
                    for (int idx = 0; idx < arrayLength; idx++)
                    {
                        if (idx == 0)
                        {
                            x = (int)((double)array[idx]);
                        }
                        else if (idx == 1)
                        {
                            y = (int)((double)array[idx]);
                        }
                    }
                    zone.position = new GridPoint(x, y);
                    break;

                case "name":
                    zone.name = (String)enumerator.Value;
                    break;

                case "captureData":
                    {
                        // Each element must be a Hashtable and is parsed by InterpretCaptureRule.
                        // An empty array gives a zero-length captureData, not null.
                        ArrayList jsonArray = (ArrayList)enumerator.Value;
                        int dataLength = jsonArray.Count;
                        GolemArcana.CaptureRule[] data = new GolemArcana.CaptureRule[dataLength];
                        for (int idx = 0; idx < dataLength; idx++)
                        {
                            data[idx] = InterpretCaptureRule((Hashtable)jsonArray[idx]);
                        }
                        zone.captureData = data;
                    }
                    break;

                default:
                    logger.Warn("Unknown field found in JSON: " + jsonKey);
                    break;
            }
        }

        return zone;
    }

    /// <summary>
    /// Parses one capture rule; every value is a truncating cast from a boxed double. Unrecognised
    /// keys are logged and skipped.
    /// </summary>
    public static GolemArcana.CaptureRule InterpretCaptureRule(Hashtable json)
    {
        ILog logger = Logger.GetLogger("JSONInterpreter.CaptureRule");
        GolemArcana.CaptureRule rule = new GolemArcana.CaptureRule();
        // Set before the loop, so a rule whose JSON has no applicableArmyIdx keeps -1.
        rule.applicableArmyIdx = -1;

        IDictionaryEnumerator enumerator = json.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Key.GetType() != typeof(String))
            {
                logger.Warn("Unexpected KEY found in JSON. KeyType: " + enumerator.Key.GetType().Name + " ValueType: " + enumerator.Value.GetType().Name);
                continue;
            }

            String jsonKey = (String)enumerator.Key;

            switch (jsonKey)
            {
                case "applicableArmyIdx":
                    rule.applicableArmyIdx = (int)((double)enumerator.Value);
                    break;

                case "generalVP":
                    rule.generalVP = (int)((double)enumerator.Value);
                    break;

                case "warspriteVP":
                    rule.warspriteVP = (int)((double)enumerator.Value);
                    break;

                case "ogreVP":
                    rule.ogreVP = (int)((double)enumerator.Value);
                    break;

                case "titanVP":
                    rule.titanVP = (int)((double)enumerator.Value);
                    break;

                case "colossusVP":
                    rule.colossusVP = (int)((double)enumerator.Value);
                    break;

                default:
                    logger.Warn("Unknown field found in JSON: " + jsonKey);
                    break;
            }
        }

        return rule;
    }
}
