/*
 * Runs a configured ExternalMethod when the TapGesture on the same object reports a tap. The
 * handler is built once in Start, and the tap subscription follows the enabled state.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;

namespace Ixvalin.External
{
  [RequireComponent(typeof(Collider), typeof(TapGesture))]
  [Obsolete]
  public sealed class ExternalCollider : MonoBehaviour
  {
    [SerializeField]
    private ExternalMethod _onCollision;

    private Action _collisionHandler;

    private void Start()
    {
      _collisionHandler = _onCollision.GetHandler();
    }

    private void OnEnable()
    {
      GetComponent<TapGesture>().Tapped += OnTapped;
    }

    private void OnDisable()
    {
      GetComponent<TapGesture>().Tapped -= OnTapped;
    }

    private void OnTapped(object sender, EventArgs eventArgs)
    {
      // OnEnable runs before Start, so a tap before Start, or a method that could not be resolved,
      // finds no handler and is ignored.
      if (_collisionHandler != null)
      {
        _collisionHandler();
      }
    }
  }
}
