/*
 * Plays the click clip on this object's AudioSource, which is fetched on first use.
 */
using UnityEngine;

public class UISounds : MonoBehaviour {
	public AudioClip ClickClip;
	private AudioSource audioSource;

	public void PlayClick()
	{
		if(audioSource == null)
		{
			audioSource = GetComponent<AudioSource>();
		}
	
		audioSource.PlayOneShot(ClickClip);
	}
}
