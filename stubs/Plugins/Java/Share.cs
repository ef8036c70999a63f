// Stand-in for the WeChat Android SDK (com.tencent.mm.sdk.openapi / modelmsg) and the Weibo Android SDK
// (com.sina.weibo.sdk.api / api.share) reached through JNI. Registering keeps the app id/key; a sent message goes to
// the chat app, here the stand-in's outbox (UnityStub.Outbox, <STUB_DATA>/outbox/): title, description, text/url and
// the image bytes as files. The chat apps count as installed (the outbox plays them).
using System.Collections.Generic;
using UnityStub;

namespace com.tencent.mm.sdk.modelmsg
{
    public interface IMediaObject { }

    public class WXTextObject : IMediaObject
    {
        public string text;
        public WXTextObject() { }
        public WXTextObject(string text) { this.text = text; }
    }

    public class WXImageObject : IMediaObject
    {
        public byte[] imageData;
        public string imagePath;
        public WXImageObject() { }
        public WXImageObject(byte[] imageData) { this.imageData = imageData; }
    }

    public class WXWebpageObject : IMediaObject
    {
        public string webpageUrl;
        public WXWebpageObject() { }
        public WXWebpageObject(string url) { webpageUrl = url; }
    }

    public class WXVideoObject : IMediaObject
    {
        public string videoUrl;
    }

    public class WXMediaMessage
    {
        public string title;
        public string description;
        public byte[] thumbData;
        public IMediaObject mediaObject;
        public WXMediaMessage() { }
        public WXMediaMessage(IMediaObject mediaObject) { this.mediaObject = mediaObject; }
    }

    public class BaseReq
    {
        public string transaction;
    }

    public class SendMessageToWX
    {
        public class Req : BaseReq
        {
            public const int WXSceneSession = 0, WXSceneTimeline = 1, WXSceneFavorite = 2;
            public WXMediaMessage message;
            public int scene;
        }
    }
}

namespace com.tencent.mm.sdk.openapi
{
    using com.tencent.mm.sdk.modelmsg;

    public interface IWXAPI
    {
        bool registerApp(string appId);
        bool isWXAppInstalled();
        bool isWXAppSupportAPI();
        bool openWXApp();
        bool sendReq(BaseReq req);
    }

    public class WXAPIFactory
    {
        public static IWXAPI createWXAPI(android.content.Context context, string appId) => new Api(appId);

        /// <summary>
        /// The checkSignature argument is ignored here, while the WeChat SDK uses it to decide
        /// whether to verify the installed WeChat app's signature before talking to it.
        /// </summary>
        public static IWXAPI createWXAPI(android.content.Context context, string appId, bool checkSignature) => new Api(appId);

        private sealed class Api : IWXAPI
        {
            private readonly string _appId;
            private string _registered;

            internal Api(string appId)
            {
                _appId = appId;
            }

            public bool registerApp(string appId)
            {
                _registered = appId ?? _appId;
                return !string.IsNullOrEmpty(_registered);
            }

            public bool isWXAppInstalled() => true;

            /// <summary>
            /// This always returns true, while the WeChat SDK checks whether the installed WeChat
            /// version supports the open API.
            /// </summary>
            public bool isWXAppSupportAPI() => true;

            public bool openWXApp() => true;

            /// <summary>Hands the request to WeChat (the outbox); false before registerApp or without a message.</summary>
            public bool sendReq(BaseReq req)
            {
                if (string.IsNullOrEmpty(_registered) || !(req is SendMessageToWX.Req r) || r.message == null) return false;
                WXMediaMessage m = r.message;
                var fields = new List<(string, string)>
                {
                    ("app", _registered), ("transaction", r.transaction), ("scene", r.scene.ToString()),
                    ("title", m.title), ("description", m.description)
                };
                byte[] image = null;
                switch (m.mediaObject)
                {
                    case WXTextObject t: fields.Add(("type", "text")); fields.Add(("text", t.text)); break;
                    case WXImageObject i: fields.Add(("type", "image")); image = i.imageData; fields.Add(("imagePath", i.imagePath)); break;
                    case WXWebpageObject w: fields.Add(("type", "webpage")); fields.Add(("url", w.webpageUrl)); break;
                    case WXVideoObject v: fields.Add(("type", "video")); fields.Add(("url", v.videoUrl)); break;
                    default: return false;
                }
                if (m.thumbData != null) fields.Add(("thumb", m.thumbData.Length + " bytes"));
                Outbox.Write("wechat", image, fields);
                return true;
            }
        }
    }
}

namespace com.sina.weibo.sdk.api
{
    public class TextObject
    {
        public string text;
    }

    public class ImageObject
    {
        public byte[] imageData;

        /// <summary>
        /// The Weibo SDK compresses the bitmap into new image bytes, while here imageData is the
        /// same encoded bytes the bitmap was made from, with no re-encoding. A null bitmap leaves
        /// imageData null.
        /// </summary>
        public void setImageObject(android.graphics.Bitmap bitmap) => imageData = bitmap?.Data;
    }

    public class WeiboMultiMessage
    {
        public TextObject textObject;
        public ImageObject imageObject;
    }
}

namespace com.sina.weibo.sdk.api.share
{
    using com.sina.weibo.sdk.api;

    public class SendMultiMessageToWeiboRequest
    {
        public string transaction;
        public WeiboMultiMessage multiMessage;
    }

    public interface IWeiboShareAPI
    {
        bool registerApp();
        bool isWeiboAppInstalled();
        bool sendRequest(android.app.Activity activity, SendMultiMessageToWeiboRequest request);
    }

    public class WeiboShareSDK
    {
        public static IWeiboShareAPI createWeiboAPI(android.content.Context context, string appKey) => new Api(appKey);

        private sealed class Api : IWeiboShareAPI
        {
            private readonly string _appKey;
            private bool _registered;

            internal Api(string appKey)
            {
                _appKey = appKey;
            }

            public bool registerApp()
            {
                _registered = !string.IsNullOrEmpty(_appKey);
                return _registered;
            }

            public bool isWeiboAppInstalled() => true;

            /// <summary>Hands the message to Weibo (the outbox); false before registerApp or without a message.</summary>
            public bool sendRequest(android.app.Activity activity, SendMultiMessageToWeiboRequest request)
            {
                WeiboMultiMessage m = request?.multiMessage;
                if (!_registered || m == null || (m.textObject == null && m.imageObject == null)) return false;
                Outbox.Write("weibo", m.imageObject?.imageData, new List<(string, string)>
                {
                    ("app", _appKey), ("transaction", request.transaction), ("text", m.textObject?.text)
                });
                return true;
            }
        }
    }
}
