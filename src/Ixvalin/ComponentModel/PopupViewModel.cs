/*
 * Stores the PopupContext that arrives with each ShowPopup command and raises a Context change, so
 * bound views see the new popup.
 */
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Holds the popup asked for by the last ShowPopup command.
    /// </summary>
    public sealed class PopupViewModel : ViewModel
    {
        private PopupContext _context;

        public PopupContext Context
        {
            get { return _context; }
            // There is no equality check here, so sending the same context again still raises a
            // Context change.
            private set
            {
                _context = value;
                OnPropertyChanged("Context");
            }
        }

        [EventCallback(ApplicationCommand.ShowPopup)]
        private void OnShowPopup(PopupContext context)
        {
            Context = context;
        }
    }
}
