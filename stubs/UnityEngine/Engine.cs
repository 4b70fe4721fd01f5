// Stand-in for the Unity engine's host: the player loop that calls the components' messages, Application and the attributes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Plays Unity's part: runs frames over the components that were added, as the engine's player loop does.
	/// </summary>
	public static class PlayerLoop
	{
		private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		private static readonly HashSet<MonoBehaviour> sStarted = new HashSet<MonoBehaviour>();

		internal static void Add(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				sBehaviours.Add(behaviour);
			}
		}

		/// <summary>
		/// Runs one frame: Start once on each new enabled component, then Update on every enabled one.
		/// </summary>
		public static void RunFrame()
		{
			Application.isPlaying = true;
			sBehaviours.RemoveAll(b => b == null);
			List<MonoBehaviour> live = sBehaviours.FindAll(b => b.enabled && b.gameObject.activeInHierarchy);
			foreach (MonoBehaviour behaviour in live)
			{
				if (behaviour != null && sStarted.Add(behaviour))
				{
					Call(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in live)
			{
				if (behaviour != null && behaviour.enabled)
				{
					Call(behaviour, "Update");
				}
			}
		}

		/// <summary>
		/// Sends OnApplicationPause to every component, as Unity does when the app goes to or comes from the background.
		/// </summary>
		public static void SendApplicationPause(bool pause)
		{
			foreach (MonoBehaviour behaviour in sBehaviours.ToArray())
			{
				Call(behaviour, "OnApplicationPause", pause);
			}
		}

		internal static void Call(object target, string methodName, params object[] args)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == methodName && method.GetParameters().Length == args.Length)
					{
						method.Invoke(target, args);
						return;
					}
				}
			}
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor,
		IPhonePlayer,
		Android,
		LinuxPlayer,
	}

	public static class Application
	{
		public static bool isPlaying { get; internal set; }
		public static bool isEditor = false;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
	}

	public static class SystemInfo
	{
		public static string deviceModel = "Stand-in device";
		public static string operatingSystem = Environment.OSVersion.ToString();
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	/// <summary>
	/// The player's preferences, kept in memory.
	/// </summary>
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> sValues = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return sValues.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			sValues[key] = value;
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return sValues.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			sValues[key] = value;
		}

		public static void DeleteKey(string key)
		{
			sValues.Remove(key);
		}

		public static void Save()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ContextMenu : Attribute
	{
		public ContextMenu(string itemName)
		{
		}
	}
}
