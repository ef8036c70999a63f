using System;

namespace IxvaLin.Core.Data
{
    /// <summary>
    /// An image the user added to the collection: its data set and image keys and when it was added.
    /// </summary>
    [Serializable]
    public class FavoriteItem
    {
        public string dataset;
        public string image;
        public DateTime date;

        public FavoriteItem()
        {
        }

        public FavoriteItem(string dataset, string image, DateTime date)
        {
            this.dataset = dataset;
            this.image = image;
            this.date = date;
        }

        /// <summary>
        /// "dataset/image", the form the AR object managers name their content by.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}", dataset, image);
        }
    }
}
