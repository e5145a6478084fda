/*
 * A singleton that plays sound effects as one-shots on sfx_source and loops music on music_source.
 * fade_t tracks at most one running fade-out. Starting music or stopping it cancels any fade
 * first, so a fade never cuts into newly started music.
 */
using UnityEngine;
using System.Collections;

// singleton: the game's sounds and music
public class AudioControl : MonoBehaviour
{
    public static AudioControl Instance;

    public AudioSource sfx_source;
    public AudioSource music_source;

    public AudioClip music_menu;
    public AudioClip music_gameplay;
    public float music_volume = 0.6f;

    public AudioClip sfx_click;
    public AudioClip sfx_menu_button;
    public AudioClip sfx_transition;
    public AudioClip sfx_whoosh_intro;
    public AudioClip sfx_changedir;
    public AudioClip sfx_getHumanoid;
    public AudioClip sfx_brain1;
    public AudioClip sfx_brain2;
    public AudioClip sfx_brain3;
    public AudioClip sfx_get_coins;
    public AudioClip sfx_lose;
    public AudioClip sfx_level_reset;
    public AudioClip sfx_equip_costume;
    public AudioClip sfx_chest_whoosh;
    public AudioClip sfx_unlock_chest;
    public AudioClip sfx_countdown;
    public AudioClip sfx_start_mp_game;
    public AudioClip sfx_mp_roundover;
    public AudioClip sfx_match_over;
    public AudioClip sfx_match_found;
    public AudioClip sfx_mp_connect;
    public AudioClip sfx_roundend_notification;
    public AudioClip sfx_gain_exp;
    public AudioClip sfx_level_up;

    IEnumerator fade_t;

    void Awake()
    {
        Instance = this;
    }

    public void Play(AudioClip clip, float volume = 1f)
    {
        // PlayRandPitch leaves a random pitch on the shared source, so each plain Play resets it
        // to 1.
        sfx_source.pitch = 1f;
        sfx_source.PlayOneShot(clip, volume);
    }

    public void PlayClick()
    {
        Play(sfx_click, 0.6f);
    }

    public void PlayRandPitch(AudioClip clip, float volume)
    {
        sfx_source.pitch = Random.Range(0.85f, 1.15f);
        sfx_source.PlayOneShot(clip, volume);
    }

    public void PlayMenuMusic()
    {
        PlayMusic(music_menu);
    }

    public void PlayGameplayMusic()
    {
        PlayMusic(music_gameplay);
    }

    void PlayMusic(AudioClip clip)
    {
        StopFade();
        music_source.volume = music_volume;
        // Volume is restored before this check, so asking for the clip already playing ends a fade
        // and keeps the song going rather than restarting it.
        if(music_source.clip == clip && music_source.isPlaying) return;
        music_source.clip = clip;
        music_source.loop = true;
        music_source.Play();
    }

    public void FadeOutMusic()
    {
        StopFade();
        fade_t = fade_out();
        StartCoroutine(fade_t);
    }

    IEnumerator fade_out()
    {
        while(music_source.volume > 0)
        {
            // Volume drops by music_volume per second, so from the default 0.6 it reaches 0 in
            // about one second, and then the source stops.
            music_source.volume = Mathf.Clamp(music_source.volume - Time.deltaTime * music_volume, 0, 1);
            yield return null;
        }
        music_source.Stop();
    }

    public void StopMusicSuddenly()
    {
        StopFade();
        music_source.Stop();
    }

    void StopFade()
    {
        if(fade_t != null) StopCoroutine(fade_t);
        fade_t = null;
    }
}
