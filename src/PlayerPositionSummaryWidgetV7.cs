/*
 * Shows a title, a status line and an optional edit button for one of two selections, an army or a
 * stylus. SetData picks the status text by whether it was given a click callback, and ChangeItem
 * forwards button clicks to that callback. Awake records the widget's height so that OffsetY can
 * report it.
 */
using System;
using UnityEngine;
using Localize;

public class PlayerPositionSummaryWidgetV7 : UIModuleWidget
{
    [SerializeField] private UILabel title;
    [SerializeField] private UILabel body;

    [SerializeField]
    private UILabel button;
    [SerializeField]
    private GameObject buttonObject;

    public enum State
    {
        ARMY,
        STYLUS
    };

    private int widgetHeight;
    public int OffsetY { get { return widgetHeight; } }

    private Action clickCallback;

    protected override void Awake()
    {
        var t = gameObject.GetComponent<UIWidget>();
        if (t != null)
        {
            // Stays 0 when there is no UIWidget on the same object, so OffsetY then reports 0.
            widgetHeight = t.height;
        }

        base.Awake();
    }

    public void SetData(string title, State state, Action clickCallback)
    {
        this.title.text = title;

        this.clickCallback = clickCallback;

        // A null callback marks the selection as fixed: the button is hidden and the read-only
        // wording is chosen below.
        if (clickCallback == null)
        {
            button.enabled = false;
            buttonObject.SetActive(false);
        }
        else
        {
            button.enabled = true;
            buttonObject.SetActive(true);
            button.text = Strings.T("EDIT");
        }
        
        switch (state)
        {
            case State.ARMY:
                if (clickCallback == null)
                {
                    body.text = Strings.T("ARMY PRE-BUILT");
                }
                else
                {
                    body.text = Strings.T("CHANGE ARMY");
                }
                break;

            case State.STYLUS:
                if (clickCallback == null)
                {
                    body.text = Strings.T("STYLUS UNSELECTED");
                }
                else
                {
                    body.text = Strings.T("CHANGE STYLUS");
                }
                break;

            // Reached only for values cast outside the two defined members.
            default:
                body.text = Strings.T("CHANGE ITEM");
                break;
        }
    }

    public void ChangeItem()
    {
        // Does nothing when SetData was given no callback.
        if (clickCallback != null)
		{
            clickCallback();
        }
    }
}
