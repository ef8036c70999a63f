/*
 * Adds a PropertyChanged event to INotifyProperty and declares the PropertyEventHandler delegate
 * it uses.
 */
namespace Ixvalin.ComponentModel.Observable
{
	public interface INotifyPropertyChanged : INotifyProperty
	{
		event PropertyEventHandler PropertyChanged;
	}

	public delegate void PropertyEventHandler(object sender, PropertyEventArgs e);
}
