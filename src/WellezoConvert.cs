using System;
using System.Globalization;

/// <summary>
/// Culture-independent conversions, so text sent to servers or used as keys reads the same on every device.
/// </summary>
public static class WellezoConvert
{
	public static string ToStringInvariant(object value)
	{
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}
}
