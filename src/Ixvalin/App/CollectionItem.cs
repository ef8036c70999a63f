/*
 * Fills one favorites entry from its FavoriteItem. It looks up the image record in
 * DatabaseManager, shows the record's localized name and description and the saved date, then
 * loads the thumbnail over WWW into the Image. The entry destroys itself when the item or the
 * record is missing.
 */
using System.Collections;
using IxvaLin.Core;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using IxvaLin.Core.UI;
using IxvaLin.Core.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace IxvaLin.App
{
    public class CollectionItem : MonoBehaviour
    {
        [System.NonSerialized]
        public FavoriteItem item;
        
        [SerializeField] private Image _image;
        [SerializeField] private MultiLangText _name;
        [SerializeField] private MultiLangText _desc;
        [SerializeField] private Text _date;

        IEnumerator Start()
        {
            // item is not serialized, so it must be assigned before Start runs; a missing item or
            // record removes the whole entry.
            if (item == null)
            {
                Destroy(gameObject);
                yield break;
            }

            var image = SingleInstance<DatabaseManager>.Instance.FindImage(item.dataset, item.image);
            if (image == null)
            {
                Destroy(gameObject);
                yield break;
            }
            
            _name.key = image.name;
            _desc.key = image.desc;
            // Shows the date on one line and the 24-hour time on the next.
            _date.text = item.date.ToString("yyyy-MM-dd\nHH:mm");

            var thumb = SingleInstance<ResourceManager>.Instance.Find(image.thumbKey);
            // Without a thumbnail resource the texts stay and the image keeps its default sprite.
            if (thumb == null)
            {
                yield break;
            }

            using (var www = new WWW(thumb.GetWWWPath()))
            {
                yield return www;
                
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError(string.Format("Failed to load thumbnail: {0}\n{1}", www.url, www.error), this);
                    yield break;
                }

                var texture = www.texture;
                _image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * .5f);
            }
        }

        public void OnLoad()
        {
            // With auto dispose enabled the open event is not raised.
            if (Preference.EnableAutoDispose) return;
            EventCenter.RaiseEvent<CollectionItem, string>(this, "UserActions/Open Collection Item", item.ToString());
        }
    }
}
