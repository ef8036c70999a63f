/*
 * Base for view-model components. It exposes property changing and changed notifications through
 * explicit interface events that forward to private events. It also ties the component's lifetime
 * to EventDispatcher: Awake subscribes the instance after the configurable base has run, and
 * OnDestroy unsubscribes it. Subclasses raise notifications by calling the protected string
 * overloads, which wrap the property name in PropertyEventArgs.
 */
using System;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using JetBrains.Annotations;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
  [DisallowMultipleComponent]
  public abstract class ViewModel : ConfigurableBehaviour, INotifyProperty, INotifyPropertyChanged, INotifyPropertyChanging
  {
    protected ViewModel()
    {
    }

    event PropertyEventHandler INotifyPropertyChanged.PropertyChanged
    {
      add { PropertyChanged += value; }
      remove { PropertyChanged -= value; }
    }

    event PropertyEventHandler INotifyPropertyChanging.PropertyChanging
    {
      add { PropertyChanging += value; }
      remove { PropertyChanging -= value; }
    }

    private event PropertyEventHandler PropertyChanged;
    private event PropertyEventHandler PropertyChanging;

    /// <summary>
    /// Overrides must call base.Awake, or the instance is never subscribed to the dispatcher.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();
      EventDispatcher.SubscribeListener(this, BindingLevel.DynamicInvoke | BindingLevel.Coroutine);
    }

    /// <summary>
    /// Overrides must call this base method so that the subscription made in Awake is removed.
    /// </summary>
    protected virtual void OnDestroy()
    {
      EventDispatcher.UnsubscribeListener(this);
    }

    private void OnPropertyChanged(PropertyEventArgs e)
    {
      // With no subscribers the event is null and nothing is raised.
      if (PropertyChanged != null)
      {
        PropertyChanged(this, e);
      }
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(String property)
    {
      OnPropertyChanged(new PropertyEventArgs(property));
    }

    private void OnPropertyChanging(PropertyEventArgs e)
    {
      if (PropertyChanging != null)
      {
        PropertyChanging(this, e);
      }
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanging(String property)
    {
      OnPropertyChanging(new PropertyEventArgs(property));
    }
  }
}
