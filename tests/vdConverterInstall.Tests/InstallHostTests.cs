/*
 * Runs InstallHost.exe under mono as a child process, the way a user would, and checks what it
 * leaves behind: registry keys in a per-test Mono registry folder, help files copied into the
 * shared install folder, and the lines InnovaHxReg.exe appends to its log. LayOutDev must run
 * before Run in each test that passes /DEV, because it builds the DEV tree and empties the install
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;



namespace vdConverterInstall.Tests
{
	/// <summary>
	/// Runs the example host as a user does, each test with a Mono registry folder of its own.
	/// </summary>
	public class InstallHostTests
	{
		private static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;

		// Program Files is empty on Mono, so under MONO_IOMAP=all the install folder is at the root.
		private const string installDir = "/VectorDraw/Common/6019/";

		private static readonly string[] helpFiles = { "VectorDraw.Serialize.xml", "VectorDraw.Render.XML",
			"VectorDraw.Professional.xml", "VectorDraw.Geometry.xml", "VectorDraw.Generics.xml", "vdFramedControl.XML" };

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a fresh registry path. The
		/// folder itself is not created here, and RegistryKeys copes with its absence.
		/// </summary>
		private readonly string registry = NewFolder();

		private static string NewFolder()
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		}

		private int Run(out string error, params string[] args)
		{
			// Each argument is quoted so a path containing spaces stays one argument for
			// InstallHost's /NAME=value parsing.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "InstallHost.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
			psi.WorkingDirectory = bin;
			psi.UseShellExecute = false;
			psi.RedirectStandardError = true;
			// Lets the installer's Windows-style paths, with backslashes and any letter case,
			// resolve on the Unix file system.
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			// Redirects Mono's file-based registry into this test's own folder.
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			using (Process process = Process.Start(psi))
			{
				// Standard error is read to the end before waiting, so a full pipe buffer cannot
				// block the child process.
				error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		private string[] RegistryKeys()
		{
			// Mono keeps a key's values in a values.xml file inside the key's folder, so this
			// counts the keys that hold values.
			return Directory.Exists(registry) ? Directory.GetFiles(registry, "values.xml", SearchOption.AllDirectories) : new string[0];
		}

		/// <summary>
		/// A DEV folder whose subfolder holds the six help files and the help tool's stand-in, and
		/// an empty install folder.
		/// </summary>
		private static string LayOutDev(string sub)
		{
			string dev = NewFolder();
			Directory.CreateDirectory(Path.Combine(dev, sub));
			foreach (string name in helpFiles)
				File.WriteAllText(Path.Combine(dev, sub, name), "<doc>" + name + "</doc>");
			File.Copy(Path.Combine(bin, "InnovaHxReg.exe"), Path.Combine(dev, sub, "InnovaHxReg.exe"));
			// The install folder is fixed and shared by every test, so it is cleared to keep
			// earlier runs from affecting the checks.
			if (Directory.Exists(installDir))
				Directory.Delete(installDir, true);
			Directory.CreateDirectory(installDir);
			// The trailing slash lets callers append the subfolder name directly, as with dev +
			// "dotnethelpfiles/".
			return dev + "/";
		}

		[Fact]
		public void Eval1RecordsTwoEmptyValuesUnderOneKeyAndEval0WritesNothing()
		{
			string error;
			Assert.Equal(0, Run(out error, "/EVAL=0"));
			Assert.Empty(RegistryKeys());

			Assert.Equal(0, Run(out error, "/EVAL=1"));
			// The key must lie under the ClassesRoot hive's folder.
			string key = Assert.Single(RegistryKeys());
			Assert.Contains("ClassesRoot", key);
			XElement[] values = XDocument.Load(key).Root.Elements("value").ToArray();
			Assert.Equal(2, values.Length);
			Assert.All(values, v => Assert.Equal("", v.Value));
		}

		[Fact]
		public void RefusedSerialStopsTheInstallAndStoresNothing()
		{
			string dev = LayOutDev("dotnethelpfiles");
			// Too short, and wrong characters at positions 3 to 11 with digits that pass the checksum.
			foreach (string serial in new[] { "123", "123ABCDEFGHI4563" })
			{
				string error;
				// Exit code 1 comes from InstallHost's catch block, which writes the exception
				// message to standard error.
				Assert.Equal(1, Run(out error, "/SERIAL=" + serial, "/DEV=" + dev));
				Assert.Contains("Invalid Serial", error);
				Assert.Empty(RegistryKeys());
				Assert.False(File.Exists(dev + "dotnethelpfiles/InnovaHxReg.log"));
				Assert.Empty(Directory.GetFiles(installDir));
			}
		}

		[Fact]
		public void InstallerVersionIsTheConverterVersion()
		{
			Assert.Equal(vdVersionInfo.Constants.Converter,
				AssemblyName.GetAssemblyName(Path.Combine(bin, "vdConverterInstall.dll")).Version.ToString());
		}

		[Fact]
		public void DevRegistersHelpAfterInstallAndUnregistersItBeforeUninstall()
		{
			string dev = LayOutDev("dotnethelpfiles");
			string help = dev + "dotnethelpfiles/";
			string error;

			Assert.Equal(0, Run(out error, "/DEV=" + dev));
			string key = Assert.Single(RegistryKeys());
			// The third argument makes the comparison ignore case.
			Assert.Equal("vectordraw 6019", Path.GetFileName(Path.GetDirectoryName(key)), true);
			Assert.Equal(@"\VectorDraw\Common\6019\", XDocument.Load(key).Root.Element("value").Value);
			foreach (string name in helpFiles)
				Assert.Equal(File.ReadAllText(help + name), File.ReadAllText(installDir + name));
			// Only the first five characters, the two switches such as "/R /N", are compared.
			// Register runs N, T, then P.
			Assert.Equal(new[] { "/R /N", "/R /T", "/R /P" },
				File.ReadAllLines(help + "InnovaHxReg.log").Select(l => l.Substring(0, 5)));

			Assert.Equal(0, Run(out error, "/u", "/DEV=" + dev));
			Assert.Empty(RegistryKeys());
			Assert.Empty(Directory.GetFiles(installDir));
			// The log is appended to, so uninstall adds its lines after the install lines, and its
			// order P, T, N reverses the install order.
			Assert.Equal(new[] { "/R /N", "/R /T", "/R /P", "/U /P", "/U /T", "/U /N" },
				File.ReadAllLines(help + "InnovaHxReg.log").Select(l => l.Substring(0, 5)));
		}

		[Fact]
		public void DevWithoutHelpFilesFolderWritesAndCallsNothing()
		{
			// The subfolder is not named dotnethelpfiles, so the installer finds no help files to
			// copy or register.
			string dev = LayOutDev("other");
			string error;

			Assert.Equal(0, Run(out error, "/DEV=" + dev));
			Assert.Empty(RegistryKeys());
			Assert.Empty(Directory.GetFiles(installDir));
			Assert.False(File.Exists(dev + "other/InnovaHxReg.log"));
		}
	}
}
