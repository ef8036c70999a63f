namespace IxvaLin.Core.Data
{
    /// <summary>
    /// Looks images up in the target database, <see cref="DataList.Instance"/>.
    /// </summary>
    public class DatabaseManager : SingleInstance<DatabaseManager>
    {
        /// <summary>
        /// The image with this key in the data set with this key, or null.
        /// </summary>
        public Image FindImage(string dataset, string image)
        {
            DataSet set = DataList.Instance.Find(x => x.key == dataset);
            return set == null ? null : set.images.Find(x => x.key == image);
        }
    }
}
