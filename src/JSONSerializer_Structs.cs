/*
 * Turns game data structures into Hashtable and ArrayList trees keyed by field name, and into JSON
 * strings through NGUIJson.jsonEncode. It covers army, map, capture, tile, UI and rule data.
 * Nested structures reuse the matching SerializeToHashtable method, so an ArmyMakeup's uiRep,
 * golem selections and version numbers become nested tables. Fields such as declaredFaction,
 * preferedFacing and manaState are written as their ToString text, and positions as two-element
 * [x, y] lists. The RPC helpers take the ArmyMakeup JSON and cut it into pieces no longer than
 * MAX_ARMYMAKEUP_TRANSMISSION_CHUNK characters, to be sent one after another.
 */
using System;
using System.Collections;
using GolemArcana;
using UnityEngine;

public class JSONSerializer_Structs : MonoBehaviour
{

    #region Army RPC Transmission
	
	/// <summary>
	/// We happen to know that to send 11k in an RPC, it takes 3060 ms.  This is not part of the timing.
	/// Based on this information, making packets with less than 4k seems like an OK idea, and implies
	/// that about one RPC packet per frame is fair game.  If we allow one RPC packet, say, every other frame,
	/// then that cuts us down to 2k per packet.  Setting this will determine the size of that packet.
	/// </summary>
	public static int MAX_ARMYMAKEUP_TRANSMISSION_CHUNK = 2048;
	
	/// <summary>
	/// Gets the RPC safe strings for transmitting an ArmyMakeup object.
	/// </summary>
	/// <returns>the Total length of the string</returns>
	/// <param name="makeup">Makeup.</param>
	/// <param name="rpcSafeStrings">Rpc safe strings.</param>
	public static int GetArmyRPCStrings(GolemArcana.ArmyMakeup makeup, out string[] rpcSafeStrings)
	{
		// The whole makeup is encoded first, so the number of pieces depends on the full JSON
		// length.
		string json = SerializeToString_ArmyMakeup(makeup);
		return GetArmyRPCStrings(json, out rpcSafeStrings);
	}
	
	/// <summary>
	/// Gets the RPC safe strings for transmitting an ArmyMakeup object.
	/// </summary>
	/// <param name="json">The json string that represents the makeup.</param>
	/// <param name="rpcSafeStrings">Rpc safe strings.</param>
	/// <returns>the Total length of the string</returns>
	public static int GetArmyRPCStrings(string json, out string[] rpcSafeStrings)
	{
		rpcSafeStrings = null;
		// Null or empty input returns -1 and leaves rpcSafeStrings null, which callers must check
		// before sending.
		if(string.IsNullOrEmpty(json))
			return -1; //if there's no string, there's no RPC strings
		
		// A string of exactly the chunk size still fits in one piece.
		if(json.Length <= MAX_ARMYMAKEUP_TRANSMISSION_CHUNK) //if we're small enough, we only need do the 1 set
		{
			rpcSafeStrings = new string[] { json }; //no splitting necessary
		}
		else
		{
			// Rounds up so the remainder gets its own piece: a 5000-character string with the 2048
			// limit gives ceil(2.44) = 3 pieces.
			int arrayCount = Mathf.CeilToInt((float)json.Length / (float)MAX_ARMYMAKEUP_TRANSMISSION_CHUNK);
			
			rpcSafeStrings = new string[arrayCount];
			
			int start;
			int length;
			for(int idx=0; idx<arrayCount; idx++)
			{
				start = idx*MAX_ARMYMAKEUP_TRANSMISSION_CHUNK;
				
				//Start with the largest chunk possible to transmit, but if can't, then only do what you can
				length = MAX_ARMYMAKEUP_TRANSMISSION_CHUNK;
				// Only the last piece can be short; in the 5000 example it starts at 4096 and
				// takes the remaining 904 characters.
				if(start+length > json.Length)
					length = json.Length - start;
				
				rpcSafeStrings[idx] = json.Substring(start, length);
			}
		}
		
		// The full length is returned, not the piece count; the pieces joined in index order
		// rebuild json exactly.
		return json.Length;
	}
    #endregion


    #region ArmyMakeup Serialization

    public static Hashtable SerializeToHashtable_ArmyMakeup(ArmyMakeup obj)
    {
        Hashtable table = new Hashtable();
        table.Add("uiRep", SerializeToHashtable_UIRep(obj.uiRep));

		// selectedGolems is read without a null check, unlike the optional arrays below, and an
		// empty array still writes an empty list.
		ArrayList selectedGolems = new ArrayList(obj.selectedGolems.Length);
		for(int idx = 0; idx < obj.selectedGolems.Length; idx++)
		{
			GolemSelection item = obj.selectedGolems[idx];
			Hashtable item_table = SerializeToHashtable_GolemSelection(item);
			
			selectedGolems.Add(item_table);
		}
		table.Add("selectedGolems", selectedGolems);
		
		// Each optional array is written only when it is non-null, so a missing key means null,
		// while an empty array produces an empty list.
		if(obj.selectedAncientOnes != null)
		{
			ArrayList selectedAncientOnes = new ArrayList((int)obj.selectedAncientOnes.Length);
			for(int idx = 0; idx < obj.selectedAncientOnes.Length; idx++)
			{
				string item = obj.selectedAncientOnes[idx];
				selectedAncientOnes.Add(item);
			}
			table.Add("selectedAncientOnes", selectedAncientOnes);
		}
		if(obj.bannerData != null)
		{
			ArrayList bannerData = new ArrayList(obj.bannerData.Length);
			for(int idx = 0; idx < obj.bannerData.Length; idx++)
			{
				int item = obj.bannerData[idx];
				bannerData.Add(item);
			}
			table.Add("bannerData", bannerData);
		}
		
		if(obj.selectedVersionNumbers != null)
		{
			ArrayList selectedVersionNumbers = new ArrayList(obj.selectedVersionNumbers.Length);
			for(int idx = 0; idx < obj.selectedVersionNumbers.Length; idx++)
			{
				ArmyVersionNumbers item = obj.selectedVersionNumbers[idx];
				Hashtable item_table = SerializeToHashtable_ArmyVersionNumbers(item);
				
				selectedVersionNumbers.Add(item_table);
			}
			table.Add("selectedVersionNumbers", selectedVersionNumbers);
		}
		
        table.Add("declaredLeader", obj.declaredLeader);
        // Stored as the ToString text of declaredFaction, not as its underlying value.
        table.Add("declaredFaction", obj.declaredFaction.ToString());
        table.Add("buildPointValue", obj.buildPointValue);

        return table;
    }

    public static string SerializeToString_ArmyMakeup(ArmyMakeup obj)
    {
        Hashtable table = SerializeToHashtable_ArmyMakeup(obj);
        // NGUIJson encodes the nested Hashtable and ArrayList tree into one JSON string.
        string ret = NGUIJson.jsonEncode(table);

        return ret;
    }

    #endregion


    #region MapReference Serialization

    public static Hashtable SerializeToHashtable_MapReference(MapReference obj)
    {
        Hashtable table = new Hashtable();

        // Write a Array of Tile Instances for the "mapLayout" attribute:
        ArrayList mapLayout = new ArrayList(obj.mapLayout.Length);
        // mapLayout and spawnLocations must be non-null; each element becomes a nested table,
        // keeping the array order.
        for (int idx = 0; idx < obj.mapLayout.Length; idx++)
        {
            TileInstance item = obj.mapLayout[idx];

            Hashtable item_table = SerializeToHashtable_TileInstance(item);

            mapLayout.Add(item_table);
        }
        table.Add("mapLayout", mapLayout);

        // Write a Array of DeploymentLocation Instances for the "spawnLocations" attribute:
        ArrayList spawnLocations = new ArrayList(obj.spawnLocations.Length);
        for (int idx = 0; idx < obj.spawnLocations.Length; idx++)
        {
            DeploymentLocation item = obj.spawnLocations[idx];

            Hashtable item_table = SerializeToHashtable_DeploymentLocation(item);

            spawnLocations.Add(item_table);
        }
        table.Add("spawnLocations", spawnLocations);

        return table;
    }

    public static string SerializeToString_MapReference(MapReference obj)
    {
        Hashtable table = SerializeToHashtable_MapReference(obj);
        string ret = NGUIJson.jsonEncode(table);

        return ret;
    }

	public static Hashtable SerializeToHashtable_TileInstance(TileInstance obj)
	{
		Hashtable table = new Hashtable();
		
		table.Add("tileName", obj.tileName);
		
		// Positions are written as a two-element list, x first, then y.
		ArrayList tilePos = new ArrayList(2);
		tilePos.Add(obj.tilePos.x);
		tilePos.Add(obj.tilePos.y);
		table.Add("tilePos", tilePos);
		
		table.Add("tileOrientation", obj.tileOrientation);
		
		return table;
	}

    public static Hashtable SerializeToHashtable_DeploymentLocation(DeploymentLocation obj)
    {
		Hashtable table = new Hashtable();

        ArrayList position = new ArrayList(2);
        position.Add(obj.position.x);
        position.Add(obj.position.y);
        table.Add("position", position);

        table.Add("name", obj.name);
        table.Add("applicableArmyIdx", obj.applicableArmyIdx);
        table.Add("relatedData", obj.relatedData);

        // The key keeps the field's spelling "preferedFacing", and the value is the field's
        // ToString text.
        table.Add("preferedFacing", obj.preferedFacing.ToString());

        return table;
    }

    #endregion


    #region CaptureZone Serialization

    public static Hashtable SerializeToHashtable_CaptureZone(CaptureZone obj)
    {
        Hashtable table = new Hashtable();

        ArrayList position = new ArrayList(2);
        position.Add(obj.position.x);
        position.Add(obj.position.y);
        table.Add("position", position);

        table.Add("name", obj.name);

        // Write a Array of CaptureRule Instances for the "captureData" attribute:
        ArrayList captureData = new ArrayList(obj.captureData.Length);
        // captureData must be non-null; each CaptureRule becomes a nested table, keeping the array
        // order.
        for (int idx = 0; idx < obj.captureData.Length; idx++)
        {
            CaptureRule item = obj.captureData[idx];

            Hashtable item_table = SerializeToHashtable_CaptureRule(item);

            captureData.Add(item_table);
        }
        table.Add("captureData", captureData);

        return table;
    }

    /// <summary>
    /// A flat table holding the army index and the five VP fields under their own names.
    /// </summary>
    public static Hashtable SerializeToHashtable_CaptureRule(CaptureRule obj)
    {
        Hashtable table = new Hashtable();

        table.Add("applicableArmyIdx", obj.applicableArmyIdx);
        table.Add("generalVP", obj.generalVP);
        table.Add("warspriteVP", obj.warspriteVP);
        table.Add("ogreVP", obj.ogreVP);
        table.Add("titanVP", obj.titanVP);
        table.Add("colossusVP", obj.colossusVP);

        return table;
    }

    #endregion


    #region TileInstance Serialization

    /// <summary>
    /// Encodes a single tile with the same table layout used for each mapLayout entry.
    /// </summary>
    public static string SerializeToString_TileInstance(TileInstance obj)
    {
        Hashtable table = SerializeToHashtable_TileInstance(obj);
        string ret = NGUIJson.jsonEncode(table);

        return ret;
    }

    #endregion


    #region UIRep Serialization

    public static Hashtable SerializeToHashtable_UIRep(UIRep obj)
    {
        Hashtable table = new Hashtable();

        table.Add("name", obj.name);
        table.Add("icon", obj.icon);
        table.Add("description", obj.description);

        return table;
    }

    public static string SerializeToString_UIRep(UIRep obj)
    {
        Hashtable table = SerializeToHashtable_UIRep(obj);
        string ret = NGUIJson.jsonEncode(table);

        return ret;
    }

    #endregion


    #region GolemSelection Serialization

    public static Hashtable SerializeToHashtable_GolemSelection(GolemSelection obj)
    {
        Hashtable table = new Hashtable();

        table.Add("golemId", obj.golemId);
        table.Add("armyOrderIdx", obj.armyOrderIdx);
        table.Add("assignedRelic", obj.assignedRelic);
		
		// assignedKnights must be non-null; its strings are copied into a new list in order.
		ArrayList assignedKnights = new ArrayList(obj.assignedKnights.Length);
		for(int idx = 0; idx < obj.assignedKnights.Length; idx++)
		{
			string item = obj.assignedKnights[idx];
			assignedKnights.Add(item);
		}

		table.Add("assignedKnights", assignedKnights);

        return table;
    }
    #endregion

    #region ArmyVersionNumbers Serialization

    public static Hashtable SerializeToHashtable_ArmyVersionNumbers(ArmyVersionNumbers obj)
    {
        Hashtable table = new Hashtable();

        table.Add("dataId", obj.dataId);
        table.Add("versionNumber", obj.versionNumber);
        table.Add("hash", obj.hash);

        return table;
    }
	#endregion

	#region VictoryPointRule Serialization
	
	public static Hashtable SerializeToHashtable_VictoryPointRule(VictoryPointRule obj)
	{
        Hashtable table = new Hashtable();

		// uiRep is nested as a table of name, icon and description.
		table.Add("uiRep", SerializeToHashtable_UIRep(obj.uiRep));
		
        table.Add("applicableArmyIdx", obj.applicableArmyIdx);
        
		table.Add("victoryPointLimit", obj.victoryPointLimit);
        table.Add("golemDestructionMultiplier", obj.golemDestructionMultiplier);
        table.Add("warspriteDestructionVP", obj.warspriteDestructionVP);
        table.Add("ogreDestructionVP", obj.ogreDestructionVP);
        table.Add("titanDestructionVP", obj.titanDestructionVP);
        table.Add("colossusDestructionVP", obj.colossusDestructionVP);
        table.Add("armyDestructionBonus", obj.armyDestructionBonus);
        table.Add("lastArmyStandingBonus", obj.lastArmyStandingBonus);
        table.Add("artifactPickupPoints", obj.artifactPickupPoints);
        table.Add("artifactDropoffPoints", obj.artifactDropoffPoints);
		
		if(obj.descriptions != null)
		{
	        ArrayList descriptions = new ArrayList(obj.descriptions.Length);
	        for (int idx = 0; idx < obj.descriptions.Length; idx++)
	        {
	            string item = obj.descriptions[idx];
	            descriptions.Add(item);
	        }
			// descriptions is left out when null or empty, unlike ArmyMakeup's optional arrays,
			// which still write empty lists.
			if(descriptions.Count > 0)
	        	table.Add("descriptions", descriptions);
		}
		
		return table;
	}
	#endregion
	
	#region ManaDistributionRule Serialization
	
	public static Hashtable SerializeToHashtable_ManaDistributionRule(ManaDistributionRule obj)
	{
        Hashtable table = new Hashtable();

		table.Add("isActive", obj.isActive);
		
		table.Add("name", obj.name);
		
        ArrayList position = new ArrayList(2);
        position.Add(obj.position.x);
        position.Add(obj.position.y);
        table.Add("position", position);
		
        table.Add("largeSideMana", obj.largeSideMana);
		table.Add("smallSideMana", obj.smallSideMana);
		// The key is "startingSide" although the value comes from manaState, so readers must look
		// it up under that key.
		table.Add("startingSide", obj.manaState.ToString());
		
		table.Add("wellDegrades", obj.wellDegrades);
		table.Add("visibleAtStart", obj.visibleAtStart);
		
		return table;
	}
	#endregion
	
	#region ArmyManaRule Serialization
	
	public static Hashtable SerializeToHashtable_ArmyManaRule(ArmyManaRule obj)
	{
        Hashtable table = new Hashtable();

        table.Add("applicableArmyIdx", obj.applicableArmyIdx);
        table.Add("baseManaPerTurn", obj.baseManaPerTurn);
        
		table.Add("deadGolemManaMultiplier", obj.deadGolemManaMultiplier);
        table.Add("deadWarspriteMana", obj.deadWarspriteMana);
        table.Add("deadOgreMana", obj.deadOgreMana);
        table.Add("deadTitanMana", obj.deadTitanMana);
        table.Add("deadColossusMana", obj.deadColossusMana);

		return table;
	}
	#endregion
	
	#region ArmyMakeupRule Serialization
	
	public static Hashtable SerializeToHashtable_ArmyMakeupRule(ArmyMakeupRule obj)
	{
        Hashtable table = new Hashtable();

        table.Add("uiRep", SerializeToHashtable_UIRep(obj.uiRep));
        table.Add("applicableArmyIdx", obj.applicableArmyIdx);

		table.Add("minBuildPoints", obj.minBuildPoints);
		table.Add("maxBuildPoints", obj.maxBuildPoints);
		// alliances is added as-is, without being copied into an ArrayList.
		table.Add("alliances", obj.alliances);
		// permittedFaction is stored as its ToString text.
		table.Add("permittedFaction", obj.permittedFaction.ToString());
		
		table.Add("minimumWarsprites", obj.minimumWarsprites);
		table.Add("maximumWarsprites", obj.maximumWarsprites);
		table.Add("minimumOgres", obj.minimumOgres);
		table.Add("maximumOgres", obj.maximumOgres);
		table.Add("minimumTitans", obj.minimumTitans);
		table.Add("maximumTitans", obj.maximumTitans);
		table.Add("minimumColossi", obj.minimumColossi);
		table.Add("maximumColossi", obj.maximumColossi);
		
		table.Add("minimumRelics", obj.minimumRelics);
		table.Add("maximumRelics", obj.maximumRelics);
		
		table.Add("minimumAncientOnes", obj.minimumAncientOnes);
		table.Add("maximumAncientOnes", obj.maximumAncientOnes);

        // Each required, banned and descriptions array below follows the same rule: its key
        // appears only when the array is non-null and has at least one entry.
        if (obj.requiredGolems != null)
        {
            ArrayList requiredGolems = new ArrayList(obj.requiredGolems.Length);
            for (int idx = 0; idx < obj.requiredGolems.Length; idx++ )
            {
                string curGO = obj.requiredGolems[idx];
                requiredGolems.Add(curGO);
            }
            if (requiredGolems.Count > 0)
                table.Add("requiredGolems", requiredGolems);
        }

        if (obj.requiredKnights != null)
        {
            ArrayList requiredKnights = new ArrayList(obj.requiredKnights.Length);
            for (int idx = 0; idx < obj.requiredKnights.Length; idx++ )
            {
                string curGO = obj.requiredKnights[idx];
                requiredKnights.Add(curGO);
            }
            if (requiredKnights.Count > 0)
                table.Add("requiredKnights", requiredKnights);
        }

        if (obj.requiredRelics != null)
        {
            ArrayList requiredRelics = new ArrayList(obj.requiredRelics.Length);
            for (int idx = 0; idx < obj.requiredRelics.Length; idx++ )
            {
                string curGO = obj.requiredRelics[idx];
                requiredRelics.Add(curGO);
            }
            if (requiredRelics.Count > 0)
                table.Add("requiredRelics", requiredRelics);
        }

        if (obj.requiredAncientOnes != null)
        {
            ArrayList requiredAncientOnes = new ArrayList(obj.requiredAncientOnes.Length);
            for (int idx = 0; idx < obj.requiredAncientOnes.Length; idx++ )
            {
                string curGO = obj.requiredAncientOnes[idx];
                requiredAncientOnes.Add(curGO);
            }
            if (requiredAncientOnes.Count > 0)
                table.Add("requiredAncientOnes", requiredAncientOnes);
        }
		
        // The banned lists reuse the name arrList, but each one is written under its own key.
        if (obj.bannedGolems != null)
        {
            ArrayList arrList = new ArrayList(obj.bannedGolems.Length);
            for (int idx = 0; idx < obj.bannedGolems.Length; idx++ )
            {
                string curGO = obj.bannedGolems[idx];
                arrList.Add(curGO);
            }
            if (arrList.Count > 0)
                table.Add("bannedGolems", arrList);
        }

        if (obj.bannedKnights != null)
        {
            ArrayList arrList = new ArrayList(obj.bannedKnights.Length);
            for (int idx = 0; idx < obj.bannedKnights.Length; idx++ )
            {
                string curGO = obj.bannedKnights[idx];
                arrList.Add(curGO);
            }
            if (arrList.Count > 0)
                table.Add("bannedKnights", arrList);
        }

        if (obj.bannedRelics != null)
        {
            ArrayList arrList = new ArrayList(obj.bannedRelics.Length);
            for (int idx = 0; idx < obj.bannedRelics.Length; idx++ )
            {
                string curGO = obj.bannedRelics[idx];
                arrList.Add(curGO);
            }
            if (arrList.Count > 0)
                table.Add("bannedRelics", arrList);
        }

        if (obj.bannedAncientOnes != null)
        {
            ArrayList bannedAncientOnes = new ArrayList(obj.bannedAncientOnes.Length);
            for (int idx = 0; idx < obj.bannedAncientOnes.Length; idx++ )
            {
                string curGO = obj.bannedAncientOnes[idx];
                bannedAncientOnes.Add(curGO);
            }
            if (bannedAncientOnes.Count > 0)
                table.Add("bannedAncientOnes", bannedAncientOnes);
        }
		
        if (obj.descriptions != null)
        {
            ArrayList descriptions = new ArrayList(obj.descriptions.Length);
            for (int idx = 0; idx < obj.descriptions.Length; idx++)
            {
                string item = obj.descriptions[idx];
                descriptions.Add(item);
            }
			if(descriptions.Count > 0)
           	 	table.Add("descriptions", descriptions);
        }

		return table;
	}
	#endregion
}
