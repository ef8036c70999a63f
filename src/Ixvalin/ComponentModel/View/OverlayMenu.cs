/*
 * An overlay menu view that adds nothing to its base UIView.
 */
namespace Ixvalin.ComponentModel.View
{
    public sealed class OverlayMenu : UIView
    {

    }
}
