/*
 * Load module that turns each downloaded Vuforia object-target database into tracked AR content.
 * For every DataSet in DataList it finds the Resource with the same key, then loads and activates
 * the database file from the download directory. For each trackable it finds the scene's
 * TrackableBehaviour with the same name and attaches handlers, an ARObjectManager holding the
 * dataset and image, a content GameObject and a hidden cube mesh. Unique datasets get a
 * DefaultTrackableEventHandler on the content; other datasets load a model asset instead and skip
 * the trackable when none loads. Load, activation and sizing failures are logged, not thrown.
 */
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Vuforia;
using DataSet = IxvaLin.Core.Data.DataSet;
using Image = IxvaLin.Core.Data.Image;

namespace IxvaLin.App
{
    public class DatabaseLoader : MonoModule<DatabaseLoader>
    {
        protected override void OnEnter()
        {
            base.OnEnter();
            EventCenter.RaiseEvent(this, "DatabaseLoader/Started");
        }

        protected override IEnumerator OnExecute()
        {
            ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

            foreach (DataSet dataSet in DataList.Instance)
            {
                // Maps image id to Image so a trackable, whose name is parsed as an int, can be
                // looked up by id; ToDictionary throws if two images share an id.
                Dictionary<int, Image> imageDictionary = dataSet.images.ToDictionary(t => t.id);

                Vuforia.DataSet currentDataset = tracker.CreateDataSet();

                Resource resource = ResourceList.Instance.Find(x => x.key == dataSet.key);

                // STORAGE_ABSOLUTE makes Vuforia treat the combined path as a file-system path.
                if (currentDataset.Load(Path.Combine(Configuration.Default.App.DownLoadDirectory, resource.path), VuforiaUnity.StorageType.STORAGE_ABSOLUTE) == false)
                {
                    Debug.LogError("dataset loaded failed");
                }

                if (tracker.ActivateDataSet(currentDataset) == false)
                {
                    Debug.LogErrorFormat("The dataset {0} of has been activated failed", Path.GetFileNameWithoutExtension(currentDataset.Path));
                }

                foreach (Trackable trackable in currentDataset.GetTrackables())
                {
                    // First throws when no image in the dataset has a key equal to the trackable's
                    // name.
                    Image image = dataSet.images.First(t => t.key == trackable.Name);

                    // A trackable is matched to its scene behaviour by name, and each behaviour
                    // with that name gets its own content object.
                    foreach (TrackableBehaviour behaviour in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours())
                    {
                        if (behaviour.TrackableName != trackable.Name)
                        {
                            continue;
                        }

                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("using {0} ", trackable.Name);

                        GameObject content = new GameObject(trackable.Name);

                        if (dataSet.unique)
                        {
                            sb.Append("uniquely ");
                            content.AddComponent<DefaultTrackableEventHandler>();
                        }
                        else
                        {
                            sb.Append("augmented with model ");

                            // This TurnOffBehaviour goes on the content object; the tracked
                            // behaviour's object gets a separate one further down.
                            content.AddComponent<TurnOffBehaviour>();

                            string dir = Path.Combine(Configuration.Default.App.DownLoadDirectory, image.directory);
                            string path = Path.Combine(dir, image.path);

                            // A null model makes continue skip all of the setup below for this
                            // behaviour, so it gets no handlers, manager or mesh.
                            GameObject model = DownloadManager.Instance.LoadAssetFromFile<GameObject>(path);
                            if (model != null)
                            {
                                model.transform.SetParent(content.transform, false);
                                sb.Append(model.name);

                                MeshFilter modelFilter = model.GetMeshFilter();

                                // ARObject receives the sharedMesh of whichever filter
                                // GetMeshFilter returns for the model.
                                var targetContent = content.AddComponent<ARObject>();
                                targetContent.modelMesh = modelFilter.sharedMesh;
                            }
                            else
                            {
                                Debug.LogWarning("Object has no model, will be disabled.");
                                continue;
                            }
                        }

                        // The handler is added disabled, so its Start and Update do not run until
                        // something enables it; TargetHandler is attached next to it.
                        var defaultHandler = behaviour.gameObject.AddComponent<DefaultTrackableEventHandler>();
                        defaultHandler.enabled = false;

                        behaviour.gameObject.AddComponent<TurnOffBehaviour>();

                        behaviour.gameObject.AddComponent<TargetHandler>();

                        ARObjectManager targetObject = behaviour.gameObject.AddComponent<ARObjectManager>();
                        targetObject.TrackableID = image.id;
                        targetObject.Dataset = dataSet;
                        targetObject.Image = image;

                        string targetPath = Path.Combine(imageDictionary[int.Parse(trackable.Name)].directory, imageDictionary[int.Parse(trackable.Name)].path);

                        content.transform.SetParent(behaviour.gameObject.transform, false);

                        tracker.ActivateDataSet(currentDataset);
                        ObjectTarget target = (ObjectTarget)trackable;
                        // The size is width, height and depth times scale; for example, 0.2 by 0.3
                        // by 0.1 with scale 2 gives 0.4 by 0.6 by 0.2. If Vuforia rejects the
                        // size, the behaviour keeps its handlers and content but gets no renderer
                        // or mesh, and the loop does not yield for it.
                        if (!target.SetSize(new Vector3(image.width, image.height, image.depth) * image.scale))
                        {
                            Debug.LogError("size set failed");
                            continue;
                        }

                        // With the renderer disabled, the cube mesh assigned below is present on
                        // the object but never drawn.
                        MeshRenderer mr = behaviour.gameObject.AddComponentIfMissing<MeshRenderer>();

                        mr.enabled = false;

                        MeshFilter meshFilter = behaviour.gameObject.AddComponentIfMissing<MeshFilter>();
                        // CreatePrimitive adds a cube GameObject to the scene on every call, so it
                        // is destroyed once its mesh is taken. Reading .mesh gives this filter its
                        // own copy of the mesh.
                        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        meshFilter.mesh = cube.GetComponent<MeshFilter>().mesh;
                        Destroy(cube);

                        // The coroutine yields for one frame after each behaviour that is fully
                        // set up.
                        yield return null;
                    }
                }
            }
            yield return null;
        }

        protected override void OnExit()
        {
            base.OnExit();
            EventCenter.RaiseEvent(this, "DatabaseLoader/Finished");
        }
    }
}
