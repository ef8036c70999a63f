/// Preset orientation option for UniWebViewOrientation
public enum UniWebViewOrientation {
	/// Suggested orientation to display web content in Portrait mode.
	Portrait,
	
	/// Suggested orientation to display web content in Landscape mode.
	LandScape
}
