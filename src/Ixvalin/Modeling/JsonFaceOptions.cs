/*
 * Obsolete bit flags, one for each power of two from 1 to 128, so HasMaterial combined with
 * HasFaceUV gives 6.
 */
namespace Ixvalin.Modeling
{
	[System.Obsolete]
	[System.Flags]
	public enum JsonFaceOptions
	{
		Default = 1,

		HasMaterial = 2,

		HasFaceUV = 4,

		HasFaceVertexUV = 8,

		HasFaceNormal = 16,

		HasFaceVertexNormal = 32,

		HasFaceColor = 64,

		HasFaceVertexColor = 128
	}
}
