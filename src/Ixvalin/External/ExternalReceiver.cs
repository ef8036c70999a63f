/*
 * Runs one inspector-chosen ExternalMethod in response to a single Unity message, chosen by the
 * message field from lifecycle, gesture, touch, tracking and pause events. The handler is built in
 * Awake, so it is ready by Start and for every later message. Each message method logs its name,
 * then runs the handler only when message names that same method and a handler was resolved.
 * Messages that do not match are ignored.
 */
using System;
using UnityEngine;

namespace Ixvalin.External
{
  public sealed class ExternalReceiver : MonoBehaviour
  {
    private Action _handler;

    public MessageType message;
    public ExternalMethod method;

    /// <summary>
    /// Resolved once, so edits to method after Awake are not picked up, while message is read on
    /// each call and can be changed at run time.
    /// </summary>
    private void Awake()
    {
      _handler = method.GetHandler();
    }

    /// <summary>
    /// Unity calls Start once per component, so a handler selected with MessageType.Start runs at
    /// most once.
    /// </summary>
    private void Start()
    {
      Debug.Log("Start");

      if (message == MessageType.Start && _handler != null)
      {
        _handler();
      }
    }

    private void OnGestureStateChange()
    {
      Debug.Log("OnGestureStateChange");

      if (message == MessageType.OnGestureStateChange && _handler != null)
      {
        _handler();
      }
    }

    private void OnGestureCancel()
    {
      Debug.Log("OnGestureCancel");

      if (message == MessageType.OnGestureCancel && _handler != null)
      {
        _handler();
      }
    }

    private void OnTouchBegan()
    {
      Debug.Log("OnTouchBegan");

      if (message == MessageType.OnTouchBegan && _handler != null)
      {
        _handler();
      }
    }

    private void OnTouchMoved()
    {
      Debug.Log("OnTouchMoved");

      if (message == MessageType.OnTouchMoved && _handler != null)
      {
        _handler();
      }
    }

    private void OnTouchEnded()
    {
      Debug.Log("OnTouchEnded");

      if (message == MessageType.OnTouchEnded && _handler != null)
      {
        _handler();
      }
    }

    private void OnTouchCancelled()
    {
      Debug.Log("OnTouchCancelled");

      if (message == MessageType.OnTouchCancelled && _handler != null)
      {
        _handler();
      }
    }

    private void OnTap()
    {
      Debug.Log("OnTap");

      if (message == MessageType.OnTap && _handler != null)
      {
        _handler();
      }
    }

    private void OnPress()
    {
      Debug.Log("OnPress");

      if (message == MessageType.OnPress && _handler != null)
      {
        _handler();
      }
    }

    private void OnLongPress()
    {
      Debug.Log("OnLongPress");

      if (message == MessageType.OnLongPress && _handler != null)
      {
        _handler();
      }
    }

    private void OnRelease()
    {
      Debug.Log("OnRelease");

      if (message == MessageType.OnRelease && _handler != null)
      {
        _handler();
      }
    }

    private void OnFlick()
    {
      Debug.Log("OnFlick");

      if (message == MessageType.OnFlick && _handler != null)
      {
        _handler();
      }
    }

    private void OnTransformStart()
    {
      Debug.Log("OnTransformStart");

      if (message == MessageType.OnTransformStart && _handler != null)
      {
        _handler();
      }
    }

    private void OnTransform()
    {
      Debug.Log("OnTransform");

      if (message == MessageType.OnTransform && _handler != null)
      {
        _handler();
      }
    }

    private void OnTransformComplete()
    {
      Debug.Log("OnTransformComplete");

      if (message == MessageType.OnTransformComplete && _handler != null)
      {
        _handler();
      }
    }

    private void OnTracked()
    {
      Debug.Log("OnTracked");

      if (message == MessageType.OnTracked && _handler != null)
      {
        _handler();
      }
    }

    private void OnLost()
    {
      Debug.Log("OnLost");

      if (message == MessageType.OnLost && _handler != null)
      {
        _handler();
      }
    }

    private void OnReset()
    {
      Debug.Log("OnReset");

      if (message == MessageType.OnReset && _handler != null)
      {
        _handler();
      }
    }

    private void OnPaused()
    {
      Debug.Log("OnPaused");

      if (message == MessageType.OnPaused && _handler != null)
      {
        _handler();
      }
    }

    private void OnResumed()
    {
      Debug.Log("OnResumed");

      if (message == MessageType.OnResumed && _handler != null)
      {
        _handler();
      }
    }

    /// <summary>
    /// Unity also calls this when the object is destroyed by a scene unload, so a handler selected
    /// for OnDestroy runs then too.
    /// </summary>
    private void OnDestroy()
    {
      Debug.Log("OnDestroy");

      if (message == MessageType.OnDestroy && _handler != null)
      {
        _handler();
      }
    }

    /// <summary>
    /// Each member matches a message method above by name. Unity serializes enum fields as their
    /// integer values, which come from declaration order, so reordering or inserting members
    /// changes what existing saved components select.
    /// </summary>
    public enum MessageType
    {
      Start,
      OnTap,
      OnPress,
      OnLongPress,
      OnRelease,
      OnFlick,
      OnTransformStart,
      OnTransform,
      OnTransformComplete,
      OnTouchBegan,
      OnTouchMoved,
      OnTouchEnded,
      OnTouchCancelled,
      OnGestureStateChange,
      OnGestureCancel,
      OnTracked,
      OnLost,
      OnPaused,
      OnResumed,
      OnReset,
      OnDestroy
    }
  }
}
