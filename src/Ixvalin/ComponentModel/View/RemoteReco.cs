/*
 * Puts a loading indicator on the tracked target while its content loads, and removes it once the
 * target is loaded, destroyed or fails. The indicator is a prefab under Views/ named by _style,
 * loaded asynchronously and kept in _loading. _loading holds at most one live instance, and
 * HideIndicator clears it. Nothing happens while there is no current trackable.
 */
using System.Collections;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(RemoteRecoViewModel))]
    public sealed class RemoteReco : View<RemoteRecoViewModel>
    {
        /// <summary>
        /// Name of the indicator prefab under Resources/Views.
        /// </summary>
        [SerializeField] private string _style = "ProgressPie";
        private GameObject _loading = null;

        [PropertyChangedCallback("TargetState")]
        private IEnumerator OnTargetStateChanged()
        {
            if (!Context.CurrentTrackable)
            {
                yield break;
            }

            switch (Context.TargetState)
            {
                case TargetState.Loading:
                    // An indicator already showing for a repeated Loading is kept rather than
                    // duplicated.
                    if (_loading)
                    {
                        yield break;
                    }
                    var request = Resources.LoadAsync<GameObject>("Views/" + _style);
                    yield return request;
                    // The state may have moved on, or a later Loading made the indicator, while
                    // the asset loaded.
                    if (Context.TargetState != TargetState.Loading || _loading)
                    {
                        yield break;
                    }
                    var template = request.asset as GameObject;
                    if (template)
                    {
                        _loading = Instantiate(template);
                        if (_loading)
                        {
                            var viewmodel = _loading.GetComponent<SceneViewModel>();
                            if (viewmodel)
                            {
                                // The indicator is placed under the trackable, scaled to a
                                // thousandth and turned 90° about X. The prefab is expected to
                                // have a Canvas, which is given the main camera.
                                _loading.transform.SetParent(Context.CurrentTrackable.transform, false);
                                _loading.transform.localScale = Vector3.one / 1000f;
                                _loading.transform.localRotation = Quaternion.Euler(90, 0, 0);
                                _loading.GetComponent<Canvas>().worldCamera = Camera.main;
                            }
                            // Shows the indicator a frame after it was made, rather than in the
                            // same frame.
                            yield return null;
                            // Hidden meanwhile: HideIndicator has already let it go.
                            if (!_loading)
                            {
                                yield break;
                            }
                            var uiview = _loading.GetComponent<UIView>();
                            if (uiview)
                            {
                                uiview.Show();
                            }
                        }
                    }
                    break;
                // Loaded, Destroyed and Error all drop the indicator; any other state leaves it in
                // place.
                case TargetState.Loaded:
                case TargetState.Destroyed:
                    HideIndicator();
                    break;
                case TargetState.Error:
                    HideIndicator();
                    break;
            }
        }

        private void HideIndicator()
        {
            if (_loading)
            {
                var uiview = _loading.GetComponent<UIView>();
                if (uiview)
                {
                    // The view's Hide runs at once and the object is destroyed half a second
                    // later, giving the hide time to play. Without a UIView the object is
                    // destroyed at once.
                    uiview.Hide();
                    Destroy(_loading, 0.5f);
                }
                else
                {
                    Destroy(_loading);
                }
                // Forgotten at once, so a Loading within the 0.5 s makes a new indicator.
                _loading = null;
            }
        }
    }
}
