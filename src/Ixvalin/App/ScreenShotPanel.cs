/*
 * Handles screenshot commands from EventCenter while the panel is enabled. It captures the screen
 * into the RawImage, saves it as a JPG, or shares it to a WeChat contact, the WeChat timeline or
 * Weibo. The panel owns the captured texture, destroying it before replacing it and when the panel
 * is disabled.
 */
using IxvaLin.Core;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.ScreenShot;
using IxvaLin.Core.Weibo;
using IxvaLin.Core.WeChat;
using UnityEngine;
using UnityEngine.UI;
using IUserCommand = IxvaLin.Core.Event.IEventListener<string>;
using CommandEvent = IxvaLin.Core.Event.Event<string>;
using WeChatCode = IxvaLin.Core.WeChat.WeChatWrapper.WeChatCode;

namespace IxvaLin.App
{
	public class ScreenShotPanel : MonoBehaviour, IUserCommand
	{
		[SerializeField]
		private RawImage _image;
		[SerializeField]
		private Animator _hint;

		private void OnEnable ()
		{
			// Registering here and unregistering in OnDisable limits command handling to while the
			// panel is active.
			EventCenter.RegisterListener(this);
		}

		private void OnDisable ()
		{
			EventCenter.UnRegisterListener(this);
			Destroy (_image.texture);
		}

        public void Invoke(CommandEvent @event)
        {
            switch (@event.Name)
            {
                case "UserActions/Take Screenshot":
                    // The previous capture is destroyed first so that repeated captures do not
                    // leave old textures allocated.
                    Destroy (_image.texture);
                    _image.texture = SingleInstance<ScreenShotWrapper>.Instance.CaptureScreen();
                    break;
                case "UserActions/Save Screenshot":
                    // The cast yields null when the texture is not a Texture2D.
                    SingleInstance<ScreenShotWrapper>.Instance.SaveTexture(_image.texture as Texture2D, ScreenShotWrapper.Format.JPG);
                    _hint.SetTrigger("toggle");
                    break;
                case "UserActions/Share Screenshot":
                    // The event's string data picks the share target; a string that matches no
                    // case is ignored.
                    ShareImage(@event.GetData<string>());
                    break;
            }
        }

		private void ShareImage (string type)
		{
			switch (type) {
				case "friend":
					// The title and description are looked up by key in LanguageManager. The empty
					// callback ignores the result.
					SingleInstance<WeChatWrapper>.Instance.SendImage (_image.texture as Texture2D, SingleInstance<LanguageManager>.Instance["Shared from IxvaLin"], SingleInstance<LanguageManager>.Instance["Get IxvaLin now"], WeChatWrapper.Scene.Contact, (int a, WeChatCode b, string c) => { });
					break;
				case "timeline":
					SingleInstance<WeChatWrapper>.Instance.SendImage (_image.texture as Texture2D, SingleInstance<LanguageManager>.Instance["Shared from IxvaLin"], SingleInstance<LanguageManager>.Instance["Get IxvaLin now"], WeChatWrapper.Scene.Timeline, (int a, WeChatCode b, string c) => { });
					break;
				case "weibo":
					SingleInstance<WeiboWrapper>.Instance.SendImage (_image.texture as Texture2D, SingleInstance<LanguageManager>.Instance["Shared from IxvaLin"], SingleInstance<LanguageManager>.Instance["Get IxvaLin now"], (a) => { });
					break;
			}
		}
	}
}
