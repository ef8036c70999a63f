/*
 * Enumerates None and three Unity lifecycle message names: Awake, OnEnable and Start.
 */
namespace FlexiFramework.Tween.Components
{
    public enum AutoTween
    {
        None,

        Awake,
        
        OnEnable,
        
        Start
    }
}
