using System;
using System.Collections;
using System.Collections.Generic;
using Ads;
using UnityEngine;

/// <summary>
/// Plays rewarded videos from the first ad network, in priority order, that has one ready. The
/// order comes from the remote config (AppConfig calls SetPriority).
/// </summary>
public class VideoAdManager : MonoBehaviour
{
    private const string DEFAULT_NETWORK = "default";

    private static VideoAdManager _videoAdManager;

    public static VideoAdManager instance
    {
        get
        {
            if (_videoAdManager == null)
            {
                _videoAdManager = FindObjectOfType<VideoAdManager>();
            }
            return _videoAdManager;
        }
    }

    private List<string> _priority = new List<string>();
    private bool _isPlaying;

    public void SetPriority(IList list)
    {
        _priority.Clear();
        foreach (object network in list)
        {
            if (network != null)
            {
                _priority.Add(network.ToString());
            }
        }
    }

    /// <summary>
    /// The answer comes back as a VideoAvailablityStatus chat.
    /// </summary>
    public void CheckIfVideoAvailable()
    {
        ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.VideoAvailablityStatus, boolValue = FindNetworkWithVideo() != null });
    }

    /// <summary>
    /// onResult gets true once the video has played to its end, false when no video could be
    /// played.
    /// </summary>
    public void Play(Action<bool> onResult)
    {
        string network = _isPlaying ? null : FindNetworkWithVideo();
        if (network == null)
        {
            if (onResult != null)
                onResult(false);
            return;
        }
        _isPlaying = true;
        StartCoroutine(PlayVideo(network, onResult));
    }

    private IEnumerator PlayVideo(string network, Action<bool> onResult)
    {
        AdNetwork.ShowVideo(network);
        yield return new WaitForSeconds(AdNetwork.VideoSeconds);
        bool rewarded = AdNetwork.FinishVideo(network);
        _isPlaying = false;
        if (onResult != null)
            onResult(rewarded);
    }

    private string FindNetworkWithVideo()
    {
        if (_priority.Count == 0)
        {
            return AdNetwork.HasVideo(DEFAULT_NETWORK) ? DEFAULT_NETWORK : null;
        }
        for (int i = 0; i < _priority.Count; i++)
        {
            if (AdNetwork.HasVideo(_priority[i]))
            {
                return _priority[i];
            }
        }
        return null;
    }
}
