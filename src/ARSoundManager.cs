/*
 * Holds the game's audio sources and starts or stops them on request, with a static instance that
 * other code calls. FadeIn and FadeOut switch between the menu loop and the bgm and disperse
 * sources only by starting and stopping them; no volume is changed.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ARSoundManager : MonoBehaviour
{
    public AudioClip[] audioClips;
    public AudioClip[] cheerClips;
    public AudioSource bgm;

    public AudioSource cheerSource;

    public AudioSource menu;
    public AudioSource disperse;

    public AudioClip bgmClip;

    public AudioSource buttonTap;

    public AudioSource swipe;

    public static ARSoundManager instance = null;

    public bool fade;



    // Use this for initialization
    void Start()
    {
        // Only the first instance to run Start becomes the shared one; later copies never register
        // themselves.
        if (instance == null)
        {
            instance = this;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void PlayTrack(int i)
    {
        // i must be a valid index into cheerClips, or an IndexOutOfRangeException is thrown before
        // anything plays.
        cheerSource.clip = cheerClips[i];
        cheerSource.Play();
    }

    public void FadeIn()
    {
        if (menu.isPlaying)
        {
            menu.Stop();
        }

        if (!disperse.isPlaying)
            disperse.Play();
        if (!bgm.isPlaying)
            bgm.Play();
    }
    public void FadeOut()
    {
        if (!menu.isPlaying)
        {
            menu.Play();
        }

        if (bgm.isPlaying)
            bgm.Stop();
    }

    public void PlaySwipeSound()
    {
        swipe.Play();
    }
    public void PlayButtonTap()
    {
        buttonTap.Play();
    }
}
