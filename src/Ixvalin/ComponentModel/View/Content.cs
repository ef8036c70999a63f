namespace Ixvalin.ComponentModel.View
{
    /// <summary>
    /// The panel holding the side screens (account, settings, sign-in); they hide it when swiped
    /// away at the edge.
    /// </summary>
    public sealed class Content : UIView
    {
    }
}
