using System.Collections.Generic;
using UnityEngine;

namespace IxvaLin.App
{
    /// <summary>
    /// A video player for one file, with the playback state its controller keeps between frames. Helpers are
    /// shared by file path through <see cref="Helpers"/>.
    /// </summary>
    public class VideoHelper : VideoPlayerHelper
    {
        public static readonly Dictionary<string, VideoHelper> Helpers = new Dictionary<string, VideoHelper>();

        public VideoHelper(string path)
        {
            Path = path;
            State = MediaState.NOT_READY;
        }

        public string Path { get; private set; }

        public MediaState State { get; set; }

        public bool Initialized { get; set; }

        public bool Prepared { get; set; }

        public bool Paused { get; set; }

        public bool Disposed { get; private set; }

        public float CurrentSeek { get; set; }

        /// <summary>The texture the video is drawn into.</summary>
        public Texture2D Texture { get; set; }

        /// <summary>
        /// Releases the player; true when it was released now.
        /// </summary>
        public bool Dispose()
        {
            if (Disposed)
            {
                return false;
            }

            Unload();
            Disposed = Deinit();
            return Disposed;
        }
    }
}
