// Engine stand-in (Unity is a host that can't be had here): Time, advanced by the frame loop a fixed step a
// frame (deterministic), scaled by timeScale; realtimeSinceStartup is the wall clock, as in Unity. And Debug,
// which writes to stdout.
using System;

namespace UnityEngine
{
	public static class Time
	{
		static float s_Time, s_Unscaled, s_Delta, s_UnscaledDelta;
		internal static float s_FixedTime;
		internal static bool s_InFixed;
		internal static int s_Frame;

		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_Delta; } }
		public static float unscaledTime { get { return s_Unscaled; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
		public static float realtimeSinceStartup { get { return (float)EngineHost.s_Clock.Elapsed.TotalSeconds; } }

		internal static void Advance(float step)
		{
			s_UnscaledDelta = step;
			s_Delta = step * timeScale;
			s_Unscaled += step;
			s_Time += s_Delta;
			s_Frame++;
		}

		internal static void Reset()
		{
			s_Time = s_Unscaled = s_Delta = s_UnscaledDelta = s_FixedTime = 0f;
			s_Frame = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}

	/// <summary>
	/// Unity's LogType also has Assert between Error and Warning, so Warning, Log and Exception
	/// carry lower numbers here than in Unity.
	/// </summary>
	public enum LogType { Error, Warning, Log, Exception }

	public static class Debug
	{
		/// <summary>
		/// The context argument is dropped here, while Unity links the console entry to that
		/// object.
		/// </summary>
		static void Write(LogType type, object message, Object context)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type != LogType.Log) text = type + ": " + text;
			Console.WriteLine(text);
			if (type == LogType.Error || type == LogType.Exception) EngineHost.errors.Add(text);
		}

		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception, null); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception, context); }
	}
}
