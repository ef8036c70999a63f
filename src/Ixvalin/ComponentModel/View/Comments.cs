using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    /// <summary>
    /// The comments of the current collection target, one row a comment made from the row template, and the input
    /// field whose text Send submits.
    /// </summary>
    [RequireComponent(typeof(CommentsViewModel))]
    public sealed class Comments : View<CommentsViewModel>
    {
        [SerializeField] private LayoutGroup _list = null;
        [SerializeField] private Text _item = null;
        [SerializeField] private InputField _input = null;

        [PropertyChangedCallback("Items")]
        private void OnItemsChanged()
        {
            foreach (Transform child in _list.transform)
            {
                Destroy(child.gameObject);
            }

            if (Context.Items == null)
            {
                return;
            }

            foreach (var comment in Context.Items)
            {
                var row = Instantiate(_item, _list.transform, false);
                row.text = comment.content;
                row.gameObject.SetActive(true);
            }
        }

        public void Send()
        {
            this.SendCommand(ApplicationCommand.SubmitComment, _input.text);
        }
    }
}
