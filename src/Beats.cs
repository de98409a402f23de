/*
 * Tracks beats of the playing music at 140 BPM from 0.717 s in, shares its AudioSource through the
 * static music, and plays the target circle's particles once per beat.
 */
using UnityEngine;

public class Beats : MonoBehaviour
{

	public static AudioSource music;

	public AudioSource musicVar;

	ParticleSystem particles;

	private float lastBeat =  -1f;

	// Music tempo
	private float BPM = 140f;
	// Beginning of song
	private float Offset = 0.717f;

	// Use this for initialization
	void Start ()
	{
		music = musicVar;
		GameObject part = GameObject.Find("Canvas/TargetCircle/particles");
		if (part!=null) {
			particles = part.GetComponent<ParticleSystem>();
		}
	}

	/// <summary>
	/// BeatOffset is the elapsed fraction of the current beat: at 1.0 s, (1.0 - 0.717) * 140 / 60 ≈
	/// 0.66.
	/// </summary>
	public void GetCurrentBeatAndInterval (out float BeatOffset, out float BeatInterval) {
		BeatInterval = 60.0f / BPM;
		float time = music.time - Offset;
		time *= BPM / 60.0f;
		time = time - (int)(time);
		BeatOffset = time;
	}

	// Update is called once per frame
	void Update ()
	{
		float time = music.time - Offset;
		time *= BPM / 60.0f;
		time = Mathf.Floor (time);
		if (time != lastBeat) {
			lastBeat = time;
			if (particles!=null) {
				particles.Play();
			}
		}
	}

}
