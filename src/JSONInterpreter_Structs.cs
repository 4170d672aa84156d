/*
 * Converts parsed JSON objects (Hashtables whose values are strings, doubles, ArrayLists or nested
 * Hashtables) into game data structs, with one static method per struct. Each method starts from a
 * default instance, walks the table's entries in the enumerator's order, and fills fields by key.
 * Depending on the method, values of the wrong type or unknown keys are either logged and skipped
 * or ignored without a warning. The methods call each other for nested data: a map reference
 * builds tile instances and deployment locations, a tile instance loads and interprets its tile
 * reference asynchronously, and a tile reference builds region references, which build region
 * effects. Numbers are read as double and truncated to int.
 */
using System;
using System.Collections;
using ZENVORIA.Logging;
using GolemArcana;

public class JSONInterpreter_Structs{
	
	/// <summary>
	/// Shared logger used by InterpretUIRep and InterpretArmyMakeup; the other methods declare a
	/// local logger with their own name, which hides this field.
	/// </summary>
	private static ILog log = Logger.GetLogger("JSONInterpreter.Structs");
	
	public static UIRep InterpretUIRep(Hashtable json){
		// Every string field starts empty and the last argument starts null, so a key missing from
		// the JSON leaves its default in the returned struct.
		UIRep rep = new UIRep(string.Empty, string.Empty, string.Empty, string.Empty, null);
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while (enu.MoveNext()){
			// Both key and value must be strings. An entry with a numeric value is logged and
			// skipped rather than converted, so its field keeps the default.
			if (enu.Key.GetType() != typeof(string) || enu.Value.GetType() != typeof(string)){
				log.Warn("Unexpected type found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
				continue;
			}
			
			string key = (string)enu.Key;
			string sVal = (string)enu.Value;
			switch(key){
			case "name":
				rep.name = sVal;
				break;
			case "icon":
				rep.icon = sVal;
				break;
			case "flipX":
				rep.flipX = sVal;
				break;
			case "description":
				rep.description = sVal;
				break;
			case "tooltip":
				rep.tooltip = sVal;
				break;
			default:
				log.Warn("Unknown field found in JSON: "+key);
				break;
			}
		}
		
		return rep;
	}
	
	public static VisRep InterpretVisRep(Hashtable json){
		ILog log = Logger.GetLogger("JSONInterpreter.VisRep");
		VisRep rep = new VisRep();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while (enu.MoveNext()){
			if (enu.Key.GetType() != typeof(string) || enu.Value.GetType() != typeof(string)){
				log.Warn("Unexpected type found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
				continue;
			}
			
			string key = (string)enu.Key;
			string sVal = (string)enu.Value;
			switch(key){
			case "prefab":
				rep.prefab = sVal;
				break;
			case "skinIndex":
				// TryParse leaves skinIndex at 0 when the text is not an integer and logs no
				// warning, so "2" gives 2 but "two" or "2.5" gives 0.
				int.TryParse(sVal, out rep.skinIndex);
				break;
			case "bundle":
				rep.bundle = sVal;
				break;
			default:
				log.Warn("Unknown field found in JSON: "+key);
				break;
			}
		}
		
		return rep;
	}
	
	public static Footprint InterpretFootprint(Hashtable json){
		ILog log = Logger.GetLogger("JSONInterpreter.Footprint");
		Footprint footprint = new Footprint();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while(enu.MoveNext()){
			// Only double values are accepted here, so a width given as the string "2" is logged
			// and skipped and the field keeps its default.
			if (enu.Key.GetType() != typeof(string) || enu.Value.GetType() != typeof(double)){
				log.Warn("Unexpected type found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
				continue;
			}
			
			string key = (string)enu.Key;
			// The cast truncates toward zero, so 2.9 becomes 2 and -1.5 becomes -1.
			int iVal = (int)((double)enu.Value);
			switch (key){
			case "width":
				footprint.width = iVal;
				break;
			case "depth":
				footprint.depth = iVal;
				break;
			default:
				log.Warn("Unknown field found in JSON: "+key);
				break;
			}
		}
		
		return footprint;
	}
	
	public static Cost InterpretCost(Hashtable json){
		ILog log = Logger.GetLogger("JSONInterpreter.Cost");
		// Each cost defaults to 0 and is overwritten only when its key appears, so {"apCost": 2}
		// yields Cost(2, 0, 0).
		int ap = 0;
		int hp = 0;
		int mana = 0;
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while (enu.MoveNext()){
			if (enu.Value.GetType() != typeof(double)){
				log.Warn("Unexpected type found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
				continue;
			}
			
			string key = (string)enu.Key;
			int iVal = (int)((double)enu.Value);
			switch(key){
			case "apCost":
				ap = iVal;
				break;
			case "hpCost":
				hp = iVal;
				break;
			case "manaCost":
				mana = iVal;
				break;
			default:
				log.Warn("Unknown field found in JSON: "+key);
				break;
			}
		}
		
		return new Cost(ap, hp, mana);
	}
	
	public static RegionReference InterpretRegionReference(Hashtable json){
		ILog log = Logger.GetLogger("JSONInterpreter.RegionReference");
		RegionReference rep = new RegionReference();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while (enu.MoveNext()){
			// Only the key type is checked up front. Each case that needs it checks its own value
			// type, while oidCode, obstructions and art_note are cast directly.
			if (enu.Key.GetType() != typeof(string)){
				log.Warn("Unexpected KEY found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
				continue;
			}
				
			string key = (string)enu.Key;
			switch (key){
			case "oidCode":
				rep.oidCode = (int)((double)enu.Value);
				break;
			case "type":
				if (enu.Value.GetType() != typeof(string)){
					log.Warn("Unexpected VALUE found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
					break;
				}
				// Enum.Parse matches the string against TerrainType member names,
				// case-sensitively, and throws on a name it does not know.
				rep.terrainType = (TerrainType)(int)Enum.Parse(typeof(TerrainType), (string)enu.Value);
				rep.elevation = Rules.GetTerrainElevation(rep.terrainType);//calculate elevation now that we know the terrain type
				break;
			case "obstructions":
				rep.terrainObstruction = (int)((double)enu.Value);
				break;
			case "regionCover":
				if (enu.Value.GetType() != typeof(string)){
					log.Warn("Unexpected VALUE found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
					break;
				}
				rep.regionCover = (RegionCover)(int)Enum.Parse(typeof(RegionCover), (string)enu.Value);
				break;
			case "regionEffect":
				if (enu.Value.GetType() != typeof(ArrayList)){
					log.Warn("Unexpected VALUE found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
					break;
				}
				
				ArrayList effects = (ArrayList)enu.Value;
				int nEffects = effects.Count;
				// The array is sized to the JSON list, and each element must be a table for
				// InterpretRegionEffect; an empty list gives a zero-length array.
				rep.regionEffects = new RegionEffect[nEffects];
				
				for(int i=0; i<nEffects; i++){
					rep.regionEffects[i] = InterpretRegionEffect((Hashtable)effects[i]);
				}
				break;
			case "state":
				if (enu.Value.GetType() != typeof(string)){
					log.Warn("Unexpected VALUE found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
					break;
				}
				rep.defaultState = (RegionState)(int)Enum.Parse(typeof(RegionState), (string)enu.Value);
				break;
			case "keywords":
				if (enu.Value.GetType() != typeof(ArrayList)){
					log.Warn("Unexpected VALUE found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
					break;
				}
				
				ArrayList keywords = (ArrayList)enu.Value;
				int nKeywords = keywords.Count;
				rep.keywords = new RegionKeyword[nKeywords];
				
				for (int i=0; i<nKeywords; i++){
					// Each keyword must be a string naming a RegionKeyword member, and the JSON
					// order is kept.
					rep.keywords[i] = (RegionKeyword)(int)Enum.Parse(typeof(RegionKeyword), (string)keywords[i]);
				}
				break;
			case "art_note":
				rep.regionArt = (string)enu.Value;
				break;
			default:
				log.Warn("Unknown field found in JSON: "+key);
				break;
			}
		}
		
		//enforce mountains blocking everything
		if (rep.terrainType == TerrainType.TerrainType_Mountains){
			// This runs after the loop, so it overrides any obstructions value whether "type" or
			// "obstructions" was enumerated first.
			rep.terrainObstruction = 4;
		}
		
		return rep;
	}
	
	public static RegionEffect InterpretRegionEffect(Hashtable json){
		ILog log = Logger.GetLogger("JSONInterpreter.UIRep");
		RegionEffect rep = new RegionEffect();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while (enu.MoveNext()){
			if (enu.Key.GetType() != typeof(string) || enu.Value.GetType() != typeof(string)){
				log.Warn("Unexpected type found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
				continue;
			}
			
			string key = (string)enu.Key;
			string sVal = (string)enu.Value;
			switch(key){
			case "description":
				rep.description = sVal;
				break;
			case "descriptionIcon":
				rep.descriptionIcon = sVal;
				break;
			case "modifier":
				rep.modifier = sVal;
				break;
			case "modifierIcon":
				rep.modifierIcon = sVal;
				break;
			default:
				log.Warn("Unknown field found in JSON: "+key);
				break;
			}
		}
		
		return rep;
	}
	
	public static DeploymentLocation InterpretDeploymentLocation(Hashtable json){
		ILog log = Logger.GetLogger("JSONInterpreter.DeploymentLocation");
		DeploymentLocation location = new DeploymentLocation();
		// The army index stays 0 when the key is absent or its value is not a number.
		location.applicableArmyIdx = 0;
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while(enu.MoveNext()){
			if (enu.Key.GetType() != typeof(string)){
				log.Warn("Unexpected KEY found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
				continue;
			}
			
			string key = (string)enu.Key;
			switch(key){
			case "applicableArmyIdx":
				if (enu.Value.GetType() != typeof(double)){
					log.Warn("Unexpected VALUE found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
					break;
				}
				location.applicableArmyIdx = (int)((double)enu.Value);
				break;
			case "relatedData":
				location.relatedData = (string)enu.Value;
				break;
			case "name":
				location.name = (string)enu.Value;
				break;
			case "position":
				if (enu.Value.GetType() != typeof(ArrayList)){
					log.Warn("Unexpected VALUE found in JSON. KeyType: "+enu.Key.GetType().Name+" ValueType: "+enu.Value.GetType().Name);
					break;
				}
				ArrayList position_json = (ArrayList)enu.Value;
				int n_position_json = position_json.Count;
				
				int x=0;
				int y=0;
				// Only the first two elements are read, as x then y; missing ones stay 0 and
				// extras are ignored, so [3, 5, 9] gives (3, 5) and [4] gives (4, 0).
				for(int i=0; i<n_position_json; i++){
					if (i==0){
						x = (int)((double)position_json[i]);
					}else if (i==1){
						y = (int)((double)position_json[i]);
					}
				}
				
				location.position = new GridPoint(x, y);
				break;
			case "preferedFacing":
				// The value must be a string naming a GameFacing member, matched case-sensitively.
				location.preferedFacing = (GameFacing)(int)Enum.Parse(typeof(GameFacing), (string)enu.Value);
				break;
			default:
				log.Warn("Unknown field found in JSON: "+key);
				break;
			}
		}
		return location;
	}
	public static ArmyMakeup InterpretArmyMakeup(Hashtable json){
		ArmyMakeup makeup = new ArmyMakeup();
		// All six banner slots start at -1, and this is also what a null table, or a makeup
		// without bannerData, returns.
		makeup.bannerData = new int[6]{-1,-1,-1,-1,-1,-1};
		
		if(json == null){
			log.Error(string.Format("Could InterpretArmyMakeup. NULL JSON."));
			return makeup;
		}
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		// Unlike the earlier methods, unknown keys are ignored without a warning, and each value
		// is cast straight to the type its key expects.
		while (enu.MoveNext()){			
			
			string key = (string)enu.Key;
			
			switch(key){
			case("uiRep"):		makeup.uiRep = InterpretUIRep((Hashtable)enu.Value); break;
			case("applicableArmyIdx"):	makeup.applicableArmyIdx = (int)((double)enu.Value); break;
			case("buildPointValue"):		makeup.buildPointValue = (int)((double)enu.Value);break;
			case("declaredFaction"):		makeup.declaredFaction = (Faction)(int)Enum.Parse(typeof(Faction), (string)enu.Value);break;
			case("declaredLeader"):		makeup.declaredLeader = (string)enu.Value; break;
			case("selectedGolems"):
				ArrayList a_selectedGolems = (ArrayList)enu.Value;
				int n_selectedGolems = a_selectedGolems.Count;
				makeup.selectedGolems = new GolemSelection[n_selectedGolems];
				for(int i=0; i<n_selectedGolems; i++){
					// Each golem entry is a table parsed by InterpretGolemSelection, and the array
					// order follows the JSON list.
					makeup.selectedGolems[i] = InterpretGolemSelection((Hashtable)a_selectedGolems[i]);
				}
				break;
			case("selectedAncientOnes"):
				ArrayList a_selectedAncientOnes = (ArrayList)enu.Value;
				int n_selectedAncientOnes = a_selectedAncientOnes.Count;
				makeup.selectedAncientOnes = new string[n_selectedAncientOnes];
				for(int i=0; i<n_selectedAncientOnes; i++){
					makeup.selectedAncientOnes[i] = (string)a_selectedAncientOnes[i];
				}
				break;
			case("bannerData"):
				ArrayList a_bannerData = (ArrayList)enu.Value;
				int n_bannerData = a_bannerData.Count;
				// The slots are reset to six -1 values before filling, so a shorter list keeps -1
				// in the remaining slots: [2, 7] gives {2, 7, -1, -1, -1, -1}. The list may hold
				// at most six entries.
				makeup.bannerData = new int[6]{-1,-1,-1,-1,-1,-1};
				for(int i=0; i<n_bannerData; i++){
					makeup.bannerData[i] = (int)((double)a_bannerData[i]);
				}
				break;
			case("selectedVersionNumbers"):
				ArrayList a_versions = (ArrayList)enu.Value;
				
				int n_versions = a_versions.Count;
				makeup.selectedVersionNumbers = new ArmyVersionNumbers[n_versions];
				for (int i=0; i<n_versions; i++){
					makeup.selectedVersionNumbers[i] = InterpretArmyVersionNumbers((Hashtable)a_versions[i]);
				}
				break;
			default: break;
			}
		}
		
		return makeup;
	}
	
	public static GolemSelection InterpretGolemSelection(Hashtable json){
		GolemSelection selection = new GolemSelection();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while(enu.MoveNext()){
			string key = (string)enu.Key;
			if(key == "golemId"){
				selection.golemId = (string)enu.Value;
			}
			// Keys are compared exactly, so any other key, including one with different
			// capitalisation, is ignored.
			if(key == "armyOrderIdx"){
				selection.armyOrderIdx = (int)((double)enu.Value);
			}else if(key == "assignedKnights"){
				ArrayList knights = (ArrayList)enu.Value;
				int nKnights = knights.Count;
				selection.assignedKnights = new string[nKnights];
				for(int i=0; i<nKnights; i++){
					selection.assignedKnights[i] = (string)knights[i];
				}
			}else if(key == "assignedRelic"){
				selection.assignedRelic = (string)enu.Value;
			}
		}
		
		return selection;
	}
	
	public static ArmyVersionNumbers InterpretArmyVersionNumbers(Hashtable json){
		ArmyVersionNumbers selectedVersion = new ArmyVersionNumbers();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while(enu.MoveNext()){
			string key = (string)enu.Key;
			if(key == "dataId"){
				selectedVersion.dataId = (string)enu.Value;
			}else if(key == "versionNumber"){
				selectedVersion.versionNumber = (string)enu.Value;
			}else if(key == "hash"){
				selectedVersion.hash = (string)enu.Value;
			}
		}
		
		return selectedVersion;
	}
	
	public static MapReference InterpretMapReference(Hashtable json){
		MapReference mapRef = new MapReference();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while(enu.MoveNext()){
			string key = (string)enu.Key;
			switch(key){
			case "mapLayout":
				ArrayList mapTiles = (ArrayList)enu.Value;
				int nTiles = mapTiles.Count;
				TileInstance[] tiles = new TileInstance[nTiles];
				for (int i=0; i<nTiles; i++){
					// Passing the array and index lets the asynchronous tile load write its
					// tileRef into tiles[i]. Because mapRef.mapLayout below refers to this same
					// array, those later writes show up in the map reference.
					tiles[i] = InterpretTileInstance((Hashtable)mapTiles[i], tiles, i);
				}
				mapRef.mapLayout = tiles;
				break;
			case "spawnLocations":
				ArrayList locations = (ArrayList)enu.Value;
				int nLocations = locations.Count;
				DeploymentLocation[] deploymentLocations = new DeploymentLocation[nLocations];
				for (int i=0; i<nLocations; i++){
					deploymentLocations[i] = InterpretDeploymentLocation((Hashtable)locations[i]);
				}
				mapRef.spawnLocations = deploymentLocations;
				break;
			default: break;
			}
		}
		return mapRef;
	}
	
	/// <summary>
	/// When into is left null, the loaded reference is assigned only to the closure's inst and to
	/// no array slot.
	/// </summary>
	public static TileInstance InterpretTileInstance(Hashtable json, TileInstance[] into = null, int index = 0){
		TileInstance inst = new TileInstance();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while (enu.MoveNext()){
			string key = (string)enu.Key;
			switch (key){
			case "tileName":
				inst.tileName = (string)enu.Value;
				// The tile data loads asynchronously, so tileRef may still be unset when this
				// method returns; a load that finishes later sets it on into[index], the caller's
				// copy of this struct.
				string tileURL = ContentManager.Instance.GetJSONDataFileByName(inst.tileName);
				// ContentManager resolves the tile's JSON file from tileName. The callback decodes
				// the loaded bytes as UTF-8, parses them, and expects a top-level object for
				// InterpretTileReference.
				ContentManager.Instance.LoadContentAsync(tileURL, 
					delegate(string url, byte[] bytes){
					inst.tileRef = JSONInterpreter_Structs.InterpretTileReference((Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes)));
					if (into != null) into[index].tileRef = inst.tileRef;
					return;
					}, 
					null, true);
				break;
			case "tileOrientation":
				inst.tileOrientation = (int)((double)enu.Value);
				break;
			case "tilePos":
				ArrayList tilePos_json = (ArrayList)enu.Value;
				int nTilePos = tilePos_json.Count;
				int tileX = 0;
				int tileY = 0;
				
				// Same rule as deployment positions: element 0 is x, element 1 is y and the rest
				// are ignored, so [2, 1] gives GridPoint(2, 1).
				for(int i=0; i<nTilePos; i++){
					if (i==0){
						tileX = (int)((double)tilePos_json[i]);
					}else if (i==1){
						tileY = (int)((double)tilePos_json[i]);
					}
				}
				inst.tilePos = new GridPoint(tileX, tileY);
				break;
			default: break;
			}
		}
		return inst;
	}
	
	public static TileReference InterpretTileReference(Hashtable json){
		TileReference tileRef = new TileReference();
		
		IDictionaryEnumerator enu = json.GetEnumerator();
		while (enu.MoveNext()){
			string key = (string)enu.Key;
			switch (key){
			case "setName":		tileRef.setName = (string)enu.Value; break;
			case "setID":			tileRef.setID = (string)enu.Value; break;
			case "id":				tileRef.id = (string)enu.Value; break;
			case "bottomLeftOIDCode":		tileRef.bottomLeftOIDCode = (int)((double)enu.Value); break;
			case "width":			tileRef.width = (int)((double)enu.Value); break;
			case "depth":			tileRef.depth = (int)((double)enu.Value); break;
			case "regions":
				ArrayList regions_json = (ArrayList)enu.Value;
				int nRegions = regions_json.Count;
				RegionReference[] regions = new RegionReference[nRegions];
				// Regions are interpreted in list order, so regions[0] is the first region in the
				// JSON.
				for(int i=0; i<nRegions; i++){
					regions[i] = InterpretRegionReference((Hashtable)regions_json[i]);
				}
				tileRef.regions = regions;
				break;
			default: break;
			}
		}
		// After the loop, bottomLeftOIDCode is replaced by the first region's oidCode, so a value
		// read from the bottomLeftOIDCode key never survives. A non-empty regions list must be
		// present for this line.
		tileRef.bottomLeftOIDCode = tileRef.regions[0].oidCode;
		return tileRef;
	}
}
