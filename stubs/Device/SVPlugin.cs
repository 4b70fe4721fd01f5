// Stand-in for the game's native device plugin: the answers a real device would give, set by a run.
public static class SVPlugin
{
	public static string Manufacturer = "Unknown";
	public static string BundleVersion = "1.0";

	public static string GetManufacturer()
	{
		return Manufacturer;
	}

	public static string GetBundleVersion()
	{
		return BundleVersion;
	}
}

public static class SVUIHelper
{
	public static bool IsTablet = false;
}
