/*
 * Plays game audio through two sources, one for music and one for sound effects, and stores their
 * volumes in player preferences. Awake silences the music and registers InitState to run once the
 * game state loads; InitState then restores the stored volumes, defaulting to 1. Every sound
 * effect goes through PlayClip, which skips playback while the effect volume is below 0.1 and
 * drops repeats of the same clip name within 0.1 seconds. Spawn and death sounds also share a
 * single timer, so neither can start within 0.333 seconds of the last one started from either
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioController : Singleton<AudioController> {
    public AudioSource MusicPlayer;
    public AudioSource SFXPlayer;

    public AudioClip ErrorSFX;
    public AudioClip AchievementSFX;
    public AudioClip SelectSFX;
    public AudioClip SlurpySFX;
    public AudioClip MagicalSFX;
    public AudioClip HitSFX;
    public AudioClip CritSFX;

    public AudioClip[] SpawnSounds;
    public AudioClip[] SacrificeSounds;

    /// <summary>
    /// Keyed by clip name, so two clips with the same name throttle each other, and no entry is
    /// ever removed.
    /// </summary>
    private Dictionary<string, DateTime> lastPlayedTimes = new Dictionary<string, DateTime>();
    private float soundSpamLimiter = 0.1f;
    private float derpSpawnSacrificeSpamLimiter = 0.333f;

    /// <summary>
    /// Defaults to DateTime.MinValue, so the first spawn or death sound always passes the 0.333
    /// second check.
    /// </summary>
    private DateTime lastPlayedDerpSpawnSacrificeTime;

    /// <summary>
    /// Set by Mute(true) and read back by Mute(false); both start at 0, so unmuting before any mute
    /// sets both volumes to 0.
    /// </summary>
    private float musicPlayerVolume;
    private float sfxPlayerVolume;

    /// <summary>
    /// Music stays at volume 0 until InitState runs, so nothing is heard before the saved volume is
    /// known.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        // Just in case the scene has music by accident.
        MusicPlayer.volume = 0f;
        // Singleton order of operations can't be guaranteed.
        Singleton<DataController>.Instance.OnGameStateLoaded.Add(InitState);
    }

    private void InitState() {
        // Get the audio volumes from the player prefs if any
        float musicVolume = g.GetFloatPlayerPref("USER_PREF_MUSIC_VOLUME", 1f);
        MusicPlayer.volume = musicVolume;
        float sfxVolume = g.GetFloatPlayerPref("USER_PREF_SFX_VOLUME", 1f);
        SFXPlayer.volume = sfxVolume;
    }

    /// <summary>
    /// Goes through the setters, so muting also writes 0 into player preferences; calling
    /// Mute(true) twice replaces the saved volumes with 0.
    /// </summary>
    public void Mute(bool mute) {
        if (mute) {
            musicPlayerVolume = AudioController.Instance.MusicPlayer.volume;
            sfxPlayerVolume = AudioController.Instance.SFXPlayer.volume;
            AudioController.Instance.SetMusicVolume(0f);
            AudioController.Instance.SetSFXVolume(0f);
        } else {
            AudioController.Instance.SetMusicVolume(musicPlayerVolume);
            AudioController.Instance.SetSFXVolume(sfxPlayerVolume);
        }
    }

    public void SetMusicVolume(float volume) {
        MusicPlayer.volume = volume;
        g.SetFloatPlayerPref("USER_PREF_MUSIC_VOLUME", volume);
    }

    public void SetSFXVolume(float volume) {
        SFXPlayer.volume = volume;
        g.SetFloatPlayerPref("USER_PREF_SFX_VOLUME", volume);
    }

    public static void PlayClip(AudioClip clip) {
        PlayClip(clip, 1f);
    }
    /// <summary>
    /// Example: if a clip plays at t, a call at t+0.05 is dropped because 0.05 &lt; 0.1, and a call
    /// at t+0.1 plays. The volume argument scales the clip relative to the SFXPlayer volume.
    /// </summary>
    public static void PlayClip(AudioClip clip, float volume) {
        // Don't play sound effects when muted.
        if (AudioController.Instance.SFXPlayer.volume < 0.1f) {
            return;
        }

        bool okayToPlay = true;
        if (AudioController.Instance.lastPlayedTimes.ContainsKey(clip.name)) {
            var lastPlayedTime = AudioController.Instance.lastPlayedTimes[clip.name];
            if ((DateTime.Now - lastPlayedTime).TotalSeconds < AudioController.Instance.soundSpamLimiter) {
                okayToPlay = false;
            }
        }

        if (okayToPlay) {
            // The time is recorded only when the clip actually plays, so dropped calls don't
            // extend the quiet window.
            AudioController.Instance.lastPlayedTimes[clip.name] = DateTime.Now;
            AudioController.Instance.SFXPlayer.PlayOneShot(clip, volume);
        }
    }

    public static void PlayErrorSFX() {
        PlayClip(AudioController.Instance.ErrorSFX);
    }
    public static void PlaySelectSFX() {
        PlayClip(AudioController.Instance.SelectSFX);
    }
    public static void PlayAchievementSFX() {
        PlayClip(AudioController.Instance.AchievementSFX);
    }

    public static void PlaySlurpySFX() {
        PlayClip(AudioController.Instance.SlurpySFX);
    }

    public static void PlayMagicalSFX() {
        PlayClip(AudioController.Instance.MagicalSFX);
    }

    public static void PlayHitSFX() {
        PlayClip(AudioController.Instance.HitSFX);
    }
    public static void PlayCritSFX() {
        PlayClip(AudioController.Instance.CritSFX);
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so any SpawnSounds index can be
    /// picked; the clip plays at half volume.
    /// </summary>
    public static void PlaySpawnSound() {
        // Don't do too many spawn sounds or sacrifice sounds because it gets annoying.
        if ((DateTime.Now - AudioController.Instance.lastPlayedDerpSpawnSacrificeTime).TotalSeconds
            > AudioController.Instance.derpSpawnSacrificeSpamLimiter) {

            // Recorded before PlayClip runs, so the 0.333 second window restarts even if PlayClip
            // then drops the clip because sound is muted or the clip repeats.
            AudioController.Instance.lastPlayedDerpSpawnSacrificeTime = DateTime.Now;
            PlayClip(
                AudioController.Instance.SpawnSounds[UnityEngine.Random.Range(0, AudioController.Instance.SpawnSounds.Length)],
                0.5f
            );
        }
    }
    /// <summary>
    /// Mirrors PlaySpawnSound with SacrificeSounds, sharing the same timer.
    /// </summary>
    public static void PlayDeathSound() {
        // Don't do too many spawn sounds or sacrifice sounds because it gets annoying.
        if ((DateTime.Now - AudioController.Instance.lastPlayedDerpSpawnSacrificeTime).TotalSeconds
            > AudioController.Instance.derpSpawnSacrificeSpamLimiter) {

            AudioController.Instance.lastPlayedDerpSpawnSacrificeTime = DateTime.Now;
            PlayClip(
                AudioController.Instance.SacrificeSounds[UnityEngine.Random.Range(0, AudioController.Instance.SacrificeSounds.Length)],
                0.5f
            );
        }
    }
}
