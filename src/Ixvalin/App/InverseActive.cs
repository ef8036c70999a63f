/*
 * Deactivates its GameObject when passed true and activates it when passed false.
 */
using UnityEngine;

namespace IxvaLin.App
{
    public class InverseActive : MonoBehaviour
    {
        public void SetInverseActive(bool inverseActive)
        {
            gameObject.SetActive(!inverseActive);
        }
    }
}
