/*
 * Plays card and achievement sound effects and a looping background track from a static pool of
 * AudioSource components on this object. Awake creates the pool, so it must run before any play
 * call. Each sound takes the first idle source, and a new one is added when all are busy.
 */
using System.Collections.Generic; 
using UnityEngine; 

public class SoundManager : BetterMonoBehaviour<SoundManager> {

	public AudioClip TakeCard;
	public AudioClip PlayCard;
	public AudioClip GiveCard;
	public AudioClip Achievement;
	public AudioClip Background;

	static List<AudioSource> sources;
	static AudioSource backgroundSource;

	void Awake() {
		sources = new List<AudioSource>();
		for(int i = 0; i < 10; i++)
			sources.Add(gameObject.AddComponent<AudioSource>());
	}

	/// <summary>
	/// When every source is busy, a new one is appended, so the pool grows and is never shrunk.
	/// </summary>
	static AudioSource GetFreeSource() {
		for(int i = 0; i < sources.Count; i++)
			if(!sources[i].isPlaying)
				return sources[i];

		sources.Add(Instance.gameObject.AddComponent<AudioSource>());
		return sources[sources.Count - 1];
	}

	public static void Take() {
		if(BetterPrefs.GetBool("SoundEffects", true)) {
			AudioSource s = GetFreeSource();
			s.volume = 1;
			s.loop = false;
			s.clip = Instance.TakeCard;
			s.Play();
		}
	}

	public static void Play() {
		if(BetterPrefs.GetBool("SoundEffects", true)) {
			AudioSource s = GetFreeSource();
			s.volume = 1;
			s.loop = false;
			s.clip = Instance.PlayCard;
			s.Play();
		}
	}

	public static void Give() {
		if(BetterPrefs.GetBool("SoundEffects", true)) {
			AudioSource s = GetFreeSource();
			s.volume = 1;
			s.loop = false;
			s.clip = Instance.GiveCard;
			s.Play();
		}
	}

	public static void AchievementUnlocked() {
		if(BetterPrefs.GetBool("SoundEffects", true)) {
			AudioSource s = GetFreeSource();
			s.volume = 1;
			s.loop = false;
			s.clip = Instance.Achievement;
			s.Play();
		}
	}

	public static void StartBackground() {
		// The null check stops repeated calls from stacking looping copies, and the music setting
		// is read only here.
		if(backgroundSource == null && BetterPrefs.GetBool("SoundMusic", true)) {
			backgroundSource = GetFreeSource();
			backgroundSource.volume = 1;
			backgroundSource.loop = true;
			backgroundSource.clip = Instance.Background;
			backgroundSource.Play();
		}
	}

	public static void StopBackground() {
		if(backgroundSource != null) {
			backgroundSource.volume = 0;
			backgroundSource.Stop();
			// Once stopped, the source counts as idle for GetFreeSource, and clearing the field
			// lets StartBackground run again.
			backgroundSource = null;
		}
	}
}
