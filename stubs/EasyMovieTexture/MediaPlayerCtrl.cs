// Stand-in for Easy Movie Texture's MediaPlayerCtrl: a video of zero length. It plays on start, as
// the plug-in's auto-play does, and ends on the next frame (OnEnd). Play and pause are kept as
// "video" items (StandIn.Kept).
using System.Collections;
using StandIn;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public delegate void VideoEnd();

    public VideoEnd OnEnd;

    bool m_playing;

    void Start()
    {
        Play();
    }

    public void Play()
    {
        if (m_playing)
            return;
        m_playing = true;
        Kept.Keep("video", "play");
        StartCoroutine(EndNextFrame());
    }

    public void Pause()
    {
        if (!m_playing)
            return;
        m_playing = false;
        StopAllCoroutines();
        Kept.Keep("video", "pause");
    }

    IEnumerator EndNextFrame()
    {
        yield return null;
        m_playing = false;
        OnEnd?.Invoke();
    }
}
