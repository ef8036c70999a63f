/*
 * Converts a raw configuration string to T; because T is out, a converter returning string can
 * also serve as one returning object.
 */
using System;

namespace Ixvalin.ComponentModel.Configuration
{
	public interface IConfigurationConverter<out T>
	{
		T Convert(string raw);
	}
}
