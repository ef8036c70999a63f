/*
 * Declares the collection-change event, its five action kinds, and the handler delegate that
 * receives the sender and NotifyCollectionChangedEventArgs.
 */
namespace Ixvalin.ComponentModel.Observable
{
	public interface INotifyCollectionChanged
	{
		event NotifyCollectionChangedEventHandler CollectionChanged;
	}

	public enum NotifyCollectionChangedAction
	{
		Add,
		Remove,
		Replace,
		Move,
		Reset
	}

	public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
