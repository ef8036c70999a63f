/*
 * Downloads an image through UnityRequest and decodes the combined bytes into a Texture2D, passing
 * NonReadable to LoadImage. Download is the only way to create an instance.
 */
using System.Collections;
using UnityEngine;

namespace Ixvalin.Networking {
    public sealed class TextureRequest : UnityRequest {
        private TextureRequest(string url) : base(url) {
        }

        public Texture2D Data { get; private set; }

        public bool NonReadable { get; set; }

        protected override IEnumerator OnDownloadComplete(byte[] data) {
            Data = new Texture2D(1, 1);
            // When decoding fails, the texture is destroyed, Data is cleared and Error is set, so
            // the request ends in error.
            if (!Data.LoadImage(data, NonReadable)) {
                Object.DestroyImmediate(Data);
                Data = null;
                Error = new System.Net.WebException("Invalid image data");
            }
            yield break;
        }

        public static TextureRequest Download(string url) {
            return new TextureRequest(url);
        }
    }
}
