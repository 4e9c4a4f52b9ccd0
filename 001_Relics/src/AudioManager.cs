/*
 * Plays sound effects by loading clips from Resources and spawning a short-lived AudioSource child
 * for each. Start copies the volume from the options file. Every play path ends in
 * PlayClip(AudioClip), which applies the no-audio option and schedules its own cleanup.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public float audioVolume;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        GetData();
    }

    /// <summary>
    /// Chooses one clip at random from every clip under Audio/&lt;name&gt;, so a folder of variants
    /// gives varied sounds; an empty folder plays nothing.
    /// </summary>
    public static void PlayClips(string _string)
    {
        AudioClip[] clips = Resources.LoadAll<AudioClip>("Audio/" + _string);
        if (clips.Length <= 0)
        {
            return;
        }
        var randomClip = clips[Random.Range(0, clips.Length)];
        instance.PlayClip(randomClip);
    }

    /// <summary>
    /// Searches three folders in a fixed order and plays the first match; returns null when none
    /// holds the clip.
    /// </summary>
    public AudioSource PlayClip(string _string)
    {
        AudioClip clip = null;
        clip = Resources.Load<AudioClip>("Audio/kenney_ui-audio/Audio/" + _string);
        if (clip == null)
        {
            clip = Resources.Load<AudioClip>("Audio/sounds/" + _string);
        }
        if (clip == null)
        {
            clip = Resources.Load<AudioClip>("Audio/" + _string);
        }

        if (clip)
        {
            return instance.PlayClip(clip);
        }
        return null;
    }

    public AudioSource PlayClip(AudioClip clip)
    {
        if (GameFileManager.instance.currentOptionsFile.noAudio)
        {
            return null;
        }
        AudioSource source = new GameObject("audioSource").AddComponent<AudioSource>();
        source.transform.parent = transform;
        source.clip = clip;
        // Half the stored volume, e.g. an option of 0.8 gives 0.4.
        source.volume = 0.5f * audioVolume;
        source.Play();

        // The extra half second keeps the object alive past the end of playback.
        Destroy(source.gameObject, clip.length + 0.5f);

        return source;
    }

    public void GetData()
    {
        audioVolume = GameFileManager.instance.currentOptionsFile.audioVolume;
    }

}
