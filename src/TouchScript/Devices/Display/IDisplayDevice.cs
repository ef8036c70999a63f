/*
 * Describes a display by a settable name and a dots-per-inch value.
 */
using UnityEngine;

namespace TouchScript.Devices.Display
{
	public interface IDisplayDevice
	{
		string Name { get; set; }
		float DPI { get; set; }
	}
}
