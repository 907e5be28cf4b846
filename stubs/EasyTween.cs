// Stand-in for EasyTween (a UI tween asset): opens and closes its own RectTransform between two local
// positions over Duration, in unscaled time so it also plays while the game is paused (timeScale 0).
using UnityEngine;

public class EasyTween : MonoBehaviour {
    public Vector3 StartPosition;
    public Vector3 EndPosition;
    public float Duration;

    private bool opened;
    private bool animating;
    private float from, to, elapsed; // progress 0 (StartPosition) .. 1 (EndPosition)
    private int startFrame;

    public void OpenCloseObjectAnimation() {
        if (!opened) {
            gameObject.SetActive(true);
            Play(0f, 1f);
        } else {
            Play(animating ? Progress() : 1f, 0f);
        }
        opened = !opened;
    }

    public bool IsObjectOpened() {
        return opened;
    }

    public void ChangeSetState(bool opened) {
        this.opened = opened;
    }

    public float GetAnimationDuration() {
        return Duration;
    }

    public void GetAnimationPosition(out Vector3 from, out Vector3 to) {
        from = StartPosition;
        to = EndPosition;
    }

    public void SetAnimationPosition(Vector3 from, Vector3 to) {
        StartPosition = from;
        EndPosition = to;
    }

    private void Play(float from, float to) {
        this.from = from;
        this.to = to;
        elapsed = 0f;
        startFrame = Time.frameCount;
        animating = true;
        Apply();
        if (!enabled || !gameObject.activeInHierarchy)
            Finish(); // nothing will update it: jump to the end
    }

    private float Progress() {
        float step = Duration > 0f ? elapsed / Duration : 1f;
        return from < to ? Mathf.Min(from + step, to) : Mathf.Max(from - step, to);
    }

    private void Apply() {
        float p = Progress();
        transform.localPosition = StartPosition + (EndPosition - StartPosition) * p;
        if (p == to)
            animating = false;
    }

    private void Finish() {
        elapsed = float.MaxValue;
        Apply();
    }

    private void Update() {
        if (animating && Time.frameCount != startFrame) {
            elapsed += Time.unscaledDeltaTime;
            Apply();
        }
    }

    private void OnDisable() {
        if (animating)
            Finish(); // deactivated mid-way (e.g. its panel hid as it closed): it ends where it was going
    }
}
