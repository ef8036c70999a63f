/*
 * Wraps the WeChat Android SDK in a singleton: each public method forwards to the nested Android
 * class, which reaches the Java SDK through Unity's JNI bridge. Register must run first, since it
 * creates the shared API object that all the other public methods use. Each send method builds an
 * SDK media object and wraps it in a media message with its title and description. It then posts
 * that message in a send request tagged with a scene and a transaction string and returns the
 * SDK's bool result.
 */
using UnityEngine;
using IxvaLin.Core.Utilities;

namespace IxvaLin.Core.WeChat
{		
		public class WeChatWrapper : SingleInstance<WeChatWrapper>
		{
		
				private static class Android
				{
						/// <summary>
						/// Set only by Register, so it stays null until then.
						/// </summary>
						private static AndroidJavaObject api;

						internal static bool Register (string id)
						{
								// Unity's current Activity is the Android context that the SDK
								// factory needs.
								var player = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");							
								var context = player.GetStatic<AndroidJavaObject> ("currentActivity");

								var factory = new AndroidJavaClass ("com.tencent.mm.sdk.openapi.WXAPIFactory");

								api = factory.CallStatic<AndroidJavaObject> ("createWXAPI", context, id); // 拿到微信API并注册APP ID								
								return api.Call<bool> ("registerApp", id);
						}

						internal static bool IsInstalled ()
						{
								return api.Call<bool> ("isWXAppInstalled");
						}

						internal static bool IsAPISupported ()
						{
								return api.Call<bool> ("isWXAppSupportAPI");
						}

						internal static bool Open ()
						{
								return api.Call<bool> ("openWXApp");
						}

						internal static bool SendText (string text, Scene scene)
						{
								// The text serves both as the text object's content and as the
								// message description.
								var _text = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.WXTextObject", text);
								var _msg = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.WXMediaMessage", _text);

								_msg.Set<string> ("description", text);

								var _req = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.SendMessageToWX$Req");

								// The transaction string is the kind prefix followed by the
								// current local time in the long time pattern.
								_req.Set<string> ("transaction", "text" + System.DateTime.Now.ToString ("T"));
								_req.Set<AndroidJavaObject> ("message", _msg);
								// The Scene value is sent as its int: Contact 0, Timeline 1 and
								// Collection 2, in declaration order.
								_req.Set<int> ("scene", (int)scene);

								return api.Call<bool> ("sendReq", _req);
						}

						internal static bool SendImage (string title, string desc, byte[] buffer, Scene scene)
						{
								var _image = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.WXImageObject", buffer);
								var _msg = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.WXMediaMessage", _image);

								_msg.Set<string> ("description", desc);
								_msg.Set<string> ("title", title);

								var _req = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.SendMessageToWX$Req");

								_req.Set<string> ("transaction", "image" + System.DateTime.Now.ToString ("T"));
								_req.Set<AndroidJavaObject> ("message", _msg);
								_req.Set<int> ("scene", (int)scene);

								return api.Call<bool> ("sendReq", _req);
						}

						internal static bool SendUrl (string url, string title, string desc, Scene scene)
						{
								var _url = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.WXWebpageObject", url);
								var _msg = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.WXMediaMessage", _url);

								_msg.Set<string> ("description", desc);
								_msg.Set<string> ("title", title);

								var _req = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.SendMessageToWX$Req");

								_req.Set<string> ("transaction", "webpage" + System.DateTime.Now.ToString ("T"));
								_req.Set<AndroidJavaObject> ("message", _msg);
								_req.Set<int> ("scene", (int)scene);

								return api.Call<bool> ("sendReq", _req);
						}

						internal static bool SendVideo (string url, string title, string desc, Scene scene)
						{
								// Unlike the other media objects, the video object is built empty,
								// and its URL is set as a field afterwards.
								var _video = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.WXVideoObject");
								_video.Set<string> ("videoUrl", url);

								var _msg = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.WXMediaMessage", _video);

								_msg.Set<string> ("description", desc);
								_msg.Set<string> ("title", title);

								var _req = new AndroidJavaObject ("com.tencent.mm.sdk.modelmsg.SendMessageToWX$Req");

								_req.Set<string> ("transaction", "webpage" + System.DateTime.Now.ToString ("T"));
								_req.Set<AndroidJavaObject> ("message", _msg);
								_req.Set<int> ("scene", (int)scene);

								return api.Call<bool> ("sendReq", _req);
						}

						internal static void ShareText (string text, string title)
						{
								// Uses the Android system share sheet instead of the SDK, so it
								// needs no prior Register. A plain-text ACTION_SEND intent with
								// subject and text extras is shown in a chooser titled with the
								// current activity's title.
								var intent = new AndroidJavaObject ("android.content.Intent", new AndroidJavaClass ("android.content.Intent").GetStatic<string> ("ACTION_SEND"));

								intent.Call<AndroidJavaObject> ("setType", "text/plain");
								intent.Call<AndroidJavaObject> ("putExtra", new AndroidJavaClass ("android.content.Intent").GetStatic<string> ("EXTRA_SUBJECT"), title);
								intent.Call<AndroidJavaObject> ("putExtra", new AndroidJavaClass ("android.content.Intent").GetStatic<string> ("EXTRA_TEXT"), text);
								intent.Call<AndroidJavaObject> ("setFlags", new AndroidJavaClass ("android.content.Intent").GetStatic<int> ("FLAG_ACTIVITY_NEW_TASK"));

								var playerClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
								var currentActivity = playerClass.GetStatic<AndroidJavaObject> ("currentActivity");
								currentActivity.Call ("startActivity", new AndroidJavaClass ("android.content.Intent").CallStatic<AndroidJavaObject> ("createChooser", intent, currentActivity.Call<AndroidJavaObject> ("getTitle")));
						}
				}
				
				public WeChatWrapper ()
				{	
				}

				/// <summary>
				/// Only the id reaches the SDK, which uses it both to create the API object and to
				/// register the app.
				/// </summary>
				public bool Register (string id, string desc = null)
				{
						return Android.Register (id);
				}

				public bool IsInstalled ()
				{
						return Android.IsInstalled ();
				}

				public bool IsAPISupported ()
				{
						return Android.IsAPISupported ();
				}

				public bool Open ()
				{
						return Android.Open ();
				}

				public bool SendText (string text, Scene scene, WeChatCallback callback)
				{
						return Android.SendText (text, scene);
				}

				public bool SendImage (Texture2D texture, string title, string desc, Scene scene, WeChatCallback callback)
				{
						// The texture is JPEG-encoded here, so the Android side receives only raw
						// image bytes.
						byte[] buffer = texture.EncodeToJPG ();			
						return Android.SendImage (title, desc, buffer, scene);
				}

				public bool SendUrl (string url, string title, string desc, Scene scene, WeChatCallback callback)
				{
						return Android.SendUrl (url, title, desc, scene);
				}

				public bool SendVideo (string url, string title, string desc, Scene scene, WeChatCallback callback)
				{
						return Android.SendVideo (url, title, desc, scene);
				}

				/// <summary>
				/// Share target carried in each send request.
				/// </summary>
				public enum Scene
				{
						Contact,
						Timeline,
						Collection
				}

				/// <summary>
				/// Result codes a callback may report, with zero for success and negative values
				/// for failures.
				/// </summary>
				public enum WeChatCode
				{
						Success = 0,
						Common = -1,
						UserCancel = -2,
						SentFail = -3,
						AuthDeny = -4,
						Unsupport = -5
				}

				/// <summary>
				/// Callback shape for a request's outcome: the request type, a WeChatCode and a
				/// description.
				/// </summary>
				public delegate void WeChatCallback (int requestType, WeChatCode errorCode, string errorDesc);
		}
}
