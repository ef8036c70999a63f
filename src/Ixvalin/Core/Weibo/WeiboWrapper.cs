/*
 * Shares a picture with text to Weibo by building the Weibo Android SDK's Java objects through
 * JNI. The public methods forward to the nested Android class, which keeps the API object that
 * Register creates and SendImage uses, so Register must run before any SendImage.
 */
using System;
using UnityEngine;

namespace IxvaLin.Core.Weibo
{
    /// <summary>
    /// Sharing to Weibo through its Android SDK (JNI), as <see cref="WeChat.WeChatWrapper"/> does for WeChat.
    /// </summary>
    public class WeiboWrapper : SingleInstance<WeiboWrapper>
    {
        private static class Android
        {
            /// <summary>
            /// Set only by Register, and null until then.
            /// </summary>
            private static AndroidJavaObject api;

            private static AndroidJavaObject Activity
            {
                // Looked up anew on each access from UnityPlayer.currentActivity.
                get { return new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"); }
            }

            internal static bool Register(string appKey, bool requireInstalled)
            {
                var factory = new AndroidJavaClass("com.sina.weibo.sdk.api.share.WeiboShareSDK");

                api = factory.CallStatic<AndroidJavaObject>("createWeiboAPI", Activity, appKey);
                // When requireInstalled is set and the Weibo app is absent, this returns false
                // without calling registerApp.
                if (requireInstalled && !api.Call<bool>("isWeiboAppInstalled"))
                {
                    return false;
                }

                return api.Call<bool>("registerApp");
            }

            internal static bool SendImage(string text, byte[] buffer)
            {
                var _text = new AndroidJavaObject("com.sina.weibo.sdk.api.TextObject");
                _text.Set<string>("text", text);

                // The JPG bytes are decoded into an Android Bitmap, the form the image object is
                // given.
                var bitmap = new AndroidJavaClass("android.graphics.BitmapFactory").CallStatic<AndroidJavaObject>("decodeByteArray", buffer, 0, buffer.Length);
                var _image = new AndroidJavaObject("com.sina.weibo.sdk.api.ImageObject");
                _image.Call("setImageObject", bitmap);

                // One message carries both the text object and the image object.
                var _msg = new AndroidJavaObject("com.sina.weibo.sdk.api.WeiboMultiMessage");
                _msg.Set<AndroidJavaObject>("textObject", _text);
                _msg.Set<AndroidJavaObject>("imageObject", _image);

                var _req = new AndroidJavaObject("com.sina.weibo.sdk.api.share.SendMultiMessageToWeiboRequest");
                _req.Set<string>("transaction", "image" + DateTime.Now.ToString("T"));
                _req.Set<AndroidJavaObject>("multiMessage", _msg);

                // The boolean from sendRequest is handed back unchanged to WeiboWrapper.SendImage.
                return api.Call<bool>("sendRequest", Activity, _req);
            }
        }

        /// <summary>
        /// Registers the app with Weibo; with <paramref name="requireInstalled"/> it fails when the Weibo app is
        /// missing.
        /// </summary>
        public bool Register(string appKey, bool requireInstalled)
        {
            return Android.Register(appKey, requireInstalled);
        }

        /// <summary>
        /// Shares the picture with its title and description; the callback gets whether it was handed to Weibo.
        /// </summary>
        public bool SendImage(Texture2D texture, string title, string desc, Action<bool> callback)
        {
            // Title and description become one text joined by a newline, and the texture is
            // encoded to JPG here.
            bool sent = Android.SendImage(title + "\n" + desc, texture.EncodeToJPG());
            if (callback != null)
            {
                // The callback runs synchronously with the same value that is returned.
                callback(sent);
            }

            return sent;
        }
    }
}
