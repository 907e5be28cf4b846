using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A half of the sphere that turns about RotationAxis (sphere space). Its members change as turns
/// move segments into and out of the half.
/// </summary>
[Serializable]
public class SphereSegmentGroup {

    public enum Axis {
        X,
        Y,
        Z
    }

    public int ID;
    public Vector3 RotationAxis;
    public List<SphereSegment> Segments = new List<SphereSegment>();

    private float angle;

    /// <summary>
    /// Setting the angle turns every member about RotationAxis by the change.
    /// </summary>
    public float Angle {
        get { return angle; }
        set {
            Quaternion turn = Quaternion.AngleAxis(value - angle, RotationAxis);
            foreach (SphereSegment s in Segments)
                s.LocalRotation = turn * s.LocalRotation;
            angle = value;
        }
    }

    public float SavedAngle { get; private set; }

    public void SaveAngle() {
        SavedAngle = angle;
    }

    /// <summary>
    /// The axis of the largest component, whatever its sign.
    /// </summary>
    public static Axis Vector3ToAxis(Vector3 v) {
        float x = Mathf.Abs(v.x), y = Mathf.Abs(v.y), z = Mathf.Abs(v.z);
        if (x >= y && x >= z)
            return Axis.X;
        return y >= z ? Axis.Y : Axis.Z;
    }
}
