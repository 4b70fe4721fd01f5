// Stand-in for Unity's Android bridge: records every call for a run to read; no device answers, and attaching a thread to the Java VM does nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		/// <summary>
		/// A call made across the bridge: the Java class, the method and its arguments.
		/// </summary>
		public class JavaCall
		{
			public string ClassName;
			public string Method;
			public object[] Args;
		}

		public static readonly List<JavaCall> Calls = new List<JavaCall>();

		private readonly string mClassName;

		public AndroidJavaObject(string className, params object[] args)
		{
			mClassName = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			lock (Calls)
			{
				Calls.Add(new JavaCall { ClassName = mClassName, Method = methodName, Args = args });
			}
		}

		public T GetStatic<T>(string fieldName)
		{
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}
}
