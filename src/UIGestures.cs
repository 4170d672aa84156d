/*
 * Turns raw mouse, keyboard and touch input into gesture messages (tap, pinch, rotation, drag,
 * swipe) that are sent to the UI manager. Update must run once per frame: ProcessInputs records
 * where the first finger or left button went down and where it is now, then runs the swipe, drag,
 * pinch, rotation and click handlers in that order. Each handler keeps its own small state machine
 * in fields that persist between frames. Drag reads the swipe state from the same frame, so the
 * handler order matters. Update then checks each result and builds a UIGestureMessage for every
 * gesture found.
 */
using UnityEngine;
using GolemArcana.Collections.Generic;
using ZENVORIA.Logging; 

public class UIGestures {

    /// <summary>
    /// Tracks the smallest and largest float seen so far; used only for the swipe timing and
    /// distance statistics that are logged.
    /// </summary>
    public class FloatMinMax
    {
        Pair<float, float> values = new Pair<float, float>( 0.0f, 0.0f );

        public FloatMinMax()
        {
            Reset();
        }

        /// <summary>
        /// Starting from Min = float.MaxValue and Max = float.MinValue (the most negative float)
        /// makes Valid false until a value arrives, and lets the first AdjustMinMax call set both
        /// bounds, since any finite value passes both comparisons.
        /// </summary>
        public void Reset()
        {
            values.a = float.MaxValue;
            values.b = float.MinValue;
        }

        public void AdjustMinMax( float value )
        {
            if( value < values.a )
            {
                values.a = value;
            }

            if( value > values.b)
            {
                values.b = value;
            }
        }

        /// <summary>
        /// Folds another range into this one by feeding its two bounds through the single-value
        /// overload.
        /// </summary>
        public void AdjustMinMax(FloatMinMax values)
        {
            AdjustMinMax( values.Min );
            AdjustMinMax( values.Max );
        }

        public float Min { get { return values.a; } }
        public float Max { get { return values.b; } }

        /// <summary>
        /// False only while no value has been added since the last Reset, because Min then still
        /// holds float.MaxValue.
        /// </summary>
        public bool Valid { get { return Min <= Max; } }

        public override string ToString()
        {
            return "< Min: " + Min.ToString() + " , Max: " + Max.ToString() + " >";
        }
    }

    /// <summary>
    /// Each gesture has its own bit, so values can be combined as flags; NONE is the empty set.
    /// </summary>
    public enum GestureType
    {
        NONE = 0,
        DRAG = 1 << 0,
        SWIPE = 1 << 1,
        PINCH = 1 << 2,
        ROTATION = 1 << 3,
        TAP = 1 << 4,
    }


    /// <summary>
    /// LEFT and RIGHT double as indexes into swipeVectors, and COUNT marks where real directions
    /// end, so any value below COUNT is a direction. INVALID means the current stroke can no longer
    /// be a swipe; NONE means no stroke is being tracked.
    /// </summary>
    enum SwipeVector
    {
        LEFT,
        RIGHT,
        COUNT,

        INVALID,
        NONE,
    }

    enum Drag
    {
        NONE,
        INVALID,
        VALID,
    }

    /// <summary>
    /// ATTEMPTING means two fingers are down and the pinch is waiting for a large enough change in
    /// their spread before deltas are reported.
    /// </summary>
    enum Pinch
    {
        ATTEMPTING,
        VALID,

        NONE,
        INVALID,
    }

    enum Rotation
    {
        ATTEMPTING,
        VALID,

        NONE,
        INVALID,
    }

    enum Click
    {
        NONE,
        ATTEMPTING,
        VALID,
        INVALID,
    }

    public const int LEFT_MOUSE_BUTTON = 0;
    public const int RIGHT_MOUSE_BUTTON = 1;

    public const string MOUSE_SCROLLWHEEL = "Mouse ScrollWheel";

    /// <summary>
    /// Used as the reference density: at this DPI the scalar below is 1, and it also stands in when
    /// the platform reports a DPI of zero.
    /// </summary>
    public const float DEFAULT_DPI = 130.0f;
    public const float EPSILON = 0.0001f;
    /// <summary>
    /// Dot-product thresholds for unit vectors: above √2/2 the two directions are less than 45
    /// degrees apart, and above √3/2 they are less than 30 degrees apart.
    /// </summary>
    public const float ROOT_2_OVER_2 = 0.707106781186548f;
    public const float ROOT_3_OVER_2 = 0.86602540378443860f;


    const float MOUSE_WHEEL_EPSILON = 0.000001f;

    /// <summary>
    /// One unit vector per swipe direction, indexed by SwipeVector: LEFT is -x and RIGHT is +x in
    /// screen space.
    /// </summary>
    Vector3[] swipeVectors = new Vector3[] { new Vector3( -1.0f, 0.0f ), new Vector3( 1.0f, 0.0f ) };

    /// <summary>
    /// The maximum finger distance is compared in raw pixels. The minimum motion distance is
    /// multiplied by DPIScalar before use. The gesture time is in seconds.
    /// </summary>
    const float SWIPE_MAX_FINGER_DISTANCE = 800.0f;
    const float SWIPE_MIN_MOTION_DISTANCE = 20.0f;
    const float SWIPE_MAX_GESTURE_TIME = 1.0f / 3.0f;

    /// <summary>
    /// A click must release within 0.2 s of the press, judged by clickTimer. MAX_CLICK_DISTANCE is
    /// not used in the click test, which compares against EPSILON instead.
    /// </summary>
    const float MAX_CLICK_TIME = 0.2f;
    const float MAX_CLICK_DISTANCE = 5.0f;

    GestureType currentGesture;

    float mouseWheelDelta;


    //SWIPE
    float singleSwipeTimer;
    /// <summary>
    /// Running totals across every finished stroke, used only to log the average and the range of
    /// swipe time and distance.
    /// </summary>
    float allTime;
    float allDistance;
    float numSwipes;
    FloatMinMax distanceMinMax = new FloatMinMax();
    FloatMinMax timeMinMax = new FloatMinMax();

    /// <summary>
    /// The start position is set on press. The previous position is the last sample that moved far
    /// enough, and it is what the per-segment direction and total-length checks use.
    /// </summary>
    Vector3 singleSwipeStartingFingerPosition  = Vector3.zero;
    Vector3 singleSwipePreviousFingerPosition = Vector3.zero;
    SwipeVector singleSwipeCurrentVector = SwipeVector.NONE;
    SwipeVector singleSwipeCompletedVector = SwipeVector.NONE;

    //DRAG
    Vector3 dragDelta = Vector3.zero;
    Vector3 previousDragFingerPositon = Vector3.zero;
    Drag drageState;

    //PINCH
    float pinchDelta;
    /// <summary>
    /// Squared distances between the two touches. The starting value is fixed when the pinch
    /// begins; the previous value is updated every frame once the pinch is valid.
    /// </summary>
    float startingPinchMagnitudeSquared;
    float previousPinchMagnitudeSquared;
    Pinch pinchState = Pinch.NONE;

    //ROTATION
    float rotationDelta;
    float previousRotationAngle;
    Vector3 previousRotationVectore = Vector3.zero;
    Vector3 rotationTouchZeroStartingPostion = Vector3.zero;
    Vector3 rotationTouchOneStartingPostion = Vector3.zero;
    Vector3 rotationStartingVector = Vector3.zero;
    Rotation rotationState = Rotation.NONE;

    //TAP
    Vector3 clickPosition = Vector3.zero;
    Click clickState;
    float clickTimer;

    //GESTURE MESSAGE VARS
    Vector3 fingerZeroDownPosition = Vector3.zero;
    Vector3 fingerZeroCurrentPosition = Vector3.zero;

    /// <summary>
    /// The gesture logger starts at Info level, so the many Debug traces stay silent until ShowLogs
    /// is set to true.
    /// </summary>
    public UIGestures()
    {
        Logger.SetLoggerLevel( "UIGestures", LogLevel.Info );
    }

    // DEBUG
    private static ILog log = Logger.GetLogger("UIGestures");
    /// <summary>
    /// Switches the shared "UIGestures" logger between Debug and Info. Because the logger is
    /// static, this affects every instance.
    /// </summary>
    public static bool ShowLogs { 
        get { return log.IsDebugEnabled; } 
        set { 
            LogLevel logLevel = value ? LogLevel.Debug : LogLevel.Info;
            Logger.SetLoggerLevel( "UIGestures", logLevel);
        }
    }
    bool blockUntilNoInput;


    /// <summary>
    /// Treats any reported DPI within EPSILON of zero as unknown and returns DEFAULT_DPI instead,
    /// so DPIScalar never divides by zero.
    /// </summary>
    public float CurrentDPI
    {
        get
        {
            float currentDPI = Screen.dpi;

            if (currentDPI < EPSILON && currentDPI > -EPSILON)
            {
                return DEFAULT_DPI;
            }

            return currentDPI;
        }
    }

    /// <summary>
    /// Converts pixel distances into reference-density units. For example, a 260 DPI screen gives
    /// 130 / 260 = 0.5, so thresholds in pixels are halved and reported deltas shrink to match. A
    /// DPI of 0 falls back to 130 and gives 1.
    /// </summary>
    public float DPIScalar
    {
        get
        {
            return DEFAULT_DPI / CurrentDPI;
        }
    }
    /// <summary>
    /// On Android and iPhone, touch 0 stands in for the left mouse button and touch 1 for the right
    /// one in every Get*MB helper below.
    /// </summary>
    public static bool UseTouches()
    {
        return Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer;
    }

    bool MouseWheelDetected
    {
        get
        {
            return mouseWheelDelta > MOUSE_WHEEL_EPSILON || mouseWheelDelta < -MOUSE_WHEEL_EPSILON;
        }
    }

    /// <summary>
    /// Reads the scroll axis only while the pointer is inside the rectangle from (0,0) to
    /// OnGUIScaleHack's width and height, both edges included; otherwise the wheel delta is forced
    /// to zero.
    /// </summary>
    void ProcessMouseWheel()
    {
        if( Input.mousePosition.x >= 0.0f )
        {
            if( Input.mousePosition.x <= OnGUIScaleHack.ScreenWidthHack )
            {
                if( Input.mousePosition.y >= 0.0f )
                {
                    if( Input.mousePosition.y <= OnGUIScaleHack.ScreenHeightHack )
                    {
                        mouseWheelDelta = Input.GetAxis( MOUSE_SCROLLWHEEL );
                        return;
                    }
                }
            }
        }

        mouseWheelDelta = 0.0f;

    }



    /// <summary>
    /// On touch platforms this is true only on the frame the first touch begins; with no touches it
    /// is false.
    /// </summary>
    public static bool GetLMBDown()
    {
        if( UseTouches() )
        {
            if( Input.touchCount > 0 )
            {
                return Input.GetTouch( 0 ).phase == TouchPhase.Began;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return Input.GetMouseButtonDown( LEFT_MOUSE_BUTTON );
        }
    }

    /// <summary>
    /// Held means the first touch exists and is in any phase except Canceled or Ended, so Began,
    /// Moved and Stationary all count.
    /// </summary>
    public static bool GetLMBHeld()
    {
        if( UseTouches() )
        {
            if( Input.touchCount > 0 )
            {
                Touch touch = Input.GetTouch( 0 );
                return touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return Input.GetMouseButton( LEFT_MOUSE_BUTTON );
        }
    }

    public static bool GetLMBUp()
    {
        if( UseTouches() )
        {
            if( Input.touchCount > 0 )
            {
                return Input.GetTouch( 0 ).phase == TouchPhase.Ended;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return Input.GetMouseButtonUp( LEFT_MOUSE_BUTTON );
        }
    }



    /// <summary>
    /// These right-button helpers look at the second touch, so they stay false until at least two
    /// fingers are down.
    /// </summary>
    public static bool GetRMBDown()
    {
        if( UseTouches() )
        {
            if( Input.touchCount > 1 )
            {
                return Input.GetTouch( 1 ).phase == TouchPhase.Began;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return Input.GetMouseButtonDown( RIGHT_MOUSE_BUTTON );
        }
    }

    public static bool GetRMBHeld()
    {
        if( UseTouches() )
        {
            if( Input.touchCount > 1 )
            {
                Touch touch = Input.GetTouch( 1 );

                return touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return Input.GetMouseButton( RIGHT_MOUSE_BUTTON );
        }
    }

    public static bool GetRMBUp()
    {
        if( UseTouches() )
        {
            if( Input.touchCount > 1 )
            {
                return Input.GetTouch( 1 ).phase == TouchPhase.Ended;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return Input.GetMouseButtonUp( RIGHT_MOUSE_BUTTON );
        }
    }

    /// <summary>
    /// True only on the frame a left or right swipe finishes, because HandleSingleSwipe resets the
    /// completed vector at the start of every call.
    /// </summary>
    bool SingleSwipeDetected
    {
        get { return singleSwipeCompletedVector < SwipeVector.COUNT; }
    }

    /// <summary>
    /// Tracks one stroke of the first finger or left button. The stroke is classified as left or
    /// right once it has moved far enough, and then checked on every frame for steady motion,
    /// direction, total length and duration. On release it reports the direction if the stroke
    /// stayed valid. Arrow-key releases count as instant swipes. Any failed check sets INVALID,
    /// which lasts until the button is released and is also the signal HandleDrag waits for.
    /// </summary>
    void HandleSingleSwipe()
    {
        // Clearing this first makes a completed swipe visible for a single frame only.
        singleSwipeCompletedVector = SwipeVector.NONE;

        bool hasKeyboardInput = false;

        // Check for keyboard
        if( Input.GetKeyUp( KeyCode.LeftArrow ) )
        {
            hasKeyboardInput = true;
            singleSwipeCompletedVector = SwipeVector.LEFT;
        }
        else if( Input.GetKeyUp( KeyCode.RightArrow ) )
        {
            hasKeyboardInput = true;
            singleSwipeCompletedVector = SwipeVector.RIGHT;
        }

        // A keyboard swipe wins for this frame and drops any stroke in progress, so a stroke
        // cannot also complete on the same frame.
        if( hasKeyboardInput )
        {
            singleSwipeCurrentVector = SwipeVector.NONE;
            return;
        }

        // Two fingers or both buttons held means pinch or rotation, never a swipe.
        if( GetRMBHeld() && GetLMBHeld() )
        {
            singleSwipeCurrentVector = SwipeVector.INVALID;
            return;
        }

        // Pressing restarts the stroke from this position and zeroes its timer before the held
        // branch below runs in the same frame.
        if( GetLMBDown() )
        {
            singleSwipeStartingFingerPosition = Input.mousePosition;
            singleSwipeTimer = 0.0f;
        }

        if( GetLMBHeld() )
        {
            Vector3 positionThisFrame = Input.mousePosition;

            // Before a direction is chosen, nothing happens until the finger leaves a circle
            // around the start point. The first frame outside it decides the direction, or makes
            // the stroke INVALID.
            if( singleSwipeCurrentVector == SwipeVector.NONE )
            {
                //CHECK FOR A HIGH ENOUGH MOTION DIFFERENCE
                float minDistanceSquared = SWIPE_MIN_MOTION_DISTANCE * DPIScalar;
                // The threshold is squared so it can be compared against sqrMagnitude without a
                // square root. For example, at DPIScalar 1 the radius is 20 pixels, so the squared
                // limit is 400.
                minDistanceSquared *= minDistanceSquared;

                if( ( positionThisFrame - singleSwipeStartingFingerPosition ).sqrMagnitude > minDistanceSquared )
                {
                    singleSwipeCurrentVector = SwipeVector.INVALID;

                    //do all the checks in the axies defined and determine if we have enough of an update to see where our vector was going
                    int numVectors = (int)SwipeVector.COUNT;

                    for( int i = 0; i < numVectors; ++i )
                    {
                        Vector3 currentSwipeVector = swipeVectors[ i ];

                        // Example: a press at (100,100) moved to (130,105) gives a squared
                        // distance of 925, which is above 400. The normalized motion is about
                        // (0.986, 0.164); its dot with RIGHT is 0.986, which is above √3/2, so the
                        // stroke becomes RIGHT. LEFT gives -0.986 and is rejected.
                        float dotProductWithStarting = Vector3.Dot( currentSwipeVector, ( positionThisFrame - singleSwipeStartingFingerPosition ).normalized );

                        if( dotProductWithStarting > ROOT_3_OVER_2 )
                        {
                            singleSwipeCurrentVector = (SwipeVector)i;
                            log.Debug( "FOUND SWIPE FOR " + singleSwipeCurrentVector.ToString() );
                            break;//found our axis!
                        }
                    }

                    // This becomes the reference point for the per-segment checks on later frames.
                    singleSwipePreviousFingerPosition = positionThisFrame;
                }
                else
                {
                    log.Debug( "WAITING FOR FINGER TO MOVE!" );
                }
            }
            else if( singleSwipeCurrentVector != SwipeVector.INVALID )
            {
                // The segment is measured from the last accepted sample, not from the previous
                // frame, so a slow finger can build up distance across frames only while each
                // frame still passes the check.
                float previousThisSqrDistance = ( positionThisFrame - singleSwipePreviousFingerPosition ).sqrMagnitude;

                float minDistanceSquared = SWIPE_MIN_MOTION_DISTANCE * DPIScalar;
                minDistanceSquared *= minDistanceSquared;

                if( previousThisSqrDistance > minDistanceSquared )
                {
                    int index = (int)singleSwipeCurrentVector;

                    Vector3 swipeVector = swipeVectors[ index ];

                    float dotProductWithStarting = Vector3.Dot( swipeVector, ( positionThisFrame - singleSwipeStartingFingerPosition ).normalized );
                    float dotProductWithPrevious = Vector3.Dot( swipeVector, ( positionThisFrame - singleSwipePreviousFingerPosition ).normalized );

                    // The whole stroke must stay within 30 degrees of the axis, and the latest
                    // segment within 45 degrees, so a stroke that curves or turns back is rejected
                    // even if it is still roughly on the axis.
                    if( dotProductWithStarting > ROOT_3_OVER_2 && dotProductWithPrevious > ROOT_2_OVER_2 )
                    {
                        log.Debug( "Still On Track For " + singleSwipeCurrentVector.ToString() );
                    }
                    else
                    {
                        log.Debug( "ON TRACK DOT: " + dotProductWithStarting );
                        log.Debug( "LAST SEGMENT DOT: " + dotProductWithPrevious );

                        log.Debug( "OFF TRACK FOR " + singleSwipeCurrentVector.ToString() );
                        singleSwipeCurrentVector = SwipeVector.INVALID;
                    }

                    singleSwipePreviousFingerPosition = positionThisFrame;
                }
                else // our finger is simply not moving, that's sucky
                {
                    log.Debug( "FINGER STOPPED MOVING  FOR " + singleSwipeCurrentVector.ToString() + " INVALIDATING" );

                    // A frame with too little movement since the last sample ends the swipe. A
                    // pause therefore turns the stroke into a drag candidate instead.
                    singleSwipeCurrentVector = SwipeVector.INVALID;
                }

                // Total length is measured from the start to the last accepted sample. Above 800
                // pixels (640000 squared), the stroke counts as a long drag instead of a swipe.
                float currentFingerDistance = ( singleSwipeStartingFingerPosition - singleSwipePreviousFingerPosition ).sqrMagnitude;

                if( currentFingerDistance > SWIPE_MAX_FINGER_DISTANCE * SWIPE_MAX_FINGER_DISTANCE )//WE DID A BIG MOTION
                {
                    log.Debug( "TOO LONG OF A SWIPE, INVALIDATING" );

                    singleSwipeCurrentVector = SwipeVector.INVALID;
                }
            }
            else
            {
                log.Debug( "INVALID SWIPE" );
            }

            // smoothDeltaTime is used, so the limit is checked against smoothed frame times rather
            // than exact elapsed time.
            singleSwipeTimer += Time.smoothDeltaTime;

            // After one third of a second of holding, the stroke can no longer become a swipe.
            if( singleSwipeTimer >= SWIPE_MAX_GESTURE_TIME && singleSwipeCurrentVector != SwipeVector.INVALID )
            {
                log.Debug( "TIME FOR SINGLE SWIPE INVALID" );

                singleSwipeCurrentVector = SwipeVector.INVALID;
            }
        }
        else if( GetLMBUp() )//if our we were drawing check for a valid value
        {
            // INVALID strokes also enter this block; they produce no completed vector but are
            // still added to the logged statistics.
            if( singleSwipeCurrentVector != SwipeVector.NONE )
            {
                log.Debug( "SWIPE COMPLETE FOR " + singleSwipeCurrentVector.ToString() );

                // Only LEFT and RIGHT are below COUNT, so only a stroke that kept a valid
                // direction until release is reported.
                if( singleSwipeCurrentVector < SwipeVector.COUNT )//valid
                {
                    singleSwipeCompletedVector = singleSwipeCurrentVector;
                }


                //meta data:
                float swipeDistance = ( singleSwipePreviousFingerPosition - singleSwipeStartingFingerPosition ).magnitude;

                log.Debug( "Swipe Distance = " + swipeDistance );
                log.Debug( "Swipe Time = " + singleSwipeTimer );

                // numSwipes is at least 1 here, so the averages logged below never divide by zero.
                allTime += singleSwipeTimer;
                allDistance += swipeDistance;

                numSwipes += 1.0f;

                distanceMinMax.AdjustMinMax( swipeDistance );
                timeMinMax.AdjustMinMax( singleSwipeTimer );

                log.Debug( "AVG SWIPE DISTANCE = " + ( allDistance / numSwipes ) + " : AVG SWIPE TIEM = " + ( allTime / numSwipes ) + " : DISTANCE " + distanceMinMax.ToString() + " : TIME " + timeMinMax.ToString() );

            }

            // Every release, and every frame with nothing held, returns the tracker to NONE, ready
            // for the next press.
            singleSwipeCurrentVector = SwipeVector.NONE;
        }
        else
        {
            singleSwipeCurrentVector = SwipeVector.NONE;
        }
    }

    /// <summary>
    /// True on each frame while the drag is valid, and dragDelta then holds that frame's motion.
    /// </summary>
    bool DragDetected
    {
        get { return drageState == Drag.VALID; }
    }


    /// <summary>
    /// A drag starts only after this frame's swipe handling has marked the stroke INVALID, for
    /// example because it paused, went off axis, grew past 800 pixels or lasted too long. From then
    /// on, each frame reports the pointer motion since the previous frame, scaled by DPIScalar.
    /// </summary>
    void HandleDrag()
    {

        // Setting the reference point on press makes the first drag delta measure from where the
        // finger went down.
        if( GetLMBDown() )
        {
            previousDragFingerPositon = Input.mousePosition;
        }

        // Outside the INVALID swipe state the drag state is left unchanged, except for the release
        // check at the end.
        if( singleSwipeCurrentVector == SwipeVector.INVALID )
        {
            if( GetLMBHeld() )
            {
                if( drageState == Drag.NONE )
                {
                    bool skipFrame = false;

                    // On touch devices the drag waits for a frame in which the first touch is
                    // actually in the Moved phase, so a stationary finger does not start a drag
                    // with a zero delta.
                    if( UseTouches() )
                    {
                        if( Input.touchCount > 0 )
                        {
                            Touch touch = Input.GetTouch( 0 );

                            if( touch.phase != TouchPhase.Moved )
                            {
                                skipFrame = true;
                            }
                        }
                    }

                    if( skipFrame == false )
                    {
                        log.Debug( "STARTING DRAG!" );
                        drageState = Drag.VALID;

                        Vector3 positionThisFrame = Input.mousePosition;
                        // Example: moving from (200,300) to (212,296) at DPIScalar 0.5 gives a
                        // delta of (6,-2,0).
                        dragDelta = ( positionThisFrame - previousDragFingerPositon ) * DPIScalar;
                        previousDragFingerPositon = positionThisFrame;
                    }
                    else
                    {
                        log.Debug( "WAITING FOR FINGER TO MOVE" );
                    }
                }
                else if( drageState == Drag.VALID )
                {
                    log.Debug( "DRAG! DRAG! DRAG!" );
                    Vector3 positionThisFrame = Input.mousePosition;
                    dragDelta = ( positionThisFrame - previousDragFingerPositon ) * DPIScalar;
                    previousDragFingerPositon = positionThisFrame;
                }
            }
            else
            {
                drageState = Drag.NONE;
            }
        }

        // Releasing every button or finger ends the drag even if the swipe state never became
        // INVALID.
        if( GetLMBHeld() == false && GetRMBHeld() == false )
        {
            drageState = Drag.NONE;
        }
    }

    /// <summary>
    /// Nonzero beyond EPSILON in either direction counts; the sign carries the pinch direction.
    /// </summary>
    bool PinchDetected
    {
        get { return pinchDelta > EPSILON || pinchDelta < -EPSILON; }
    }
    /// <summary>
    /// Produces a per-frame zoom amount. The mouse wheel is checked first on every platform and
    /// reports -scroll × 75. With two touches, the pinch waits in ATTEMPTING until the squared
    /// finger spread has changed enough, then reports the frame-to-frame change in spread in
    /// reference-DPI units.
    /// </summary>
    void HandlePinch()
    {
        // The delta is cleared each frame, so PinchDetected is true only on frames that produced a
        // new value.
        pinchDelta = 0.0f;


        float mouseScroll = Input.GetAxis( MOUSE_SCROLLWHEEL );
        
        if (mouseScroll > EPSILON || mouseScroll < -EPSILON)
        {
            // The sign is flipped, so scrolling forward gives a negative delta. For example, a
            // scroll of 0.1 gives -7.5. Wheel input also cancels any touch pinch in progress.
            pinchDelta = -mouseScroll * 75.0f;
            pinchState = Pinch.NONE;
        }
        else if( UseTouches() )
        {
            // Pinch needs both the first and second touch held; lifting either finger sends the
            // state back to NONE.
            if( GetLMBHeld() && GetRMBHeld() )
            {
                if( Input.touchCount > 1 )
                {
                    Touch touchZero = Input.GetTouch( 0 );
                    Touch touchOne = Input.GetTouch( 1 );

                    if( pinchState == Pinch.NONE )
                    {
                        log.Debug( "ATTEMPTING TO START PINCH" );
                        // The starting spread is stored squared and is compared only against other
                        // squared spreads.
                        startingPinchMagnitudeSquared = ( touchZero.position - touchOne.position ).sqrMagnitude;

                        pinchState = Pinch.ATTEMPTING;
                    }
                    else if( pinchState == Pinch.ATTEMPTING )
                    {
                        float currentMagnitude = ( touchZero.position - touchOne.position ).sqrMagnitude;
                        // The difference is between squared lengths. For example, starting 300
                        // pixels apart (90000) at DPIScalar 1 needs a change above 40000, so the
                        // fingers must end up more than about 360.6 or less than about 223.6
                        // pixels apart.
                        float deltaSqrMagnitude = currentMagnitude - startingPinchMagnitudeSquared;
                        if( deltaSqrMagnitude < 0.0f )
                        {
                            deltaSqrMagnitude *= -1.0f; // we want magnitude
                        }

                        log.Debug( "CURRENT MAG SQUARED " + currentMagnitude );
                        log.Debug( "STARTING MAG SQUARED " + startingPinchMagnitudeSquared );
                        log.Debug( "DELTA MAG SQUARED SQUARED " + deltaSqrMagnitude );

                        // The size of the change that starts a pinch scales with DPI, like the
                        // swipe thresholds.
                        float minHyp = 200.0f * DPIScalar;

                        if( deltaSqrMagnitude > minHyp * minHyp )
                        {
                            log.Debug( "FOUND A BIG ENOUGH PINCH GESTURE" );
                            pinchState = Pinch.VALID;
                            previousPinchMagnitudeSquared = currentMagnitude;
                        }
                        else
                        {
                            log.Debug( "WAITING FOR A BIG ENOUGH PINCH GESTURE" );
                        }
                    }
                    else if( pinchState == Pinch.VALID )
                    {
                        float currentPincMagSquared = ( touchZero.position - touchOne.position ).sqrMagnitude;

                        // Square roots turn the stored squares back into distances. For example,
                        // spreads of 400 and then 410 pixels at DPIScalar 1 give a delta of +10,
                        // meaning the fingers moved apart.
                        pinchDelta = ( Mathf.Sqrt( currentPincMagSquared ) - Mathf.Sqrt( previousPinchMagnitudeSquared ) ) * DPIScalar;

                        log.Debug( "PINCH VALID: " + pinchDelta );

                        previousPinchMagnitudeSquared = currentPincMagSquared;
                    }
                    else
                    {
                        log.Debug( "PINCH STATE INVALID!" );
                    }
                }
                else
                {
                    log.Debug( "WHATTT" );
                    // Both helpers reported held, but fewer than two touches exist, so the pinch
                    // is dropped.
                    pinchState = Pinch.NONE;
                }

            }
            else
            {
                pinchState = Pinch.NONE;
            }
        }
    }

    /// <summary>
    /// Nonzero beyond EPSILON in either direction counts; the sign gives the turn direction.
    /// </summary>
    bool RotationDetected
    {
        get { return rotationDelta > EPSILON || rotationDelta < -EPSILON; }
    }
    /// <summary>
    /// On desktop, dragging with only the right button held rotates by half the horizontal mouse
    /// motion in reference units. On touch devices, two fingers must first turn their connecting
    /// line past a fixed dot threshold; after that, each frame reports the signed angle in degrees
    /// between this frame's line and the previous one.
    /// </summary>
    void HandleRotation()
    {
        // Cleared each frame, so RotationDetected reports only new motion.
        rotationDelta = 0.0f;

        if( UseTouches() == false )
        {
            // With the right button up the rotation resets. Otherwise the starting position is
            // reused here as the previous-frame mouse position.
            if( GetRMBHeld() == false )
            {
                rotationState = Rotation.NONE;
            }
            else
            {
                if( GetRMBDown() )
                {
                    rotationTouchOneStartingPostion = Input.mousePosition;
                }

                // Holding the left button together with the right one produces no rotation on that
                // frame.
                if( GetRMBHeld() == true && GetLMBHeld() == false )
                {
                    Vector3 mouseCurrentPosition = Input.mousePosition;
                    float dif = mouseCurrentPosition.x - rotationTouchOneStartingPostion.x;
                    dif *= DPIScalar;
                    // Example: moving the mouse 40 pixels to the right at DPIScalar 1 gives 40 ×
                    // 0.5 = 20. The reference point then moves along, so the next frame measures
                    // only new motion.
                    rotationDelta = dif * 0.5f;

                    rotationTouchOneStartingPostion = mouseCurrentPosition;
                }
                else
                {
                    rotationState = Rotation.INVALID;
                }
            }
        }
        else
        {
            if( GetRMBHeld() && GetLMBHeld() )
            {
                if( Input.touchCount > 1 )
                {
                    Touch touchZero = Input.GetTouch( 0 );
                    Touch touchOne = Input.GetTouch( 1 );

                    if( rotationState == Rotation.NONE )
                    {
                        // The line from the second touch to the first, normalized, is the baseline
                        // that the turn is measured against.
                        rotationTouchZeroStartingPostion = touchZero.position;
                        rotationTouchOneStartingPostion = touchOne.position;

                        rotationStartingVector = ( rotationTouchZeroStartingPostion - rotationTouchOneStartingPostion ).normalized;
                        rotationState = Rotation.ATTEMPTING;
                    }
                    else if( rotationState == Rotation.ATTEMPTING )
                    {
                        Vector3 rotationVectorThisFrame = ( touchZero.position - touchOne.position ).normalized;

                        float dotFromBase = Vector3.Dot( rotationVectorThisFrame, rotationStartingVector );

                        // Rotation starts once the dot product of the current and starting unit
                        // lines drops below this fixed value, which means the angle between them
                        // has grown past the matching threshold.
                        if( dotFromBase < 0.9961947f )
                        {
                            log.Debug( "HAVE VALID ROTATION!" );
                            rotationState = Rotation.VALID;
                            previousRotationVectore = rotationVectorThisFrame;
                            // From here on, deltas are measured against this frame's line, not the
                            // original baseline, so the turn needed to start the rotation is not
                            // reported.
                            previousRotationAngle = Mathf.Atan2( rotationVectorThisFrame.x, rotationVectorThisFrame.y );
                        }
                        else
                        {
                            log.Debug( "WAITING FOR A SIGNIFICANT AMOUNT OF ROTAITON" );
                        }
                    }
                    else if( rotationState == Rotation.VALID )
                    {
                        Vector3 rotationVectorThisFrame = ( touchZero.position - touchOne.position ).normalized;

                        Vector3 cross = Vector3.Cross( previousRotationVectore, rotationVectorThisFrame );

                        // Vector3.Angle always returns an unsigned angle in degrees, so the sign
                        // comes from the cross product below.
                        rotationDelta = Vector3.Angle( rotationVectorThisFrame, previousRotationVectore );

                        // A positive z component means the line turned counterclockwise in screen
                        // coordinates; that case is reported as negative.
                        if( cross.z > 0.0f )
                        {
                            rotationDelta *= -1.0f;
                        }
                        else
                        {
                            rotationDelta *= 1.0f;
                        }

                        log.Debug( "ROTATION DELTA: " + rotationDelta );

                        previousRotationVectore = rotationVectorThisFrame;

                    }
                }
                else
                {
                    rotationState = Rotation.NONE;
                }
            }
            else
            {
                rotationState = Rotation.NONE;
            }
        }
    }

    /// <summary>
    /// True on exactly one frame, because the next HandleClick call moves VALID back to NONE.
    /// </summary>
    bool ClickDetected
    {
        get { return clickState == Click.VALID; }
    }

    /// <summary>
    /// Recognizes a short tap: press and release the first finger or left button within
    /// MAX_CLICK_TIME, without moving and without a second finger or button. Any violation sets
    /// INVALID, and INVALID stays until everything is released.
    /// </summary>
    void HandleClick()
    {
        // Each new press restarts the attempt and its timer, even while an earlier state is still
        // pending.
        if( GetLMBDown() )
        {
            clickPosition = Input.mousePosition;
            clickState = Click.ATTEMPTING;
            clickTimer = 0.0f;
        }

        // This check runs before the attempt is evaluated, so a second finger cancels the tap on
        // the same frame it goes down.
        if( GetLMBHeld() && GetRMBHeld() )
        {
            log.Debug( "TOO MANY FINGERS FOR A CLICK" );
            clickState = Click.INVALID;
        }

        if( clickState == Click.ATTEMPTING )
        {
            // The timer is compared before this frame's time is added at the end of the method, so
            // the limit is judged against the time built up on earlier frames.
            if( clickTimer > MAX_CLICK_TIME )
            {
                log.Debug( "TOO LONG OF A HOLD" );
                clickState = Click.INVALID;
            }

            if( UseTouches() )
            {
                if( Input.touchCount > 0 )
                {
                    Touch touch = Input.GetTouch( 0 );
                    if( touch.phase == TouchPhase.Moved )
                    {
                        log.Debug( "FINGER MOVED!" );
                        clickState = Click.INVALID;
                    }
                }
            }
            else
            {
                Vector3 positionThisFrame = Input.mousePosition;

                // On desktop, almost any pointer motion cancels the click, since the tolerance is
                // EPSILON (a squared limit of 1e-8) rather than a pixel distance. On touch, only
                // the Moved phase cancels it.
                if( ( clickPosition - positionThisFrame ).sqrMagnitude > EPSILON * EPSILON ) //our finger moved
                {
                    log.Debug( "FINGER MOVED!" );
                    clickState = Click.INVALID;
                }
            }

            
            // The release only counts while the attempt is still ATTEMPTING, so a press that was
            // cancelled earlier in the same frame cannot become a tap.
            if( GetLMBUp()  && clickState == Click.ATTEMPTING ) //valid up
            {
                log.Debug( "CLICK DETECTED" );
                clickState = Click.VALID;
            }

        }
        else if( clickState == Click.VALID || ( GetLMBHeld() == false && GetRMBHeld() == false ) )
        {
            // Runs one frame after a VALID tap, or once all input is released after an INVALID
            // one.
            clickState = Click.NONE;
        }

        // The timer keeps running in every state; only a new press resets it.
        clickTimer += Time.smoothDeltaTime;

    }

    /// <summary>
    /// The down and current positions are recorded before the handlers run, so every message sent
    /// this frame carries up-to-date finger positions. The current position is also updated on the
    /// release frame.
    /// </summary>
    void ProcessInputs()
    {
        if( GetLMBDown() )
        {
            fingerZeroDownPosition = Input.mousePosition;
        }
        
        if( GetLMBHeld() == true || GetLMBUp() == true )
        {
            fingerZeroCurrentPosition = Input.mousePosition;
        }

        // Swipe must run before drag, because HandleDrag starts only once this frame's swipe state
        // is INVALID.
        HandleSingleSwipe();
        HandleDrag();
        HandlePinch();
        HandleRotation();
        HandleClick();
    }

    /// <summary>
    /// Call once per frame. Each detected gesture becomes its own message to UIManager, so several
    /// messages can go out on the same frame.
    /// </summary>
    public void Update()
    {
        ProcessInputs();

        // A tap suppresses every other message that frame. Pinch, rotation, drag and swipe are
        // checked independently and can be sent together.
        if( ClickDetected )
        {
            UIGestureMessage msg = new UIGestureMessage( GestureType.TAP, 0.0f, fingerZeroDownPosition, fingerZeroCurrentPosition, CurrentDPI );
            LazySingletonBehavior<UIManager>.Instance.DeployMessage( msg );
        }
        else
        {
            if( PinchDetected )
            {
                UIGestureMessage msg = new UIGestureMessage( GestureType.PINCH, pinchDelta, fingerZeroDownPosition, fingerZeroCurrentPosition, CurrentDPI );
                LazySingletonBehavior<UIManager>.Instance.DeployMessage( msg );
            }

            if( RotationDetected )
            {
                UIGestureMessage msg = new UIGestureMessage( GestureType.ROTATION, rotationDelta, fingerZeroDownPosition, fingerZeroCurrentPosition, CurrentDPI );
                LazySingletonBehavior<UIManager>.Instance.DeployMessage( msg );
            }

            if( DragDetected )
            {
                UIGestureMessage msg = new UIGestureMessage( GestureType.DRAG, dragDelta, fingerZeroDownPosition, fingerZeroCurrentPosition, CurrentDPI );
                LazySingletonBehavior<UIManager>.Instance.DeployMessage( msg );
            }

            if( SingleSwipeDetected )
            {
                // SingleSwipeDetected guarantees that the completed vector is LEFT or RIGHT, so it
                // is a valid index into swipeVectors; the message carries the unit direction.
                UIGestureMessage msg = new UIGestureMessage( GestureType.SWIPE, swipeVectors[ (int)singleSwipeCompletedVector ], fingerZeroDownPosition, fingerZeroCurrentPosition, CurrentDPI );
                LazySingletonBehavior<UIManager>.Instance.DeployMessage( msg );
            }
        }
    }

}
