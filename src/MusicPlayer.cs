using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the title song from launch until the first map loads, then the playlist in order with a
/// short silence between songs. Music is paused while the master or music volume is zero.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
	public AudioClip titleSong;

	public List<AudioClip> songs;

	public float fadeOutSeconds = 3f;

	/// <summary>
	/// Silence between the end of one song and the start of the next.
	/// </summary>
	public float secondsBetweenSongs = 5f;

	private static MusicPlayer instance;

	private MusicPlayerState state;

	private AudioClip currentSong;

	private int songIndex = -1;

	private bool isPlayingTitleSong;

	private float fadeVolume = 1f;

	private float countdown;

	public static MusicPlayer Instance => instance;

	private void Awake()
	{
		instance = this;
		state = MusicPlayerState.Initialized;
	}

	private void Update()
	{
		if (state == MusicPlayerState.FadingOut)
		{
			fadeVolume -= TimeManager.deltaMenuTime / Mathf.Max(fadeOutSeconds, 0.01f);
			if (fadeVolume <= 0f)
			{
				StopCurrentSong();
				fadeVolume = 1f;
				countdown = secondsBetweenSongs;
				state = MusicPlayerState.CountingDown;
			}
		}
		else if (state == MusicPlayerState.CountingDown)
		{
			countdown -= TimeManager.deltaMenuTime;
			if (countdown <= 0f)
			{
				PlayNext();
			}
		}
	}

	public void BeginForGameLaunch()
	{
		fadeVolume = 1f;
		isPlayingTitleSong = true;
		Play(titleSong);
	}

	/// <summary>
	/// Fades the title song out once a map is shown; the playlist follows it. Does nothing once the
	/// title song has ended.
	/// </summary>
	public void TryFadeOutTitleSong()
	{
		if (isPlayingTitleSong && state == MusicPlayerState.Playing)
		{
			state = MusicPlayerState.FadingOut;
		}
	}

	public void PlayNext()
	{
		if (songs == null || songs.Count == 0)
		{
			StopCurrentSong();
			state = MusicPlayerState.Initialized;
			return;
		}
		songIndex = (songIndex + 1) % songs.Count;
		PlayFromPlaylist();
	}

	public void Back()
	{
		if (songs == null || songs.Count == 0)
		{
			return;
		}
		songIndex = songIndex <= 0 ? songs.Count - 1 : songIndex - 1;
		PlayFromPlaylist();
	}

	/// <summary>
	/// Silenced music pauses; music that was paused, or never began because the volume was zero at
	/// launch, starts once the volume is raised.
	/// </summary>
	public void OnVolumePreferencesChanged()
	{
		bool isAudible = Preferences.masterVolume > 0f && Preferences.musicVolume > 0f;
		if (!isAudible)
		{
			if (state != MusicPlayerState.Initialized && state != MusicPlayerState.None)
			{
				state = MusicPlayerState.Paused;
			}
			return;
		}
		if (state == MusicPlayerState.Paused)
		{
			state = currentSong != null ? MusicPlayerState.Playing : MusicPlayerState.CountingDown;
		}
		else if (state == MusicPlayerState.Initialized || state == MusicPlayerState.None)
		{
			if (GameManager.Instance != null && GameManager.Instance.gameState == GameState.InGame)
			{
				PlayNext();
			}
			else
			{
				BeginForGameLaunch();
			}
		}
	}

	private void PlayFromPlaylist()
	{
		fadeVolume = 1f;
		isPlayingTitleSong = false;
		Play(songs[songIndex]);
	}

	private void Play(AudioClip clip)
	{
		currentSong = clip;
		state = MusicPlayerState.Playing;
	}

	private void StopCurrentSong()
	{
		currentSong = null;
		isPlayingTitleSong = false;
	}
}
