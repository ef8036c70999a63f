namespace IxvaLin.Core.Data
{
    /// <summary>
    /// Looks resources up by key in the local resource list, <see cref="ResourceList.Instance"/>.
    /// </summary>
    public class ResourceManager : SingleInstance<ResourceManager>
    {
        /// <summary>
        /// The local record of the resource with this key, or null.
        /// </summary>
        public Resource Find(string key)
        {
            return ResourceList.Instance.Find(x => x.key == key);
        }
    }
}
