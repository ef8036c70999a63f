/*
 * A BinaryDownloader variant that exposes an AudioClip as Data and takes a URL and an optional
 * retry count.
 */
using System;
using UnityEngine;

namespace Ixvalin.Networking {
    [Obsolete]
    public sealed class WavDownloader : BinaryDownloader {
        public WavDownloader(string url) : base(url) {
        }

        public WavDownloader(string url, uint retryTimes) : base(url, retryTimes) {
        }

        public AudioClip Data { get; private set; }
    }
}
