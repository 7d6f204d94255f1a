using RenderHeads.Media.AVProVideo;
using UnityEngine;

/// <summary>
/// Drives the 360 video sphere's player.
/// </summary>
public class ImmersiveVCR : MonoBehaviour
{
    public MediaPlayer _videoPlayer;
    public Transform _sphere;

    public void Stop()
    {
        _videoPlayer.Stop();
    }

    /// <summary>
    /// Turns the sphere about y so the video's front faces the model's offset.
    /// </summary>
    public void SetSphereOffset(float degrees)
    {
        _sphere.localEulerAngles = new Vector3(0f, degrees, 0f);
    }

    public void SetStereoPacking(StereoPacking packing)
    {
        _videoPlayer.m_StereoPacking = packing;
    }

    public void OnOpenVideoFile(string path, bool loop, bool mute, bool autoPlay)
    {
        _videoPlayer.m_Loop = loop;
        _videoPlayer.m_Muted = mute;
        _videoPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, path, autoPlay);
    }
}
