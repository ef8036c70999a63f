/*
 * In Awake, adds a RemotePlayer to its GameObject and copies the inspector-set graphics, text,
 * loading effect and playback settings into it and its Context.
 */
using FlexiFramework.Tween.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.External
{
  public sealed class ExternalPlayer : MonoBehaviour
  {
    public bool autoPlay;

    public Graphic failed;

    public Graphic loading;

    public TweenSprites loadingFx;

    public bool loop;

    public Graphic play;

    public Text progressText;

    public bool supportFullscreen = true;

    public string url;

    private void Awake()
    {
      // On an active object, Unity runs the added component's Awake inside AddComponent, so these
      // fields are assigned after that Awake but before its Start.
      var player = gameObject.AddComponent<ComponentModel.View.RemotePlayer>();
      player._failed = failed;
      player._loading = loading;
      player._loadingFx = loadingFx;
      player._play = play;
      player._progressText = progressText;
      player.Context._autoPlay = autoPlay;
      player.Context._loop = loop;
      player.Context._supportFullscreen = supportFullscreen;
      player.Context._url = url;
    }
  }
}
