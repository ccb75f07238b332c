// Stand-in for Unity: UnityEngine.Application, Debug and UnityException.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		static string savePath;
		public static string persistentDataPath
		{
			// The player makes the folder before any script runs.
			get { return Directory.CreateDirectory(savePath ?? Path.Combine(AppContext.BaseDirectory, "save")).FullName; }
			set { savePath = value; }
		}
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
		public static string version { get; set; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// This only sets a flag, which Engine.Run checks between frames before sending
		/// OnApplicationQuit. The process keeps running, unlike Unity's player, which shuts down.
		/// </summary>
		public static void Quit() { Engine.QuitRequested = true; }
		public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.SceneBuilders.ContainsKey(levelName); }
		/// <summary>
		/// This only logs the address, unlike Unity, which opens it with the system's handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		internal static void Log(string condition, string stack, LogType type)
		{
			var h = logMessageReceived;
			if (h == null) return;
			foreach (LogCallback cb in h.GetInvocationList())
				try { cb(condition, stack, type); } catch (Exception e) { Console.Error.WriteLine(e); }
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get; set; } = true;
		public static bool Echo { get; set; } = true;

		static void Write(LogType type, object message, string stack = "")
		{
			var text = message == null ? "Null" : message.ToString();
			if (Echo) (type == LogType.Log ? Console.Out : Console.Error).WriteLine((type == LogType.Log ? "" : type + ": ") + text + (stack == "" ? "" : "\n" + stack));
			Application.Log(text, stack, type);
		}
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogFormat(Object context, string format, params object[] args) { LogFormat(format, args); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarningFormat(format, args); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { LogErrorFormat(format, args); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, (exception.InnerException != null ? exception.InnerException + "\n" : "") + (exception.StackTrace ?? "")); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}
}
