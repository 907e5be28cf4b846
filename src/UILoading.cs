/*
 * Spins a loading icon in 45 degree steps every 0.075 seconds of real time, so it keeps turning at
 * time scale 0. Each enable restarts it from zero.
 */
using UnityEngine;

public class UILoading : MonoBehaviour {

    private const float timeStep = 0.075f;

    private RectTransform rectTransform;
    private float time;

    private void OnEnable() {
        if (rectTransform == null)
            rectTransform = GetComponent<RectTransform>();
        rectTransform.eulerAngles = Vector3.zero;
        time = Time.realtimeSinceStartup;
    }

    private void Update() {
        if (Time.realtimeSinceStartup - time > timeStep) {
            Vector3 ang = rectTransform.eulerAngles;
            ang.z -= 45;
            rectTransform.eulerAngles = ang;
            time = Time.realtimeSinceStartup;
        }
    }

}
