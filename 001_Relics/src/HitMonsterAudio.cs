using UnityEngine;

/// <summary>
/// Plays an AudioSource attached to this GameObject every time the object is enabled,
/// rescaling volume by current audio settings. Used for hit sound effects on enemies.
/// </summary>
public class HitMonsterAudio : MonoBehaviour
{
    public AudioSource audioSource;

    private void OnEnable()
    {
        // When audio is off the source is left untouched, so it neither plays nor has its volume
        // changed.
        if (GameFileManager.instance.currentOptionsFile.noAudio)
        {
            return;
        }
        // Rescale to current SFX volume each time the hit effect plays.
        audioSource.volume = AudioManager.instance.audioVolume;
        audioSource.Play();
    }
}
