/*
 * Drives Vuforia image recognition against datasets read from folders on disk. Once the remote
 * check delivers a RemoteMap, entering the Tracking state runs Initialize, which loads and
 * activates each dataset folder under the configured root. It maps each trackable to its target
 * id, cover image and asset URL, and attaches a RemoteTrackableViewModel to each newly created
 * trackable behaviour. DownloadCollection tears all datasets down and clears Initialized so the
 * next Tracking state loads the folders again, while preview and close requests switch the Vuforia
 * state and wait on Initialized.
 */
using UnityEngine;
using Vuforia;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using System.Linq;

using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.Networking.Policy;

using WWW = Ixvalin.Networking.Policy.WWW;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Recognition view model.
    /// </summary>
    public sealed class RemoteRecoViewModel : RecognitionViewModel
    {
        [Configurable("vuforia.remote.root")]
        private string _root;

        /// <summary>
        /// Stays null until RemoteCheckComplete arrives; Initialize skips all dataset loading
        /// without it but still marks itself initialized.
        /// </summary>
        private RemoteMap _map;

        protected override void Awake()
        {
            base.Awake();
            this.VuforiaMode = VuforiaMode.Remote;
        }

        /// <summary>
        /// Before initialization there is no tracker to restart. The tracker is stopped across the
        /// camera switch and restarted only once the camera reports active again.
        /// </summary>
        protected override IEnumerator OnSwitchCamera()
        {
            if (!this.Initialized)
            {
                yield break;
            }

            TrackerManager.Instance.GetTracker<ObjectTracker>().Stop();
            yield return new WaitForEndOfFrame();
            while (!CameraDevice.Instance.IsActive())
            {
                yield return null;
            }
            TrackerManager.Instance.GetTracker<ObjectTracker>().Start();
        }

        protected override IEnumerator OnClose()
        {
            // Closing a preview returns to Idle and schedules the Paused event half a second
            // later; IsPreview, which RemoteTrackableViewModel checks in its Idle handling, is
            // cleared a frame after the switch.
            if (this.IsPreview)
            {
                // pause and hide unity scene
                this.VuforiaState = VuforiaState.Idle;
                EventDispatcher.ScheduleEvent(this, ApplicationEvent.Paused, 0.5f);

                yield return null;
                this.IsPreview = false;
            }
            else
            {
                // Outside a preview, closing returns to Tracking, which makes the current
                // trackable drop its loaded content.
                this.VuforiaState = VuforiaState.Tracking;
            }
        }

        protected override void OnVuforiaStateChanged(VuforiaState state)
        {
            base.OnVuforiaStateChanged(state);

            switch (state)
            {
                case VuforiaState.Idle:
                    break;
                // Initialize starts only from the Tracking state and only while not yet
                // initialized.
                case VuforiaState.Tracking:
                    if (!this.Initialized)
                    {
                        StartCoroutine(this.Initialize());
                    }
                    break;
            }
        }

        [EventCallback(ApplicationEvent.RemoteCheckComplete)]
        private void OnCheckComplete(RemoteMap map)
        {
            this._map = map;
        }

        /// <summary>
        /// Undoes what Initialize built: the tracker is stopped, every trackable behaviour and all
        /// datasets are destroyed, and Initialized is reset so the next Tracking state loads the
        /// folders again.
        /// </summary>
        [EventCallback(ApplicationCommand.DownloadCollection)]
        private void OnDownload()
        {
            if (this.Initialized)
            {
                this.Initialized = false;

                var tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                if (tracker.IsActive)
                {
                    tracker.Stop();
                }

                var stateManager = TrackerManager.Instance.GetStateManager();
                // The trackables are copied into an array first so their behaviours can be
                // destroyed while looping over them.
                var trackables = stateManager.GetTrackableBehaviours().Select(b => b.Trackable).ToArray();
                foreach (var trackable in trackables)
                {
                    stateManager.DestroyTrackableBehavioursForTrackable(trackable, true);
                }
                tracker.DestroyAllDataSets(false);
            }
        }

        [EventCallback(ApplicationCommand.PreviewCollectionImage)]
        private IEnumerator OnPreview(string id)
        {

            // Only one preview may run at a time; a second request is ignored while IsPreview is
            // set.
            if (this.IsPreview)
            {
                Debug.LogWarning("Collection preview is already being loaded");
                yield break;
            }

            EventDispatcher.QueueEvent(this, ApplicationEvent.Resumed);

            this.IsPreview = true;
            // Switching to Tracking starts Initialize if needed, and the loop below waits for it
            // to finish before the preview id is announced.
            this.VuforiaState = VuforiaState.Tracking;

            yield return null;

            if (!this.Initialized)
            {
                while (!this.Initialized)
                {
                    yield return null;
                }
            }

            // Each RemoteTrackableViewModel receives this id and enables only the target whose tid
            // matches; the state then moves to Lost.
            EventDispatcher.QueueEvent(this, ApplicationEvent.PreviewImageComplete, id);
            this.VuforiaState = VuforiaState.Lost;

        }

        private IEnumerator Initialize()
        {
            EventDispatcher.QueueEvent(this, ApplicationEvent.RecognitionInitializeBegin);

            yield return new WaitForSeconds(0.5f);

            if (this._map != null)
            {
                var tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                if (tracker.IsActive)
                {
                    tracker.Stop();
                }

                yield return new WaitForEndOfFrame();

                var idmap = new Dictionary<int, string>();
                var covermap = new Dictionary<int, string>();

                // CreateDirectory returns the existing directory when it is already there, so a
                // missing root gives an empty folder and no datasets rather than an exception.
                var root = Directory.CreateDirectory(Path.GetFullPath(WWW.ResolvePath(this._root)));
                var dirs = root.GetDirectories();
                foreach (var dir in dirs)
                {
                    // Only the first XML file of each folder is used; First throws when a folder
                    // contains none.
                    var xml = dir.GetFiles("*.xml").First();
                    var dataset = tracker.CreateDataSet();
                    // Datasets that fail to load or activate are destroyed and skipped, so one bad
                    // folder does not stop the others.
                    if (!dataset.Load(xml.FullName, VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
                    {
                        Debug.LogError("Failed to load dataset: " + xml.FullName);
                        tracker.DestroyDataSet(dataset, true);
                        continue;
                    }

                    if (!tracker.ActivateDataSet(dataset))
                    {
                        Debug.LogError("Failed to active dataset: " + xml.FullName);
                        tracker.DestroyDataSet(dataset, true);
                        continue;
                    }

                    var config = new FileInfo(Path.Combine(xml.DirectoryName, "config.info"));
                    if (config.Exists)
                    {
                        var doc = new XmlDocument();
                        // A null XmlResolver keeps the config file from pulling in external
                        // resources while it is parsed.
                        doc.XmlResolver = null;
                        doc.Load(config.FullName);
                        var trackables = dataset.GetTrackables().ToArray();
                        for (int i = 0; i < trackables.Length; i++)
                        {
                            // XPath positions are 1-based, so trackable i is matched with
                            // ImageTarget[i+1]: the first trackable with ImageTarget[1]. The
                            // config must list targets in the order the dataset returns them.
                            var target = (XmlElement)doc.SelectSingleNode(string.Format("QCARInfo/TargetSet/ImageTarget[{0}]", i + 1));
                            if (target == null || target.Attributes == null || target.Attributes["name"].Value != trackables[i].Name)
                            {
                                tracker.DestroyDataSet(dataset, true);
                                // A name mismatch destroys the dataset and the exception ends this
                                // coroutine, so Initialized stays false and
                                // RecognitionInitializeComplete is not queued.
                                throw new InvalidOperationException();
                            }

                            // Dictionary.Add throws if the same trackable ID comes up twice.
                            idmap.Add(trackables[i].ID, target.Attributes["targetId"].Value);
                            // The scaled image is preferred; otherwise the plain name.jpg path is
                            // used without checking that it exists.
                            var cover = Path.Combine(xml.DirectoryName, trackables[i].Name + "_scaled.jpg");
                            if (!File.Exists(cover))
                            {
                                cover = Path.Combine(xml.DirectoryName, trackables[i].Name + ".jpg");
                            }
                            covermap.Add(trackables[i].ID, "file://" + cover);
                        }
                    }

                }

                yield return new WaitForEndOfFrame();
                foreach (var behaviour in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours())
                {
                    // Only behaviours still carrying this name are set up; each is renamed to its
                    // trackable name, so behaviours handled by an earlier run are skipped.
                    if (behaviour.name != "New Game Object")
                    {
                        continue;
                    }
                    behaviour.gameObject.AddComponent<TurnOffBehaviour>();
                    behaviour.name = behaviour.Trackable.Name;
                    var trackable = behaviour.gameObject.AddComponent<RemoteTrackableViewModel>();
                    trackable.uid = behaviour.Trackable.ID;
                    // A dataset without config.info has no ids mapped: its targets get no tid,
                    // cover or asset.
                    idmap.TryGetValue(behaviour.Trackable.ID, out trackable.tid);
                    covermap.TryGetValue(behaviour.Trackable.ID, out trackable.cover);

                    // The asset is the first map entry whose target list contains this tid; a
                    // target found in no entry keeps asset null, which its Load reports as
                    // invalid.
                    var asset = this._map.Assets.FirstOrDefault(a => a.Targets.Contains(trackable.tid));
                    if (asset != null)
                    {
                        trackable.asset = WWW.ResolveUrl(this._map.Host + asset.File);
                    }
                }

                yield return new WaitForEndOfFrame();
                // The tracker is started only when not already active; a start failure is logged
                // and initialization still completes.
                if (!tracker.IsActive && !tracker.Start())
                {
                    Debug.LogError("Failed to start tracker");
                }
            }

            yield return new WaitForEndOfFrame();

            // Reached with or without a map, so the complete event and Initialized also follow a
            // run that loaded nothing.
            EventDispatcher.QueueEvent(this, ApplicationEvent.RecognitionInitializeComplete);

            this.Initialized = true;
        }
    }

}
