using System.Collections;
using System.IO;
using IxvaLin.App.Event;
using IxvaLin.Core;
using IxvaLin.Core.Event;
using IxvaLin.Core.Config;
using UnityEngine;

namespace IxvaLin.App
{
    public partial class ARObjectManager
    {
        /// <summary>
        /// Takes the target's content, showing the progress canvas meanwhile: first the object DatabaseLoader put
        /// under the target (named for the image, holding the model and its ARObject); once that is unloaded, the
        /// model is loaded again from its bundle (DownLoadDirectory/Image.directory/Image.path) the same way. The
        /// content follows the target's tracking state from then on. A unique data set's image has no model.
        /// </summary>
        protected virtual IEnumerator LoadCoroutine()
        {
            progressCanvas.SetActive(!Dataset.unique);
            yield return null;

            Transform loaded = Dataset.unique ? null : transform.Find(Image.key);
            GameObject content = loaded != null ? loaded.gameObject : null;
            if (content == null && !Dataset.unique)
            {
                string path = Path.Combine(Path.Combine(Configuration.Default.App.DownLoadDirectory, Image.directory ?? string.Empty), Image.path ?? string.Empty);
                GameObject model = DownloadManager.Instance.LoadAssetFromFile<GameObject>(path);
                if (model != null)
                {
                    content = new GameObject(Image.key);
                    tmpObjects.Add(content);
                    content.transform.SetParent(transform, false);
                    model.transform.SetParent(content.transform, false);
                    content.AddComponent<ARObject>().modelMesh = model.GetMeshFilter().sharedMesh;
                    content.GetComponent<ARObjectController>().IsTracked = IsTracked;

                    // One frame for the content's Start.
                    yield return null;

                    tmpObjects.Remove(content);

                    // Content made after its target was found hears that Found now, as content built earlier did.
                    if (IsTracked)
                        foreach (ARObject arObject in content.GetComponentsInChildren<ARObject>())
                            foreach (AREventListener listener in arObject.arEventListeners)
                                listener.Invoke(new Event<string>(this, "TargetTracker/Target Found", TrackableID));
                }
                else
                {
                    Debug.LogWarningFormat("{0}: no model at {1}", this, path);
                }
            }

            if (content != null)
            {
                content.GetComponent<ARObjectController>().IsTracked = IsTracked;
                gameObjects.Add(content);
                Debug.LogFormat("{0}: content {1} loaded", this, content.name);
            }

            progressCanvas.SetActive(false);
            coroutine = null;
        }
    }
}
