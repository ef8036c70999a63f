/*
 * Adds a PropertyChanging event to INotifyProperty, reusing the PropertyEventHandler delegate.
 */
namespace Ixvalin.ComponentModel.Observable
{
	public interface INotifyPropertyChanging : INotifyProperty
	{
		event PropertyEventHandler PropertyChanging;
	}
}
