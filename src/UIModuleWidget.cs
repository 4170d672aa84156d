using System.Collections.Generic;
using ZENVORIA.Logging;
using UnityEngine;
using GolemArcana;

/**
 * Generic object to display an arbitrary widget or container of widgets.   If you want
 *  to create a new widget as part of part of a UI that mirrors the contract above,
 *  I suggest you copy this file and repackage it.
 */


/// <summary>
/// The base class for a widget to be contained by a UIModule.
/// </summary>
/// <remarks>In general, this base only serves to enforce the pattern used
/// by a UIModule.  Since everything that UIModuleWidgets do in any given
/// game are completely arbitrary, there is not a strong coupling (instead
/// that all take place in the UIModule since that is the interface with the
/// rest of a game).  For an example, let's look at <see cref="GenericAvatarDisplay" />
/// and how we can switch between an AncientOne and Knight without building a different
/// widget (besides dragons).</remarks>
public class UIModuleWidget : MonoBehaviour
{

	protected List<UIWidget> allUIWidgets = new List<UIWidget>();
	protected List<BoxCollider> allBoxColliders = new List<BoxCollider>();
	protected GameObject thisGameObject;
	UIModule parentUIModule;
	GameObject onClickReceiver;

	// Properties
	public GameObject ThisGameObject
	{
		// Stores gameObject the first time, so it works even before Awake.
		get
		{
			if (this.thisGameObject == null)
			{
				this.thisGameObject = gameObject;
			}
			return thisGameObject;
		}
	}
	public UIWidgetAnchor MyAnchor { get; set; }

	protected ILog log = Logger.GetLogger("UIModuleWidget");

	/* START OF MONOBEHAVIOR */
	protected virtual void Awake()
	{
		this.allUIWidgets = UITools.GetAllUIWidgetsOnThisAndChildren(gameObject);
		this.allBoxColliders = UITools.GetAllBoxCollidersOnThisAndChildren(gameObject);
		this.thisGameObject = gameObject;
	}

	/// <summary>
	/// Public so UIModule can call Update and LateUpdate when it refreshes, as well as Unity once a
	/// frame.
	/// </summary>
	public virtual void Update()
	{
		return;
	}

	public virtual void LateUpdate()
	{
		return;
	}

	/// <summary>
	/// A hook for subclasses to act on when a widget is faux destroyed; the base does nothing.
	/// </summary>
	public virtual void OnFauxDestroy()
	{
		return;
	}

	/* END OF MONOBEHAVIOR */


	/* START OF COMMON METHODS */

	protected void SetSprite(UISprite spriteObject, string desiredSpriteName)
	{
		if (spriteObject != null)
		{
			spriteObject.spriteName = desiredSpriteName;
			// The sprite name is set even when the atlas lacks it; that case is only logged.
			if (spriteObject.atlas != null && spriteObject.atlas.GetSprite(desiredSpriteName) == null)
			{
				log.Error("The atlas for the current sprite object (" + spriteObject.name + ") does not contain a sprite named: " + desiredSpriteName);
			}
		}
	}

	protected void SetAllUIWidgetsActve(bool enabled)
	{
		// An empty list is read as not yet gathered, so it is gathered again now.
		if (this.allUIWidgets.Count == 0)
		{
			this.allUIWidgets = UITools.GetAllUIWidgetsOnThisAndChildren(gameObject);
		}
		for  (int i=0; i<this.allUIWidgets.Count; i++)
		{
			this.allUIWidgets[i].enabled = enabled;
		}
	}

	protected void SetAllBoxCollidersActive(bool enabled)
	{
		// Uses the colliders found in Awake; colliders added later are left out.
		for (int i = 0; i < this.allBoxColliders.Count; i++)
		{
			this.allBoxColliders[i].enabled = enabled;
		}
	}

	/// <summary>
	/// Shows the buff widget when Current is above Base and the debuff widget when it is below;
	/// when they are equal both are hidden.
	/// </summary>
	protected void EnableBuffDebuffBasedOnStatistc(StatisticSimple<int> statistic, UIWidget greaterThanWidget, UIWidget lessThanWidget)
	{
		UITools.EnableUIWidgetIfCurrentGreaterThanBase(statistic, greaterThanWidget);
		UITools.EnableUIWidgetIfCurrentLessThanBase(statistic, lessThanWidget);
	}

	protected void EnableBuffDebuffBasedOnStatistc(GolemArcana.Statistic<int> statistic, UIWidget greaterThanWidget, UIWidget lessThanWidget)
	{
		UITools.EnableUIWidgetIfCurrentGreaterThanBase(statistic, greaterThanWidget);
		UITools.EnableUIWidgetIfCurrentLessThanBase(statistic, lessThanWidget);
	}

	/* END OF COMMON METHODS */

	public UIModule ParentUIModule
    {
        get { return parentUIModule; }
        set { parentUIModule = value; }
    }

    public GameObject OnClickReceiver
    {
        get { return onClickReceiver; }
        set { onClickReceiver = value; }
    }
}
