/*
 * Lists five binding modes; the obsolete attribute with true makes any use a compile error.
 */
namespace Ixvalin.ComponentModel.DataBinding
{
	[System.Obsolete("BindingMode is deprecated", true)]
	public enum BindingMode
	{
		OneWay,

		OneTime,

		OneWayToSource,

		TwoWay,
		
		None
	}
}
