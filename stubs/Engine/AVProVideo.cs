// Stand-in for the AVPro Video plugin's MediaPlayer (RenderHeads): a video that exists plays for
// `playLength` seconds of game time and then finishes; a missing one raises an error. Nothing is
// rendered. Not the plugin's code.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum StereoPacking { None, TopBottom, LeftRight, CustomUV }
    public enum ErrorCode { None, LoadFailed }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error }
    }

    public interface IMediaControl
    {
        bool IsPlaying();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToDataFolder, RelativeToPeristentDataFolder }

        public static float playLength = 3f;
        public string m_VideoPath;
        public bool m_Loop;
        public bool m_Muted;
        public StereoPacking m_StereoPacking;
        public MediaPlayerEvent Events = new MediaPlayerEvent();
        float _playingUntil = -1f;

        public IMediaControl Control { get { return this; } }
        public bool IsPlaying() { return _playingUntil >= 0; }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            // The location argument is ignored and path is checked as given; AVPro resolves a
            // relative path against the chosen location.
            m_VideoPath = path;
            if (!File.Exists(path))
            {
                Console.WriteLine("[Video] cannot open " + path);
                Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return false;
            }
            return Open(autoPlay);
        }

        public bool OpenVideoFromBuffer(byte[] buffer, bool autoPlay = true)
        {
            m_VideoPath = "buffer (" + buffer.Length + " bytes)";
            return Open(autoPlay);
        }

        bool Open(bool autoPlay)
        {
            Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
            if (autoPlay)
                Play();
            return true;
        }

        public void Play()
        {
            Console.WriteLine("[Video] playing " + m_VideoPath + " (" + m_StereoPacking + ")");
            _playingUntil = Time.time + playLength;
            Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
        }

        public void Stop() { _playingUntil = -1f; }

        void Update()
        {
            if (_playingUntil < 0 || Time.time < _playingUntil)
                return;
            if (m_Loop)
            {
                _playingUntil = Time.time + playLength;
                return;
            }
            _playingUntil = -1f;
            Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }
    }
}
