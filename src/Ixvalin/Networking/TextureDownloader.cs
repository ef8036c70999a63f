using System;
using UnityEngine;

namespace Ixvalin.Networking {
    [Obsolete]
    public sealed class TextureDownloader : BinaryDownloader {
        public TextureDownloader(string url) : base(url) {
        }

        public TextureDownloader(string url, uint retryTimes) : base(url, retryTimes) {
        }

        public Texture2D Data { get; private set; }

        /// <summary>
        /// The base call runs before the texture is built. The decoded image replaces the 1x1
        /// placeholder, and the texture is destroyed if decoding fails.
        /// </summary>
        protected override void OnSynchronize() {
            base.OnSynchronize();
            try {
                Data = new Texture2D(1, 1);
                // The true argument frees the CPU-side copy after upload, so the texture cannot be
                // read back.
                if (!Data.LoadImage(base.Data, true)) throw new FormatException("Invalid image data");
            } catch (Exception e) {
                OnException(e);
                UnityEngine.Object.DestroyImmediate(Data);
            }
        }
    }
}
