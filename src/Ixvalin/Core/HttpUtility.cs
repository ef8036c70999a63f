namespace IxvaLin.Core
{
    using System.Linq;
    using IxvaLin.Core.Utilities;

    /// <summary>
    /// Downloads of the app's data over HTTP, as task managers.
    /// </summary>
    public static class HttpUtility
    {
        /// <summary>
        /// Downloads the resource list at <paramref name="url"/>; the resources it lists that are missing or changed
        /// locally (see <see cref="ExtensionMethods.CompareLocal"/>) are handed on to the next step.
        /// </summary>
        public static TaskManager DownloadResourceList(string url)
        {
            ResourceListTask task = new ResourceListTask(url);
            return new TaskManager().Add(task).Then(() => task.ResourceList.Where(resource => resource.CompareLocal()).ToList());
        }
    }
}
