// Stand-in for UnityEngine.Debug (Unity engine): log lines go to the console and to the Application log callback.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(Text(message), LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(Text(message), LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(Text(message), LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		// As in a player's log, an exception's stack trace follows its line.
		public static void LogException(Exception exception)
		{
			string stackTrace = exception.StackTrace ?? "";
			string text = exception.GetType().Name + ": " + exception.Message;
			Console.Out.WriteLine(text);
			Console.Out.WriteLine(stackTrace);
			Application.Log(text, stackTrace, LogType.Exception);
		}

		// Pauses the editor; a player goes on.
		public static void Break()
		{
		}

		private static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		private static void Write(string text, LogType type)
		{
			Console.Out.WriteLine(text);
			if (Application.HasLogCallback)
			{
				Application.Log(text, new System.Diagnostics.StackTrace(2, false).ToString(), type);
			}
		}
	}
}
