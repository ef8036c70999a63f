/*
 * Maps one Vector2 input position to another Vector2.
 */
using UnityEngine;

namespace TouchScript.InputSources
{
	public interface ICoordinatesRemapper
	{
		Vector2 Remap(Vector2 input);
	}
}
