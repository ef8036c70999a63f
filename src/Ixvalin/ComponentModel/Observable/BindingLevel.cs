/*
 * Flags enum: Default is 0, so it sets no bit, while DynamicInvoke and Coroutine can combine to 6.
 */
using System;

namespace Ixvalin.ComponentModel.Observable
{
	[Flags]
	public enum BindingLevel
	{
		Default = 0,

		DynamicInvoke = 2,

		Coroutine = 4
	}
}
