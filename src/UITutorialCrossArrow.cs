/*
 * Spins this RectTransform about z at RotationSpeed degrees per second and holds its first child's
 * world rotation at zero.
 */
using UnityEngine;


public class UITutorialCrossArrow : MonoBehaviour {

    public float RotationSpeed = 180f;

    private RectTransform rectTransform;
    private RectTransform childRectTransform;

    private void Awake() {
        rectTransform = GetComponent<RectTransform>();
        childRectTransform = rectTransform.GetChild(0).GetComponent<RectTransform>();
    }

    private void Update() {
        var angles = rectTransform.eulerAngles;
        angles.z += RotationSpeed * Time.deltaTime;
        rectTransform.eulerAngles = angles;

        // Set after the parent turns, so the child stays upright.
        childRectTransform.eulerAngles = Vector3.zero;
    }
}
