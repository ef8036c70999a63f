/*
 * Update module that downloads the resource list from the configured location, fetches each
 * missing resource, and writes the resulting ResourceList to the persistent data folder as XML.
 * The list download, the missing-resource batch and a final log step are joined with + into one
 * TaskManager, so they run in that order. The module yields Failure only when that chain ends in
 * the error state, and Success otherwise.
 */
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace IxvaLin.App
{
    public class DataUpdater : MonoModule<DataUpdater>
    {
        protected override void OnEnter()
        {
            base.OnEnter();
            EventCenter.RaiseEvent(this, "DataUpdater/Started");
        }

        protected override IEnumerator OnExecute()
        {
            // Select passes the missing resources found by the list download to
            // DownloadMissingResources, whose task chain becomes the next step.
            TaskManager listTask = HttpUtility.DownloadResourceList(Configuration.Default.App.ResourceLocation)
                + TaskManager.Select(missingResources => DownloadMissingResources(missingResources))
                + Task.Call(() =>
                {
                    Debug.Log("missing completed");
                });

            // Runs the download; a failed resource list ends it and the module fails (a failed resource is only
            // logged, and fetched again next time).
            yield return listTask;

            yield return listTask.State == TaskState.Error ? ModuleState.Failure : ModuleState.Success;
        }

        /// <summary>
        /// Folds the resources into one chain, starting from TaskManager.Empty and adding one
        /// UpdateResourceTask per resource, then appends a step that saves ResourceList.Instance;
        /// with no resources the chain is just TaskManager.Empty plus the save step.
        /// </summary>
        private TaskManager DownloadMissingResources(System.Collections.Generic.IEnumerable<Resource> resources)
        {
            return resources.Aggregate(TaskManager.Empty, (current, resource) => current + new UpdateResourceTask(resource)).Subscribe(task =>
            {
                if (task.State == TaskState.Error)
                {
                    Debug.LogException(task.Exception);
                }
            })
             + Task.Call(() =>
             {
                 // StreamWriter with a path replaces any existing file of that name under
                 // Application.persistentDataPath.
                 using (var s = new StreamWriter(Path.Combine(Application.persistentDataPath, Configuration.Default.App.ResourceFileName)))
                 {
                     try
                     {
                         XmlSerializer xs = new XmlSerializer(typeof(ResourceList));
                         xs.Serialize(s, ResourceList.Instance);

                         Debug.Log("资源列表更新至最新版本");
                     }
                     catch (System.Exception e)
                     {
                         Debug.LogException(e);
                     }
                 }
             });
        }

        protected override void OnExit()
        {
            base.OnExit();
            EventCenter.RaiseEvent(this, "DataUpdater/Finished");
        }
    }
}
