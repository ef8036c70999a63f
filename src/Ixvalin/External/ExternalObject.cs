/*
 * Connects inspector-configured methods to the application's event system. When subscribed,
 * TargetLost and TargetTracked events run the ExternalMethod handlers built in Start. The public
 * methods send OpenUrl, analytics, popup and toast commands through EventDispatcher. Subscription
 * happens in Awake only when _listener is set.
 */
using System;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.Localization;
using UnityEngine;

namespace Ixvalin.External
{
  [Obsolete]
  public sealed class ExternalObject : MonoBehaviour, ICommander<ApplicationCommand>
  {
    [SerializeField]
    private bool _listener;

    [SerializeField]
    private ExternalMethod _onLost;

    [SerializeField]
    private ExternalMethod _onTracked;

    private Action _lostHandler;
    private Action _trackedHandler;

    private void Awake()
    {
      if (_listener)
      {
        EventDispatcher.SubscribeListener(this, BindingLevel.Default);
      }
    }

    /// <summary>
    /// Handlers are built after Awake, so an event arriving before Start finds null handlers and
    /// does nothing.
    /// </summary>
    private void Start()
    {
      _lostHandler = _onLost.GetHandler();
      _trackedHandler = _onTracked.GetHandler();
    }

    private void OnDestroy()
    {
      EventDispatcher.UnsubscribeListener(this);
    }

    [EventCallback(ApplicationEvent.TargetLost)]
    private void OnLost()
    {
      if (_lostHandler != null)
      {
        _lostHandler();
      }
    }

    [EventCallback(ApplicationEvent.TargetTracked)]
    private void OnTracked()
    {
      if (_trackedHandler != null)
      {
        _trackedHandler();
      }
    }

    public void OpenUrl(string url)
    {
      EventDispatcher.SendCommand(this, ApplicationCommand.OpenUrl, url);
    }

    public void AddEvent(string @event)
    {
      EventDispatcher.SendCommand(this, ApplicationCommand.AddAnalyticsEvent, @event);
    }

    public void ShowPopup(string title)
    {
      // Pairs the given title with the localized string for the key OK.
      EventDispatcher.SendCommand(this, ApplicationCommand.ShowPopup,
        new PopupContext(title, Localizer.Default["OK"]));
    }

    public void ShowToast(string content)
    {
      EventDispatcher.SendCommand(this, ApplicationCommand.ShowToast, content);
    }
  }
}
