// Stand-in for Unity's Social API: a local user that a run signs in, and its achievements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Social
	{
		public static LocalUser localUser = new LocalUser();

		/// <summary>
		/// The local user's achievements, by id, with their progress in percent.
		/// </summary>
		public static readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();

		public static void LoadAchievements(Action<Achievement[]> callback)
		{
			callback(Achievements.Select(a => new Achievement { id = a.Key, percentCompleted = a.Value }).ToArray());
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Achievements[achievementID] = progress;
			callback(true);
		}
	}

	public class LocalUser
	{
		public string id;

		/// <summary>
		/// Whether the user is signed in; a run sets it, and nobody is by default.
		/// </summary>
		public bool authenticated;

		public void Authenticate(Action<bool> callback)
		{
			callback(authenticated);
		}
	}

	public class Achievement
	{
		public string id;
		public double percentCompleted;
	}

	public class WaitForSeconds
	{
		public WaitForSeconds(float seconds)
		{
		}
	}
}
