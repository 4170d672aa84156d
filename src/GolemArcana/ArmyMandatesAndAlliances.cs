using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace GolemArcana {
	/// <summary>
	/// A rule that one army can give to another to earn victory points over the course of a match.
	/// </summary>
    [Serializable()]
    public struct VictoryPointRule {

        /// <summary>
        /// UIRep for ally mandates.
        /// </summary>
        public UIRep uiRep;
        
        /// <summary>
        /// The index for the applicable army (not this army).
        /// </summary>
        public int applicableArmyIdx;
        
        ///<summary>The maximum victory points this ruleset is capable of awarding for an army.</summary>
		public int victoryPointLimit;
        
		///<summary>The victory point reward modifier for destroying an enemy golem, expressed as a multiplier on its build cost. Used if no per-class destruction VP has been specified.</summary>
		public float golemDestructionMultiplier;
        
        /// <summary>The victory point reward for destroying a Warsprite; used in place of multiplier if greater than zero.</summary>
        public int warspriteDestructionVP;
        
        /// <summary>The victory point reward for destroying an Ogre; used in place of multiplier if greater than zero.</summary>
        public int ogreDestructionVP;
        
        /// <summary>The victory point reward for destroying a Titan; used in place of multiplier if greater than zero.</summary>
        public int titanDestructionVP;
        
        /// <summary>The victory point reward for destroying a Colossus; used in place of multiplier if greater than zero.</summary>
        public int colossusDestructionVP;
        
		///<summary>The victory point bonus for utterly destroying an enemy army, by destroying their Lead Knight.</summary>
		public int armyDestructionBonus;
        
		///<summary>The victory point bonus for concluding a battle with surviving golems.</summary>
		public int lastArmyStandingBonus;

        /// <summary>The victory point reward for a seized orb</summary>
        public int artifactPickupPoints;

        /// <summary>The victory point reward for returning an orb to its pedestal.</summary>
		public int artifactDropoffPoints;

        /// <summary>Strings to be printed on the Overview screen for this ruleset.</summary>
        public string[] descriptions;

        /// <summary>
        /// Returns a zero-initialized instance with all values initialized to zero and empty arrays.
        /// </summary>
        /// <param name="armyIndex">Army idx.</param>
        public VictoryPointRule(int armyIndex = -1) {
            this.uiRep = new UIRep(string.Empty, string.Empty, string.Empty, string.Empty, null);
            this.applicableArmyIdx = armyIndex;
			this.victoryPointLimit = 0;
			this.golemDestructionMultiplier = 0.0f;
			this.warspriteDestructionVP = 0;
			this.ogreDestructionVP = 0;
			this.titanDestructionVP = 0;
			this.colossusDestructionVP = 0;
			this.armyDestructionBonus = 0;
			this.lastArmyStandingBonus = 0;

			this.artifactPickupPoints = 0;
			this.artifactDropoffPoints = 0;

            this.descriptions = new string[0];
        }
        
        /// <summary>
        /// Gets a value indicating whether this VP rule instance uses per-class VP for golem destruction.
        /// </summary>
        /// <value>
        /// <c>true</c> if this <see cref="VictoryPointRule"/> instance uses class VP; otherwise, <c>false</c>.
        /// </value>
        public bool UsesClassVP {
            get {
                // Any single positive per-class value switches the rule to per-class scoring, so
                // unset classes then score zero instead of using the multiplier.
                return this.warspriteDestructionVP > 0 || this.ogreDestructionVP > 0 || this.titanDestructionVP > 0 || colossusDestructionVP > 0;
            }
        }
        
        /// <summary>
        /// Returns the per-class VP value for the specified class (or zero if unspecified).
        /// </summary>
        /// <returns>The number of VP specified by this rule for the specified golem class.</returns>
        /// <param name="golemClass">A golem class to query.</param>
        public int GetVPForGolemClass(GolemClass golemClass) {
            int val = 0;
            
            switch(golemClass) {
                case GolemClass.GolemClass_Warsprite: {
                    val = this.warspriteDestructionVP;
                    break;    
                }

                case GolemClass.GolemClass_Ogre: {
                    val = this.ogreDestructionVP;
                    break;    
                }

                case GolemClass.GolemClass_Titan: {
                    val = this.titanDestructionVP;
                    break;    
                }
                
                case GolemClass.GolemClass_Colossus: {
                    val = this.colossusDestructionVP;
                    break;    
                }
            }                
            
            return val;            
        }
    }
    
    /// <summary>A rule that one army can give to another related to the health of that army. </summary>
    [Serializable()]
    public struct ArmyManaRule {                
        public int applicableArmyIdx;        
        public int baseManaPerTurn;
        
		///<summary>The mana modifier for a destroyed golem, expressed as a multiplier on its build cost. Used if no per-class mana has been specified.</summary>
		public float deadGolemManaMultiplier;
        
        ///<summary>The mana for a destroyed Warsprite; used in place of multiplier if greater than zero.</summary>
        public int deadWarspriteMana;
        
        ///<summary>The mana for a destroyed Ogre; used in place of multiplier if greater than zero.</summary>
        public int deadOgreMana;
        
        ///<summary>The mana for a destroyed Titan; used in place of multiplier if greater than zero.</summary>
        public int deadTitanMana;
        
        ///<summary>The mana for a destroyed Colossus; used in place of multiplier if greater than zero.</summary>
        public int deadColossusMana;
        
        /// <summary>
        /// Returns an instance with all values initialized to zero, except the default mana multiplier.
        /// </summary>
        /// <param name="armyIndex">Army idx.</param>
        public ArmyManaRule(int armyIndex = -1) {
            this.applicableArmyIdx = armyIndex;
            this.baseManaPerTurn = 0;
            this.deadGolemManaMultiplier = 0.2f;
            this.deadWarspriteMana = 0;
            this.deadOgreMana = 0;
            this.deadTitanMana = 0;
            this.deadColossusMana = 0;
        }
        
        /// <summary>
        /// Gets a value indicating whether this mana rule instance uses per-class mana for golem destruction.
        /// </summary>
        /// <value>
        /// <c>true</c> if this <see cref="ArmyManaRule"/> instance uses class mana; otherwise, <c>false</c>.
        /// </value>
        public bool UsesClassMana {
            get {
                return this.deadWarspriteMana > 0 || this.deadOgreMana > 0 || this.deadTitanMana > 0 || deadColossusMana > 0;
            }
        }
        
        /// <summary>
        /// Returns the per-class mana value for the specified class (or zero if unspecified).
        /// </summary>
        /// <returns>The amount of mana specified by this rule for the specified golem class.</returns>
        /// <param name="golemClass">A golem class to query.</param>
        public int GetManaForGolemClass(GolemClass golemClass) {
            int val = 0;
            
            switch(golemClass) {
                case GolemClass.GolemClass_Warsprite: {
                    val = this.deadWarspriteMana;
                    break;    
                }

                case GolemClass.GolemClass_Ogre: {
                    val = this.deadOgreMana;
                    break;    
                }

                case GolemClass.GolemClass_Titan: {
                    val = this.deadTitanMana;
                    break;    
                }
                
                case GolemClass.GolemClass_Colossus: {
                    val = this.deadColossusMana;
                    break;    
                }
            }                
            
            return val;            
        }
    }
    
    /// <summary>
    /// Instances of this class index the capture rules for a particular zone.
    /// </summary>    
    [Serializable()]
    public class CaptureZone {				
        public string name;
        public GridPoint position;
        
        /// <summary>The capture rules for this zone.</summary>
        public CaptureRule[] captureData;

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureZone"/> class.
        /// </summary>
        /// <param name="armyCount">The number of player armies in this formation.</param>
        /// <param name="name">The human-readable name of this zone.</param>
        /// <param name="x">The X coordinate of this zone's location on the battlefield.</param>
        /// <param name="z">The Z coordinate of this zone's location on the battlefield.</param>
        public CaptureZone(int armyCount, string name = "", int x = int.MinValue, int z = int.MaxValue) {
            this.name = name;
            this.position = new GridPoint(x, z);
            // The array starts with armyCount placeholder entries, all with applicableArmyIdx -1,
            // so no army lookup matches them until they are replaced.
            this.captureData = new CaptureRule[armyCount];
            for(int i = 0; i < armyCount; ++i) {
                this.captureData[i].applicableArmyIdx = -1;
            }
        }
        
        /// <summary>
        /// Determines if this capture zone contains a rule for the specified army.
        /// </summary>
        /// <returns><c>True</c> if this zone contains a rule for the specified army; otherwise, <c>false</c>.</returns>
        /// <param name="armyIdx">The index of the army to query. This corresponds to the <see>SelectableArmy.ArmyOrderIdx</see> property.</param>
        public bool CaptureZoneContainsArmy(int armyIdx) {
            for(int i = 0; i < captureData.Length; ++i) {
                if(this.captureData[i].applicableArmyIdx == armyIdx) {
                    return true;                
                }
            }
            
            return false;    
        }
                
        /// <summary>
        /// Retrieves the capture rule for a particular player faction.
        /// </summary>
        /// <returns>If this capture zone has a matching rule; returns that rule.</returns>
        /// <param name="armyIdx">The index of the army to query. This corresponds to the <see>SelectableArmy.ArmyOrderIdx</see> property.</param>
        public CaptureRule GetCaptureRuleForArmy(int armyIdx) {
            for(int i = 0; i < captureData.Length; ++i) {
                if(this.captureData[i].applicableArmyIdx == armyIdx) {
                    return this.captureData[i];                
                }
            }
            
            // With no matching rule this returns a default CaptureRule whose applicableArmyIdx and
            // every VP field are zero, which callers cannot tell apart from a real rule for army
            // 0.
            return new CaptureRule();    
        }
        
        /// <summary>
        /// Grows the array by one on every call and does not check for an existing rule for the
        /// same army, so duplicates are possible.
        /// </summary>
        public void AddCaptureRule(CaptureRule rule) {
            CaptureRule[] newCaptureData = new CaptureRule[this.captureData.Length + 1];

            for(int i = 0; i < this.captureData.Length; ++i) {
                newCaptureData[i] = this.captureData[i];
            }

            newCaptureData[this.captureData.Length] = rule;
            this.captureData = newCaptureData;
        }
        
        public void RemoveCaptureRuleForArmy(int armyIdx) {
            //pointles if we don't have anything in here...
            if(this.captureData.Length < 1) {
                return;    
            }
            
            // The new array is sized for the rules that do not match armyIdx.
            CaptureRule[] newCaptureData = new CaptureRule[this.captureData.Length - this.captureData.Count(r => r.applicableArmyIdx == armyIdx)];
            int index = 0;
            
            for(int i = 0; i < this.captureData.Length; ++i) {
                if(this.captureData[i].applicableArmyIdx != armyIdx) {
                    newCaptureData[index] = this.captureData[i];
                    index++;
                }
            }
            
            this.captureData = newCaptureData;                        
        }                        
    }

    /// <summary>
    /// Instances of this class describe the victory point rewards and penalties for an army controlling
    /// a certain zone.
    /// </summary>
    [Serializable()]    
    public struct CaptureRule {
        //player faction most affected by this rule.
        public int applicableArmyIdx;
        
        /// <summary>
        /// The VP reward to the controlling army if it controls the capture zone at the end of a turn.
        /// </summary>
        public int generalVP;
        
        /// <summary>
        /// The VP reward to the controlling army if it controls the capture zone at the end of a turn
        /// with a warsprite model.
        /// </summary>
        public int warspriteVP;
        
        /// <summary>
        /// The VP reward to the controlling army if it controls the capture zone at the end of a turn
        /// with an ogre model.
        /// </summary>
        public int ogreVP;
        
        /// <summary>
        /// The VP reward to the controlling army if it controls the capture zone at the end of a turn
        /// with a titan model.
        /// </summary>
        public int titanVP;
        
        /// <summary>
        /// The VP reward to the controlling army if it controls the capture zone at the end of a turn
        /// with a colossus model.
        /// </summary>
        public int colossusVP;
        
        /// <summary>
        /// Gets a value indicating whether this capture rule instance uses per-class VP for controlling the zone.
        /// </summary>
        /// <value>
        /// <c>true</c> if this <see cref="CaptureRule"/> instance uses class VP; otherwise, <c>false</c>.
        /// </value>
        public bool UsesClassVP {
            get {
                return this.warspriteVP > 0 || this.ogreVP > 0 || this.titanVP > 0 || colossusVP > 0;
            }
        }
        
        public int GetVPForGolemClass(GolemClass golemClass) {
            int val = 0;
            
            switch(golemClass) {
                case GolemClass.GolemClass_Warsprite: {
                    val = this.warspriteVP;
                    break;    
                }

                case GolemClass.GolemClass_Ogre: {
                    val = this.ogreVP;
                    break;    
                }

                case GolemClass.GolemClass_Titan: {
                    val = this.titanVP;
                    break;    
                }
                
                case GolemClass.GolemClass_Colossus: {
                    val = this.colossusVP;
                    break;    
                }
            }                
            
            return val;            
        }
    }
    
    /// <summary>
    /// A rule implementing internal alliances between players.
    /// </summary>
    [Serializable()]
    public struct ArmyMakeupRule {        
        public UIRep uiRep;
        public int applicableArmyIdx;
        public int minBuildPoints;
        public int maxBuildPoints;
        
        /// <summary>Limits the list of factions to those matching this name.</summary>
        public string permittedFactionName;
        
        /// <summary>Limits the list of factions to this faction.</summary>
        public Faction permittedFaction;
        
        /// <summary>List of arcana names that we want to limit the possible king selection to.</summary>
        public string[] permittedArcana;                
        
        public int alliances;
        
        public int minimumWarsprites;
        public int maximumWarsprites;

        public int minimumOgres;
        public int maximumOgres;

        public int minimumTitans;
        public int maximumTitans;

        public int minimumColossi;
        public int maximumColossi;

        public int minimumRelics;
        public int maximumRelics;

        public int minimumAncientOnes;
        public int maximumAncientOnes;
        
        /// <summary>List of golems that must be present in the army.</summary>
        public string[] requiredGolems;
        
		/// <summary>List of knights that must be present in the army.</summary>
        public string[] requiredKnights;
        
		/// <summary>List of relics that must be present in the army.</summary>
        public string[] requiredRelics;
        
        /// <summary>List of Ancient Ones that must be present in the army.</summary>
        public string[] requiredAncientOnes;
        
		/// <summary>List of golems that will not be included in the deployment.</summary>
        public string[] bannedGolems;
        
		/// <summary>List of knights that will not be included in the deployment.</summary>
        public string[] bannedKnights;
        
		/// <summary>List of relics that will not be included in the deployment.</summary>
        public string[] bannedRelics;
        
        /// <summary>List of Ancient Ones that will not be included in the deployment.</summary>
        public string[] bannedAncientOnes;
        
        /// <summary>Strings to be printed on the Overview screen for this ruleset.</summary>
        public string[] descriptions;
        
        /// <summary>Required/preferred facing for this ruleset.</summary>
        public GameFacing preferedFacing;

        /// <summary>
        /// Returns an instance with zero build points, unlimited (-1) class counts and empty arrays.
        /// </summary>
        /// <param name="armyIndex">Army idx.</param>
        public ArmyMakeupRule(int armyIndex = -1) {
            this.uiRep = new UIRep(string.Empty, string.Empty, string.Empty, string.Empty, null);
            this.applicableArmyIdx = armyIndex;
            this.minBuildPoints = 0;
            this.maxBuildPoints = 0;
            this.minimumWarsprites = -1;
            this.maximumWarsprites = -1;
            this.minimumOgres = -1;
            this.maximumOgres = -1;
            this.minimumTitans = -1;
            this.maximumTitans = -1;
            this.minimumColossi = -1;
            this.maximumColossi = -1;
            this.minimumRelics = -1;
            this.maximumRelics = -1;
            this.minimumAncientOnes = -1;
            this.maximumAncientOnes = -1;
            this.permittedFactionName = string.Empty;
            this.permittedFaction = Faction.Faction_None;
            this.permittedArcana = new string[0];                                    
            this.alliances = 0;
            this.requiredGolems = new string[0];
            this.requiredKnights = new string[0];                                    
            this.requiredRelics = new string[0];                                    
            this.requiredAncientOnes = new string[0];                                    
            this.bannedGolems = new string[0];
            this.bannedKnights = new string[0];                                    
            this.bannedRelics = new string[0];                                    
            this.bannedAncientOnes = new string[0];                                    
            this.descriptions = new string[0];   
            this.preferedFacing = GameFacing.GameFacing_None;
        }

        public string ToCompactData() {
            // A freshly built default instance is the baseline: an int or string field equal to
            // its default writes an empty chunk, and the decoder leaves that field at its default.
            ArmyMakeupRule copy = new ArmyMakeupRule(-1);

            StringBuilder builder = new StringBuilder();
            StringBuilder secondBuilder = new StringBuilder();
            // Counts every comma written; it is prefixed to the output and the decoder checks it
            // before reading any fields.
            int numSplits = 0;

            CreateChunkFromInt(this.applicableArmyIdx, copy.applicableArmyIdx, ref numSplits, builder);
            CreateChunkFromInt(this.minBuildPoints, copy.minBuildPoints, ref numSplits, builder);
            CreateChunkFromInt(this.maxBuildPoints, copy.maxBuildPoints, ref numSplits, builder);

            CreateChunkFromInt(this.minimumWarsprites, copy.minimumWarsprites, ref numSplits, builder);
            CreateChunkFromInt(this.maximumWarsprites, copy.maximumWarsprites, ref numSplits, builder);
            CreateChunkFromInt(this.minimumOgres, copy.minimumOgres, ref numSplits, builder);
            CreateChunkFromInt(this.maximumOgres, copy.maximumOgres, ref numSplits, builder);
            CreateChunkFromInt(this.minimumTitans, copy.minimumTitans, ref numSplits, builder);
            CreateChunkFromInt(this.maximumTitans, copy.maximumTitans, ref numSplits, builder);
            CreateChunkFromInt(this.minimumColossi, copy.minimumColossi, ref numSplits, builder);
            CreateChunkFromInt(this.maximumColossi, copy.maximumColossi, ref numSplits, builder);
            CreateChunkFromInt(this.minimumRelics, copy.minimumRelics, ref numSplits, builder);
            CreateChunkFromInt(this.maximumRelics, copy.maximumRelics, ref numSplits, builder);
            CreateChunkFromInt(this.minimumAncientOnes, copy.minimumAncientOnes, ref numSplits, builder);
            CreateChunkFromInt(this.maximumAncientOnes, copy.maximumAncientOnes, ref numSplits, builder);
            CreateChunkFromString(this.permittedFactionName, copy.permittedFactionName, ref numSplits, builder);

            if(this.permittedFaction != copy.permittedFaction) {
                builder.Append(((int)this.permittedFaction).ToString());
            }

            // The faction chunk always gets its separator, even when the value matches the default
            // and nothing is written.
            builder.Append(",");
            numSplits++;

            CreateChunksFromStringArray(this.permittedArcana, ref numSplits, builder);
            CreateChunkFromInt(this.alliances, copy.alliances, ref numSplits, builder);

            // The "G", "K" and "A" prefixes are stripped on write and restored on read, so these
            // three pairs must pass matching prefixes; relic lists pass none and keep their ids
            // unchanged.
            CreateChunksFromStringArray(this.requiredGolems, ref numSplits, builder, "G");
            CreateChunksFromStringArray(this.requiredKnights, ref numSplits, builder, "K");
            CreateChunksFromStringArray(this.requiredRelics, ref numSplits, builder);
            CreateChunksFromStringArray(this.requiredAncientOnes, ref numSplits, builder, "A");

            CreateChunksFromStringArray(this.bannedGolems, ref numSplits, builder, "G");
            CreateChunksFromStringArray(this.bannedKnights, ref numSplits, builder, "K");
            CreateChunksFromStringArray(this.bannedRelics, ref numSplits, builder);
            CreateChunksFromStringArray(this.bannedAncientOnes, ref numSplits, builder, "A");

            if(this.preferedFacing != copy.preferedFacing) {
                builder.Append(((int)this.preferedFacing).ToString());
            }
            // The facing is the last chunk and has no trailing comma, but it is still counted so
            // the split limit on decode keeps it as its own chunk.
            numSplits++;

            // The count goes in front as its own chunk, e.g. "42,,10,..." where the first field
            // repeats the count that the decoder compares.
            builder.Insert(0, numSplits.ToString() + ",");
            return builder.ToString();
        }

        public static ArmyMakeupRule FromCompactData(string compactData) {
            try {
                ArmyMakeupRule rule = new ArmyMakeupRule(-1);
                int firstSplit = compactData.IndexOf(',');
                int numSplits = 0;
                int readSplits = 0;
                int.TryParse(compactData.Substring(0, firstSplit), out numSplits);
                // Splitting into at most numSplits + 1 parts keeps any commas past the expected
                // count inside the final chunk rather than producing extra chunks.
                string[] chunks = compactData.Split(new char[] { ',' }, numSplits + 1);

                int index = -1;
                string currentChunk = string.Empty;
                int.TryParse(chunks[++index], out readSplits);

                // Both the leading count and the first chunk are read from the same text, so this
                // only fails if that first chunk is not a parseable int.
                if(numSplits != readSplits) {
                    throw new ArgumentException("compact data seems to be invalid");
                }

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.applicableArmyIdx);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.minBuildPoints);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.maxBuildPoints);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.minimumWarsprites);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.maximumWarsprites);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.minimumOgres);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.maximumOgres);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.minimumTitans);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.maximumTitans);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.minimumColossi);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.maximumColossi);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.minimumRelics);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.maximumRelics);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.minimumAncientOnes);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.maximumAncientOnes);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsString(currentChunk, ref rule.permittedFactionName);

                currentChunk = chunks[++index];
                // An empty chunk leaves the faction at Faction_None, matching the encoder, which
                // writes nothing for the default.
                if(!string.IsNullOrEmpty(currentChunk)) {
                    int intValue = 0;
                    HandleCurrentChunkAsInt(currentChunk, ref intValue);
                    rule.permittedFaction = (Faction) intValue;
                }

                // Array readers advance index themselves by one length chunk plus one chunk per
                // element, so they must run in the same order the encoder wrote them.
                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.permittedArcana);

                currentChunk = chunks[++index];
                HandleCurrentChunkAsInt(currentChunk, ref rule.alliances);

                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.requiredGolems, "G");
                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.requiredKnights, "K");
                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.requiredRelics);
                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.requiredAncientOnes, "A");

                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.bannedGolems, "G");
                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.bannedKnights, "K");                
                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.bannedRelics);
                HandleCurrentChunkAsStringArray(ref index, chunks, ref rule.bannedAncientOnes, "A");
                
                currentChunk = chunks[++index];
                if(!string.IsNullOrEmpty(currentChunk)) {
                    int intValue = 0;
                    HandleCurrentChunkAsInt(currentChunk, ref intValue);
                    rule.preferedFacing = (GameFacing) intValue;
                }

                return rule;
            }
            catch(Exception e) {
                ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("ArmyMakeupRule");
                log.Error("unable to decode ArmyMakeupRule: " + e.ToString());
            }

            // Any decode failure, such as too few chunks, is logged and yields an all-default rule
            // instead of throwing.
            return new ArmyMakeupRule(-1);
        }

        private static void CreateChunkFromInt(int value, int comparisonValue, ref int numSplits, StringBuilder builder) {
            if(value != comparisonValue) {
                builder.Append(value.ToString());
            }

            builder.Append(",");
            numSplits++;
        }

        private static void CreateChunkFromString(string value, string comparisonValue, ref int numSplits, StringBuilder builder) {
            if(value != comparisonValue) {
                builder.Append(value);
            }

            builder.Append(",");
            numSplits++;
        }

        /// <summary>
        /// Creates multiple chunks from a string array.
        /// Uses the removeFromValues argument string to modify the valuse
        /// when inserting. Used for removing prefixes like "G" and "K".
        /// </summary>
        /// <param name="values">The array of values to split.</param>
        /// <param name="numSplits">The number of times the string has been split.</param>
        /// <param name="builder">The StringBuilder instance.</param>
        /// <param name="removeFromValues">Optionally, values that should be removed from each individual string when writing.</param>
        private static void CreateChunksFromStringArray(string[] values, ref int numSplits, StringBuilder builder, string removeFromValues = "") {
            // The element count is always written, including 0, so the decoder knows how many of
            // the following chunks belong to this list.
            builder.Append(values.Length.ToString());
            builder.Append(",");
            numSplits++;

            for(int i = 0; i < values.Length; i++) {
                if(string.IsNullOrEmpty(removeFromValues)) {
                    builder.Append(values[i]);
                }
                else {
                    // Replace removes every occurrence of the prefix text, not only a leading one.
                    builder.Append(values[i].Replace(removeFromValues, string.Empty));
                }

                builder.Append(",");
                numSplits++;
            }
        }        

        private static void HandleCurrentChunkAsInt(string currentChunk, ref int variableToModify) {
            if(!string.IsNullOrEmpty(currentChunk)) {
                // TryParse writes 0 to the field when the text does not parse, so a malformed
                // chunk becomes 0 rather than keeping the default.
                int.TryParse(currentChunk, out variableToModify);
            }
        }

        private static void HandleCurrentChunkAsString(string currentChunk, ref string variableToModify) {
            if(!string.IsNullOrEmpty(currentChunk)) { 
                variableToModify = currentChunk;                
            }
        }

        private static void HandleCurrentChunkAsStringArray(ref int currentIndex, string[] chunks, ref string[] variableToModify, string appendToString = "") {
            string currentChunk = chunks[++currentIndex];

            if(!string.IsNullOrEmpty(currentChunk)) {
                int arrayLength = 0;
                int.TryParse(currentChunk, out arrayLength);

                // A length of 0 or an unparseable length leaves the array as the default empty
                // array and consumes no element chunks.
                if(arrayLength > 0) {
                    //create the arrays
                    variableToModify = new string[arrayLength];

                    for(int i = 0; i < arrayLength; i++) {
                        currentChunk = chunks[++currentIndex];
                        // The prefix is prepended, reversing the stripping done in
                        // CreateChunksFromStringArray.
                        variableToModify[i] = appendToString + currentChunk;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// A single army's configuration for a Rule Set.
    /// </summary>
    [Serializable()]
    public struct ArmyMakeup {

        /// <summary>
        /// The number of build points that an imported army will have.
        /// </summary>
        public const int IMPORTED_ARMY_POINT_COST = -926;
        public UIRep uiRep;
        
        /// <summary>
        /// The points spent to assemble this army.
        /// </summary>
        public int buildPointValue;

        /// <summary>
        /// This member corresponds to the SelectableArmy.ArmyOrderIdx property of the army that owns
        /// this ArmyMakeup instance.
        /// </summary>
        public int applicableArmyIdx;
        
        /// <summary>
        /// Declared Player Faction (Arcana, I mean)
        /// </summary>
        public Faction declaredFaction;

        /// <summary>
        /// The golem id for the lead knight. Example: K006
        /// </summary>
        public string declaredLeader;
        public GolemSelection[] selectedGolems;   
        public string[] selectedAncientOnes;
        public ArmyVersionNumbers[] selectedVersionNumbers;
        public int[] bannerData;
        public int bannerClip;
        public string stylusAssociation;

        public bool Valid {
            get {
                // Only the golem list is checked; a default ArmyMakeup, which the failing decoder
                // returns, has it null and so reads as invalid.
                return this.selectedGolems != null;
            }
        }

        public string ToCompactData() {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.uiRep.name);
            builder.Append(",");
            builder.Append(((int)this.declaredFaction).ToString());
            builder.Append(",");

            // The decoder reads exactly six banner values after the faction, so bannerData must
            // hold six entries for the fields after it to line up.
            foreach(int banner in this.bannerData) {
                builder.Append(banner.ToString());
                builder.Append(",");
            }

            builder.Append(this.bannerClip.ToString() + ",");

            string aoData = string.Empty;
            string aoCount = string.Empty;
            int count = 0;
            foreach(string ao in this.selectedAncientOnes) {
                string imported = ao.ToLower().Replace("a", string.Empty);
                aoData += Utilities.AppendZerosTillLength(imported, 3);
                count++;
            }
            // After the banner clip all data is one comma-free run of fixed-width fields: a
            // 2-digit Ancient One count, 3 digits each, then per golem a 3-digit id, 1 flag digit,
            // 1 evo digit, 4 digits per knight and 3 for a relic.
            aoCount = Utilities.AppendZerosTillLength(count.ToString(), 2);

            builder.Append(aoCount);
            builder.Append(aoData);

            foreach(GolemSelection gSel in this.selectedGolems) {
                int knightsCount = gSel.assignedKnights.Length;
                int relicPresent = (string.IsNullOrEmpty(gSel.assignedRelic)) ? 0 : 1;
				int flagBitmask = 0;
				int evoBitmask = 0;

				// Only 2 or 3 knights set a flag; any other count writes no knight bits and the
				// decoder then reads exactly one knight, so counts other than 1, 2 or 3 do not
				// survive.
				if(knightsCount == 2) {
					flagBitmask |= 1;
				}
				else if(knightsCount == 3) {
					flagBitmask |= (1 << 1);
				}

				// Bit 2 marks a relic; with bits 0 and 1 exclusive the flag digit is at most 6,
				// e.g. three knights plus a relic is 2 | 4 = 6.
				if(relicPresent == 1) {
					flagBitmask |= (1 << 2);
				}

                string importedId = gSel.golemId.ToLower().Replace("g", string.Empty);
                importedId = Utilities.AppendZerosTillLength(importedId, 3);

                builder.Append(importedId);
				builder.Append(flagBitmask.ToString());
				// The evo digit is always written as 0 here; the decoder reads it but stores it in
				// nothing.
				builder.Append(evoBitmask.ToString());

                foreach(string kId in gSel.assignedKnights) {
                    string importedKId = kId.ToLower().Replace("k", string.Empty);
                    importedKId = Utilities.AppendZerosTillLength(importedKId, 4);
                    
                    //write no separator - fixed string len.
                    builder.Append(importedKId);
                }

                if(relicPresent == 1) {
                    string relicId = gSel.assignedRelic.ToLower().Replace("r", string.Empty);
                    relicId = Utilities.AppendZerosTillLength(relicId, 3);
                    
                    //write no separator - fixed string len.
                    builder.Append(relicId);
                }
            }

            return builder.ToString();
        }

        public static ArmyMakeup CreateFromCompactData(string data) {
            try {
                ArmyMakeup makeup = new ArmyMakeup();
                string[] split = data.Split(',');
                int index = 0;

                string name = split[index++];
                string declaredFaction = split[index++];
                string bData1 = split[index++];
                string bData2 = split[index++];
                string bData3 = split[index++];
                string bData4 = split[index++];
                string bData5 = split[index++];
                string bData6 = split[index++];
                    
                string bannerClip = split[index++];

                int tempClip;
                if(int.TryParse(bannerClip, out tempClip)) {
                    makeup.bannerClip = tempClip;
                }

                // The packed run is the next comma-separated field, so a name containing a comma
                // shifts every field after it.
                string restOfMakeup = split[index++];

                makeup.uiRep.name = name;
                makeup.uiRep.description = string.Empty;
                makeup.uiRep.icon = string.Empty;
                makeup.applicableArmyIdx = 0;
                makeup.declaredFaction = (Faction)Convert.ToInt32(declaredFaction);
                // Only the first four banner values are kept, and the last two are fixed at -1.
                makeup.bannerData = new int[] {
                    Convert.ToInt32(bData1),
                    Convert.ToInt32(bData2),
                    Convert.ToInt32(bData3),
                    Convert.ToInt32(bData4),
                    -1,
                    -1,
                };

                // Imported armies carry this marker value in place of a real build point total.
                makeup.buildPointValue = IMPORTED_ARMY_POINT_COST;

                int jump = 0;
                int charIndex = 0;
                string currentString = string.Empty;

                //get the number of ao's
                jump = 2;
                currentString = restOfMakeup.Substring(charIndex, jump);
                charIndex += jump;

                int aoNum = Convert.ToInt32(currentString);
                makeup.selectedAncientOnes = new string[aoNum];


                jump = 3;
                for(int i = 0; i < aoNum; i++) {
                    currentString = restOfMakeup.Substring(charIndex, jump);
                    charIndex += jump;

                    string newValue = "A" + Utilities.RemoveZeros(currentString);
                    makeup.selectedAncientOnes[i] = newValue;
                }

                int len = restOfMakeup.Length;
                List<GolemSelection> golems = new List<GolemSelection>(16);
                GolemSelection currentGolem = new GolemSelection();
                int idx = 0;
            
                // Golems are read until the text runs out, so any trailing characters that are not
                // a whole record make Substring throw and the entire decode fails.
                while(charIndex < len) {
                    jump = 3;
                    currentString = restOfMakeup.Substring(charIndex, jump);
                    charIndex += jump;

                    currentGolem.armyOrderIdx = idx++;

                    currentGolem.golemId = "G" + Utilities.RemoveZeros(currentString);

					int knightCount = 1;
					int imp_hasRelic = 0;
					int imp_evoCount = 0;

					//flags
					jump = 1;
					currentString = restOfMakeup.Substring(charIndex, jump);
					charIndex += jump;

					int flagBitmask = Convert.ToInt32(currentString);

					// Bit 0 wins over bit 1, mirroring the encoder, which never sets both.
					if((flagBitmask & 1) != 0) {
						knightCount = 2;
					}
					else if((flagBitmask & (1 << 1)) != 0) {
						knightCount = 3;
					}

					if((flagBitmask & (1 << 2)) != 0) {
						imp_hasRelic = 1;
					}
					//flags end

					//evos
					jump = 1;
					currentString = restOfMakeup.Substring(charIndex, jump);
					charIndex += jump;

					int evoBitmask = Convert.ToInt32(currentString);
					imp_evoCount = evoBitmask;
					//evos end
                    
					currentGolem.assignedKnights = new string[knightCount];

                    jump = 4;

                    for(int k = 0; k < knightCount; k++) {
                        currentString = restOfMakeup.Substring(charIndex, jump);
                        charIndex += jump;

                        currentGolem.assignedKnights[k] = "K" + Utilities.RemoveZeros(currentString);
                    }


                    jump = 3;
                    if(imp_hasRelic > 0) {
                        currentString = restOfMakeup.Substring(charIndex, jump);
                        charIndex += jump;

                        currentGolem.assignedRelic = "R" + Utilities.RemoveZeros(currentString);
                    }
                    else {
                        currentGolem.assignedRelic = string.Empty;
                    }

                    golems.Add(currentGolem);
                }

                makeup.selectedGolems = golems.ToArray();

                return makeup;
            }
            catch(Exception e) {                
                // Any parse or length error ends here and yields a default ArmyMakeup whose Valid
                // is false.
                UnityEngine.Debug.LogWarning("Unable To Recompile Error: " + e.ToString());
            }

			return new ArmyMakeup();
        }        
    }
}
