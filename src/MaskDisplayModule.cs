/*
 * Tracks a set of equipped masks keyed by string, keeps a running point total, and mirrors the
 * count onto a label and a row of sprites. UpdateMasks and ResetMasks are the only code that
 * changes the set and the totals. CheckValueDump and MaskDump read the set back as sorted,
 * comma-separated text.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MaskDisplayModule : MonoBehaviour
{
	public UISprite[] masks;
    
    public int equippedMaskTotal = 0;
    public int maskAPVTotal = 0;

    [SerializeField] private UILabel numberLabel;
    
    /// <summary>
    /// Used as a set: each entry's key and value are the same string, so only the keys matter.
    /// </summary>
    private Dictionary<string, string> EquippedMasks = new Dictionary<string, string>();




    #region Victory

    /// <summary>
    /// Adding a key that is already present, or removing one that is absent, leaves the set and
    /// maskAPVTotal unchanged, so pointValue counts once per real change; the label and sprites are
    /// refreshed either way.
    /// </summary>
    public void UpdateMasks(string mask, bool add, int pointValue)
	{
	    if (add && !EquippedMasks.ContainsKey(mask))
        {
            EquippedMasks.Add(mask, mask);

            maskAPVTotal += pointValue;
        }
        else if(!add && EquippedMasks.ContainsKey(mask))
        {
            EquippedMasks.Remove(mask);

            maskAPVTotal -= pointValue;
        }
	    numberLabel.text = EquippedMasks.Count + "/4";

	    equippedMaskTotal = EquippedMasks.Count;

	    // With 2 masks and four sprites, sprites 0 and 1 get the first colour and sprites 2 and 3
	    // the second; at 5 or more masks the sprites are left as they were.
	    if (EquippedMasks.Count < 5)
	    {
	        for (int i = 0; i < masks.Length; i++)
	        {
	            if (EquippedMasks.Count > i)
	            {
                    masks[i].color = new Color(0.7058824f, 0, 0);

                }
	            else
	            {
                    masks[i].color = new Color(0.3529412f, 0.3529412f, 0.3529412f);
                }
            }
        }
	}

    public string CheckValueDump()
    {
        //convert dict to list
        List<string> tmpMaskList = new List<string>();
        // Every "M" in a key is removed, not just a leading one, and the sort that follows
        // compares strings, not numbers: keys "M3" and "M12" give "12,3".
        foreach (KeyValuePair<string, string> mask in EquippedMasks)
        {
            tmpMaskList.Add(mask.Key.Replace("M", string.Empty));
        }

        //sort list by value
        tmpMaskList.Sort();


        string tmpMaskString = string.Empty;
        foreach (string mask in tmpMaskList)
        {
            tmpMaskString += mask + ",";
        }

        // Strips the trailing comma; an empty set yields an empty string.
        if(tmpMaskString.Length > 0)
        {
            tmpMaskString = tmpMaskString.Remove(tmpMaskString.Length - 1);
        }

        return tmpMaskString;
    }

    public string MaskDump()
    {
        string tmpMaskString = CheckValueDump();

        tmpMaskString = "Valkali (" + tmpMaskString + ")";

        return tmpMaskString;
    }

    public bool IsMaskEquipped(string figureNumber)
    {
        return EquippedMasks.ContainsKey(figureNumber);
    }

    /// <summary>
    /// Clears the set and both totals at once, without needing the point values that UpdateMasks
    /// would subtract.
    /// </summary>
    public void ResetMasks()
    {
        EquippedMasks.Clear();
        equippedMaskTotal = 0;
        for (int i = 0; i < masks.Length; i++)
        {
            masks[i].color = new Color(0.3529412f, 0.3529412f, 0.3529412f);
        }

        numberLabel.text = "0/4";
        maskAPVTotal = 0;
    }

    #endregion


}
