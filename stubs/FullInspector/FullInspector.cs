// Stand-in for Full Inspector (FullInspector): the inspector attribute, the settings-processor interface and the
// root-directory setting. Like the real settings, fiSettings runs every fiSettingsProcessor in the assembly
// when it is first used, so a processor's values land.
using System;
using System.Linq;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class fiInspectorOnlyAttribute : Attribute { }

	public interface fiSettingsProcessor
	{
		void Process();
	}

	public static class fiSettings
	{
		public static string RootDirectory = "Assets/FullInspector2/";

		static fiSettings()
		{
			var processors = typeof(fiSettings).Assembly.GetTypes()
				.Where(t => typeof(fiSettingsProcessor).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
			foreach (var t in processors)
				((fiSettingsProcessor)Activator.CreateInstance(t)).Process();
		}
	}
}
