/*
 * Invokes onClick when the ray through a click position first hits this object's own 2D collider
 * within distance; GetRayIntersection returns only the nearest hit, so another 2D collider in
 * front blocks the click.
 */
using UnityEngine;

namespace IxvaLin.App
{
    [RequireComponent(typeof(Collider2D))]
    public class Button2D: ARButton
    {
        protected override void OnClick(Vector3 pos)
        {
            var ray = InputController.Instance.ToRay(pos);
            if (Physics2D.GetRayIntersection(ray, distance).collider == GetComponent(typeof(Collider2D)))
            {
                onClick.Invoke();
            }
        }
    }
}
