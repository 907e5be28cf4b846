/*
 * Plays the rotation sound effects as one-shots on this object's AudioSource. The static
 * I-prefixed methods go through the instance that most recently ran Awake and do nothing when none
 * has.
 */
using UnityEngine;

public class GameSounds : MonoBehaviour {
    private static GameSounds I;

	public AudioClip RotationClip;
	public AudioClip RotationStoppedClip;
    public AudioClip RotationCanceledClip;
    private AudioSource audioSource;

	void Awake()
	{
		I = this;
		audioSource = GetComponent<AudioSource>();
	}

	public void PlayRotation()
	{
		// PlayOneShot lets overlapping rotation sounds layer instead of cutting each other off.
		audioSource.PlayOneShot(RotationClip);
	}

	public void PlayRotationStopped()
	{
		audioSource.PlayOneShot(RotationStoppedClip);
	}

    public void PlayRotationCanceled()
    {
        audioSource.PlayOneShot(RotationCanceledClip);
    }

    public static void IPlayRotation()
    {
        if (I != null)
        {
            I.PlayRotation();
        }
    }

    public static void IPlayRotationStopped()
    {
        if (I != null)
        {
            I.PlayRotationStopped();
        }
    }

    public static void IPlayRotationCanceled()
    {
        if (I != null)
        {
            I.PlayRotationCanceled();
        }
    }
}
