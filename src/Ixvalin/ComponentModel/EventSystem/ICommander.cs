namespace Ixvalin.ComponentModel.EventSystem
{
    /// <summary>
    /// Marks a class allowed to send commands of the enum T (EventDispatcher.SendCommand).
    /// </summary>
    public interface ICommander<T>
    {
    }
}
