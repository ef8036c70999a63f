using UnityEngine;

namespace IxvaLin.App
{
    /// <summary>
    /// Deactivates the animated object once normalizedTime reaches 1, the end of the clip's first
    /// play. The check runs on every update of the state.
    /// </summary>
    public class PanelHide :StateMachineBehaviour
    {
        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (stateInfo.normalizedTime >= 1)
            {
                animator.gameObject.SetActive(false);
            }
        }
    }    
}
