/*
 * Invokes onClick when the ray through a click position hits this object's 3D collider within
 * distance; Collider.Raycast tests only that collider, so other colliders in front do not block
 * the click.
 */
using UnityEngine;

namespace IxvaLin.App
{
    [RequireComponent(typeof(Collider))]
    public class Button3D:ARButton
    {
        protected override void OnClick(Vector3 pos)
        {
            var ray = InputController.Instance.ToRay(pos);
            RaycastHit hit;
            if (GetComponent<Collider>().Raycast(ray, out hit, distance))
            {
                onClick.Invoke();
            }
        }
    }
}
