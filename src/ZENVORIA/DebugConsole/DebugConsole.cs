/*
 * An in-game log console that keeps one persistent instance, records messages into a bounded list,
 * draws them with Unity's immediate-mode GUI in one of three modes, and passes typed lines to a
 * script engine. Messages arrive through the static Log helpers, LogMessage, or the Unity log
 * callback HandleLog. LogMessage filters by recordThreshold, evicts the oldest entries, and
 * updates the error and warning counts shown on the mode button and the window title. OnGUI drives
 * everything for each GUI event: key-up events go to OnKeyUp for history and command evaluation, a
 * pending dump writes files and a screenshot, and then the current mode is drawn. Command history
 * is persisted in PlayerPrefs as newline-joined entries, newest first.
 */
namespace ZENVORIA.DebugConsole {
    using UnityEngine;
    using System;
    using System.IO;
    using System.Text;
    using System.Collections.Generic;

    using ZENVORIA.Logging;
    using ZENVORIA.Scripting;
    using ZENVORIA.Scripting.Attributes;
    using ZENVORIA.Scripting.Reflection;
    using ZENVORIA.Scripting.SimpleSh;


    /// <summary>
    /// Only one instance survives: Awake destroys the GameObject of any later copy, and Instance
    /// creates one on demand, so the static Log helpers always have a target.
    /// </summary>
    public class DebugConsole : MonoBehaviour {
        private static readonly ILog log = Logger.GetLogger("DebugConsole");
        private const string DebugConsoleChannel = "DebugConsole";

        /// <summary>
        /// Looks the component up in the scene first, and otherwise builds a new GameObject named
        /// after the type. AddComponent runs Awake, which also registers the new component as the
        /// instance.
        /// </summary>
        public static DebugConsole Instance {
            get {
                if (_instance == null) {
                    _instance = (DebugConsole)FindObjectOfType(typeof(DebugConsole));
                    if (_instance == null) {
                        GameObject instance = new GameObject(typeof(DebugConsole).ToString());
                        _instance = instance.AddComponent<DebugConsole>();
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Unlike Instance, this never creates a console, so Clear can run without spawning one.
        /// </summary>
        public static bool HasInstance {
            get { return _instance != null; }
        }


        /// <summary>
        /// Caps the stored message list. LogMessage removes the oldest entry before adding, so with
        /// 1000 the 1001st message evicts the first.
        /// </summary>
        public int displayMaxLines = 1000;
        /// <summary>
        /// Number of trailing lines of the Unity log file that BackupLogs copies; zero or less
        /// skips that copy.
        /// </summary>
        public int DumpMaxLines = 20000;
        /// <summary>
        /// Filters only what DrawMainContents lays out, whereas recordThreshold drops messages in
        /// LogMessage. Anything below recordThreshold is never stored and cannot reappear by
        /// lowering this value.
        /// </summary>
        public LogLevel displayThreshold;
        public LogLevel recordThreshold;

        /// <summary>
        /// Built once in the first OnGUI from the skin active at that moment and shared statically.
        /// Message.Layout reads them, so layout must not run before OnGUI has created them.
        /// </summary>
        private static GUIStyle _styleItemBox;
        private static GUIStyle _styleItemChannel;
        private static GUIStyle _styleItemMessage;
        /// <summary>
        /// Ties GUI.SetNextControlName in DrawInputBox to the focus checks in OnKeyUp and
        /// ToggleVisible.
        /// </summary>
        private static string InputBoxName = "Console.InputBox";



        /// <summary>
        /// Icon shows only the mode button and the last important message, Mini adds the input row,
        /// and LogWindow shows the full scrolling window. CycleMode rotates through them in this
        /// order.
        /// </summary>
        public enum WindowMode {
            Icon,
            Mini,
            LogWindow,
        }
        public WindowMode mode;
        /// <summary>
        /// Fractions of the screen size, reapplied on every OnGUI so the window follows resolution
        /// changes.
        /// </summary>
        private float windowWidthPercent = 0.8f;
        private float windowHeightPercent = 0.5f;
        /// <summary>
        /// A zero width or height means the window has not been placed yet, and OnGUI then anchors
        /// it at the bottom-left corner.
        /// </summary>
        private Rect windowRect = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Starting at float.MaxValue puts the first draw at the newest entry.
        /// </summary>
        private Vector2 logScrollPos = new Vector2(0, float.MaxValue);
        /// <summary>
        /// True while the view sits at the bottom. LogMessage then pins the scroll position to the
        /// end so new lines stay visible, and scrolling up releases the pin.
        /// </summary>
        private bool logScrollLocked = true;

        public Color colorForWarnings = Color.yellow;
        public Color colorForErrors = new Color(225f / 255f, 108f / 255f, 108f / 255f);
        public Color colorForInfo = Color.white;
        public Color colorForDebug = Color.grey;
        public Color colorForInput = new Color(108f / 255f, 225f / 255f, 108f / 255f);

        /// <summary>
        /// Set by Dump and consumed by the next OnGUI, which writes the logs and takes the
        /// screenshot.
        /// </summary>
        private bool needsDump;
        /// <summary>
        /// Ordered newest first. The first node may hold the in-progress line that
        /// HistorySaveCurrent inserted. historyNode being null means the user is editing a fresh
        /// line that is not in the list.
        /// </summary>
        private LinkedList<string> history = new LinkedList<string>();
        private LinkedListNode<string> historyNode;
        /// <summary>
        /// Limits both how many stored lines Initialize reads and how many entries survive after a
        /// command is added.
        /// </summary>
        private int historyBufferSize = 50;

        private List<Message> messages = new List<Message>();

        private string inputString = string.Empty;

        private int errorCount;
        private int warnCount;

        /// <summary>
        /// Shown beside the icon and above the Mini input. An error always replaces it, while a
        /// warning replaces it only when it is empty or less severe. importantCountStr holds the
        /// count shown on the mode button.
        /// </summary>
        private Message lastImportantMessage;
        private string importantCountStr;

        /// <summary>
        /// Overwritten in Initialize by GUIUtility.GetControlID and used as the GUI.Window id.
        /// </summary>
        private int consoleWindowID = -1234;
        /// <summary>
        /// Avoids rebuilding the title string on every frame; it is set whenever the error or
        /// warning counts change.
        /// </summary>
        private bool windowTitleDirty = true;
        /// <summary>
        /// Text to put into the input box on its next draw; null leaves the current text alone.
        /// Text cannot be changed while a key event is being processed.
        /// </summary>
        private string nextInputString;

        // for when user clicks the icon, which necessitates mini console rendering which may be tiny text box
        // without this flag, would then stay in log window mode instead of reverting to minimized
        private bool oneOffInputCommand;

        private GUIContent windowTitle;

        /// <summary>
        /// Evaluated once, at the end of Awake, through the same path as typed commands.
        /// </summary>
        public string scriptOnAwake = string.Empty;

        private IScriptEngine scriptEngine;
        public IScriptEngine ScriptEngine {
            get { return scriptEngine; }
            // Assigning a non-null engine binds this console's methods into the engine's Context,
            // and rebinding happens on every assignment. Assigning null stores it without binding.
            set {
                scriptEngine = value;
                if (scriptEngine != null) {
                    ReflectionUtil.BindMethodsByReflection(scriptEngine.Context, this);
                }
            }
        }

        float modeButtonWidth = 35f;
        public GUISkin debugGUISkin;
        static DebugConsole _instance = null;

        void Awake() {
            // A duplicate destroys its whole GameObject and returns before touching logging or the
            // engine.
            if (_instance != null && _instance != this) {
                Destroy(base.gameObject);
                return;
            } else if (_instance == null) {
                _instance = this;
            }

            Logger.IsCapturingUnityLogs = true;

            // Keeps the console alive across scene loads so the history and messages persist.
            DontDestroyOnLoad(this);
            DontDestroyOnLoad(this.gameObject);    // make sure we're on the root object

            // Disables the GUILayout pass outside LogWindow; CycleMode reapplies the same rule.
            this.useGUILayout = (this.mode == WindowMode.LogWindow);

            // Must come before the script runs, because the engine is created in Initialize.
            // Without it, EvalInputString would throw internally and only log an error.
            Initialize();
            EvalInputString(scriptOnAwake);
        }

        void Initialize() {
            consoleWindowID = GUIUtility.GetControlID(FocusType.Passive);
            // Reads at most historyBufferSize stored lines. Blank ones are skipped but still count
            // toward that bound.
            string[] lines = PlayerPrefs.GetString("Console.CommandHistory", string.Empty).Split('\n');
            for (int i = 0; i < lines.Length && i < historyBufferSize; i++) {
                if (!string.IsNullOrEmpty(lines[i].Trim())) {
                    history.AddLast(lines[i]);
                }
            }
            // Starts in the editing-a-fresh-line state.
            historyNode = null;
            ScriptEngine = new SimpleShScriptEngineFactory().CreateScriptEngine();
        }

        void OnDestroy() {
            if (capturingUnityLogs) {
                Application.RegisterLogCallback(null);
            }
        }

        /// <summary>
        /// Saves or abandons the line in the box before history moves. For example, with history
        /// [b, a], typing c and pressing Up inserts c first to give [c, b, a]. Pressing Enter on b
        /// then removes c and adds b again, giving [b, b, a], so duplicates are kept. Only when
        /// newCommand is true is the list written to PlayerPrefs.
        /// </summary>
        void HistorySaveCurrent(bool newCommand) {
            if (historyNode == null) {
                // append current line to history buffer
                historyNode = history.AddFirst(inputString);
            } else if (historyNode == history.First) {
                // if we're on the first entry, just save edits
                historyNode.Value = inputString;
            } else if (newCommand) {
                // replace the very first node with our actual entry (all other nodes are static)
                history.RemoveFirst();

                // pass just strips out changes and gets back to history
                if (!string.IsNullOrEmpty(inputString.Trim())) {
                    // Trims before inserting, so the count never exceeds historyBufferSize after
                    // the add. Blank commands are dropped without trimming.
                    while (history.Count >= historyBufferSize) {
                        history.RemoveLast();
                    }
                    history.AddFirst(inputString);
                }
                // Returns to the fresh-line state once the command is stored.
                historyNode = null;
            } else {
                // just abandon changes
            }

            if (newCommand) {
                // Joins the entries newest first with newline separators, the same order and
                // format that Initialize reads back.
                StringBuilder builder = new StringBuilder();

                LinkedListNode<string> node = history.First;
                int count = 0;
                while (node != null) {
                    if (count > 0) {
                        builder.Append('\n');
                    }
                    builder.Append(node.Value);
                    node = node.Next;
                    count++;
                }

                PlayerPrefs.SetString("Console.CommandHistory", builder.ToString());
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Moves to an older entry. It first saves the current line, so HistoryDown can return to
        /// it through the first node.
        /// </summary>
        void HistoryUp() {
            HistorySaveCurrent(false);

            // From a fresh line this goes to the newest entry, which after the save is the line
            // just typed. Otherwise it goes one step older and stops at the oldest.
            var node = historyNode == null ? history.First : historyNode.Next;
            if (node != null) {
                historyNode = node;

                nextInputString = node.Value;
            }
        }

        /// <summary>
        /// Moves toward newer entries. It does nothing on a fresh line and stops at the first node,
        /// which holds the saved in-progress text.
        /// </summary>
        void HistoryDown() {
            if (historyNode == null) {
                return;
            }
            var node = historyNode.Previous;
            if (node != null) {
                historyNode = node;
                nextInputString = node.Value;
            }
        }

        void OnKeyUp() {
            // Runs on key-up only, and OnGUI returns right after calling it, so nothing is drawn
            // for these events.
            switch (Event.current.keyCode) {
                case KeyCode.Escape:
                    // Escape only releases the input box's focus; it changes neither the mode nor
                    // the text.
                    if (GUI.GetNameOfFocusedControl() == InputBoxName) {
                        GUI.FocusControl(string.Empty);
                    }
                    break;
                case KeyCode.UpArrow:
                    HistoryUp();
                    Event.current.Use();
                    break;
                case KeyCode.DownArrow:
                    HistoryDown();
                    Event.current.Use();
                    break;
                // Enter has two roles: it submits when the input box is focused, and otherwise it
                // focuses the box.
                case KeyCode.Return:
                    if (GUI.GetNameOfFocusedControl() == InputBoxName) {
                        // lost focus with enter that hasn't been otherwise handled
                        // eval string and return control / disable focus

                        HistorySaveCurrent(true);

                        // Redundant after a submit from history, but it also resets the pointer
                        // when the first node was being edited, so the next Up starts at the
                        // newest entry.
                        historyNode = null;
                        EvalInputString(this.inputString);
                        // Clears the box on its next draw, because the field cannot be edited
                        // during this event.
                        this.nextInputString = string.Empty;

                        // the input text field will capture return and remove focus unless we do this:
                        GUI.FocusControl(string.Empty);

                        // if user clicked entire console in just for one command, put it back now.
                        // user might move mouse away before next frame, so just revert right now.
                        if (oneOffInputCommand) {
                            oneOffInputCommand = false;
                            mode = WindowMode.Icon;
                        }

                        Event.current.Use();
                    } else if (enabled) {
                        if (this.mode == WindowMode.Icon) {
                            this.mode = WindowMode.Mini;
                            this.oneOffInputCommand = true;
                        }
                        GUI.FocusControl(InputBoxName);
                        Event.current.Use();
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Clears the one-off flag, since the user picked the mode deliberately, and keeps
        /// useGUILayout in step with the mode.
        /// </summary>
        public void CycleMode() {
            switch (mode) {
                case WindowMode.Icon: mode = WindowMode.Mini; break;
                case WindowMode.Mini: mode = WindowMode.LogWindow; break;
                case WindowMode.LogWindow: mode = WindowMode.Icon; break;
            }
            oneOffInputCommand = false;
            this.useGUILayout = (this.mode == WindowMode.LogWindow);
        }

        public void ToggleVisible() {
            // Turning the behaviour off stops OnGUI, so focus is released first to avoid leaving
            // the hidden box focused.
            this.enabled = !this.enabled;
            if (!this.enabled && GUI.GetNameOfFocusedControl() == InputBoxName) {
                GUI.FocusControl(string.Empty);
            }
        }

        // ** public static utility methods

        public static void Log(string text) {
            // Uses plain white instead of LevelColor(Info), so colorForInfo does not apply here.
            // Like every helper below, it goes through Instance and creates a console if none
            // exists.
            Instance.LogMessage(DebugConsoleChannel, text, LogLevel.Info, Color.white);
        }
        public static void Log(string text, LogLevel level) {
            // The colour comes from the level through LevelColor.
            Instance.LogMessage(DebugConsoleChannel, text, level, Instance.LevelColor(level));
        }
        public static void Log(string text, Color displayColor) {
            Instance.LogMessage(DebugConsoleChannel, text, LogLevel.Info, displayColor);
        }
        public static void Log(string text, LogLevel level, Color displayColor) {
            Instance.LogMessage(DebugConsoleChannel, text, level, displayColor);
        }
        public static void LogWarning(string text) {
            Log(text, LogLevel.Warn);
        }
        public static void LogError(string text) {
            Log(text, LogLevel.Error);
        }
        [ScriptBinding("clearconsole")]
        public static void Clear() {
            // Clears only an existing console and never creates one.
            if (HasInstance) {
                Instance.ClearLog();
            }
        }

        private static bool capturingUnityLogs = false;
        /// <summary>
        /// The setter does nothing while no instance exists, leaving the flag unchanged. True
        /// registers HandleLog as the Unity log callback, and false removes any callback.
        /// </summary>
        public static bool CaptureUnityLogs {
            get {
                return capturingUnityLogs;
            }
            set {
                if (_instance != null) {
                    capturingUnityLogs = value;
                    if (capturingUnityLogs) {
                        Application.RegisterLogCallback(_instance.HandleLog);
                    } else {
                        Application.RegisterLogCallback(null);
                    }
                }
            }
        }

        private static readonly char[] NEWLINE = new char[] { '\n' };
        /// <summary>
        /// Maps Unity log types onto console levels. Error, Assert and Exception become errors with
        /// their stack trace, Warning becomes a warning, and plain Log messages are ignored. Stack
        /// lines from OFFSET onward are appended, with blank lines skipped. A trace of three lines
        /// or fewer adds nothing.
        /// </summary>
        void HandleLog(string logString, string stackTrace, LogType type) {
            string[] lines = stackTrace.Split(NEWLINE);
            // first few lines are internal Log(Message) infrastructure, remove them
            int OFFSET = 3;
            string DELTAINDENT = "   *";
            switch (type) {
                case LogType.Error:
                    LogError(logString);
                    for (int i = OFFSET; i < lines.Length; i++) {
                        string line = lines[i];
                        if (line.Length > 0) {
                            // Each printed stack line gets one more space than the last, so the
                            // first is prefixed by the base indent plus one space and the second
                            // by the base indent plus two. Skipped blank lines do not deepen the
                            // indent.
                            DELTAINDENT += " ";
                            LogError(DELTAINDENT + line);
                        }
                    }
                    break;
                case LogType.Assert:
                    LogError("ASSERT: " + logString);
                    for (int i = OFFSET; i < lines.Length; i++) {
                        string line = lines[i];
                        if (line.Length > 0) {
                            DELTAINDENT += " ";
                            LogError(DELTAINDENT + line);
                        }
                    }
                    break;
                case LogType.Exception:
                    LogError("EXCEPTION: " + logString);
                    for (int i = OFFSET; i < lines.Length; i++) {
                        string line = lines[i];
                        if (line.Length > 0) {
                            DELTAINDENT += " ";
                            LogError(DELTAINDENT + line);
                        }
                    }
                    break;
                case LogType.Warning:
                    LogWarning(logString);
                    break;
            }
        }


        // ** events
        void OnGUI() {
            // Key-up events are routed to OnKeyUp and end the pass, so no controls are drawn for
            // them.
            if (Event.current.type == EventType.KeyUp) {
                OnKeyUp();
                return;
            }

            // The dump runs here rather than in Dump itself and writes both log files before the
            // screenshot.
            if (needsDump) {
                BackupLogs(true, true);
                ScreenCapture();

                needsDump = false;
            }

            GUI.skin = debugGUISkin;
            // Built once; later changes to debugGUISkin do not update these styles.
            if (_styleItemBox == null) {
                GUISkin skin = GUI.skin;
                _styleItemBox = new GUIStyle(skin.GetStyle("box"));
                _styleItemChannel = new GUIStyle(skin.label);
                _styleItemChannel.alignment = TextAnchor.MiddleCenter;
                _styleItemChannel.clipping = TextClipping.Clip;
                _styleItemChannel.wordWrap = false;
                _styleItemChannel.stretchWidth = false;
                // The fixed channel width matches the literal 120 that Message.Draw uses for the
                // channel column.
                _styleItemChannel.fixedWidth = 120;
                _styleItemChannel.padding = new RectOffset(2, 2, 1, 1);
                _styleItemChannel.margin = new RectOffset(0, 0, 0, 0);
                _styleItemMessage = new GUIStyle(skin.label);
                _styleItemMessage.alignment = TextAnchor.MiddleLeft;
                _styleItemMessage.clipping = TextClipping.Overflow;
                _styleItemMessage.wordWrap = false;
                _styleItemMessage.stretchWidth = true;
                _styleItemMessage.padding = new RectOffset(2, 2, 1, 1);
                _styleItemMessage.margin = new RectOffset(0, 0, 0, 0);
            }

            if (this.mode != WindowMode.LogWindow) {
                // Row height is the button's line height plus its vertical padding, pinned to the
                // bottom of the screen.
                float inputRowHeight = GUI.skin.button.lineHeight + GUI.skin.button.padding.vertical;
                Rect rect = new Rect(0, Screen.height - inputRowHeight, modeButtonWidth, inputRowHeight);

                if (this.mode == WindowMode.Icon) {
                    DrawModeButton(rect);
                    if (lastImportantMessage != null) {
                        // Places the message after the button and its right margin and draws only
                        // its first line.
                        rect.x += modeButtonWidth + GUI.skin.button.margin.right;
                        rect.width = Screen.width - modeButtonWidth;
                        lastImportantMessage.Draw(rect, false, false);
                    }
                } else if (this.mode == WindowMode.Mini) {
                    // Starting Layout at height zero yields just this message's height, and the
                    // width grows from the button width to the text width. The full message is
                    // then drawn so that its bottom touches the top of the input row.
                    if (lastImportantMessage != null) {
                        float msgHeight = 0;
                        float msgWidth = rect.width;
                        lastImportantMessage.Layout(ref msgHeight, ref msgWidth, false);
                        lastImportantMessage.Draw(new Rect(_styleItemMessage.padding.left, rect.y - msgHeight, msgWidth, msgHeight), false, true);
                    }
                    // In Mini mode the input row spans 35% of the screen width.
                    DrawInputRow(new Rect(0, Screen.height - inputRowHeight, Screen.width * 0.35f, inputRowHeight));
                }
            } else {
                float windowHeight = Screen.height * windowHeightPercent;
                float windowWidth = Screen.width * windowWidthPercent;

                // The first time, the window is placed at the bottom-left. Afterwards only its
                // size is updated, so a position set by dragging is kept.
                if (windowRect.width == 0 || windowRect.height == 0) {
                    windowRect = new Rect(0, Screen.height - windowHeight, windowWidth, windowHeight);
                } else {
                    windowRect.width = windowWidth;
                    windowRect.height = windowHeight;
                }

                if (windowTitleDirty) {
                    if (windowTitle == null) {
                        windowTitle = new GUIContent();
                    }
                    windowTitle.text = string.Format("Console (Errors: {0}, Warnings: {1})", errorCount, warnCount);
                    windowTitleDirty = false;
                }

                // GUI.Window returns the rect after any drag, and MainWindow draws the contents.
                // BringWindowToFront keeps the console above other windows.
                windowRect = GUI.Window(consoleWindowID, windowRect, MainWindow, windowTitle, GUI.skin.window);
                GUI.BringWindowToFront(consoleWindowID);
            }
        }

        /// <summary>
        /// Grows a rect outward by the offset, the inverse of RectPlusOffset.
        /// </summary>
        static Rect RectMinusOffset(Rect r, RectOffset offset) {
            return new Rect(r.x - offset.left, r.y - offset.top,
                r.width + offset.horizontal, r.height + offset.vertical);
        }
        /// <summary>
        /// Shrinks a rect inward. For example, (0,0,100,50) with left and right offsets of 2 and
        /// top and bottom offsets of 1 becomes (2,1,96,48).
        /// </summary>
        static Rect RectPlusOffset(Rect r, RectOffset offset) {
            return new Rect(r.x + offset.left, r.y + offset.top,
                r.width - offset.horizontal, r.height - offset.vertical);
        }

        /// <summary>
        /// Uses two passes. The first lays out every visible message to find the total height and
        /// the widest line. The second draws them inside a scroll view sized from those values.
        /// </summary>
        void DrawMainContents(Rect rect) {
            GUI.BeginGroup(rect);
            // The group makes the coordinates below local to the rect.
            rect.x = rect.y = 0;
            float inputRowHeight = GUI.skin.button.lineHeight + GUI.skin.button.padding.vertical;
            // The scroll area takes everything above the input row and the button's top margin.
            Rect scrollRect = new Rect(0, 0,
                rect.width, rect.height - inputRowHeight - GUI.skin.button.margin.top);
            GUI.Box(scrollRect, GUIContent.none);

            const bool drawChannel = false;
            float maxWidth = rect.width;
            float y = 0;

            // calculate the curent size of the visible rect so we know where to start drawing
            int count = messages.Count;
            for (int i = 0; i < count; i++) {
                Message m = messages[i];
                // Caches visibility for the draw pass and for Contains, so both agree with the
                // threshold used in this layout.
                if (m.level >= displayThreshold) {
                    m.wasVisible = true;
                    m.Layout(ref y, ref maxWidth, drawChannel);
                } else {
                    m.wasVisible = false;
                }
            }

            // The content width is the widest message, so a line wider than the window produces
            // horizontal scrolling.
            Rect itemRect = new Rect(0, 0, maxWidth, y);
            logScrollPos = GUI.BeginScrollView(scrollRect, logScrollPos, itemRect);
            for (int i = 0; i < count; i++) {
                Message m = messages[i];
                if (m.wasVisible) {
                    m.Draw(maxWidth, drawChannel);
                }
            }
            GUI.EndScrollView();
            // The view counts as at the bottom when it is within one line height of the end. For
            // example, with content height 500, view height 200 and line height 15, it is locked
            // once y is at least 285.
            logScrollLocked = logScrollPos.y >= itemRect.height - scrollRect.height - _styleItemMessage.lineHeight;

            DrawInputRow(new Rect(0, rect.height - inputRowHeight, rect.width, inputRowHeight));
            GUI.EndGroup();
        }

        void MainWindow(int windowID) {
            // Window-local coordinates, inset by the window's padding so the contents clear the
            // title bar and border.
            Rect rect = RectPlusOffset(new Rect(0f, 0f, windowRect.width, windowRect.height),
                GUI.skin.window.padding);
            DrawMainContents(rect);
            // Makes the whole window a drag handle.
            GUI.DragWindow();
        }
        /// <summary>
        /// Shows "&gt;" while there are no errors or warnings. Otherwise it shows
        /// importantCountStr, tinted with the error colour or, when there are no errors, the
        /// warning colour. All three GUI colours are restored afterwards.
        /// </summary>
        void DrawModeButton(Rect rect) {
            Color prevBackground = GUI.backgroundColor;
            Color prevColor = GUI.color;
            Color prevContent = GUI.contentColor;

            string txt = ">";
            if (errorCount > 0) {
                GUI.backgroundColor = Color.grey;
                GUI.contentColor = Color.white;
                GUI.color = LevelColor(LogLevel.Error);
                txt = importantCountStr;
            } else if (warnCount > 0) {
                GUI.backgroundColor = Color.grey;
                GUI.contentColor = Color.white;
                GUI.color = LevelColor(LogLevel.Warn);
                txt = importantCountStr;
            }

            // A click cycles the mode in the same way as calling CycleMode directly.
            if (GUI.Button(rect, txt)) {
                CycleMode();
            }

            GUI.backgroundColor = prevBackground;
            GUI.color = prevColor;
            GUI.contentColor = prevContent;
        }

        void DrawInputBox(Rect rect) {
            // Names the next control, so this must stay immediately before the TextField call.
            GUI.SetNextControlName(InputBoxName);

            // because we can't set cursor during event processing, store what text we want
            // and put it there before any other processing
            if (nextInputString != null) {
                // Pending text replaces the field's contents on this draw and is consumed only
                // once.
                inputString = GUI.TextField(rect, nextInputString);
                nextInputString = null;

                // The caret is moved to the end only while the box holds keyboard focus, because
                // the TextEditor state is looked up through keyboardControl.
                if (InputBoxName.Equals(GUI.GetNameOfFocusedControl())) {
                    // cleanest way to manipulate text field cursor
                    // NO non-private method exists to do this without this hackery
                    TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
                    editor.MoveTextEnd();
                }
            } else {
                // draw normal input text field
                inputString = GUI.TextField(rect, inputString);
            }
        }

        void DrawInputRow(Rect rect) {
            // The mode button comes first, and the text field fills the remaining width.
            DrawModeButton(new Rect(rect.x, rect.y, modeButtonWidth, rect.height));
            DrawInputBox(new Rect(rect.x + modeButtonWidth, rect.y, rect.width - modeButtonWidth, rect.height));
        }

        // ** dump

        [ScriptBinding("dump")]
        public static void Dump() {
            // Only raises a flag; the next OnGUI does the work. Without an instance, nothing
            // happens.
            if (_instance != null) {
                log.Info("ScreenCapture and ConsoleLog saving to DumpBox");
                _instance.needsDump = true;
            }
        }

        public void LogMessage(string channel, string text, LogLevel level) {
            // The colour comes from the level through LevelColor.
            LogMessage(channel, text, level, LevelColor(level));
        }

        public void LogMessage(string channel, string text, LogLevel level, Color color) {
            // Messages below recordThreshold are dropped before they are counted, so they affect
            // neither the counts nor the icon.
            if (level < recordThreshold) {
                return;
            }

            // Eviction does not lower errorCount or warnCount, so the counts include messages that
            // are no longer listed.
            while (messages.Count >= displayMaxLines) {
                messages.RemoveAt(0);
            }

            Message msg = new Message(channel, level, text, color);
            // An error always becomes the important message. A warning takes its place only when
            // there is none or the current one is less severe, so after an error followed by a
            // warning the icon still shows the error count in the error colour.
            if (level == LogLevel.Error) {
                // update running count and display
                errorCount++;
                lastImportantMessage = msg;
                importantCountStr = errorCount.ToString();
                windowTitleDirty = true;
            } else if (level == LogLevel.Warn) {
                warnCount++;
                if (lastImportantMessage == null || lastImportantMessage.level < level) {
                    lastImportantMessage = msg;
                    importantCountStr = warnCount.ToString();
                }
                windowTitleDirty = true;
            }

            messages.Add(msg);
            // Keeps the view pinned to the newest line while the user has not scrolled up.
            if (logScrollLocked) {
                logScrollPos.y = float.MaxValue;
            }
        }
        public void ClearLog() {
            // Resets the counts and the important message. importantCountStr is left as it is, but
            // the mode button shows ">" once both counts are zero.
            messages.Clear();
            errorCount = 0;
            warnCount = 0;
            lastImportantMessage = null;
            windowTitleDirty = true;
        }

        public Color LevelColor(LogLevel level) {
            switch (level) {
                case LogLevel.Debug: return colorForDebug;
                case LogLevel.Info: return colorForInfo;
                case LogLevel.Warn: return colorForWarnings;
                case LogLevel.Error: return colorForErrors;
            }
            // Levels not listed above fall back to white.
            return Color.white;
        }

        void WriteLogString(TextWriter writer, LogLevel threshold) {
            // Writes newest first, keeping messages at or above the threshold. The level text is
            // right-aligned in a five-character field, followed by the full message.
            for (int i = messages.Count - 1; i >= 0; i--) {
                Message msg = messages[i];
                if (msg.level >= threshold) {
                    writer.WriteLine(string.Format("{0,5} {1}", FormatHelper.ToString(msg.level), msg.fullText));
                }
            }
        }

        private bool EvalInputString(string inputString) {
            // Null or whitespace-only input is ignored and returns false, so an empty
            // scriptOnAwake does nothing.
            if (inputString == null || inputString.Trim().Length == 0) {
                return false;
            }
            try {
                if (scriptEngine == null) {
                    throw new NullReferenceException("scriptEngine has not been initialized");
                }
                // The echo is logged before evaluation, so the command appears above any output it
                // produces.
                Log("] " + inputString, colorForInput);
                scriptEngine.Eval(inputString);
                return true;
            } catch (Exception e) {
                // Unwraps to the innermost exception, whose message usually names the real cause,
                // before logging it as an error.
                while (e.InnerException != null) {
                    e = e.InnerException;
                }
                log.Error("Error invoking command: " + inputString + ": " + e.Message + "\n\t" + e);
                return false;
            }
        }

        public void BackupLogs(bool writeUnityLog, bool writeConsoleLog) {
            // Does nothing at all on Android or iOS players, including the console log.
            if (Application.platform == RuntimePlatform.Android
                || Application.platform == RuntimePlatform.IPhonePlayer) {
                return;
            }
            string dumpPath = "DumpBox";
            // Both names start with a month-day and time stamp in MMdd HH-mm-ss form and are
            // placed under DumpBox, relative to the current directory.
            string filetime = string.Format("{0}{1}", DateTime.Now.ToString("MMdd HH-mm-ss"), "LogFile.txt");
            string timeconsole = string.Format("{0}{1}", DateTime.Now.ToString("MMdd HH-mm-ss"), "Console.txt");
            int lines = DumpMaxLines;

            if (!Directory.Exists(dumpPath)) {
                Directory.CreateDirectory(dumpPath);
            }

            if (writeUnityLog && lines > 0) {
                string unitylog = string.Empty;
                string finddocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // Derives a home folder by removing every occurrence of "Documents" from the
                // personal folder path.
                if (finddocs.Contains("Documents")) {
                    finddocs = finddocs.Replace("Documents", string.Empty);
                }
                // Appending an empty string turns a missing variable into an empty string instead
                // of null.
                string findlocalapps = Environment.GetEnvironmentVariable("LOCALAPPDATA") + string.Empty;
                try {
                    if (Application.platform == RuntimePlatform.WindowsEditor) {
                        unitylog = Path.Combine(findlocalapps, "Unity/Editor/");
                        unitylog = Path.Combine(unitylog, "Editor.log");
                    } else if (Application.platform == RuntimePlatform.WindowsPlayer) {
                        unitylog = "Shadowrun_Data/";
                        unitylog = Path.Combine(unitylog, "output_log.txt");
                    } else if (Application.platform == RuntimePlatform.OSXEditor) {
                        unitylog = Path.Combine(finddocs, "Library/Logs/Unity/");
                        unitylog = Path.Combine(unitylog, "Editor.log");
                    } else if (Application.platform == RuntimePlatform.OSXPlayer) {
                        unitylog = Path.Combine(finddocs, "Library/Logs/Unity/");
                        unitylog = Path.Combine(unitylog, "Player.log");
                    } else {
                        // On other platforms this returns from the whole method, so the console
                        // log is not written either.
                        log.Error("no output");
                        return;
                    }

                    string dumplog = Path.Combine(dumpPath, filetime);

                    // The first pass only counts lines, capped at 100000, so the second pass knows
                    // where the tail starts.
                    int originalCount;
                    // FileShare.ReadWrite allows reading a log that Unity still has open for
                    // writing.
                    using (FileStream stream = File.Open(unitylog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader reader = new StreamReader(stream)) {
                        for (originalCount = 0; !reader.EndOfStream && originalCount < 100000; originalCount++) {
                            reader.ReadLine();
                        }
                    }

                    using (FileStream sreader = File.Open(unitylog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader reader = new StreamReader(sreader))
                    using (StreamWriter writer = new StreamWriter(dumplog, false)) {
                        int count = 0;
                        while (!reader.EndOfStream && count < 100000) {
                            string line = reader.ReadLine();
                            count++;
                            if (count > (originalCount - lines)) {
                                writer.WriteLine(line);
                            }
                        }
                    }
                    log.Warn("UnityLog saved as " + dumplog);
                } catch (Exception e) {
                    log.Error("Backup Log Error" + e.ToString());
                }
            }

            if (writeConsoleLog) {
                string consoleLog = Path.Combine(dumpPath, timeconsole);
                using (StreamWriter writer = new StreamWriter(consoleLog)) {
                    // The Debug threshold writes every stored message.
                    WriteLogString(writer, LogLevel.Debug);
                }
            }
        }

        /// <summary>
        /// Creates DumpBox if needed and requests a timestamped PNG there, then logs the path it
        /// used.
        /// </summary>
        public static void ScreenCapture() {
            string dumpPath = "DumpBox";
            string filetime = string.Format("{0}{1}", DateTime.Now.ToString("MMdd HH-mm-ss"), "Capture.png");

            if (!Directory.Exists(dumpPath)) {
                Directory.CreateDirectory(dumpPath);
            }
            string path = Directory.GetCurrentDirectory() + "/" + dumpPath;
            string dump = path + "/" + filetime;
            Application.CaptureScreenshot(Path.Combine(path, dump));

            log.Info("Capture saved as " + dump);

        }
        /// <summary>
        /// One stored console entry. It keeps the first-line and full-text content, a cached size,
        /// and its position from the last layout pass.
        /// </summary>
        class Message {
            public LogLevel level;
            public string fullText;
            public GUIContent message;
            public GUIContent fullMessage;
            public GUIContent logName;
            /// <summary>
            /// The size is measured once, because the text never changes. A style change made after
            /// that is not reflected.
            /// </summary>
            bool isRectValid = false;
            public float lastY;
            public float width;
            public float height;
            public bool wasVisible;
            public Color color;

            public Message(string logName, LogLevel level, string message, Color color) {
                // TrimEnd with an empty array strips trailing whitespace, so a trailing newline
                // does not add a blank line.
                this.fullText = message.TrimEnd(new char[0]);
                this.level = level;
                this.isRectValid = false;
                this.lastY = 0f;
                this.width = 0f;
                this.height = 0f;
                this.wasVisible = false;

                this.logName = new GUIContent(logName);
                // The short form shows only the first line and carries the full text as its
                // tooltip.
                this.message = new GUIContent(FirstLine(fullText), fullText);
                this.fullMessage = new GUIContent(fullText, fullText);

                this.color = color;
            }

            /// <summary>
            /// Returns the text before the first newline, so "a\nb" gives "a". Null or empty input
            /// gives an empty string.
            /// </summary>
            static string FirstLine(string str) {
                if (string.IsNullOrEmpty(str)) {
                    return string.Empty;
                }
                int lineBreakIndex = str.IndexOf('\n');
                if (lineBreakIndex < 0) {
                    return str;
                }
                return str.Substring(0, lineBreakIndex);
            }

            /// <summary>
            /// Records this entry's top as y plus the top margin, then advances y by the height and
            /// both vertical margins. For example, with y at 0, zero margins and height 20, lastY
            /// becomes 0 and y becomes 20. maxWidth only ever grows.
            /// </summary>
            public void Layout(ref float y, ref float maxWidth, bool drawChannel) {
                if (!isRectValid) {
                    Vector2 size = _styleItemMessage.CalcSize(fullMessage);
                    this.width = size.x + _styleItemMessage.padding.horizontal;
                    this.height = size.y + _styleItemMessage.padding.vertical;
                    isRectValid = true;
                }
                this.lastY = y + _styleItemMessage.margin.top;
                y += this.height + _styleItemMessage.margin.vertical;

                maxWidth = Mathf.Max(maxWidth, width + (drawChannel ? _styleItemChannel.fixedWidth : 0));
            }

            /// <summary>
            /// Draws the full text at the position recorded by the last Layout, stretched to the
            /// widest message.
            /// </summary>
            public void Draw(float maxWidth, bool drawChannel) {
                Message.Draw(logName, fullMessage, color, drawChannel,
                    new Rect(0, lastY, maxWidth, height));
            }

            /// <summary>
            /// Used outside the scroll view. It draws only the first line unless drawFullMessage is
            /// set.
            /// </summary>
            public void Draw(Rect rect, bool drawChannel, bool drawFullMessage) {
                Message.Draw(logName, drawFullMessage ? fullMessage : message, color, drawChannel,
                    rect);
            }

            /// <summary>
            /// Tints through GUI.color and restores it afterwards. With a channel, the first 120
            /// pixels hold the channel name and the message is inset by its padding in the
            /// remainder.
            /// </summary>
            public static void Draw(GUIContent channel, GUIContent message, Color color, bool drawChannel, Rect rect) {
                Color prevColor = GUI.color;
                GUI.color = color;
                if (drawChannel) {
                    GUI.Label(new Rect(rect.x, rect.y, 120, rect.height), channel, _styleItemChannel);
                    GUI.Label(RectPlusOffset(new Rect(rect.x + 120, rect.y, rect.width - 120, rect.height), _styleItemMessage.padding),
                        message, _styleItemMessage);
                } else {
                    GUI.Label(RectPlusOffset(rect, _styleItemMessage.padding), message, _styleItemMessage);
                }
                GUI.color = prevColor;
            }

            /// <summary>
            /// A vertical hit test against the last layout. Hidden entries never match, because
            /// wasVisible is cleared during layout.
            /// </summary>
            public bool Contains(Vector2 pos) {
                if (!wasVisible) {
                    return false;
                }
                float y = pos.y;
                return y >= lastY && y <= lastY + height;
            }

            public string FullItemText {
                // Formats the entry as the channel name, a tab, the level in brackets, another
                // tab, and then the full text.
                get {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(logName.text);
                    builder.Append('\t');
                    builder.Append('[');
                    builder.Append(FormatHelper.ToString(level));
                    builder.Append(']');
                    builder.Append('\t');
                    builder.Append(fullText);
                    return builder.ToString();
                }
            }
        }
    }
}
