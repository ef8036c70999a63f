/*
 * Lists three scene categories: TwoD at 0 as the default, then Unity and ThreeJs.
 */
namespace Ixvalin.Graphical
{
	public enum SceneCategory
	{
		TwoD,

		Unity,

		ThreeJs
	}
}
