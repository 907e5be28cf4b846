/*
 * Plays or stops the win clip on this object's AudioSource. The static IPlay and IStop go through
 * the instance that last ran Awake and do nothing when none has.
 */
using UnityEngine;

public class WinSound : MonoBehaviour
{
    private static WinSound I;
    public AudioClip _winSound;
    private AudioSource audioSource;

    void Awake()
    {
        I = this;
        audioSource = GetComponent<AudioSource>();
    }

    public void Play()
    {
        audioSource.PlayOneShot(_winSound);
    }

    public void Stop()
    {
        audioSource.Stop();
    }

    public static void IPlay()
    {
        if (I != null)
        {
            I.Play();
        }
    }

    public static void IStop()
    {
        if (I != null)
        {
            I.Stop();
        }
    }
}
