/*
 * Holds the URL shown by a web browser view: an OpenUrl command sets it and queues Paused, and a
 * CloseWebBrowser command clears it and queues Resumed.
 */
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
  public sealed class WebBrowserViewModel : ViewModel, IEventSource<ApplicationEvent>
  {
    private string _url;

    public WebBrowserViewModel()
    {
    }

    public string Url
    {
      get { return _url; }
      set
      {
        // Equal assignments return early, so no change notification is raised.
        if (value == _url)
        {
          return;
        }

        _url = value;
        OnPropertyChanged(nameof(Url));
      }
    }

    [EventCallback(ApplicationCommand.OpenUrl)]
    private void OnOpenUrl(string url)
    {
      // A null or empty URL leaves Url unchanged and queues no Paused event.
      if (string.IsNullOrEmpty(url))
      {
        return;
      }

      Url = url;
      EventDispatcher.QueueEvent(this, ApplicationEvent.Paused);
    }

    [EventCallback(ApplicationCommand.CloseWebBrowser)]
    private void OnBrowserClose()
    {
      Url = null;
      EventDispatcher.QueueEvent(this, ApplicationEvent.Resumed);
    }
  }
}
