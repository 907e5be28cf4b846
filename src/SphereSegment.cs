using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One segment of a sphere. Its pivot is the sphere's centre, so its rotation alone places it.
/// The IDs and drag directions belong to the place it sits in now: Sphere hands them on when a
/// turn moves segments.
/// </summary>
public class SphereSegment : MonoBehaviour {

    /// <summary>
    /// JsonUtility can't hold a list of lists, so each ID's directions sit in a wrapper.
    /// </summary>
    [Serializable]
    public class ListWrapper {
        public List<Vector3> Vectors = new List<Vector3>();
    }

    private List<int> ids = new List<int>();
    private List<ListWrapper> vectors = new List<ListWrapper>();
    private SphereCollider sphereCollider;

    public Quaternion SavedLocalRotation { get; private set; }
    public Quaternion SavedRotation { get; private set; }

    /// <summary>
    /// World centre of the segment: its collider's centre as it is turned now.
    /// </summary>
    public Vector3 Center {
        get {
            if (sphereCollider == null)
                sphereCollider = GetComponent<SphereCollider>();
            return transform.TransformPoint(sphereCollider.center);
        }
    }

    public Quaternion LocalRotation {
        get { return transform.localRotation; }
        set { transform.localRotation = value; }
    }

    public Quaternion Rotation {
        get { return transform.rotation; }
    }

    public List<int> GetIDs() {
        return new List<int>(ids);
    }

    public void SetIDs(List<int> ids) {
        this.ids = new List<int>(ids);
    }

    public List<ListWrapper> GetVectors() {
        return copy(vectors);
    }

    public void SetVectors(List<ListWrapper> vectors) {
        this.vectors = copy(vectors);
    }

    private static List<ListWrapper> copy(List<ListWrapper> vectors) {
        return vectors.ConvertAll(w => new ListWrapper { Vectors = new List<Vector3>(w.Vectors) });
    }

    public bool ContainsID(int id) {
        return ids.Contains(id);
    }

    /// <summary>
    /// The drag directions, in sphere space, that turn the group with this ID.
    /// </summary>
    public List<Vector3> GetDirections(int id) {
        return vectors[ids.IndexOf(id)].Vectors;
    }

    public void SaveRotation() {
        SavedLocalRotation = LocalRotation;
        SavedRotation = Rotation;
    }
}
