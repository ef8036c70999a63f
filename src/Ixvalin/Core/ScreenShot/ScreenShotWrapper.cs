using System;
using System.IO;
using UnityEngine;

namespace IxvaLin.Core.ScreenShot
{
    /// <summary>
    /// Takes screenshots and saves them as pictures (in the Screenshots folder under the persistent data path).
    /// </summary>
    public class ScreenShotWrapper : SingleInstance<ScreenShotWrapper>
    {
        public enum Format
        {
            JPG,
            PNG
        }

        /// <summary>
        /// The screen as it is now.
        /// </summary>
        public Texture2D CaptureScreen()
        {
            Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Saves the texture as a picture; returns its file.
        /// </summary>
        public string SaveTexture(Texture2D texture, Format format)
        {
            string folder = Path.Combine(Application.persistentDataPath, "Screenshots");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, string.Format("IxvaLin_{0:yyyyMMdd_HHmmss}.{1}", DateTime.Now, format.ToString().ToLowerInvariant()));
            File.WriteAllBytes(file, format == Format.JPG ? texture.EncodeToJPG() : texture.EncodeToPNG());
            Debug.LogFormat("Screenshot saved to {0}", file);
            return file;
        }

        /// <summary>
        /// Keeps a copy of a recording beside the pictures; returns its file.
        /// </summary>
        public string SaveVideo(string recording)
        {
            string folder = Path.Combine(Application.persistentDataPath, "Screenshots");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, string.Format("IxvaLin_{0:yyyyMMdd_HHmmss}{1}", DateTime.Now, Path.GetExtension(recording)));
            File.Copy(recording, file, true);
            Debug.LogFormat("Recording saved to {0}", file);
            return file;
        }
    }
}
