using UnityEngine;

namespace IxvaLin.App
{
    /// <summary>
    /// Deactivates the animated object once normalizedTime reaches stateInfo.length. The check runs
    /// on every update of the state.
    /// </summary>
    public class PanelHide :StateMachineBehaviour
    {
        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (stateInfo.normalizedTime >= stateInfo.length)
            {
                animator.gameObject.SetActive(false);
            }
        }
    }    
}
