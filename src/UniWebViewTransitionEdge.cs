/// <summary>
/// Preset edge of the screen. Define the transition start edge and finish edge of UniWebView when binding UniWebViewTransitationEdge.
/// </summary>
public enum UniWebViewTransitionEdge {
	/// <summary>
	/// No edge.
	/// </summary>
	None,
	
	/// <summary>
	/// Top edge of the screen.
	/// </summary>
	Top,
	
	/// <summary>
	/// Left edge of the screen.
	/// </summary>
	Left,
	
	/// <summary>
	/// Bottom edge of the screen.
	/// </summary>
	Bottom,
	
	/// <summary>
	/// Right edge of the screen.
	/// </summary>
	Right
}
