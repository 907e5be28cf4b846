/*
 * Plain serializable records of a sphere for JSON: each segment's name, local rotation, IDs, drag
 * directions and group IDs, each group's ID and angle, and the game's rotation count and elapsed
 * time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sphere as Sphere.Save writes it and SaveLoadController keeps it, in JSON.
/// </summary>
[Serializable]
public class SphereState {
    /// <summary>
    /// The lists start empty rather than null, so a freshly made state serializes with empty lists.
    /// </summary>
    public List<SphereSegmentState> SegmentStates = new List<SphereSegmentState>();
    public List<SegmentGroupState> GroupStates = new List<SegmentGroupState>();
    public int Rotations;
    public float TimeElapsed;
}

[Serializable]
public class SphereSegmentState {
    public string SegmentName;
    public Quaternion LocalRotation;
    public List<int> IDs = new List<int>();
    public List<SphereSegment.ListWrapper> Vectors = new List<SphereSegment.ListWrapper>();
    public List<int> GroupIDs = new List<int>();
}

[Serializable]
public class SegmentGroupState {
    public int ID;
    public float Angle;
}
