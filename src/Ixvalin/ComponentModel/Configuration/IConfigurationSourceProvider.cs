/*
 * Exposes a single read-only string property, ConfigSource.
 */
namespace Ixvalin.ComponentModel.Configuration
{
	public interface IConfigurationSourceProvider
	{
		string ConfigSource
		{
			get;
		}
	}
}
