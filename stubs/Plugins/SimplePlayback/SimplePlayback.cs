// Stands in for SimplePlayback, the YouTube player asset. The video service can't be reached from here,
// so it logs the video it would play and keeps its id.
using UnityEngine;

public class SimplePlayback : MonoBehaviour
{
    public string videoId;

    public void PlayYoutubeVideo(string id)
    {
        videoId = id;
        Debug.Log("Playing YouTube video " + id);
    }
}
