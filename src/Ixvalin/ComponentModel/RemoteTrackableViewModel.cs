/*
 * Holds the content shown for one recognized image target: its target id, cover image path and
 * asset bundle URL, filled in during recognition setup. When this target becomes the current
 * trackable, Load downloads the bundle, loads every scene in it additively and moves the scenes'
 * Player-tagged roots under this target's transform. Vuforia state changes decide which targets
 * stay enabled for recognition and when the current target's scenes and child objects are torn
 * down. A PreviewImageComplete event selects the one target whose tid matches.
 */
using System.Collections;
using System.IO;

using Vuforia;

using UnityEngine;
using UnityEngine.SceneManagement;

using System.Linq;

using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Networking.Policy;

using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.ComponentModel
{
    public sealed class RemoteTrackableViewModel : TrackableViewModel
    {
        public string tid;
        public string asset;
        public string cover;

        public string[] sceneNames;

        /// <summary>
        /// Kept so a teardown can unload a bundle whose Load was stopped before reaching its own
        /// Unload call.
        /// </summary>
        private AssetBundle _bundle;

        protected override void OnVuforiaStateChanged(VuforiaState state)
        {
            base.OnVuforiaStateChanged(state);
            switch (state)
            {
                case VuforiaState.Idle:
                    // Idle disables recognition on every target; only the current target during a
                    // preview also drops its content.
                    GetComponent<ImageTargetBehaviour>().enabled = false;
                    if (this.IsPreview && ReferenceEquals(this.CurrentTrackable, this))
                    {
                        // Stopping coroutines first ends any running Load before children and
                        // scenes are removed, so it cannot add objects afterwards.
                        this.StopAllCoroutines();
                        foreach (Transform child in this.transform)
                        {
                            Destroy(child.gameObject);
                        }
                        if (this.sceneNames != null)
                        {
                            foreach (var sceneName in this.sceneNames)
                            {
                                SceneManager.UnloadScene(sceneName);
                            }
                        }
                        // A Load stopped before its end leaves its bundle loaded.
                        if (this._bundle)
                        {
                            this._bundle.Unload(false);
                        }
                        this.CurrentTrackable = null;
                        this.TargetState = TargetState.Destroyed;
                    }
                    break;
                // While one target is tracked, every other target is disabled so no second target
                // can take over.
                case VuforiaState.Tracked:
                    if (!ReferenceEquals(this.CurrentTrackable, this))
                    {

                        GetComponent<ImageTargetBehaviour>().enabled = false;
                    }
                    break;
                case VuforiaState.Tracking:
                    // Returning to Tracking stops the current target's Load, clears its content
                    // and re-enables every other target for recognition.
                    if (ReferenceEquals(this.CurrentTrackable, this))
                    {
                        this.StopAllCoroutines();
                        foreach (Transform child in this.transform)
                        {
                            Destroy(child.gameObject);
                        }
                        if (this.sceneNames != null)
                        {
                            foreach (var sceneName in this.sceneNames)
                            {
                                SceneManager.UnloadScene(sceneName);
                            }
                        }
                        if (this._bundle)
                        {
                            this._bundle.Unload(false);
                        }
                        this.CurrentTrackable = null;
                        this.TargetState = TargetState.Destroyed;
                    }
                    else
                    {
                        // Targets that are not current are re-enabled so recognition can pick any
                        // of them again.
                        GetComponent<ImageTargetBehaviour>().enabled = true;
                    }
                    break;
            }

        }

        protected override void OnCurrentTrackableChanged(TrackableViewModel trackable)
        {
            base.OnCurrentTrackableChanged(trackable);

            // Load runs only on the target that has just become current; the others ignore the
            // change.
            if (ReferenceEquals(trackable, this))
            {
                StartCoroutine(this.Load());
            }
        }

        [EventCallback(ApplicationEvent.PreviewImageComplete)]
        private void OnPreview(string id)
        {
            // Every target receives the preview id; the one whose tid matches is enabled and made
            // current, the case in which OnCurrentTrackableChanged starts Load, and all others are
            // disabled.
            if (id != this.tid)
            {
                GetComponent<ImageTargetBehaviour>().enabled = false;
            }
            else
            {
                GetComponent<ImageTargetBehaviour>().enabled = true;
                this.CurrentTrackable = this;
            }
        }

        private IEnumerator Load()
        {
            // Without an asset URL nothing loads and TargetState is left unchanged.
            if (string.IsNullOrEmpty(this.asset))
            {
                Debug.LogWarning("Invalid asset", this);
                yield break;
            }

            this.TargetState = TargetState.Loading;
            EventDispatcher.QueueEvent(this, ApplicationEvent.DownloadScenesBegin);

            using (var www = new WWW(this.asset, true))
            {
                // A progress event is queued once per frame after each yield, so the last one may
                // arrive after the download has finished.
                while (www.keepWaiting)
                {
                    yield return null;
                    EventDispatcher.QueueEvent(this, ApplicationEvent.DownloadSceneProgressChanged, www.progress);
                }

                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError(www.error);
                    this.RaiseError(ApplicationError.DownloadScenesFailed);
                    yield break;
                }

                // Stored in _bundle before the checks so teardown can unload it if this coroutine
                // is stopped during the scene loading below.
                var assetbundle = this._bundle = www.assetBundle;
                if (!assetbundle)
                {
                    this.RaiseError(ApplicationError.DownloadScenesFailed);
                    yield break;
                }
                // Scene paths are reduced to file names without extension; these names are passed
                // to LoadSceneAsync and GetSceneByName and later used for unloading.
                this.sceneNames = assetbundle.GetAllScenePaths().Select(scene => Path.GetFileNameWithoutExtension(scene)).ToArray();
                foreach (var sceneName in this.sceneNames)
                {
                    // Scenes load one at a time, and each must finish loading before its root
                    // objects are inspected.
                    yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

                    var scene = SceneManager.GetSceneByName(sceneName);
                    foreach (var go in scene.GetRootGameObjects())
                    {
                        // Roots tagged EditorOnly are destroyed, roots tagged Player are attached
                        // to this target keeping their local transform, and any other roots stay
                        // where the scene placed them.
                        if (go.CompareTag("EditorOnly"))
                        {
                            Destroy(go);
                        }
                        else if (go.CompareTag("Player"))
                        {
                            go.transform.SetParent(this.transform, false);
                            go.AddComponent<UnitySceneViewModel>();
                        }
                    }
                }
                // Unload(false) frees the bundle's data but keeps the objects already loaded from
                // it.
                assetbundle.Unload(false);
            }
            
            // The short wait comes before DownloadScenesComplete is queued and the state becomes
            // Loaded.
            yield return new WaitForSeconds(0.2f);

            EventDispatcher.QueueEvent(this, ApplicationEvent.DownloadScenesComplete);
            this.TargetState = TargetState.Loaded;
        }
    }
}
