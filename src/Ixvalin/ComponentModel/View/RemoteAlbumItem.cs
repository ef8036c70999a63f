/*
 * Lists the image targets of one downloaded collection. It reads config.info from a folder named
 * after the item's file, keeps the targets whose targetId is a key of Item.Collection, and adds a
 * RemoteImage row for each. Visibility then follows the view model: a preview hides the list,
 * tracking hides it, and returning to Idle shows it again while a preview is on.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(RemoteAlbumItemViewModel))]
    public sealed class RemoteAlbumItem : UIView<RemoteAlbumItemViewModel>
    {
        [SerializeField] private Text _title = null;
        [SerializeField] private LayoutGroup _list = null;

        private GameObject _prefab = null;

        [PropertyChangedCallback("Item")]
        private void OnItemChanged()
        {
            // Old rows are removed before any check, so an item without a config still leaves an
            // empty list.
            foreach (Transform child in _list.transform)
            {
                Destroy(child.gameObject);
            }

            if (Context.Item == null || Context.Item.Collection == null)
            {
                return;
            }

            var target = new FileInfo(Context.Item.Path);
            // For example, Path "D/abc.dat" gives folder "D/abc" and config "D/abc/config.info".
            var folder = Path.Combine(target.DirectoryName, Path.GetFileNameWithoutExtension(target.Name));
            var config = new FileInfo(Path.Combine(folder, "config.info"));
            if (!config.Exists)
            {
                return;
            }

            var xml = new XmlDocument();
            xml.Load(config.FullName);
            var nodes = xml.SelectNodes("QCARInfo/TargetSet/ImageTarget");
            if (nodes == null)
            {
                return;
            }

            _title.text = Context.Item.Title;

            // The row prefab is loaded once, synchronously, and kept for later items.
            if (!_prefab)
            {
                _prefab = Resources.Load<GameObject>("Views/RemoteImage");
            }

            var targets = nodes.OfType<XmlNode>().Select(node => new
            {
                Name = node.Attributes["name"].Value,
                PieceId = node.Attributes["targetId"].Value,
            });
            // Targets with no entry in Collection get no row; the dictionary value becomes the
            // row's Name.
            var sources = targets.Where(item => Context.Item.Collection.ContainsKey(item.PieceId));
            foreach (var piece in sources)
            {
                var row = Instantiate(_prefab);
                row.transform.SetParent(_list.transform, false);

                var viewmodel = row.GetComponent<RemoteImageVewModel>();
                viewmodel.ID = piece.PieceId;
                viewmodel.Name = Context.Item.Collection[piece.PieceId];
                var image = Path.Combine(folder, piece.Name + "_scaled.png");
                if (!File.Exists(image))
                {
                    // Falls back to the .jpg name; for example, "t1_scaled.png" becomes
                    // "t1_scaled.jpg".
                    image = Path.ChangeExtension(image, "jpg");
                }
                viewmodel.Image = "file://" + image;
            }

            Show();
        }

        [PropertyChangedCallback("IsPreview")]
        private void OnPreviewStateChanged()
        {
            if (Context.IsPreview)
            {
                Hide();
            }
        }

        [PropertyChangedCallback("VuforiaState")]
        private void OnVuforiaStateChanged()
        {
            switch (Context.VuforiaState)
            {
                case VuforiaState.Idle:
                    if (Context.IsPreview)
                    {
                        Show();
                    }
                    break;
                case VuforiaState.Tracking:
                case VuforiaState.Tracked:
                    Hide();
                    break;
            }
        }
    }
}
