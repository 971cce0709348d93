using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using vdConverterInstall;



namespace InstallHost
{
	/// <summary>
	/// Example host: does for ConverterInstall what InstallUtil or a setup package's custom action
	/// does on Windows, which Mono's installutil and Installer base class do not. Each /NAME=value
	/// argument goes into Context.Parameters, and /u selects uninstall.
	/// </summary>
	class InstallHost
	{
		static int Main(string[] args)
		{
			ConverterInstall installer = new ConverterInstall();
			installer.Context = new InstallContext();
			bool uninstall = false;

			foreach (string arg in args)
			{
				int eq = arg.IndexOf('=');
				if (arg.Equals("/u", StringComparison.OrdinalIgnoreCase))
					uninstall = true;
				else if (arg.StartsWith("/") && eq > 1)
					installer.Context.Parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1);
			}

			IDictionary state = new Hashtable();
			try
			{
				// The order that .NET's Installer base class keeps.
				if (uninstall)
				{
					Raise(installer, "OnBeforeUninstall", state);
					installer.Uninstall(state);
				}
				else
				{
					installer.Install(state);
					Raise(installer, "OnAfterInstall", state);
				}
			}
			catch (Exception ex)
			{
				if (ex is TargetInvocationException && ex.InnerException != null)
					ex = ex.InnerException;
				Console.Error.WriteLine(ex.Message);
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// The On... methods are protected, so they are called through reflection, as Mono's own
		/// installutil does.
		/// </summary>
		private static void Raise(Installer installer, string name, IDictionary state)
		{
			typeof(Installer).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(installer, new object[] { state });
		}
	}
}
