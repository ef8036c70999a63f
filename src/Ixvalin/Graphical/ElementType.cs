/*
 * Lists four element kinds, Image, Text, Video and Audio, numbered 0 to 3.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.Graphical
{
	public enum ElementType
	{
		Image,

		Text,

		Video,

		Audio
	}
}
