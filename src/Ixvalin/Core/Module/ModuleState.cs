namespace IxvaLin.Core.Module
{
    /// <summary>
    /// The result a module yields from its execution; the controller follows the module's chain by it.
    /// </summary>
    public enum ModuleState
    {
        Success,
        Failure
    }
}
