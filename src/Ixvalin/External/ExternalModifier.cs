/*
 * When Start runs, copies the interaction, transform, overlay, muting and broadcast settings set
 * in the inspector onto a UnitySceneViewModel on the same GameObject. Without that component
 * nothing happens. Values are copied once, so later changes to these fields do not reach the view
 * model.
 */
using Ixvalin.ComponentModel;
using FlexiFramework.Tween;
using UnityEngine;

namespace Ixvalin.External
{
  public sealed class ExternalModifier : MonoBehaviour
  {
    public bool interaction = true;
    public bool translate = true;
    public bool zoom = true;
    public bool rotate = true;
    public bool overlay = true;
    public Vector3 overlayPosition = new Vector3(0f, 0f, 800f);
    public Vector3 overlayRotation;
    public float overlayDuration = 0.5f;
    public EasingCurve.EaseType overlayEase = EasingCurve.EaseType.EaseOutQuint;
    public bool autoMute = true;
    public bool broadcast;

    private void Start()
    {
      var target = GetComponent<UnitySceneViewModel>();
      if (target)
      {
        target.interaction = interaction;
        target.translate = translate;
        target.zoom = zoom;
        target.rotate = rotate;
        target.overlay = overlay;
        target.overlayPosition = overlayPosition;
        target.overlayRotation = overlayRotation;
        target.overlayDuration = overlayDuration;
        target.overlayEase = overlayEase;
        target.autoMute = autoMute;
        target.broadcast = broadcast;
      }
    }
  }
}
