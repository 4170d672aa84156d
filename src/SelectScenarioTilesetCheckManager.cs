/*
 * Tracks which of three tile sets (Starter, Booster 1, Booster 2) the scenario filter includes. It
 * keeps the chosen names as keys in filteredTilesets, and check icons show the same state.
 * SetCheckedState updates the keys and tells the scenario module to refilter; callers set the
 * matching icon themselves. GetTilesSets writes the icon states as a y/n string joined by '#', and
 * AlignTileSets reads one back, starting from all three checked. The fourth checkbox is reached
 * only through SetCheckboxEnabledState.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENVORIA;

public class SelectScenarioTilesetCheckManager : MonoBehaviour
{
    [SerializeField]
    private UISprite checkedIcon1;
    [SerializeField]
    private UISprite checkedIcon2;
    [SerializeField]
    private UISprite checkedIcon3;
    [SerializeField]
    private UISprite checkedIcon4;
    [SerializeField]
    private SelectScenarioTilesetCheckbox checkBox1;
    [SerializeField]
    private SelectScenarioTilesetCheckbox checkBox2;
    [SerializeField]
    private SelectScenarioTilesetCheckbox checkBox3;
    [SerializeField]
    private SelectScenarioTilesetCheckbox checkBox4;
    [SerializeField]
    private SelectScenarioScenarioModuleV7 scenarioModule;
    /// <summary>
    /// Used as a set: each key maps to itself, and TilesetIsSelected and TileSetIsChecked test only
    /// whether a key is present.
    /// </summary>
    public Dictionary<string, string> filteredTilesets = new Dictionary<string, string>();

    private void Start()
    {

    }

    public void InitCheckBoxes()
    {
        // Clearing first keeps the three Adds from throwing on keys left over from an earlier
        // call.
        filteredTilesets.Clear();
        filteredTilesets.Add("Starter", "Starter");
        filteredTilesets.Add("Booster 1", "Booster 1");
        filteredTilesets.Add("Booster 2", "Booster 2");
        checkedIcon1.enabled = true;
        checkedIcon2.enabled = true;
        checkedIcon3.enabled = true;
        checkBox1.SetEnabled(true);
        checkBox2.SetEnabled(true);
        checkBox3.SetEnabled(true);
       
    }

    /// <summary>
    /// Each SetCheckedState call notifies the scenario module, so this causes three filter
    /// refreshes; removing a key that is not present does not throw.
    /// </summary>
    public void ClearTileSetsForAutoSelect()
    {
        filteredTilesets.Clear();
        SetCheckedState(1,false);
        SetCheckedState(2,false);
        SetCheckedState(3,false);
        checkedIcon1.enabled = false;
        checkedIcon2.enabled = false;
        checkedIcon3.enabled = false;
    }

    public void AlignTileSets(string prefs)
    {
        InitCheckBoxes();
        // Expects at least three '#'-separated parts, as GetTilesSets produces, because a shorter
        // string throws when it is indexed. Only an exact "n" unchecks a set, so any other value
        // leaves it checked; for example, "y#n#y" drops Booster 1 and hides its icon.
        string[] selectedTileSets = prefs.Split('#');

        if (selectedTileSets[0] == "n")
        {
            filteredTilesets.Remove("Starter");
            checkedIcon1.enabled = false;
        }
        if (selectedTileSets[1] == "n")
        {
            filteredTilesets.Remove("Booster 1");
            checkedIcon2.enabled = false;
        }
        if (selectedTileSets[2] == "n")
        {
            filteredTilesets.Remove("Booster 2");
            checkedIcon3.enabled = false;
        }
    }

    /// <summary>
    /// Reads the icons, not the dictionary. With Starter and Booster 2 checked and Booster 1
    /// unchecked, it returns "y#n#y".
    /// </summary>
    public string GetTilesSets()
    {
        string prefs = string.Empty;
        if (checkedIcon1.enabled)
        {
            prefs = "y#";
        }
        else
        {
            prefs = "n#";
        }

        if (checkedIcon2.enabled)
        {
            prefs += "y#";
        }
        else
        {
            prefs += "n#";
        }
        if (checkedIcon3.enabled)
        {
            prefs += "y";
        }
        else
        {
            prefs += "n";
        }
        return prefs;
    }

    /// <summary>
    /// Adding a key that is already present throws, so callers must check first, as
    /// AutoSelectCheckBox does. Item 4, or any other number, changes nothing but still notifies the
    /// scenario module.
    /// </summary>
    public void SetCheckedState(int item, bool state)
    {
        if (item == 1)
        {
            if (state)
            {
                filteredTilesets.Add("Starter","Starter");
            }
            else
            {
                filteredTilesets.Remove("Starter");
            }
        }
        if (item == 2)
        {
            if (state)
            {
                filteredTilesets.Add("Booster 1", "Booster 1");
            }
            else
            {
                filteredTilesets.Remove("Booster 1");
            }
        }
        if (item == 3)
        {
            if (state)
            {
                filteredTilesets.Add("Booster 2", "Booster 2");
            }
            else
            {
                filteredTilesets.Remove("Booster 2");
            }
        }
        if (item == 4)
        {
        }
        scenarioModule.OnFilterValueChange();
    }

    public void AutoSelectCheckBox(string setname)
    {
        // Checks a set only when it is not already checked, which keeps SetCheckedState's Add from
        // hitting a duplicate key. A set that is already checked, or an unknown name, is ignored
        // and no notification is sent.
        if (setname == "Starter" && !TileSetIsChecked("Starter"))
        {
            SetCheckedState(1, true);
            checkedIcon1.enabled = true;
        }
        else if (setname == "Booster 1" && !TileSetIsChecked("Booster 1"))
        {
            SetCheckedState(2, true);
            checkedIcon2.enabled = true;
        }
        else if (setname == "Booster 2" && !TileSetIsChecked("Booster 2"))
        {
            SetCheckedState(3, true);
            checkedIcon3.enabled = true;
        }
    }

    private bool TileSetIsChecked(string setname)
    {
        return filteredTilesets.ContainsKey(setname);
    }

    public bool TilesetIsSelected(string tileSet)
    {
        if (filteredTilesets.ContainsKey(tileSet))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Boxes are addressed by the strings "1" to "4"; any other value does nothing.
    /// </summary>
    public void SetCheckboxEnabledState(string box, bool state)
    {
        if (box == "1")
        {
            checkBox1.SetEnabled(state);
        }
        else if (box == "2")
        {
            checkBox2.SetEnabled(state);
        }
        else if(box == "3")
        {
            checkBox3.SetEnabled(state);
        }else if( box == "4")
        {
            checkBox4.SetEnabled(state);
        }
    }
}
