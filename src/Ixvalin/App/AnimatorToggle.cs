/*
 * Sets the Animator parameter named by _parameter to the bool passed to SetBool.
 */
using UnityEngine;

namespace IxvaLin.App
{
    public class AnimatorToggle : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private string _parameter;

        public void SetBool(bool value)
        {
            _animator.SetBool(_parameter, value);
        }
    }
}
