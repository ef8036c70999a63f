namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// Payload of ApplicationCommand.ShowPopup: a title and one (confirm) or two (yes/no)
    /// options; Callback, when set, gets the index of the option chosen.
    /// </summary>
    public sealed class PopupContext
    {
        public PopupContext(string title, params string[] options)
        {
            Title = title;
            Options = options;
        }

        public string Title { get; private set; }

        public string[] Options { get; private set; }

        public ContextCallback Callback { get; set; }
    }
}
