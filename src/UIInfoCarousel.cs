/*
 * Holds an ordered set of child UI modules and shows at most one of them at a time, optionally
 * with an extra idle position that shows none. Modules, bookmark names and activation callbacks
 * sit in three parallel lists that share the same index. Every move (Forward, Backward, a jump or
 * an add) sets currentIndex and then calls HandleAdvancement, which puts all the carousel's
 * modules to sleep, attaches the one at currentIndex and runs its callback. Info button clicks
 * step forward unless input is locked.
 */
using UnityEngine;
using System;
using ZENVORIA;
using System.Collections.Generic;

public class UIInfoCarousel : UIModule {

    /// <summary>
    /// With an idle state, an index equal to modules.Count means idle and nothing is shown. Any
    /// index at or past Count also leaves no module shown.
    /// </summary>
    private int currentIndex = 0;
    private bool hasIdleState = true;
    private bool inputLocked = false;

    /// <summary>
    /// These three lists are appended together in AddUIModule and never removed from singly, so
    /// index i in each refers to the same slide.
    /// </summary>
    List<UIModule> modules = new List<UIModule>();
    List<string> bookmarks = new List<string>();

    List<Action> delegates = new List<Action>();

    public UIInfoCarousel()
    {
    }

    /// <summary>
    /// The instance comes from UIModule.GetModuleByType, and Init then clears any slides it already
    /// held, so each call starts empty.
    /// </summary>
    public static UIInfoCarousel CreateMe(bool hasIdleState = true)
    {
        UIInfoCarousel carousel = UIModule.GetModuleByType<UIInfoCarousel>();

        carousel.Init(hasIdleState);

        return carousel;
    }

    /// <summary>
    /// Clears the three lists together so they stay the same length; currentIndex is not reset
    /// here.
    /// </summary>
    void Init( bool hasIdleState)
    {
        this.hasIdleState = hasIdleState;
        modules.Clear();
        bookmarks.Clear();
        delegates.Clear();
    }

    public int AddUIModule(UIModule module)
    {
		return AddUIModule( module, string.Empty );
    }

    public int AddUIModule(UIModule module, string bookmarkName)
    {
        return AddUIModule( module, bookmarkName, null );
    }

    /// <summary>
    /// Bookmark and delegate may be empty or null; a null delegate is simply skipped on activation.
    /// New modules start on the sleeping list.
    /// </summary>
    public int AddUIModule( UIModule module, string bookmarkName, Action activationDelegate)
    {
        //add the delegate
        delegates.Add( activationDelegate);

        //add the name
        bookmarks.Add( bookmarkName);

        //add another slide
        modules.Add(module);

        manager.AddToSleepingModules(module);

        // With an idle state the carousel stays idle (index = Count) and the new slide's index is
        // returned. Without one, the current index is redisplayed and 0 is returned, not the new
        // slide's index.
        if( hasIdleState )
        {
            currentIndex = modules.Count;
            return currentIndex - 1;
        }
        else
        {
            //set to first slide
            HandleAdvancement();
            return 0;
        }

    }

    public void GoToIdle()
    {
        currentIndex = modules.Count;
        HandleAdvancement();
    }

    /// <summary>
    /// The index must not be negative, since HandleAdvancement indexes the lists directly. An index
    /// at or past Count just puts every slide to sleep.
    /// </summary>
    public void JumpToIndex(int index)
    {
        currentIndex = index;
        HandleAdvancement();
    }

    /// <summary>
    /// The loop does not stop at the first match, so with duplicate names each match is jumped to
    /// in turn, and the last one stays shown, with every match's callback run.
    /// </summary>
    public void JumpToBookmark(string bookmarkName)
    {
        for (int i = 0; i < bookmarks.Count; i++)
        {
            if( bookmarks[i] == bookmarkName)
            {
                JumpToIndex( i);
            }
        }
    }

    public void JumpToModule(UIModule module)
    {
        for (int i = 0; i < modules.Count; i++)
        {
            if( modules[i] == module )
            {
                JumpToIndex( i);
                break;
            }
        }
    }

    public string GetCurrentBookmark()
    {
        if (currentIndex >= 0 &&
            currentIndex < bookmarks.Count)
        {
            return bookmarks[currentIndex];
        }
        return string.Empty;
    }

    public bool ContainsBookmark(string bookmarkName)
    {
        for( int i = 0; i < bookmarks.Count; ++i)
        {
            if( bookmarks[i] == bookmarkName)
            {
                return true;
            }
        }

        return false;
    }

    public UIModule GetCurrentModule()
    {
        if( currentIndex >= 0 &&
            currentIndex < modules.Count )
        {
            return modules[currentIndex];
        }

        return null;
    }



    /// <summary>
    /// An Info click is consumed and advances the carousel, but the message is still passed to the
    /// base handler afterwards.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        ButtonMessage message = coreMessage as ButtonMessage;

        if (message != null &&
            message.InfoClicked &&
            !inputLocked )
        {
            Forward();

            coreMessage.Consumed = true;
        }

        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// Example with three slides: with an idle state the order is 0, 1, 2, idle (3), then back to
    /// 0; without one it is 0, 1, 2, 0.
    /// </summary>
    public void Forward()
    {
        int modulesSize = modules.Count;

        currentIndex += 1;

        if( hasIdleState )
        {
            if (currentIndex > modulesSize)
            {
                currentIndex = 0;
            }
        }
        else
        {
            if( currentIndex >= modulesSize )
            {
                currentIndex = 0;
            }
        }

        HandleAdvancement();

        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_SWIPE_00);
    }

    /// <summary>
    /// Stepping back from 0 wraps to idle when there is an idle state, or to the last slide
    /// otherwise. With no slides and no idle state it lands on -1, which shows nothing.
    /// </summary>
    public void Backward()
    {
        int modulesSize = modules.Count;

        currentIndex -= 1;

        if (currentIndex < 0)
        {
            if( hasIdleState )
            {
                currentIndex = modulesSize;
            }
            else
            {
                currentIndex = modulesSize - 1;
            }
        }

        HandleAdvancement();

        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_SWIPE_BACK_01);
    }

    /// <summary>
    /// Only children that belong to this carousel are put to sleep; any other children stay
    /// attached.
    /// </summary>
    void HandleAdvancement()
    {

        int modulesSize = modules.Count;
        //put all moduels that are not desired away where we don't care about them
        foreach( UIModule currentModule in GetChildren() )
        {
            if (modules.Contains(currentModule))
            {
                currentModule.DetachFromParent();
                manager.AddToSleepingModules(currentModule);
            }
        }

        //if we still have some to go
        if ( modulesSize > 0 && currentIndex < modulesSize )
        {
            // The module is detached before AddChild, in case it currently has a different parent.
            // The callback runs only after the module is attached.
            UIModule nextModule = modules[currentIndex];
            nextModule.DetachFromParent();
            AddChild(nextModule);

            //call the delegate if we have one
            Action methodCall = delegates[currentIndex];

            if (methodCall != null)
            {
                methodCall();
            }
        }

    }

    protected override void OnPooled()
    {

        //need to tell all the modules they have been pooled!
        for (int i = 0; i < modules.Count; ++i )
        {
            UIModule currentModule = modules[i];
            // Modules that were moved under some other parent are skipped, so only those still
            // under this carousel or on the sleeping branch are pooled with it.
            if (currentModule.TreeParent == this || currentModule.IsOnSleepingBranch())
            {
                modules[i].Pool();
            }
        }

        base.OnPooled();
    }

    /// <summary>
    /// Stops CurrentModule from receiving input.
    /// </summary>
    /// <param name="value"> Is inpt locked</param>
    public void LockInput(bool value)
    {
        inputLocked = value;
    }
}
