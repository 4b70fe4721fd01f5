using System;

/// <summary>
/// The game's clock.
/// </summary>
public static class SVTime
{
	/// <summary>
	/// Seconds since 1970, UTC.
	/// </summary>
	public static long CurrentUnix()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
