namespace Ixvalin.ComponentModel.Observable
{
    /// <summary>
    /// Common base of INotifyPropertyChanged and INotifyPropertyChanging: a source of property
    /// notifications that views bind to.
    /// </summary>
    public interface INotifyProperty
    {
    }
}
