/*
 * Exposes a covariant Context whose type must raise both property-changed and property-changing
 * events.
 */
namespace Ixvalin.ComponentModel.Observable
{
	public interface IContextProvider<out T> where T : INotifyPropertyChanged, INotifyPropertyChanging
	{
		T Context
		{
			get;
		}
	}
}
