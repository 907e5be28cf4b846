/*
 * Orbits the camera rig around Target as one tracked finger drags, and flags a tutorial step once
 * the drag goes far enough. Update follows that finger by fingerId, turns its per-frame movement
 * into rotation about the rig's up and right axes, and records where the touch began. FixedUpdate
 * then casts a single ray through the touch point. If the touch started over a collider, raycast
 * stays true and that touch never rotates the camera. Input is ignored while paused, in a menu or
 * help, during a tutorial that disables camera controls, or between StartAnimation and
 * StopAnimation.
 */
using UnityEngine;

public class CameraBehaviour : MonoBehaviour
{
    public Transform Target;
    public float Distance;
    public UnityStandardAssets.ImageEffects.BloomOptimized Bloom;

    public float HorizontalSpeed = 1.0f;
    public float VerticalSpeed = 1.0f;

    /// <summary>
    /// FingerId of the touch driving rotation, or -1 when none.
    /// </summary>
    private int _touchId = -1;
    private Vector3 mousePosition;
    private Vector3 startMousePosition;
    private bool mouseDown = false;
    private bool mousePressed = false;
    private bool raycast = false;
    private Camera cCamera;
    private Transform cTransform;
    private Vector3 previousMousePosition;
    private bool animating = false;
    private bool tutorialCompleteStep = false;


    public void StartAnimation()
    {
        animating = true;
    }

    public void StopAnimation()
    {
        animating = false;
    }

    /// <summary>
    /// Puts the rig back at the origin with identity rotation and clears all touch state;
    /// cTransform must already be set by Awake.
    /// </summary>
    public void Reset()
    {
        animating = false;
        mouseDown = false;
        mousePressed = false;
        raycast = false;
        cTransform.rotation = Quaternion.identity;
        cTransform.position = Vector3.zero;
        Bloom.enabled = false;
        tutorialCompleteStep = false;
    }

    void Awake()
    {
        cCamera = GetComponentInChildren<Camera>();
        cTransform = GetComponent<Transform>();
    }

    void Update()
    {
        if (PauseController.Paused || UIMainMenu.InMenu || UIHelpButton.HelpActive || (Tutorial.Playing && !Tutorial.CameraControlsEnabled))
        {
            return;
        }
        if (animating)
        {
            return;
        }

        // _touchId holds the tracked finger's fingerId; indices shift when another finger lifts.
        int touchIndex = -1;
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (_touchId == Input.GetTouch(i).fingerId)
            {
                // When the tracked finger lifts, any pending tutorial step is completed. The break
                // also stops a touch that begins later in this frame from being adopted until the
                // next frame.
                if (Input.GetTouch(i).phase == TouchPhase.Ended || Input.GetTouch(i).phase == TouchPhase.Canceled)
                {
                    _touchId = -1;
                    if (tutorialCompleteStep)
                    {
                        Tutorial.CurrentTutorial.CompleteStep();
                        tutorialCompleteStep = false;
                    }
                    break;
                }
                touchIndex = i;
            }

            // A new touch is adopted only when no finger is being tracked, so a second finger
            // cannot take over an ongoing drag.
            if (Input.GetTouch(i).phase == TouchPhase.Began && _touchId == -1)
            {
                _touchId = Input.GetTouch(i).fingerId;
                touchIndex = i;
                mouseDown = true;
                startMousePosition = Input.GetTouch(i).position;
            }
        }

        if (touchIndex > -1)
        {
            var touch = Input.GetTouch(touchIndex);
            // The Began phase does not count as pressed, so nothing rotates on the first frame of
            // a touch.
            mousePressed = (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved);
            mousePosition = touch.position;
        }
        else
        {
            mousePressed = false;
        }

        // Sets z to the camera-to-target depth, so ScreenToWorldPoint in FixedUpdate lands at the
        // target's depth.
        mousePosition.z = Mathf.Abs(Target.position.z - cCamera.transform.position.z);
        // mouseDown stays true until FixedUpdate has raycast, so rotation waits at least for that
        // physics step.
        if (mousePressed && !mouseDown && !raycast)
        {
            // Scales pixel movement to a 1280-pixel-tall screen, so on a 640-pixel screen a
            // 10-pixel drag counts as 20.
            Vector2 mousePositionDelta = (mousePosition - previousMousePosition) * (1280.0f / Screen.height);
            cTransform.RotateAround(Target.position, cTransform.up, mousePositionDelta.x * HorizontalSpeed);
            cTransform.RotateAround(Target.position, cTransform.right, -mousePositionDelta.y * VerticalSpeed);

            if (Tutorial.Playing && Tutorial.CameraControlsEnabled)
            {
                // The scaled distance from the touch start must exceed about 122.5, the square
                // root of 15000; the step itself completes only when the finger lifts.
                if (((mousePosition - startMousePosition) * (1280.0f / Screen.height)).sqrMagnitude > 15000.0f)
                {
                    tutorialCompleteStep = true;
                }
            }
        }

        previousMousePosition = mousePosition;
    }

    void FixedUpdate()
    {
        if (!animating && mouseDown)
        {
            // raycast is recomputed only when a touch begins, so its result holds for the whole
            // touch.
            raycast = Physics.Raycast(cCamera.transform.position, cCamera.ScreenToWorldPoint(mousePosition) - cCamera.transform.position);
            mouseDown = false;
        }
    }

    public void OnPause()
    {
        // Drops the tracked touch so a stale one is not read after resuming.
        _touchId = -1;
    }
}
