using System.Collections;
using System.IO;
using IxvaLin.Core;
using IxvaLin.Core.Config;
using UnityEngine;

namespace IxvaLin.App
{
    public partial class ARObjectManager
    {
        /// <summary>
        /// Loads the target's model from its bundle (DownLoadDirectory/Image.directory/Image.path) onto the target,
        /// showing the progress canvas meanwhile; the model follows the target's tracking state from then on.
        /// </summary>
        protected virtual IEnumerator LoadCoroutine()
        {
            progressCanvas.SetActive(true);
            yield return null;

            string path = Path.Combine(Path.Combine(Configuration.Default.App.DownLoadDirectory, Image.directory ?? string.Empty), Image.path ?? string.Empty);
            GameObject model = DownloadManager.Instance.LoadAssetFromFile<GameObject>(path);
            if (model != null)
            {
                tmpObjects.Add(model);
                model.transform.SetParent(transform, false);
                model.AddComponentIfMissing<ARObject>();
                model.GetComponent<ARObjectController>().IsTracked = IsTracked;

                // One frame for the model's Start.
                yield return null;

                tmpObjects.Remove(model);
                gameObjects.Add(model);
                Debug.LogFormat("{0}: model {1} loaded", this, model.name);
            }
            else
            {
                Debug.LogWarningFormat("{0}: no model at {1}", this, path);
            }

            progressCanvas.SetActive(false);
            coroutine = null;
        }
    }
}
