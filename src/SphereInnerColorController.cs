/*
 * Flashes the sphere's inner material to white and back to black on a win, and exposes the
 * currently enabled instance through Instance.
 */
using UnityEngine;
using DG.Tweening;

public class SphereInnerColorController : MonoBehaviour
{
    public static SphereInnerColorController Instance;
    MeshRenderer _meshRenderer = null;

    void OnEnable()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    public void StartWinAnimation()
    {
        _meshRenderer.material.DOColor(Color.white, "_Color", 2.0f);
        // The delay equals the fade length, so fading back to black starts as the white fade ends.
        Invoke("EndWinAnimation", 2.0f);
    }

    void EndWinAnimation()
    {
        _meshRenderer.material.DOColor(Color.black, "_Color", 2.0f);
    }

    public void Reset()
    {
        // Cancels the pending fade-back and any running tween before forcing black, so a
        // half-finished flash cannot recolour the sphere afterwards.
        CancelInvoke();
        _meshRenderer.material.DOKill();
        _meshRenderer.material.SetColor("_Color", Color.black);
    }
}
