using System;
using System.Collections;
using Ixvalin.ComponentModel;
using Ixvalin.External;
using Newtonsoft.Json.Linq;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.Graphical
{
	/// <summary>
	/// Content of a recognised image, built under its trackable from the image's scene JSON. Wait on
	/// it with yield return; Success tells whether it loaded. Two kinds are read:
	/// {"category": "TwoD", "elements": [{"type": "Image"|"Video"|"Audio", "src": url,
	///   "autoplay": bool, "loop": bool} or {"type": "Text", "text": string}]}, a canvas lying on the
	/// target with one child per element (an element with "command": "OpenUrl", "url": url sends
	/// that command to the app when tapped); and {"category": "Unity", "bundle": url, "asset": name},
	/// the named object of an asset bundle.
	/// </summary>
	public sealed class Scene : CustomYieldInstruction
	{
		private readonly JToken _json;
		private readonly TrackableViewModel _owner;
		private GameObject _root;
		private bool _done;

		internal Scene(JToken json, TrackableViewModel owner)
		{
			_json = json;
			_owner = owner;
			Category = Parse<SceneCategory>(json["category"]);
		}

		public event Action<float> ProgressChanged;

		public SceneCategory Category { get; private set; }

		public bool Success { get; private set; }

		/// <summary>
		/// The object holding the content, or null before it is built and after Unload.
		/// </summary>
		public GameObject Root {
			get { return _root; }
		}

		public override bool keepWaiting {
			get { return !_done; }
		}

		public void Unload()
		{
			if (_root) {
				Object.Destroy(_root);
			}
			_root = null;
		}

		internal IEnumerator Load()
		{
			IEnumerator load;
			switch (Category) {
				case SceneCategory.TwoD:
					load = LoadTwoD();
					break;
				case SceneCategory.Unity:
					load = LoadUnity();
					break;
				default:
					Debug.LogWarning("Unsupported scene category: " + Category);
					load = null;
					break;
			}
			if (load != null) {
				yield return _owner.StartCoroutine(load);
			}
			if (!Success) {
				Unload();
			}
			_done = true;
		}

		private IEnumerator LoadTwoD()
		{
			_root = new GameObject("TwoDScene", typeof(RectTransform));
			_root.transform.SetParent(_owner.transform, false);
			// A canvas at 1/1000 scale tilted 90 degrees lies flat on the target at world scale.
			_root.transform.localScale = Vector3.one / 1000f;
			_root.transform.localRotation = Quaternion.Euler(90, 0, 0);
			var canvas = _root.AddComponent<Canvas>();
			canvas.worldCamera = Camera.main;
			_root.AddComponent<TwoDSceneViewModel>();

			var elements = _json["elements"] as JArray ?? new JArray();
			for (int i = 0; i < elements.Count; i++) {
				var element = elements[i];
				var type = Parse<ElementType>(element["type"]);
				var go = new GameObject(type.ToString(), typeof(RectTransform));
				go.transform.SetParent(_root.transform, false);
				var src = (string)element["src"];
				var autoplay = element["autoplay"] != null && (bool)element["autoplay"];
				var loop = element["loop"] != null && (bool)element["loop"];
				switch (type) {
					case ElementType.Text:
						go.AddComponent<Text>().text = (string)element["text"];
						break;
					case ElementType.Image:
						using (var www = new WWW(src, true)) {
							yield return www;
							if (!string.IsNullOrEmpty(www.error)) {
								Debug.LogError(www.error);
								yield break;
							}
							go.AddComponent<RawImage>().texture = www.texture;
						}
						break;
					case ElementType.Video:
						// The player plays a local file, so the video is fetched into the cache first.
						string file;
						using (var www = new WWW(src, true)) {
							yield return www;
							if (!string.IsNullOrEmpty(www.error) || !WWW.GetCacheUrl(src, out file)) {
								Debug.LogError(www.error ?? "failed to retrieve " + src);
								yield break;
							}
						}
						go = Player(go, type);
						var video = go.GetComponent<VideoPlayerViewModel>();
						// The player draws its frames on the element's image.
						video.GetComponent<MediaPlayerCtrl>().m_TargetMaterial = new[] { go };
						video.Load(file, autoplay, loop);
						break;
					case ElementType.Audio:
						using (var www = new WWW(src, true)) {
							yield return www;
							if (!string.IsNullOrEmpty(www.error)) {
								Debug.LogError(www.error);
								yield break;
							}
							go = Player(go, type);
							var audio = go.GetComponent<AudioPlayerViewModel>();
							audio.Foreground = (string)element["text"];
							audio.Load(www.audioClip, autoplay, loop);
						}
						break;
				}
				var command = Parse<CommandType>(element["command"]);
				if (command != CommandType.None) {
					var sender = go.AddComponent<ExternalSender>();
					sender.message = (ExternalSender.CommandType)Enum.Parse(typeof(ExternalSender.CommandType), command.ToString());
					sender.value.@string = (string)element["url"];
					go.AddComponent<TapGesture>().Tapped += (o, e) => sender.Send();
				}
				OnProgress((i + 1f) / elements.Count);
			}
			Success = true;
		}

		private IEnumerator LoadUnity()
		{
			using (var www = new WWW((string)_json["bundle"], true)) {
				www.ProgressChanged += OnProgress;
				yield return www;
				if (!string.IsNullOrEmpty(www.error)) {
					Debug.LogError(www.error);
					yield break;
				}
				var bundle = www.assetBundle;
				if (!bundle) {
					yield break;
				}
				var template = bundle.LoadAsset<GameObject>((string)_json["asset"]);
				if (template) {
					_root = Object.Instantiate(template);
					_root.transform.SetParent(_owner.transform, false);
					_root.AddComponent<UnitySceneViewModel>();
					Success = true;
				}
				bundle.Unload(false);
			}
		}

		private void OnProgress(float progress)
		{
			if (ProgressChanged != null) {
				ProgressChanged(progress);
			}
		}

		/// <summary>
		/// A player element is made from its view's prefab (Views/VideoPlayer, Views/AudioPlayer), in the
		/// place of the plain element object.
		/// </summary>
		private static GameObject Player(GameObject element, ElementType type)
		{
			var go = Object.Instantiate(Resources.Load<GameObject>("Views/" + type + "Player"), element.transform.parent, false);
			go.name = element.name;
			Object.Destroy(element);
			return go;
		}

		private static T Parse<T>(JToken token) where T : struct
		{
			T value;
			Enum.TryParse((string)token, true, out value);
			return value;
		}
	}

	/// <summary>
	/// Starts building a scene under its trackable.
	/// </summary>
	public static class SceneFactory
	{
		public static Scene Build(JToken json, TrackableViewModel owner)
		{
			var scene = new Scene(json, owner);
			owner.StartCoroutine(scene.Load());
			return scene;
		}
	}
}
