/*
 * Static UI helpers. They collect components found under a GameObject into fresh lists, find the
 * nearest enclosing UIModule, shift or measure widget depths, and show buff or debuff indicators
 * by comparing a statistic's current value with its base value.
 */
using System.Collections.Generic;
using ZENVORIA.Logging;
using UnityEngine;

public class UITools
{

    static ILog log = Logger.GetLogger("UIModuleTools");



    /// <summary>
    /// Returns a possibly empty List of UIWidgets found on given game object and a children.
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
	public static List<UIWidget> GetAllUIWidgetsOnThisAndChildren(GameObject root)
	{
		// GetComponentsInChildren includes the root itself and, with no argument, skips inactive
		// objects. Every path returns a new list, so callers may change it freely.
		UIWidget[] foundWidgets = root.GetComponentsInChildren<UIWidget>();
		if (foundWidgets != null && foundWidgets.Length > 0)
		{
			return new List<UIWidget>(foundWidgets);
		}
		else
		{
			log.Debug("GetAllUIWidgetsOnThisAndChildren found no UIWidgets");
            return new List<UIWidget>();
		}
	}

    /// <summary>
    /// Returns a possibly empty List of UIModuleWidgets found on given game object and a children.
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
    public static List<UIModuleWidget> GetAllUIModuleWidgetsOnThisAndChildren(GameObject root)
    {
        // Works the same way as the UIWidget search, including the root and skipping inactive
        // objects.
        UIModuleWidget[] foundWidgets = root.GetComponentsInChildren<UIModuleWidget>();
        if (foundWidgets != null && foundWidgets.Length > 0)
        {
            return new List<UIModuleWidget>(foundWidgets);
        }
        else
        {
            log.Debug("GetAllUIWidgetsOnThisAndChildren found no UIWidgets");
            return new List<UIModuleWidget>();
        }
    }

    /// <summary>
    /// Returns colliders from active objects only, so the caller gets a list it can change.
    /// </summary>
    public static List<BoxCollider> GetAllBoxCollidersOnThisAndChildren(GameObject root)
	{
		BoxCollider[] foundColliders = root.GetComponentsInChildren<BoxCollider>();
		if (foundColliders != null && foundColliders.Length > 0)
		{
			return new List<BoxCollider>(foundColliders);
		}
		else
		{
			log.Debug("GetAllUIWidgetsOnThisAndChildren found no BoxColliders");
            return new List<BoxCollider>();
		}
	}


    /// <summary>
    /// Returns the first UIModule found on the given gameObject or its parents, null if none found.
    /// </summary>
    /// <param name="gameObject"></param>
    /// <returns></returns>
    public static UIModule GetParentUIModule(GameObject gameObject)
    {
        // The search begins at the parent, so a UIModule on gameObject itself is never returned;
        // the nearest ancestor with one wins.
        Transform parent = gameObject.transform.parent;
        while (parent != null)
        {
            GameObject candidate = parent.gameObject;
            if (candidate != null)
            {
                UIModule candidateModule = candidate.GetComponent<UIModule>();
                if (candidateModule != null)
                {
                    return candidateModule;
                }
            }
            parent = parent.parent;
        }
        return null;
    }

    /// <summary>
    /// Adds the delta to each non-null widget's depth. For example, depths 3 and 7 with a delta of
    /// -2 become 1 and 5.
    /// </summary>
    public static void ChangeDepthOnUIWidgets(List<UIWidget> uiWidgets, int depthDelta)
    {
        for (int i = 0; i < uiWidgets.Count; i++)
        {
            UIWidget currentWidget = uiWidgets[i];
            if(currentWidget != null)
            {
                currentWidget.depth += depthDelta;
            }
        }
    }

    /// <summary>
    /// Feeds the depth of each non-null widget into a fresh MinMax; an empty or all-null list
    /// returns it untouched.
    /// </summary>
    public static GolemArcana.Collections.Generic.MinMax GetDepthMinMaxOnUIWidgets(List<UIWidget> uiWidgets)
    {
        GolemArcana.Collections.Generic.MinMax minMax = new GolemArcana.Collections.Generic.MinMax();
        for (int i = 0; i < uiWidgets.Count; i++)
        {
            UIWidget currentWidget = uiWidgets[i];
            if (currentWidget != null)
            {
                minMax.AdjustMinMax(currentWidget.depth);
            }
        }
        return minMax;
    }

    /// <summary>
    /// On a null argument, the missing argument is logged (both are logged if both are null) and
    /// the widget is left as it is. For example, Current 5 and Base 3 enable the widget. When
    /// Current equals Base, both this check and the less-than check disable their widgets.
    /// </summary>
    public static void EnableUIWidgetIfCurrentGreaterThanBase(GolemArcana.Statistic<int> statistic, UIWidget widget)
	{
		if (widget == null || statistic == null)
		{
			if (statistic == null)
			{
				log.Error("Statistic is null!");
			}
			if (widget == null)
			{
				log.Error("Widget is null!");
			}
			return;
		}
		
		bool enabledStatus = statistic.Current > statistic.Base;
		widget.enabled = enabledStatus;
	}

	/// <summary>
	/// Mirrors the greater-than check: Current 2 and Base 3 enable the widget, while equal values
	/// disable it.
	/// </summary>
	public static void EnableUIWidgetIfCurrentLessThanBase(GolemArcana.Statistic<int> statistic, UIWidget widget)
	{
		if (widget == null || statistic == null)
		{
			if (statistic == null)
			{
				log.Error("Statistic is null!");
			}
			if (widget == null)
			{
				log.Error("Widget is null!");
			}
			return;
		}

		bool enabledStatus = statistic.Current < statistic.Base;
		widget.enabled = enabledStatus;
	}

	/// <summary>
	/// Same logic as the Statistic overload, applied to StatisticSimple values.
	/// </summary>
	public static void EnableUIWidgetIfCurrentGreaterThanBase(StatisticSimple<int> statistic, UIWidget widget)
	{
		if (widget == null || statistic == null)
		{
			if (statistic == null)
			{
				log.Error("Statistic is null!");
			}
			if (widget == null)
			{
				log.Error("Widget is null!");
			}
			return;
		}
		bool enabledStatus = statistic.Current > statistic.Base;
		widget.enabled = enabledStatus;
	}

	/// <summary>
	/// Same logic as the Statistic overload, with the comparison reversed for StatisticSimple.
	/// </summary>
	public static void EnableUIWidgetIfCurrentLessThanBase(StatisticSimple<int> statistic, UIWidget widget)
	{
		if (widget == null || statistic == null)
		{
			if (statistic == null)
			{
				log.Error("Statistic is null!");
			}
			if (widget == null)
			{
				log.Error("Widget is null!");
			}
			return;
		}

		bool enabledStatus = statistic.Current < statistic.Base;
		widget.enabled = enabledStatus;
	}


}
