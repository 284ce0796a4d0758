/// <summary>
/// Describes a scene to load: its name, its screen mode and an optional asset bundle that Load
/// skips when null.
/// </summary>
public class SceneInfo
{
	public string Name { get; set; }
	public ScreenMode ScreenMode { get; set; }
	public BundleInfo Bundle { get; set; }
}
