using System;

/// <summary>
/// The game's engine events.
/// </summary>
public static class SVEngineNotifications
{
	public static event Action GameDidLoad;

	/// <summary>
	/// Called by the game once it has loaded.
	/// </summary>
	public static void SendGameDidLoad()
	{
		if (GameDidLoad != null)
		{
			GameDidLoad();
		}
	}
}
