/*
 * Plays background music from a single persistent instance. The first one survives scene loads and
 * starts the space track; any later copy destroys itself. Each Enter method cancels a pending
 * change and runs ChangeClipIE: fade out over 0.5s, wait one real second, swap the clip, then fade
 * in to bgmVolume unless music is turned off in options. Fades and waits use unscaled time, so a
 * paused time scale does not stall them.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class BgmManager : MonoBehaviour
{
    public static BgmManager instance;

    public AudioSource bgmPlayer;
    public AudioClip spaceClip;
    public AudioClip miningClip;
    public AudioClip fightningClip;
    public float bgmVolume;

    public Coroutine changeBGMIE;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            // OnEnable runs right after Awake and reads bgmVolume, so it is set well before the
            // fade-in one second later.
            EnterSpace();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        GetData();
    }

    public void EnterMining()
    {
        // Stopping the old change keeps a late clip swap from overriding the newer request.
        if (changeBGMIE != null) StopCoroutine(changeBGMIE);
        changeBGMIE = StartCoroutine(ChangeClipIE(miningClip));
    }

    public void EnterFightning()
    {
        if (changeBGMIE != null) StopCoroutine(changeBGMIE);
        changeBGMIE = StartCoroutine(ChangeClipIE(fightningClip));
    }

    public void EnterSpace()
    {
        if (changeBGMIE != null) StopCoroutine(changeBGMIE);
        changeBGMIE = StartCoroutine(ChangeClipIE(spaceClip));
    }

    public void StopBgm()
    {
        bgmPlayer.DOFade(0, 0.5f).SetUpdate(true);
    }

    IEnumerator ChangeClipIE(AudioClip clip)
    {
        bgmPlayer.DOFade(0, 0.5f).SetUpdate(true);
        yield return new WaitForSecondsRealtime(1f);
        bgmPlayer.clip = clip;
        PlayBgm();
        yield return new WaitForSecondsRealtime(1f);
    }

    public void PlayBgm()
    {
        if (!GameFileManager.instance.currentOptionsFile.noBgm)
        {
            bgmPlayer.Play();
            bgmPlayer.DOFade(bgmVolume, 1.5f).SetUpdate(true);
        }
    }

    public void GetData()
    {
        bgmVolume = GameFileManager.instance.currentOptionsFile.bgmVolume;
    }

    public void QuickFixBgmVolume()
    {
        // This sets the volume at once, skipping any fade, for example after bgmVolume changes.
        bgmPlayer.volume = bgmVolume;
    }
}
