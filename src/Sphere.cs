/*
 * Runs a rotating-segment sphere puzzle: a finger drag picks one segment and then one of its
 * groups, turns that group's Angle, and on release snaps it to a quarter turn. The touch tracking
 * in Update works with the raycast in FixedUpdate, which the drag waits for, and state is shared
 * through selectedSegment, selectedGroup, snapping and reverting. After each finished turn,
 * segment IDs, vectors and group memberships are moved onto whichever segment now sits at each old
 * position. A stack of RevertState entries lets turns be undone, RotateRandomGroup scrambles with
 * timed turns, and Save/Load/Reset rebuild the whole layout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Sphere : MonoBehaviour {

    /// <summary>
    /// Upper bound for TimeElapsed; Update clamps the counter to it every frame.
    /// </summary>
    private const float MaximumTimeElapsed = 599940f;
    /// <summary>
    /// Rotations stops counting once it reaches this value.
    /// </summary>
    private const int MaximumRotations = 9999;
    /// <summary>
    /// Size of the sliding window of recent touch positions; the controls-switch test in Update
    /// only runs once the window is full.
    /// </summary>
    private const int MaximumMousePositions = 30;

    /// <summary>
    /// Distance from the press point, in units scaled to a 1280-pixel-high screen, after which the
    /// drag can no longer switch to circular controls.
    /// </summary>
    private const float ControlsSelectionDistance = 500f;

    /// <summary>
    /// A segment can belong to several groups, and the members of each group are rewritten after
    /// every finished turn, revert, Load and Reset.
    /// </summary>
    public List<SphereSegmentGroup> SegmentGroups;

    /// <summary>
    /// Degrees of group angle per scaled unit of drag while the directions chosen at group
    /// selection are in use; CircularDragAndDropSpeed applies once Update switches to recomputed
    /// directions.
    /// </summary>
    public float DragAndDropSpeed = 0.33f;
    public float CircularDragAndDropSpeed = 0.33f;
    /// <summary>
    /// Degrees per second used when easing a group to its snap target or back to its reverted
    /// angle.
    /// </summary>
    public float SnapSpeed = 180f,
        RevertSpeed = 360f;

    /// <summary>
    /// Accumulated scaled drag needed before a group is picked for the selected segment.
    /// </summary>
    public float MinimumDetectedMovement = 1f;
    /// <summary>
    /// Seconds from press to release within which a release counts as a swipe and snaps on to the
    /// next quarter turn.
    /// </summary>
    public float MaximumSwipeDuration = .4f;

    internal float TimeElapsed;
    internal int Rotations;
    internal int Cancels;

    /// <summary>
    /// Upper bound for the number of quarter turns in one random turn, so each random turn covers 1
    /// to this many quarter turns.
    /// </summary>
    public int MaximumRandomRotationSteps = 3;
    public float RandomRotationDuration = .1f;

    public string TutorialState;

    /// <summary>
    /// Degrees of accumulated rotation between two rotation sounds; see TryPlayRotation.
    /// </summary>
    public float RotationAudioAngle = 22.5f;
    float rotationAudioAngle = 0;

    /// <summary>
    /// While set, Update stops the timer and all input handling, and FixedUpdate skips raycasts; a
    /// random turn already under way still finishes.
    /// </summary>
    internal bool Animating = false;

    internal bool CanRevert { get { return revertStates.Count > 0 && !Animating; } }
    internal bool Snapping { get { return snapping; } }

    bool snapping = false;
    float snapTarget;
    float tutorialSnapDirection;
    bool reverting = false;
    /// <summary>
    /// Stack of finished turns; Revert undoes the last entry and Update pops it once the group is
    /// back at its old angle.
    /// </summary>
    List<RevertState> revertStates = new List<RevertState>();

    /// <summary>
    /// segments is cached in Awake; states holds the snapshot of the group being turned, taken
    /// before the turn; startStates holds the Awake snapshot that Reset restores.
    /// </summary>
    internal SphereSegment[] segments;
    List<SegmentState> states;
    List<SegmentState> startStates;

    SphereSegmentGroup selectedGroup;
    SphereSegment selectedSegment;

    /// <summary>
    /// Screen-space drag directions for the selected group; the original pair is fixed when the
    /// group is picked, while the current pair is recomputed from the segment's rotation in
    /// circular mode.
    /// </summary>
    Vector2 positiveDirection, originalPositiveDirection;
    Vector2 negativeDirection, originalNegativeDirection;
    /// <summary>
    /// True while the drag is projected onto the original directions; set on each new touch and
    /// cleared for the rest of the drag once Update detects a drag across them.
    /// </summary>
    bool useOriginalDirection = false;

    Vector3 mousePosition;

    float startAngle;

    bool secondFinger = false;
    Vector2 secondFingerPosition;
    bool secondSegmentConfirmed = false;

    bool canChangeControls = false;

    SphereSegment secondSelectedSegment;

    float mousePressedTime;
    Vector2 mousePressedPosition;
    /// <summary>
    /// mouseDown is set on the frame a touch begins and cleared by FixedUpdate after its raycast;
    /// raycast records whether that raycast picked a segment.
    /// </summary>
    bool mouseDown = false,
        mousePressed = false,
        mouseUp = false,
        raycast = false;

    /// <summary>
    /// fingerId of the one tracked touch, or -1 when no finger is tracked.
    /// </summary>
    int _touchId = -1;

    Vector3 previousMousePosition = Vector3.zero;
    Vector2 mouseMovement = Vector2.zero;
    List<Vector3> mousePositionList = new List<Vector3>();

    Transform cTransform;

    /// <summary>
    /// Snapshots every child segment's center, IDs, vectors and groups as the start layout for
    /// Reset; SegmentGroups must already be filled here, and Load and Reset return early until this
    /// has run.
    /// </summary>
    void Awake()
    {
        cTransform = GetComponent<Transform>();
        _sideHelpers = GetComponentsInChildren<SideHelper>();
        segments = GetComponentsInChildren<SphereSegment>();
        startStates = segments.Select(s => new SegmentState { Segment = s, Center = s.Center, IDs = s.GetIDs(), Vectors = s.GetVectors(), Groups = SegmentGroups.FindAll(sg => sg.Segments.Contains(s)) }).ToList();
    }

    /// <summary>
    /// Clears the won state each time the component is enabled, so SimulateWin does not persist
    /// across a disable and enable.
    /// </summary>
    void OnEnable() {
        _isAssembled = false;
    }

    public void StartAnimation() {
        Animating = true;
    }

    public void StopAnimation() {
        Animating = false;
    }

    /// <summary>
    /// Queries the children each call, unlike the segments array cached in Awake.
    /// </summary>
    public SphereSegment[] getSegments() {
        return GetComponentsInChildren<SphereSegment>();
    }

    /// <summary>
    /// Builds a serializable snapshot; for segments in the group being dragged or reverted it
    /// stores the rotation and angle saved when that motion began, so a save made mid-motion
    /// records the last settled layout rather than a partial turn.
    /// </summary>
    public SphereState Save() {
        return new SphereState {
            SegmentStates =
                segments.Select(s => new SphereSegmentState
                {
                    SegmentName = s.name,
                    LocalRotation = (selectedGroup == null || !selectedGroup.Segments.Contains(s)) && (!reverting || !revertStates.Last().RevertGroup.Segments.Contains(s)) ? s.LocalRotation : s.SavedLocalRotation,
                    IDs = s.GetIDs(),
                    Vectors = s.GetVectors(),
                    GroupIDs = SegmentGroups.FindAll(sg => sg.Segments.Contains(s)).ConvertAll(sg => sg.ID)
                }).ToList(),
            GroupStates =
                SegmentGroups.Select(g => new SegmentGroupState
                {
                    ID = g.ID,
                    Angle = selectedGroup != g && (!reverting || revertStates.Last().RevertGroup != g) ? g.Angle : g.SavedAngle
                }).ToList(),
            Rotations = Rotations,
            TimeElapsed = TimeElapsed
        };
    }

    /// <summary>
    /// Stops any motion and clears input state, then restores group angles, memberships, IDs,
    /// vectors and rotations matched by segment name and group ID; revert history is cleared, so
    /// loaded turns cannot be undone.
    /// </summary>
    public void Load(SphereState sphereState) {
        if(segments == null)
            return;
        Animating = false;
        snapping = false;
        snapTarget = 0;
        reverting = false;
        revertStates.Clear();
        selectedGroup = null;
        selectedSegment = null;
        mouseDown = false;
        mousePressed = false;
        mouseUp = false;
        raycast = false;
        secondFinger = false;
        secondSelectedSegment = null;
        secondSegmentConfirmed = false;
        mousePositionList.Clear();
        Rotations = sphereState.Rotations;
        Cancels = 0;
        TimeElapsed = sphereState.TimeElapsed;
        randomRotatingGroup = null;
        foreach (SphereSegmentGroup g in SegmentGroups)
        {
            var gs = sphereState.GroupStates.Find(gs2 => gs2.ID == g.ID);
            g.Angle = gs.Angle;
        }
        foreach (var s in segments)
        {
            var ss = sphereState.SegmentStates.Find(st => st.SegmentName == s.name);
            // Membership is first removed from every group and then rebuilt from the saved IDs, so
            // no stale group keeps the segment.
            foreach (SphereSegmentGroup g in SegmentGroups.Where(g => g.Segments.Contains(s)))
                g.Segments.Remove(s);
            foreach (int gid in ss.GroupIDs)
                SegmentGroups.Find(g => g.ID == gid).Segments.Add(s);
            s.SetIDs(ss.IDs);
            s.SetVectors(ss.Vectors);
            s.LocalRotation = ss.LocalRotation;
        }
    }

    /// <summary>
    /// Returns the puzzle to the Awake layout with zero group angles and identity rotations; unlike
    /// Load it also clears the won flag and the sound accumulator, and zeroes the counters.
    /// </summary>
    public void Reset() {
        if (segments == null)
            return;

        if (SphereInnerColorController.Instance != null)
        {
            SphereInnerColorController.Instance.Reset();
        }

        _isAssembled = false;
        Animating = false;
        snapping = false;
        snapTarget = 0;
        reverting = false;
        revertStates.Clear();
        rotationAudioAngle = 0;
        selectedGroup = null;
        selectedSegment = null;
        mouseDown = false;
        mousePressed = false;
        mouseUp = false;
        raycast = false;
        secondFinger = false;
        secondSelectedSegment = null;
        secondSegmentConfirmed = false;
        Rotations = 0;
        Cancels = 0;
        TimeElapsed = 0;
        randomRotatingGroup = null;
        
        mousePositionList.Clear();
        foreach (SphereSegmentGroup g in SegmentGroups)
            g.Angle = 0;

        foreach (var s in segments)
        {
            var ss = startStates.Find(st => st.Segment == s);
            foreach (SphereSegmentGroup g in SegmentGroups.Where(g => g.Segments.Contains(s)))
                g.Segments.Remove(s);
            foreach (SphereSegmentGroup g in ss.Groups)
                g.Segments.Add(s);
            s.SetIDs(ss.IDs);
            s.SetVectors(ss.Vectors);
            s.LocalRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Starts one timed scramble turn, which Update then animates. A turn already in progress is
    /// finished at once first. Groups are tried in shuffled order, skipping the previous axis and
    /// any axis already used twice in the last five turns. Example: currentRotation 7 gives a
    /// window from 2, so lastX of {3, 6} makes X skipped.
    /// </summary>
    public void RotateRandomGroup() {
        if (randomRotatingGroup != null) {
            randomRotatingGroup.Angle = targetRandomGroupAngle;
            UpdateSegmentGroups(randomRotatingGroup);
            rotationAudioAngle = 0;
        }
        int numberOfRotationsToCheck = Mathf.Max(0, currentRotation - 5);
        randomRotatingGroup = null;
        // Ordering by random keys shuffles the groups.
        List<SphereSegmentGroup> shuffledGroups = SegmentGroups.OrderBy(g => Random.Range(-100, 100)).ToList();
        foreach (SphereSegmentGroup group in shuffledGroups) {
            if (randomRotatingGroup != null)
                break;
            if (previousRotationAxis == group.RotationAxis)
                continue;
            switch (SphereSegmentGroup.Vector3ToAxis(group.RotationAxis)) {
                case SphereSegmentGroup.Axis.X:
                    if (lastXRotations[0] >= numberOfRotationsToCheck && lastXRotations[0] < currentRotation 
                        && lastXRotations[1] >= numberOfRotationsToCheck && lastXRotations[1] < currentRotation) 
                        continue;
                    // Overwrites the older of the two slots for this axis, keeping the two most
                    // recent turn numbers.
                    lastXRotations[lastXRotations[0] > lastXRotations[1] ? 1 : 0] = currentRotation;
                    this.randomRotatingGroup = group;
                    break;
                case SphereSegmentGroup.Axis.Y:
                    if (lastYRotations[0] >= numberOfRotationsToCheck && lastYRotations[0] < currentRotation 
                        && lastYRotations[1] >= numberOfRotationsToCheck && lastYRotations[1] < currentRotation)
                        continue;
                    lastYRotations[lastYRotations[0] > lastYRotations[1] ? 1 : 0] = currentRotation;
                    this.randomRotatingGroup = group;
                    break;
                case SphereSegmentGroup.Axis.Z:
                    if (lastZRotations[0] >= numberOfRotationsToCheck && lastZRotations[0] < currentRotation 
                        && lastZRotations[1] >= numberOfRotationsToCheck && lastZRotations[1] < currentRotation)
                        continue;
                    lastZRotations[lastZRotations[0] > lastZRotations[1] ? 1 : 0] = currentRotation;
                    this.randomRotatingGroup = group;
                    break;
            }
        }
        // If every group was filtered out, the first shuffled group is used, even if it repeats
        // the previous axis.
        if (randomRotatingGroup == null)
            randomRotatingGroup = shuffledGroups.First();

        previousRotationAxis = randomRotatingGroup.RotationAxis;
        startRandomGroupAngle = randomRotatingGroup.Angle;
        // Random.Range with ints excludes the upper bound, giving 1..MaximumRandomRotationSteps
        // quarter turns and a sign of -1 or 1; example: 2 and -1 give a target 180 degrees below
        // the start angle.
        targetRandomGroupAngle = startRandomGroupAngle + (Random.Range(1, MaximumRandomRotationSteps + 1) * (Random.Range(0, 2) * 2 - 1) * 90);
        // Snapshot taken before the turn so UpdateSegmentGroups can remap the segments by position
        // when it ends.
        states = randomRotatingGroup.Segments.Select(s => new SegmentState { Segment = s, Center = s.Center, IDs = s.GetIDs(), Vectors = s.GetVectors(), Groups = SegmentGroups.FindAll(sg => sg.Segments.Contains(s)) }).ToList();
        randomRotationStartTime = Time.time;
        randomRotationT = 0;
        currentRotation++;
    }
    /// <summary>
    /// Bookkeeping for scramble turns: the last axis used, the two most recent turn numbers per
    /// axis, and the timing of the active random turn.
    /// </summary>
    Vector3 previousRotationAxis;
    int[] lastXRotations = new int[] { -1, -1 };
    int[] lastYRotations = new int[] { -1, -1 };
    int[] lastZRotations = new int[] { -1, -1 };
    int currentRotation = 0;
    SphereSegmentGroup randomRotatingGroup;
    float startRandomGroupAngle;
    float targetRandomGroupAngle;
    float randomRotationStartTime;
    float randomRotationT;

    private bool _isAssembled = false;
    private SideHelper[] _sideHelpers;

    /// <summary>
    /// For the FourColors and TwoColors types the sphere is solved when every SideHelper passes;
    /// otherwise when each segment's local rotation lies within 5 degrees of the first segment's.
    /// </summary>
    public bool SphereAssembled() {
        if(segments == null || SphereSwitcher.Instance == null)
            return false;
        switch (SphereSwitcher.Instance.CurrentSphereType)
        {
            case SphereSwitcher.SphereType.FourColors:
            case SphereSwitcher.SphereType.TwoColors:
                {
                    if (_sideHelpers == null || _sideHelpers.Length == 0)
                        return false;
                    bool result = true;
                    foreach (var helper in _sideHelpers)
                    {
                        if (!helper.IsPassed())
                        {
                            result = false;
                            break;
                        }
                    }
                    return result;
                }
            default:
                {
                    Quaternion rotation = segments.First().LocalRotation;
                    return segments.All(s => Quaternion.Angle(s.LocalRotation, rotation) < 5);
                }
                
        }
    }

    /// <summary>
    /// Outside SimulateWin, this only reports a win when nothing is selected, no revert is running,
    /// and at least one player turn has been counted.
    /// </summary>
    public bool SphereGotAssembled() {
        return _isAssembled || (selectedSegment == null && !reverting && SphereAssembled() && Rotations > 0);
    }

    public void SimulateWin()
    {
        _isAssembled = true;
    }

    /// <summary>
    /// Starts undoing the last turn, and only when idle; saving the angle and rotations first lets
    /// Save report the pre-revert layout while the revert is animating.
    /// </summary>
    public void Revert() {
        if(!CanRevert || reverting || selectedGroup != null)
            return;
        reverting = true;
        revertStates.Last().RevertGroup.SaveAngle();
        revertStates.Last().RevertGroup.Segments.ForEach(s => s.SaveRotation());
        Cancels++;
    }

    void Update() {
        // Pressing K logs the current saved state as JSON.
        if(Input.GetKeyDown(KeyCode.K))
            Debug.Log(JsonUtility.ToJson(Save()));

        // During a tutorial step with sphere controls off, Update only proceeds so that a running
        // revert can finish.
        if(PauseController.Paused || UIMainMenu.InMenu || UIHelpButton.HelpActive || (Tutorial.Playing && !Tutorial.SphereControlsEnabled && !reverting))
            return;

        // A random turn blocks all other input until it ends; the Lerp parameter clamps at 1, and
        // the elapsed-time check places the group exactly on target and remaps its segments.
        if(randomRotatingGroup != null) {
            randomRotationT += Time.deltaTime / RandomRotationDuration;
            float currentAngle = randomRotatingGroup.Angle;
            randomRotatingGroup.Angle = Mathf.Lerp(startRandomGroupAngle, targetRandomGroupAngle, randomRotationT);
            TryPlayRotation(randomRotatingGroup.Angle - currentAngle);
            if(Time.time - randomRotationStartTime >= RandomRotationDuration) {
                randomRotatingGroup.Angle = targetRandomGroupAngle;
                UpdateSegmentGroups(randomRotatingGroup);
                randomRotatingGroup = null;
                rotationAudioAngle = 0;
            }
            return;
        }

        if(Animating)
            return;

        TimeElapsed += Time.deltaTime;
        if(TimeElapsed > MaximumTimeElapsed)
            TimeElapsed = MaximumTimeElapsed;

        #region Mouse/Touch Input
        // Only one finger is tracked. _touchId holds its fingerId, as indices shift when another
        // finger lifts.
        int touchIndex = -1;
        // A touch that ends or is canceled releases tracking and breaks; a new touch is taken only
        // while nothing is tracked, and it resets the drag accumulators and re-enables the
        // controls switch.
        for(int i = 0; i < Input.touchCount; ++i) {
            if(_touchId == Input.GetTouch(i).fingerId) {
                if(Input.GetTouch(i).phase == TouchPhase.Ended || Input.GetTouch(i).phase == TouchPhase.Canceled) {
                    _touchId = -1;
                    mouseUp = true;
                    break;
                }
                touchIndex = i;
            } else if(Input.GetTouch(i).phase == TouchPhase.Began && _touchId == -1) {
                _touchId = Input.GetTouch(i).fingerId;
                touchIndex = i;
                mouseUp = false;
                mouseDown = true;
                mousePressedTime = Time.time;
                mousePressedPosition = Input.GetTouch(i).position;
                mouseMovement = Vector2.zero;
                mousePositionList.Clear();
                useOriginalDirection = true;
                canChangeControls = true;
            }
        }

        if(touchIndex > -1) {
            var touch = Input.GetTouch(touchIndex);
            // The Began frame does not count as pressed, so dragging starts no earlier than the
            // next frame.
            mousePressed = touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved;
            mouseUp = touch.phase == TouchPhase.Ended;
            mousePosition = touch.position;
        } else {
            mousePressed = false;
            mouseUp = true;
        }
        // The depth for ScreenToWorldPoint is the z distance from camera to sphere, so the ray in
        // FixedUpdate points through the touch.
        mousePosition.z = Mathf.Abs(cTransform.position.z - Camera.main.transform.position.z);
        #endregion

        // raycast and selectedSegment are set by FixedUpdate, which also clears mouseDown, so a
        // drag only moves anything after a physics step has picked a segment.
        if(mousePressed && !mouseDown && raycast && !snapping && !reverting && selectedSegment != null) {
            // Pixel movement is scaled to a 1280-pixel-high screen; example: 10 pixels on a
            // 640-pixel-high screen becomes 20 units.
            Vector2 movement = (mousePosition - previousMousePosition) * (1280f / Screen.height);
            mousePositionList.Add(mousePosition);
            if(mousePositionList.Count > MaximumMousePositions)
                mousePositionList.RemoveAt(0);

            mouseMovement += movement;

            Vector2 direction = mouseMovement.normalized;

            // The group is picked once, from the accumulated direction; in a tutorial step,
            // picking any group other than the allowed one drops the selection and ends this
            // frame.
            if(selectedGroup == null && mouseMovement.magnitude >= MinimumDetectedMovement) {
                selectedGroup = SelectGroupForMovement(direction);
                if(Tutorial.Playing && Tutorial.SphereControlsEnabled && selectedGroup.ID != Tutorial.GroupID)
                {
                    selectedGroup = null;
                    selectedSegment = null;
                    return;
                }
                // The segment snapshot and the saved rotations and angle are taken before any
                // movement; UpdateSegmentGroups, RevertState, Save and UpdatePositiveDirection all
                // rely on them.
                states = selectedGroup.Segments.Select(s => new SegmentState { Segment = s, Center = s.Center, IDs = s.GetIDs(), Vectors = s.GetVectors(), Groups = SegmentGroups.FindAll(g => g.Segments.Contains(s)) }).ToList();
                startAngle = selectedGroup.Angle;
                foreach(SphereSegment s in selectedGroup.Segments)
                    s.SaveRotation();
                selectedGroup.SaveAngle();
            }

            if(selectedGroup != null) {
                // Over the last 30 positions, a net path 45 to 135 degrees away from both original
                // directions switches to circular controls for the rest of the drag; travelling
                // past ControlsSelectionDistance first locks the original mode instead.
                if(canChangeControls && useOriginalDirection && mousePositionList.Count == MaximumMousePositions) {
                    Vector2 changeControlsDirection = mousePosition - mousePositionList.First();
                    if(changeControlsDirection.sqrMagnitude > 0) {
                        float angularDifference = Mathf.Min(Vector3.Angle(changeControlsDirection, originalPositiveDirection), Vector3.Angle(changeControlsDirection, originalNegativeDirection));
                        if(angularDifference > 45 && angularDifference < 135) {
                            useOriginalDirection = false;
                            canChangeControls = false;
                        }
                    }

                    if(Vector2.Distance(mousePosition, mousePressedPosition) * (1280f / Screen.height) > ControlsSelectionDistance) {
                        canChangeControls = false;
                    }
                }

                // Only the component of this frame's movement along the nearer of the two
                // directions turns the group; example: movement (10, 0) against positive (1, 0)
                // adds 10 times the speed, 3.3 degrees at 0.33.
                if(!useOriginalDirection)
                    UpdatePositiveDirection(movement);
                float positiveAngularDifference = Vector2.Angle(movement, useOriginalDirection ? originalPositiveDirection : positiveDirection);
                float negativeAngularDifference = Vector2.Angle(movement, useOriginalDirection ? originalNegativeDirection : negativeDirection);
                bool positive = positiveAngularDifference <= negativeAngularDifference;
                Vector2 directedMovement = Vector3.Project(movement, useOriginalDirection ? positive ? originalPositiveDirection : originalNegativeDirection : positive ? positiveDirection : negativeDirection);
                MoveSelectedGroup(directedMovement.magnitude * (positive ? 1 : -1) * (useOriginalDirection ? DragAndDropSpeed : CircularDragAndDropSpeed));
            }
        }

        // Snap itself ignores calls while nothing is selected or a snap or revert is running, so
        // this runs harmlessly on every frame without a finger.
        if(mouseUp)
            Snap();

        // The difference is wrapped by one full turn when it is more than 90 degrees away;
        // example: target 270 from angle 0 gives -90, so the group turns the short way.
        if(snapping) {
            float difference = snapTarget - selectedGroup.Angle;
            if(difference > 90)
                difference -= 360;
            else if(difference < -90)
                difference = 360 + difference;
            float movement = SnapSpeed * Time.deltaTime;
            if(Mathf.Abs(difference) <= movement) {
                selectedGroup.Angle = snapTarget;
                // A snap that ends where the drag began records no turn and no revert entry and
                // only plays the cancel sound.
                if(startAngle != snapTarget) {
                    if(Rotations < MaximumRotations)
                        Rotations++;
                    revertStates.Add(new RevertState { RevertAngle = startAngle, RevertGroup = selectedGroup, RevertStates = states });
                    UpdateSegmentGroups(selectedGroup);
                } else {
                    GameSounds.IPlayRotationCanceled();
                }
                selectedSegment = null;
                selectedGroup = null;
                secondSelectedSegment = null;
                secondSegmentConfirmed = false;
                snapping = false;
                rotationAudioAngle = 0;
            } else {
                // In a tutorial the snap direction was fixed by Snap, so it ignores the wrapped
                // difference.
                if (Tutorial.Playing && Tutorial.SphereControlsEnabled)
                {
                    movement = tutorialSnapDirection * movement;
                }
                else
                {
                    movement = Mathf.Sign(difference) * movement;    
                }                
                selectedGroup.Angle += movement;
                TryPlayRotation(movement);
            }
        }

        // Eases the last turned group back toward its recorded angle with the same wrapping as
        // snapping.
        if(reverting) {
            RevertState revertState = revertStates.Last();
            float difference = revertState.RevertAngle - revertState.RevertGroup.Angle;
            if(difference > 90)
                difference -= 360;
            else if(difference < -90)
                difference = 360 + difference;
            float movement = RevertSpeed * Time.deltaTime;
            if(Mathf.Abs(difference) <= movement) {
                revertState.RevertGroup.Angle = revertState.RevertAngle;
                // RevertSegmentGroups reads revertStates.Last(), so the entry must still be on the
                // stack here and is removed only afterwards.
                RevertSegmentGroups(revertState.RevertGroup);
                revertStates.Remove(revertState);
                reverting = false;
            } else {
                movement = Mathf.Sign(difference) * movement;
                revertState.RevertGroup.Angle += movement;
            }
        }

        // Stored last so that the next frame's movement is measured from this frame's touch.
        previousMousePosition = mousePosition;
    }

    /// <summary>
    /// Adds the absolute rotation and plays one sound when the total reaches RotationAudioAngle,
    /// then discards any excess; example: three 8-degree steps make 24, giving one sound at the
    /// default 22.5.
    /// </summary>
    void TryPlayRotation(float dAngle) {
        rotationAudioAngle += Mathf.Abs(dAngle);
        if(rotationAudioAngle >= RotationAudioAngle) {
            GameSounds.IPlayRotation();
            rotationAudioAngle = 0;
        }
    }

    /// <summary>
    /// Forgets the tracked finger and settles a group being dragged onto a quarter turn.
    /// </summary>
    public void OnPause() {
        _touchId = -1;
        Snap();
    }

    /// <summary>
    /// Picks snapTarget for the released group and sets snapping. In a tutorial the turn must pass
    /// 45 degrees, or be a quick swipe, in the required direction to reach Tutorial.TargetAngle;
    /// anything else returns to the start angle. The step direction flips when the drag overshot by
    /// more than 90 degrees.
    /// </summary>
    void Snap() {
        if (selectedGroup != null && !reverting && !snapping) {
            snapping = true;
            var groupAngle = selectedGroup.Angle;
            if (Tutorial.Playing && Tutorial.SphereControlsEnabled)
            {
                var rotationOk = Tutorial.PositiveRotation;
                bool quickSwipe = Time.time - mousePressedTime <= MaximumSwipeDuration;
                if(   (rotationOk && ( groupAngle - startAngle > 45 || (quickSwipe && groupAngle > startAngle)))
                   || (!rotationOk && ( startAngle - groupAngle> 45 || (quickSwipe && startAngle > groupAngle))))
                {
                    snapTarget = Tutorial.TargetAngle;
                    if (rotationOk)
                    {
                        if(groupAngle - startAngle > 90)
                            tutorialSnapDirection = -1;
                        else
                            tutorialSnapDirection = 1;
                    }
                    else
                    {
                        if (startAngle - groupAngle > 90)
                            tutorialSnapDirection = 1;
                        else
                            tutorialSnapDirection = -1;
                    }
                }
                else
                {
                    snapTarget = startAngle;
                    if (groupAngle > startAngle)
                        tutorialSnapDirection = -1;
                    else
                        tutorialSnapDirection = 1;
                }
            }
            else
            {
                // The C# remainder keeps the sign of the drag; example: 100 degrees leaves 10, so
                // a slow release snaps to +90 and a swipe to +180, while -50 leaves -50 and snaps
                // to -90 because its size reaches 45.
                float distanceFromStart = groupAngle - startAngle;
                float remainder = distanceFromStart % 90;
                if(Time.time - mousePressedTime <= MaximumSwipeDuration || Mathf.Abs(remainder) >= 45)
                    snapTarget = startAngle + (distanceFromStart - remainder + (Mathf.Sign(remainder) * 90));
                else
                    snapTarget = startAngle + (distanceFromStart - remainder);
            }
        }
    }

    /// <summary>
    /// After a turn, each snapshot position is now held by the segment that rotated into it; that
    /// segment, found by center within 0.1, takes over the snapshot's IDs, vectors and groups, so
    /// this data follows positions rather than objects.
    /// </summary>
    void UpdateSegmentGroups(SphereSegmentGroup selectedGroup) {
        float minDist = .1f;
        foreach(SegmentState state in states) {
            SphereSegment segment = selectedGroup.Segments.Find(ns => Vector3.Distance(state.Center, ns.Center) < minDist);
            if(segment != state.Segment) {
                segment.SetIDs(state.IDs);
                segment.SetVectors(state.Vectors);
                foreach (SphereSegmentGroup g in SegmentGroups.Where(g => g.Segments.Contains(segment)))
                    g.Segments.Remove(segment);
                foreach (SphereSegmentGroup g in state.Groups)
                    g.Segments.Add(segment);
            }
        }
        GameSounds.IPlayRotationStopped();
    }

    /// <summary>
    /// Unlike UpdateSegmentGroups, this restores each snapshot onto the same segment object, since
    /// the revert has turned the segments back to their recorded places.
    /// </summary>
    void RevertSegmentGroups(SphereSegmentGroup selectedGroup) {
        foreach (SegmentState state in revertStates.Last().RevertStates)
        {
            state.Segment.SetIDs(state.IDs);
            state.Segment.SetVectors(state.Vectors);
            foreach (SphereSegmentGroup g in SegmentGroups.Where(g => g.Segments.Contains(state.Segment)))
                g.Segments.Remove(state.Segment);
            foreach (SphereSegmentGroup g in state.Groups)
                g.Segments.Add(state.Segment);
        }
    }

    /// <summary>
    /// Called with the signed, speed-scaled drag from Update; it changes only the group angle.
    /// </summary>
    void MoveSelectedGroup(float movement) {
        selectedGroup.Angle += movement;
        TryPlayRotation(movement);
    }

    /// <summary>
    /// Among the groups holding the selected segment whose ID the segment carries, each stored
    /// direction is brought into camera space and paired with its reflection across the plane
    /// normal to center × axis. The group with the direction nearest the drag wins, and both
    /// direction pairs are reset to its directions. Vector2.Angle ignores the z components.
    /// </summary>
    SphereSegmentGroup SelectGroupForMovement(Vector2 direction) {
        SphereSegmentGroup[] groups = SegmentGroups.FindAll(g => g.Segments.Contains(selectedSegment)).ToArray();

        SphereSegmentGroup chosenGroup = null;

        float minAngularDifference = float.MaxValue;

        Vector2 chosenPositiveDirection = Vector2.zero;
        Vector2 chosenNegativeDirection = Vector2.zero;

        foreach (SphereSegmentGroup group in groups) {
            if (selectedSegment.ContainsID(group.ID)) {
                foreach (Vector3 segmentDirection in selectedSegment.GetDirections(group.ID)) {
                    Vector3 positive = Quaternion.Inverse(Camera.main.transform.rotation) * segmentDirection;
                    Vector3 negative = Quaternion.Inverse(Camera.main.transform.rotation) * Vector3.Reflect(segmentDirection, Vector3.Cross(selectedSegment.Center, group.RotationAxis).normalized);
                    float positiveAngularDifference = Vector2.Angle(direction, positive);
                    float negativeAngularDifference = Vector2.Angle(direction, negative);

                    float angularDifference = Mathf.Min(positiveAngularDifference, negativeAngularDifference);

                    if (angularDifference < minAngularDifference) {
                        minAngularDifference = angularDifference;
                        chosenGroup = group;
                        chosenPositiveDirection = positive;
                        chosenNegativeDirection = negative;
                    }
                }					
            }
        }

        originalPositiveDirection = positiveDirection = chosenPositiveDirection;
        originalNegativeDirection = negativeDirection = chosenNegativeDirection;

        return chosenGroup;
    }

    /// <summary>
    /// Same search as SelectGroupForMovement but limited to the selected group, with each stored
    /// direction first turned by the segment's rotation since the drag began, so the directions
    /// follow the moving segment.
    /// </summary>
    void UpdatePositiveDirection(Vector2 direction) {
        float minAngularDifference = float.MaxValue;
        Vector2 chosenPositiveDirection = Vector2.zero;
        Vector2 chosenNegativeDirection = Vector2.zero;
        foreach (Vector3 segmentDirection in selectedSegment.GetDirections(selectedGroup.ID)) {
            Vector3 positive = Quaternion.Inverse(Camera.main.transform.rotation) * selectedSegment.Rotation * Quaternion.Inverse(selectedSegment.SavedRotation) * segmentDirection;
            Vector3 negative = Quaternion.Inverse(Camera.main.transform.rotation) * Vector3.Reflect(selectedSegment.Rotation * Quaternion.Inverse(selectedSegment.SavedRotation) * segmentDirection, Vector3.Cross(selectedSegment.Center, selectedGroup.RotationAxis).normalized);
            float positiveAngularDifference = Vector2.Angle(direction, positive);
            float negativeAngularDifference = Vector2.Angle(direction, negative);
            float angularDifference = Mathf.Min(positiveAngularDifference, negativeAngularDifference);
            if (angularDifference < minAngularDifference) {
                minAngularDifference = angularDifference;
                chosenPositiveDirection = positive;
                chosenNegativeDirection = negative;
            }
        }
        positiveDirection = chosenPositiveDirection;
        negativeDirection = chosenNegativeDirection;
    }

    /// <summary>
    /// Raycasts run in the physics step and stop during snap, revert or animation; the ray length
    /// is twice the camera-to-sphere distance.
    /// </summary>
    void FixedUpdate() {
        if(Animating || snapping || reverting)
            return;

        Vector3 cameraPosition = Camera.main.transform.position;
        float distance = Vector3.Distance(cameraPosition, cTransform.position) * 2;
        
        if(mouseDown) {
            RaycastHit raycastHit;
            raycast = Physics.Raycast(cameraPosition, Camera.main.ScreenToWorldPoint(mousePosition) - cameraPosition, out raycastHit, distance);
            if(raycast) {
                selectedSegment = raycastHit.transform.GetComponent<SphereSegment>() ?? raycastHit.transform.GetComponentInParent<SphereSegment>();
                // In a tutorial, hits on segments outside Tutorial.UnlockedSegments are dropped,
                // so no drag can start.
                if (selectedSegment != null && Tutorial.Playing && Tutorial.SphereControlsEnabled)
                {
                    if (!Tutorial.UnlockedSegments.Contains(selectedSegment))
                    {
                        selectedSegment = null;
                        raycast = false;
                    }
                }
            }
            mouseDown = false;
        } else if(selectedGroup != null && !canChangeControls && !useOriginalDirection) {
            RaycastHit raycastHit;
            if(Physics.Raycast(cameraPosition, Camera.main.ScreenToWorldPoint(mousePosition) - cameraPosition, out raycastHit, distance)) {
                SphereSegment segment = raycastHit.transform.GetComponent<SphereSegment>() ?? raycastHit.transform.GetComponentInParent<SphereSegment>();
                if(segment != null && segment.ContainsID(selectedGroup.ID) && segment != selectedSegment)
                    selectedSegment = segment;
            }
        }
    }

    /// <summary>
    /// Snapshot of one segment's center, IDs, vectors and group memberships, taken before a turn or
    /// at start.
    /// </summary>
    private class SegmentState {
        public SphereSegment Segment;
        public Vector3 Center;
        public List<int> IDs;
        public List<SphereSegment.ListWrapper> Vectors;
        public List<SphereSegmentGroup> Groups;
    }

    /// <summary>
    /// One finished turn: the group, its angle before the turn, and the segment snapshots that
    /// restore it.
    /// </summary>
    private class RevertState {
        public SphereSegmentGroup RevertGroup;
        public float RevertAngle;
        public List<SegmentState> RevertStates;
    }
}
