/*
 * Keeps the main camera's projection matrix matched to Vuforia's primary camera, and mirrors it
 * vertically when the front-camera flag is set and a target is lost. While enabled it listens on
 * the event center. A camera-switch event stores the flag and adds or removes an InvertCulling
 * helper on the main camera. Target found and lost events then copy or flip the projection. Start
 * caches both cameras in the nested static Camera class, then copies the projection once after the
 * first end of frame.
 */
using IxvaLin.Core;
using IxvaLin.Core.Event;
using UnityEngine;

namespace IxvaLin.App
{
    public class ProjectionController : MonoBehaviour, IEventListener<string>
    {
        /// <summary>
        /// Turns GL.invertCulling on before its camera renders, and only while invert is true. It
        /// always resets it after that camera renders, so the setting does not carry over into
        /// other cameras' rendering.
        /// </summary>
        private class InvertCulling : MonoBehaviour
        {
            public bool invert;

            private void OnPreRender()
            {
                if (invert)
                {
                    GL.invertCulling = true;
                }
            }

            private void OnPostRender()
            {
                GL.invertCulling = false;
            }
        }

        /// <summary>
        /// The cameras the projection is copied between: the scene's main camera and Vuforia's.
        /// </summary>
        private static class Camera
        {
            internal static UnityEngine.Camera main;
            internal static UnityEngine.Camera background;
        }

        private bool _isFront;
        private InvertCulling _invertCulling;

        /// <summary>
        /// The cameras are cached only after this wait, and Invoke reads them, so an event handled
        /// earlier would find them unset.
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();

            Camera.main = UnityEngine.Camera.main;
            Camera.background = Vuforia.VuforiaBehaviour.Instance.PrimaryCamera;

            Camera.main.projectionMatrix = Camera.background.projectionMatrix;
        }

        private void OnEnable()
        {
            EventCenter.RegisterListener(this);
        }

        private void OnDisable()
        {
            EventCenter.UnRegisterListener(this);
        }

        public void Invoke(Event<string> @event)
        {
            switch (@event.Name)
            {
                case "ActionResponds/Camera Switched":
                    _isFront = @event.GetData<bool>();
                    if (_isFront)
                    {
                        // The new helper starts with invert false, so culling stays normal until a
                        // target is found.
                        _invertCulling = Camera.main.gameObject.AddComponent<InvertCulling>();
                    }
                    else
                    {
                        if (_invertCulling) Destroy(_invertCulling);
                        _invertCulling = null;
                    }

                    break;

                case "TargetTracker/Target Found":
                    if (_isFront)
                    {
                        Camera.main.projectionMatrix = Camera.background.projectionMatrix;
                        _invertCulling.invert = true;
                    }
                    else
                    {
                        Camera.main.projectionMatrix = Camera.background.projectionMatrix;
                    }

                    break;

                case "TargetTracker/Target Lost":
                    if (_isFront)
                    {
                        // Post-multiplying by Scale(1, -1, 1) negates y before projection, so a
                        // view-space point at y 2 is drawn where y -2 would be, mirroring the
                        // image vertically.
                        Camera.main.projectionMatrix = Camera.background.projectionMatrix * Matrix4x4.Scale(new Vector3(1, -1, 1)); _invertCulling.invert = false;
                    }
                    else
                    {
                        Camera.main.projectionMatrix = Camera.background.projectionMatrix;
                    }

                    break;
            }
        }
    }
}
