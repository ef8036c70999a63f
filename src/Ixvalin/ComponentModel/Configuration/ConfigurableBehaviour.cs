using UnityEngine;

namespace Ixvalin.ComponentModel.Configuration
{
    /// <summary>
    /// Fills the [Configurable] fields, its base classes' private ones too, on Awake, before a
    /// subclass's Awake reads them.
    /// </summary>
    public abstract class ConfigurableBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
            ConfigurationManager.Config(this, true);
        }
    }
}
