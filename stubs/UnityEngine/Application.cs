// Stands in for UnityEngine.Application, RuntimePlatform, Debug, Screen, Resources and the Android
// bridge (AndroidJavaObject/AndroidJavaClass), as a desktop player with no browser page and no Java VM.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, LinuxPlayer = 13,
	}

	public static class Application
	{
		static string dataPath;

		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static RuntimePlatform platform
		{
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
		}

		// The folder named by GAME_DATA_PATH, else a folder under the user's home; read again on Engine.Reset.
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					if (string.IsNullOrEmpty(dataPath))
						dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "creature-game");
					Directory.CreateDirectory(dataPath);
				}
				return dataPath;
			}
		}
		internal static void ResetPath() { dataPath = null; }

		public static void Quit()
		{
			Engine.QuitRequested = true;
			Engine.Broadcast("OnApplicationQuit");
		}

		// There is no web page hosting the player: the script is only logged.
		public static void ExternalEval(string script) { Debug.Log("[ExternalEval] " + script.Trim()); }
	}

	public static class Debug
	{
		static void Write(string line)
		{
			Console.Out.WriteLine(line);
			lock (Engine.Log) Engine.Log.Add(line);
		}
		public static void Log(object message) { Write(message?.ToString() ?? "Null"); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogException(Exception exception) { Write("Exception: " + exception); }
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class Resources
	{
		// No resources are bundled: an art asset comes back as a blank object named after its path.
		public static T Load<T>(string path) where T : Object
		{
			if (typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T).IsAbstract) return null;
			T o = (T)Activator.CreateInstance(typeof(T), true);
			o.name = path;
			return o;
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { throw new UnityException("No Java VM: " + className + " exists only on Android"); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { throw new UnityException("No Java VM"); }
		public FieldType GetStatic<FieldType>(string fieldName) { throw new UnityException("No Java VM"); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
