using System;
using UnityEngine;
using ActionEngine;

namespace GolemArcana {
/// <summary>
/// Generic version that allows Parse communication.
/// Used to encapsulate UI
/// </summary>
[Serializable]
public struct UIRep {
    public string name; // non canonical human read-able name representation
    public string icon; // only should reference images located within GolemArcana/Ui/Icons folder, but the folder structure can be recursive.
    /// <summary>
    /// Only checked for being blank; any non-empty text, even "false", turns the mirroring on.
    /// </summary>
    public string flipX; // will mirror the icon BEFORE being displayed for UI purposes. only non-blank strings get mirrorred. this value will just be used as a flag.
    public string description; // human readable version of 'this.tooltip'
    public string tooltip; // should be a template string. template strings cannot contain '{' '}', '\'', or '"' characters.
                                                    // This property will be binded to 'this.name' and parsed to produce a text that is human readble and canonical

    public UIRep(string name, string icon, string flipX, string description, string tooltip = null) {
        this.name = name;
        this.icon = icon;
        this.flipX = flipX;
        this.description = description;
        this.tooltip = tooltip;
    }

    public UIRep(UIRep copy) {
        this.name = copy.name;
        this.icon = copy.icon;
        this.flipX = copy.flipX;
        this.description = copy.description;
        this.tooltip = copy.tooltip;
    }

    #region Helper Functions
    public void AppendToTooltip(string append) {
        // A space is inserted only when there is already text; "a" plus "b" gives "a b", empty
        // plus "b" gives "b".
        this.tooltip = this.tooltip + (string.IsNullOrEmpty(this.tooltip) ? string.Empty : " ") + append;
    }

    public void RemoveEnd(string end) {
        // Removes every occurrence of the text, not only a trailing one, then trims trailing
        // whitespace. Throws when tooltip is null.
        this.tooltip = this.tooltip.Replace(end, string.Empty).TrimEnd();
    }
    #endregion

    public override string ToString() {
        return string.Format("Name:{0}, Icon:{1}, FlipX:{2}, Description:{3}, Tooltip:{4}", value(this.name), value(this.icon), value(this.flipX), value(this.description), value(this.tooltip));
    }
    /// <summary>
    /// Null and empty fields both print as "Not Set".
    /// </summary>
    private string value(string input) { return string.IsNullOrEmpty(input) == true ? "Not Set" : input; }
}

/// <summary>
/// Generic version that allows Parse communication.
/// Used to encapsulate visual representation (GameObject prefab mostly)
/// </summary>
[Serializable]
public struct VisRep {
    public string prefab; //asset path to prefab following resources path
    public string bundle; //path to asset bundle
    /// <summary>
    /// Zero is the base skin and is the default in the constructor.
    /// </summary>
    public int skinIndex; //starting with 0 = base skin

    public VisRep(string prefab, int skinIndex = 0, string bundle = null) {
        this.prefab = prefab;
        this.skinIndex = skinIndex;
        this.bundle = bundle;
    }
}

// Custom Structs
[Serializable]
public struct Cost {
    public StatisticSimple<int> apCost;
    public StatisticSimple<int> hpCost;
    public StatisticSimple<int> manaCost;

    public Cost(int ap, int hp, int mana) {
        this.apCost = new StatisticSimple<int>(ap);
        this.hpCost = new StatisticSimple<int>(hp);
        this.manaCost = new StatisticSimple<int>(mana);
    }
}

/// <summary>
/// Used to support Region and Target
/// </summary>
[Serializable]
public struct Footprint {
    public int width;
    public int depth;
    public Footprint(int width, int depth) {
        this.width = width;
        this.depth = depth;
    }

    public int Size {
        // Number of cells covered; 2 by 3 gives 6.
        get { return this.width * this.depth; }
    }
}

/// <summary>
/// Used inside the Constructs and Relics to explain what areas are hightlighted when a player or enemy is standing in a given region.
/// </summary>
[Serializable]
public struct RegionEffect {
    public string description; // This is human read-able text
    public string descriptionIcon;
    public string modifier; //This is the string handler for the action engine, needs to be canonical
    public string modifierIcon;

    public RegionEffect(string desc, string descIcon, string mod, string modIcon) {
        this.description = desc;
        this.descriptionIcon = descIcon;
        this.modifier = mod;
        this.modifierIcon = modIcon;
    }
}

/// <summary>
/// Used in Level Data to specify initial preferedArmyIdx
/// </summary>
[Serializable]
public struct DeploymentLocation {
    /// <summary>
    /// Bit mask with one bit per army index; 5 (binary 101) admits armies 0 and 2.
    /// </summary>
    public int applicableArmyIdx;

    public GridPoint position;
    public string name;
    public string relatedData;
    public GameFacing preferedFacing;

    /// <summary>
    /// Initializes a new instance of the DeploymentLocation struct.
    /// </summary>
    /// <param name='x'>
    /// The x coordinate of where the model is to be standing
    /// </param>
    /// <param name='z'>
    /// The z coordinate of where the model is to be standing
    /// </param>
    public DeploymentLocation(int x, int z, int armyIdx, string relatedData = "", string name = "") {
        this.position = new GridPoint(x, z);
        this.applicableArmyIdx = armyIdx;
        this.relatedData = relatedData;
        this.name = name;
        // No facing is preferred unless it is set after construction.
        this.preferedFacing = GameFacing.GameFacing_None;
    }

    public int X {
        get { return position.x; }
        set { position.x = value; }
    }
    /// <summary>
    /// Y maps to the grid point's y, which the constructor fills from the z argument.
    /// </summary>
    public int Y {
        get { return position.y; }
        set { position.y = value; }
    }

    public bool ContainsArmy(int armyIndex) {
        // -1 acts as a wildcard and matches every location regardless of the mask.
        if (armyIndex == -1) { return true; }
        // Only indexes 0 to 31 give distinct bits; the shift count wraps beyond that.
        return (this.applicableArmyIdx & (1 << armyIndex)) != 0;
    }
}
}
