/*
 * Passes local-notification requests from C# to a native Android bridge class. A notification is
 * filled in as a UILocalNotification value, turned into a dictionary that keeps only its set
 * fields, serialized to JSON and handed to the bridge together with the current activity. Each
 * public static method forwards to a private one that makes the matching static bridge call.
 * Because the constructor is private, the class is used only through its static members.
 */
namespace Legacy.Wellezo.Dravalin
{
		using System;
using System.Collections.Generic;

	public class WellezoLocalNotifications {

		/// <summary>
		/// The private constructor stops instances from being made; all members are static.
		/// </summary>
		private WellezoLocalNotifications() {
		}
				
		// class for local notifications
		public struct UILocalNotification {
			/// <summary>
			/// The fire time is kept as a string and copied into the dictionary unchanged.
			/// </summary>
			public string firedateunixts;
			public string timezone;
			public string repeatInterval;
			public string repeatCalendar;
			public string alertBody;
			public string alertTitle;
			public string alertAction;
			public bool hasAction;
			public string alertLaunchImage;
			public string applicationIconBadgeNumber;
			public string soundName;
			public string groupName;
			public string ticker;
			public string id;
			public Dictionary<string, string> userInfo;
			/// <summary>
			/// Serializes the output of ToDictionary with ZMiniJSON, so the keys and the rules for
			/// skipping fields are the ones set there.
			/// </summary>
			public string ToJson() {
				return ZMiniJSON.Json.Serialize(ToDictionary());
			}
			/// <summary>
			/// hasAction is always written, converted with WellezoConvert.ToStringInvariant. Each
			/// other string is added only when it is non-empty, and userInfo only when it is
			/// non-null with at least one entry. For example, a value with only alertBody set gives
			/// exactly two keys: hasAction and alertBody.
			/// </summary>
			public Dictionary<string, object> ToDictionary() {
				Dictionary<string, object> result = new Dictionary<string, object>();
				result.Add(LocalNotificationKeys.kHasAction, WellezoConvert.ToStringInvariant(hasAction));
				if (!string.IsNullOrEmpty(firedateunixts)) {
					result.Add(LocalNotificationKeys.kFiredateunixts, firedateunixts);
				}
				if (!string.IsNullOrEmpty(alertBody)) {
					result.Add(LocalNotificationKeys.kAlertBody, alertBody);
				}
				if (!string.IsNullOrEmpty(alertLaunchImage)) {
					result.Add(LocalNotificationKeys.kAlertLaunchImage, alertLaunchImage);
				}
				if (!string.IsNullOrEmpty(soundName)) {
					result.Add(LocalNotificationKeys.kSoundName, soundName);
				}
				if (!string.IsNullOrEmpty(groupName)) {
					result.Add(LocalNotificationKeys.kGroupName, groupName);
				}
				if (!string.IsNullOrEmpty(alertTitle)) {
					result.Add(LocalNotificationKeys.kAlertTitle, alertTitle);
				}
				if (!string.IsNullOrEmpty(ticker)) {
					result.Add(LocalNotificationKeys.kTicker, ticker);
				}
				if (!string.IsNullOrEmpty(id)) {
					result.Add(LocalNotificationKeys.kId, id);
				}
				if (userInfo != null && userInfo.Count > 0) {
					result.Add(LocalNotificationKeys.kUserInfo, userInfo);
				}
				return result;
			}
		}
		
		/// <summary>
		/// Static initializers run in the order they are written, so unityPlayer has to come before
		/// currentActivity, which reads its static currentActivity field.
		/// </summary>
		private static UnityEngine.AndroidJavaClass unityPlayer = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
		private static UnityEngine.AndroidJavaObject currentActivity = unityPlayer.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
		/// <summary>
		/// The bridge object is created once, on first use of the class, and shared by every
		/// private call below.
		/// </summary>
		private static UnityEngine.AndroidJavaObject WellezoLocalNotificationBridge = new UnityEngine.AndroidJavaObject("com.wellezo.LocalNotification.WellezoLocalNotification");
		
				
		// local notification keys
		public static class LocalNotificationKeys
		{
			public static readonly string kFiredateunixts = "firedateunixts";
			public static readonly string kTimezone = "timezone";
			public static readonly string kRepeatInterval = "repeatInterval";
			public static readonly string kRepeatCalendar = "repeatCalendar";
			public static readonly string kAlertBody = "alertBody";
			public static readonly string kAlertTitle = "alertTitle";
			public static readonly string kAlertAction = "alertAction";
			public static readonly string kHasAction = "hasAction";
			public static readonly string kAlertLaunchImage = "alertLaunchImage";
			public static readonly string kApplicationIconBadgeNumber = "applicationIconBadgeNumber";
			public static readonly string kSoundName = "soundName";
			public static readonly string kGroupName = "groupName";
			public static readonly string kTicker = "ticker";
			public static readonly string kUserInfo = "userInfo";
			public static readonly string kId = "id";
		}
		private static void _QueueLocalNotification(string localNotificationString) {
			// Attaches the calling thread to the Java VM before the JNI call, because a thread
			// that JNI did not create must be attached before it can make calls.
			UnityEngine.AndroidJNI.AttachCurrentThread();
			WellezoLocalNotificationBridge.CallStatic("_QueueLocalNotification", currentActivity, localNotificationString);
		}
		private static void _ScheduleNotifications() {
		}
		private static void _DonotDisturb(string startTime, string endTime) {
		}
		private static void _ClearNotifications() {
			UnityEngine.AndroidJNI.AttachCurrentThread();
			WellezoLocalNotificationBridge.CallStatic("_ClearNotifications", currentActivity);
		}
		private static void _CancelAllLocalNotifications() {
			UnityEngine.AndroidJNI.AttachCurrentThread();
			WellezoLocalNotificationBridge.CallStatic("_CancelAllLocalNotifications", currentActivity);
		}
		private static void _CancelLocalNotifications(string ids) {
			UnityEngine.AndroidJNI.AttachCurrentThread();
			// ids goes to the bridge unchanged, as a single string.
			WellezoLocalNotificationBridge.CallStatic("_CancelLocalNotifications", currentActivity, ids);
		}
		private static void _EnableBadging(bool enable) {
			UnityEngine.AndroidJNI.AttachCurrentThread();
			WellezoLocalNotificationBridge.CallStatic("_EnableBadging", currentActivity, enable);
		}
		/// <summary>
		/// Serializes the notification and queues it through the bridge. There is no return value
		/// and no callback, so a failure on the native side is not reported here.
		/// </summary>
		public static void QueueNotification(UILocalNotification localnotification) {
			string json = localnotification.ToJson();
			_QueueLocalNotification(json);
		}
		public static void ScheduleNotifications() {
			_ScheduleNotifications();
		}
		public static void DonotDisturb(string startTime, string endTime) {
			_DonotDisturb(startTime, endTime);
		}
		public static void ClearNotifications() {
			_ClearNotifications();
		}
		public static void CancelAllLocalNotifications() {
			_CancelAllLocalNotifications();
		}
		public static void CancelLocalNotifications(string ids) {
			_CancelLocalNotifications(ids);
		}
		public static void EnableBadging(bool enable) {
			_EnableBadging(enable);
		}
	}

}
