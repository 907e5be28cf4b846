/*
 * Lowers the music to half volume over one second while enabled and brings it back to full over
 * one second when disabled. Killing the shared tween id first stops an older fade from fighting
 * the new one.
 */
using UnityEngine;
using DG.Tweening;

public class StatsMusicBehaviour : MonoBehaviour {
	public AudioSource MusicSource;

	void OnEnable()
	{
		DOTween.Kill("MusicStatsBehaviour");
		DOTween.To((v) =>
		{
			MusicSource.volume = v;
		}, MusicSource.volume, 0.5f, 1.0f).SetId("MusicStatsBehaviour");
	}

	void OnDisable()
	{
		DOTween.Kill("MusicStatsBehaviour");
		if(MusicSource != null)
		{
			DOTween.To((v) =>
			{
				MusicSource.volume = v;
			}, MusicSource.volume, 1.0f, 1.0f).SetId("MusicStatsBehaviour");
		}
	}
}
