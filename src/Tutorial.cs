using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leads the player through its steps; each lets the player use either the camera or one given
/// turn of the sphere. The static state is what Sphere and CameraBehaviour read.
/// </summary>
public class Tutorial : MonoBehaviour {

    [Serializable]
    public class Step {
        public bool Camera;
        public int GroupID;
        public bool PositiveRotation;
        public float TargetAngle;
        public List<SphereSegment> UnlockedSegments = new List<SphereSegment>();
        public GameObject Hint;
    }

    public static Tutorial CurrentTutorial;
    public static bool Playing;
    public static bool CameraControlsEnabled;
    public static bool SphereControlsEnabled;
    public static int GroupID;
    public static bool PositiveRotation;
    public static float TargetAngle;
    public static List<SphereSegment> UnlockedSegments = new List<SphereSegment>();

    public Sphere Sphere;
    public List<Step> Steps = new List<Step>();

    private int step;

    public void Play() {
        CurrentTutorial = this;
        Playing = true;
        step = 0;
        startStep();
    }

    public void CompleteStep() {
        if (Steps[step].Hint != null)
            Steps[step].Hint.SetActive(false);
        step++;
        if (step < Steps.Count)
            startStep();
        else
            Stop();
    }

    public void Stop() {
        foreach (Step s in Steps) {
            if (s.Hint != null)
                s.Hint.SetActive(false);
        }
        CurrentTutorial = null;
        Playing = false;
        CameraControlsEnabled = false;
        SphereControlsEnabled = false;
        UnlockedSegments = new List<SphereSegment>();
    }

    private void startStep() {
        Step s = Steps[step];
        CameraControlsEnabled = s.Camera;
        SphereControlsEnabled = !s.Camera;
        GroupID = s.GroupID;
        PositiveRotation = s.PositiveRotation;
        TargetAngle = s.TargetAngle;
        UnlockedSegments = s.UnlockedSegments;
        if (s.Hint != null)
            s.Hint.SetActive(true);
    }

    /// <summary>
    /// A sphere step is complete once its group has snapped onto the target angle.
    /// </summary>
    private void Update() {
        if (CurrentTutorial != this || !SphereControlsEnabled || Sphere.Snapping)
            return;
        if (Sphere.SegmentGroups.Find(g => g.ID == GroupID).Angle == TargetAngle)
            CompleteStep();
    }
}
