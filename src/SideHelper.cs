using UnityEngine;

/// <summary>
/// Placed on one side of its sphere: passed when every segment on that side shows one colour.
/// </summary>
public class SideHelper : MonoBehaviour {

    /// <summary>
    /// Segments on the border of a side sit at 90 degrees; the margin keeps rounding from counting
    /// them in.
    /// </summary>
    private const float SideAngle = 89f;

    private Sphere sphere;

    public bool IsPassed() {
        if (sphere == null)
            sphere = GetComponentInParent<Sphere>(true);
        Vector3 centre = sphere.transform.position;
        Vector3 side = transform.position - centre;
        bool first = true;
        Color color = Color.black;
        foreach (SphereSegment segment in sphere.segments) {
            if (Vector3.Angle(segment.Center - centre, side) >= SideAngle)
                continue;
            Color c = segment.GetComponent<MeshRenderer>().material.color;
            if (!first && c != color)
                return false;
            color = c;
            first = false;
        }
        return true;
    }
}
