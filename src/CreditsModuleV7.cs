/*
 * Builds a scrolling credits list from a text asset and animates it until it leaves the screen.
 * Init splits the text on blank lines into blocks. The first line of each block becomes a title
 * and the remaining lines its credits, and each block becomes a pooled CreditsEntry stacked under
 * scrollRoot. After a 1.5 second delay, LateUpdate moves scrollRoot upward while the state is
 * Auto. A mouse press or the scroll wheel moves the state into a manual mode, and a coroutine
 * returns it to Auto. Once VisibleOnScreen fails, the module pools itself two seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CreditsModuleV7 : UIModule
{
  private enum ScrollState
  {
    WaitForStart,   //wait for module pop in before starting
    Auto,           //module is scrolling by itself
    ManualDrag,     //module is being scrolled by dragging
    ManualScroll,   //module is being scrolled by scroll wheel
    WaitForEnd      //credits have scrolled off, waiting to close
  }

  [SerializeField] private TextAsset creditsSource = null;
  [SerializeField] private GameObject listItem = null;
  [SerializeField] private float listItemSpacerSize = 0f;
  [SerializeField] private float scrollSpeed = 1f;
  [SerializeField] private UIScrollView scrollView = null;
  [SerializeField] private Transform scrollRoot = null;
  [SerializeField] private UIPanel[] panels = null;

  /// <summary>
  /// Holds the entry pool; its active list is what CurrentHeight sums, so entries placed earlier
  /// decide where the next one goes.
  /// </summary>
  private ComponentPool<CreditsEntry> listItems = null;
  private ScrollState scrollState;
  private const string MOUSE_SCROLLWHEEL = "Mouse ScrollWheel";

  private static string prefabName = "UIPrefabs/CreditsModuleV7";
  public static CreditsModuleV7 CreateMe()
  {
    return GetModuleByType<CreditsModuleV7>(prefabName).Init();
  }

  public UIScrollView ScrollView
  {
    get { return scrollView; }
  }

  /// <summary>
  /// Sums the heights of all active entries, with one spacer between each pair but none after the
  /// last. For example, three entries of height 40 with a spacer of 10 give 40+10+40+10+40 = 140.
  /// </summary>
  float CurrentHeight
  {
    get
    {
      float total = 0f;      
      int count = listItems.active.Count;

      if (listItems != null)
      {
        for (int i = 0; i < listItems.active.Count; i++ )
        {
          total += listItems.active[i].GetHeight();
          if (i < count - 1)
          {
            total += listItemSpacerSize;
          }
        }
      }

      Debug.LogWarning(string.Format("Credits total height with {0} entries = {1}", 
        count.ToString(),
        total.ToString()));

      return total;
    }
  }

  CreditsModuleV7 Init()
  {
    if(listItems == null)
      listItems = new ComponentPool<CreditsEntry>(listItem);

    string line;
    CreditsEntry entry;

    List<string> titleBlock = new List<string>();
    // Lines are reversed so blocks are read from the end of the text backwards.
    // "Title\nA\nB\n\nT2\nC" becomes C, T2, "", B, A, Title, which yields entry (T2, "C") at the
    // blank and then (Title, "A\nB") at the sentinel.
    List<string> creditBlock = new List<string>(creditsSource.text.Split(new char[] { '\n' }));
    creditBlock.Reverse();

    // Runs one step past the last line, so a null sentinel flushes a final block that has no
    // trailing blank line.
    for (int i = 0; i <= creditBlock.Count; i++)
    {
      if (i < creditBlock.Count)
      {
        line = creditBlock[i];
      }
      else
      {
        line = null;
      }

      if (string.IsNullOrEmpty(line))
      {
        if (titleBlock.Count == 0)
          continue;

        // In reversed order the last line collected is the block's first line in the text, so it
        // becomes the title.
        int index = titleBlock.Count - 1;
        string title = titleBlock[index];
        titleBlock.RemoveAt(index);

        string credits = string.Empty;
        // Walks the rest backwards to restore the text's original line order.
        for (int j = titleBlock.Count - 1; j >= 0; j-- )
        {
          credits += titleBlock[j] + "\n";
        }

        if(!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(credits))
        {
          entry = listItems.GetOrCreateComponent();
          entry.SetData(this, title, credits.TrimEnd(new char[]{'\n'}));
          entry.transform.parent = scrollRoot;
          // Each entry sits at the summed height of the entries already active. The extra 64
          // applies only to a block flushed at the last reversed line, which happens when the
          // text's first line is blank.
          entry.transform.localPosition = new Vector3(0f, CurrentHeight + ((i == creditBlock.Count - 1) ? 64f : 0f), 0f);
          entry.transform.localScale = Vector3.one;
          // Toggling the object off and on re-runs its OnEnable handlers after the new data and
          // parent are set.
          entry.gameObject.SetActive(false);
          entry.gameObject.SetActive(true);
          scrollView.UpdatePosition();
        }
        titleBlock = new List<string>();
      }
      else
        titleBlock.Add(line);
    }

    scrollState = ScrollState.WaitForStart;
    return this;
  }

  void OnEnable()
  {
    // Init leaves the state at WaitForStart, so the start delay runs only for a freshly
    // initialised module.
    if (scrollState == ScrollState.WaitForStart)
      StartCoroutine(WaitForStart());
  }

  IEnumerator WaitForStart()
  {
    yield return new WaitForSeconds(1.5f);
    scrollState = ScrollState.Auto;
  }

  void OnDestroy()
  {
    listItems.Clear();
  }

  protected override void OnPooled()
  {
    // Stops a pending PoolInTwo or wait coroutine so it cannot change state or pool the module
    // again after it has been pooled.
    StopAllCoroutines();
			if (listItems != null)
				listItems.PoolAllActive();
    base.OnPooled();
  }

  public void OnCloseClicked()
  {
    Pool();
  }

  public override void HandleMessage(UIMessage message)
  {
    UIRenderUpdateMessage updateMessage = message as UIRenderUpdateMessage;
    if (updateMessage != null)
    {
      for (int i = 0; i < panels.Length; i++)
      {
        panels[i].depth = updateMessage.GetModuleDepth();
      }
    }

    MemoryWarningMessage memMessage = message as MemoryWarningMessage;
    if (memMessage != null && listItems != null)
    {
      listItems.ClearPooled();
    }

    base.HandleMessage(message);
  }

  void Update()
  {
    // The else-if below belongs to the inner if. A press wins over the wheel, and the wheel is
    // only noticed while scrolling automatically.
    if(scrollState == ScrollState.Auto || scrollState == ScrollState.ManualScroll)
      if(Input.GetMouseButtonDown(0))
        {
          if(scrollState == ScrollState.ManualScroll)
            StopCoroutine("WaitForNoScroll");
          scrollState = ScrollState.ManualDrag;
          StartCoroutine("WaitForNoMouse");
          return;
        }
        else if (scrollState == ScrollState.Auto && Input.GetAxis(MOUSE_SCROLLWHEEL) != 0)
        {
          scrollState = ScrollState.ManualScroll;
          StartCoroutine("WaitForNoScroll");
        }

    if (scrollState == ScrollState.ManualDrag && Input.GetMouseButtonUp(0))
      scrollState = ScrollState.Auto;
  }

  IEnumerator WaitForNoScroll()
  {
    // Polls once per second, so auto-scroll resumes up to a second after the wheel stops.
    while (Input.GetAxis(MOUSE_SCROLLWHEEL) != 0)
      yield return new WaitForSeconds(1f);
    scrollState = ScrollState.Auto;
  }

  IEnumerator WaitForNoMouse()
  {
    while (Input.GetMouseButton(0))
      yield return new WaitForSeconds(1f);
    scrollState = ScrollState.Auto;
  }

  protected override void LateUpdate()
  {
    if (scrollState == ScrollState.Auto)
    {
      // With scrollSpeed 30 and a 0.02 s frame, the root moves 0.6 units. A zero or negative speed
      // falls back to a speed of 1.
      float deltaTime = Time.deltaTime * scrollSpeed;
			if(deltaTime <= 0f) { deltaTime = Time.deltaTime; }
      scrollRoot.Translate(Vector3.up * deltaTime, Space.Self);

      if(!VisibleOnScreen())
      {
        scrollState = ScrollState.WaitForEnd;
        StartCoroutine(PoolInTwo());
      }
    }

    base.LateUpdate();
  }

  bool VisibleOnScreen()
  {
    // Adds the view's local y to the bound extents, subtracts the bound centre, then subtracts
    // 1024. The list counts as visible while the result is below the screen height in pixels.
    float height = (scrollView.transform.localPosition.y + (scrollView.bounds.extents.y - scrollView.bounds.center.y)) - 1024f;
    return height < Screen.height;
  }

  IEnumerator PoolInTwo()
  {
    yield return new WaitForSeconds(2f);
    Pool();
  }
}
