using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using IxvaLin.Core.Utilities;

namespace IxvaLin.App
{
    /// <summary>
    /// Decides whether the data must be updated: the server's resource list is compared with the local one. It
    /// succeeds (→ data update) when resources are missing or changed and the update is allowed: at once with
    /// auto update on, otherwise once the user allows it ("UserActions/Allow Update Data"). It fails (→ camera,
    /// with the local data) when the data is up to date, the list cannot be had, or the user declines
    /// ("Preference/No Data Update Found"). The version of up-to-date data is kept in <see cref="Preference.Version"/>.
    /// </summary>
    public class VersionChecker : MonoModule<VersionChecker>, IEventListener<string>
    {
        private bool? _allowed;

        protected override void OnEnter()
        {
            base.OnEnter();
            _allowed = null;
            EventCenter.RegisterListener(this);
            EventCenter.RaiseEvent(this, "VersionChecker/Started");
        }

        protected override IEnumerator OnExecute()
        {
            ResourceListTask task = new ResourceListTask(Configuration.Default.App.ResourceLocation);
            task.Start();
            yield return task;

            if (task.State != TaskState.Complete)
            {
                Debug.LogWarningFormat("Resource list not available: {0}", task.Exception != null ? task.Exception.Message : task.State.ToString());
                yield return ModuleState.Failure;
            }

            string version = GetVersion(task.ResourceList);
            List<Resource> changed = task.ResourceList.Where(resource => resource.CompareLocal()).ToList();
            if (changed.Count == 0)
            {
                Debug.LogFormat("Data is up to date (version {0})", version);
                Preference.Version = version;
                Preference.Save();
                yield return ModuleState.Failure;
            }

            Debug.LogFormat("Data update found: {0} of {1} resources (version {2} -> {3})", changed.Count, task.ResourceList.Count, Preference.Version, version);
            EventCenter.RaiseEvent(this, "VersionChecker/Update Found", changed.Count);

            if (!Preference.EnableAutoUpdate)
            {
                Debug.Log("Auto update is off: waiting for the user to allow the update");
                while (_allowed == null)
                {
                    yield return null;
                }
            }

            yield return _allowed == false ? ModuleState.Failure : ModuleState.Success;
        }

        public void Invoke(Event<string> @event)
        {
            switch (@event.Name)
            {
                case "UserActions/Allow Update Data":
                    _allowed = true;
                    break;
                case "Preference/No Data Update Found":
                    _allowed = false;
                    break;
            }
        }

        protected override void OnExit()
        {
            base.OnExit();
            EventCenter.UnRegisterListener(this);
            EventCenter.RaiseEvent(this, "VersionChecker/Finished");
        }

        /// <summary>
        /// The version of a resource list: a digest of its keys and hashes.
        /// </summary>
        private static string GetVersion(ResourceList list)
        {
            StringBuilder text = new StringBuilder();
            foreach (Resource resource in list)
            {
                text.Append(resource.key).Append(':').Append(resource.hash).Append('\n');
            }

            using (MD5 md5 = MD5.Create())
            {
                byte[] digest = md5.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()));
                return string.Concat(digest.Select(b => b.ToString("x2")).ToArray());
            }
        }
    }
}
