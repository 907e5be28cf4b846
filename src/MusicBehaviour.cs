/*
 * Fades the music in linearly from silence to full volume over StartUpTime seconds after the
 * object starts.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class MusicBehaviour : MonoBehaviour {
	public AudioSource MusicSource;
	public float StartUpTime = 3.0f;

	IEnumerator Start()
	{
		MusicSource.volume = 0;
        float startTime = Time.time;
	    float previousTime = startTime;
	    while(true)
	    {
            yield return null;
	        var currentTime = Time.time;
	        if(currentTime - startTime >= StartUpTime)
	        {
	            MusicSource.volume = 1.0f;
                yield break;
	        }
	        // Adds each frame's share of the fade; with a 3 s fade, a 0.1 s frame adds about
	        // 0.033.
	        MusicSource.volume += (currentTime - previousTime) / StartUpTime;
	        previousTime = currentTime;
        }
	}
}
