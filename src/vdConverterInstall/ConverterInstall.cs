/*
 * Checks install parameters passed in through Context.Parameters and prepares help files for
 * design-time use. Install may write evaluation registry values when EVAL is 1. It rejects the
 * install when a SERIAL is given that fails the checksum in _css, which also stores an accepted
 * serial under HKEY_CLASSES_ROOT. After install, an existing DEV folder drives the copying of XML
 * documentation files, an AssemblyFoldersEx registry key and three help-registration runs through
 * runcmdcommand. Before uninstall, the same steps are undone, with the tool runs in reverse order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using vdVersionInfo;



namespace vdConverterInstall
{
	[RunInstaller(true)]
	public class ConverterInstall : System.Configuration.Install.Installer
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		
		/// <summary>
		/// Nine 'X' characters that must fill positions 3 through 11 of a serial for _css to accept
		/// it.
		/// </summary>
		private static char[] s1 = { 'X', 'X', 'X', 'X', 'X', 'X', 'X', 'X', 'X' };
		//"Licenses\\88B3507C-630C-4dee-B9E1-E294DB4578D6"
		private static char[] b2 = { 'L', 'i', 'c', 'e', 'n', 's', 'e', 's', '\\', '8', '8', 'B', '3', '5', '0', '7', 'C', '-', '6', '3', '0', 'C', '-', '4', 'd', 'e', 'e', '-', 'B', '9', 'E', '1', '-', 'E', '2', '9', '4', 'D', 'B', '4', '5', '7', '8', 'D', '6' };

		//"Licenses\\DBEA4D42-0745-428e-B17A-A5B6CA3AB34B"
		private static char[] sr = { 'L', 'i', 'c', 'e', 'n', 's', 'e', 's', '\\', 'D', 'B', 'E', 'A', '4', 'D', '4', '2', '-', '0', '7', '4', '5', '-', '4', '2', '8', 'e', '-', 'B', '1', '7', 'A', '-', 'A', '5', 'B', '6', 'C', 'A', '3', 'A', 'B', '3', '4', 'B' };

		/// <summary>
		/// Turned into strings with new string(...) at call time; sregS and sregA give the two
		/// value names that _vl writes under the sr key.
		/// </summary>
		private static char[] sregS = { 't', 'i', 'm', 'o', 's', 'S', 'e' };
		private static char[] sregA = { 't', 'i', 'm', 'o', 's', 'A', 'u' };



		/// <summary>
		/// Creates or opens SubPath under MainKey and stores KeyName as the data of value
		/// SectionName; an empty SectionName sets the key's default value. Returns false when the
		/// key can't be created or any registry call throws, so callers get one success flag and no
		/// exceptions.
		/// </summary>
		private static bool WriteRegStringCreateValue(RegistryKey MainKey, string SubPath,
			string SectionName,
			string KeyName)
		{
			try
			{
				RegistryKey Key = MainKey.CreateSubKey(SubPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
				if (Key == null)
				{
					return false;
				}
			
			
			
				Key.SetValue(SectionName, KeyName);
				Key.Close();

			}
			catch
			{
				return false;
			}

			return true;
		}


		
		/// <summary>
		/// Returns 1 for an accepted serial and 0 otherwise. A serial is 16 characters: three
		/// digits, the nine X characters from s1, then four digits. The last digit is a check digit
		/// that must equal (the first three digits of the final group + the leading three digits)
		/// mod 9. Because mod 9 gives 0 to 8, a check digit of 9 never matches. Only a serial that
		/// passes the check is written, as the default value of the b2 key.
		/// </summary>
		internal static int _css(string cer)
		{

			if (cer == null)
				return 0;

			if (cer.Length != 16)
				return 0;



			if (string.Compare(cer.Substring(3 , 9) , new string(s1)) != 0)
			{
				return 0;
			}

			
			




			// Int32.Parse throws FormatException on non-numeric text, and CheckSerial turns that
			// into an InstallException.
			string sa = cer.Substring(0, 3);
			int ia = Int32.Parse(sa);

			string sb = cer.Substring(12, 4);
			int ib = Int32.Parse(sb);

			// For example, ib = 1234 gives b = 4 and bc = 123.
			int b = ib % 10;
			int bc = ib - b;
			bc = bc / 10;


			int badd = bc + ia;

			int r9 = badd % 9;

			if (r9 != b)
				return 0;


			if (WriteRegStringCreateValue(Registry.ClassesRoot, new string(b2),
				@"",
				cer) == false)
				return 0;
    
			
			
			return 1;
			
		}



		/// <summary>
		/// Writes the value names from sregS and sregA, each with empty data, under the sr key, and
		/// returns 0 at the first failed write.
		/// </summary>
		internal static int _vl()
		{
			 
			if (WriteRegStringCreateValue(Registry.ClassesRoot, new string(sr),
				new string(sregS)
				, "") == false)
				return 0;
    
			if (WriteRegStringCreateValue(Registry.ClassesRoot, new string(sr),
				new string(sregA),
				"") == false)
				return 0;
			
			return 1;
		}

		
		public ConverterInstall()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		
		// Override the 'Install' method. 
		public override void Install(IDictionary stateSaver)
		{
			// EVAL=1 runs _vl, but its 0 or 1 result is not checked, so only an exception from it
			// stops the install.
			if (Context.Parameters.ContainsKey("EVAL"))
			{
				string sEVAL = Context.Parameters["EVAL"];

				if (sEVAL.Equals("1"))
				{
					

					try
					{
						_vl();
					}
					catch
					{
						throw new System.Configuration.Install.InstallException("Error in loading dlls");
					}  
				}
			}


			// Without a SERIAL parameter there is no check at all; a failing serial throws
			// InstallException, which makes the installer roll back.
			if (Context.Parameters.ContainsKey("SERIAL"))
			{
				string sSerial = Context.Parameters["SERIAL"];

				bool valid = this.CheckSerial(sSerial);

				if (!valid)
				{
					throw new System.Configuration.Install.InstallException("Invalid Serial");
				}
			}
										
			// base.Install runs only after both checks have passed.
			base.Install (stateSaver);			
		}


		private bool CheckSerial(string ser)
		{
			int nRes = 0;

			try
			{
				nRes = _css(ser);
			}
			catch
			{
				throw new System.Configuration.Install.InstallException("Error in loading dlls");
				
			} 

			if (nRes == 1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Help setup runs only when DEV names a folder containing dotnethelpfiles; DEV must end
		/// with a path separator because the subfolder name is appended directly.
		/// </summary>
		protected override void OnAfterInstall(System.Collections.IDictionary savedState)
		{
			base.OnAfterInstall (savedState);
			
			if(!Context.Parameters.ContainsKey("DEV"))
				return;

			string helpFilesDir = Context.Parameters["DEV"];
			if (null == helpFilesDir || "" == helpFilesDir)
				return;

			helpFilesDir += @"dotnethelpfiles\";

			if (!System.IO.Directory.Exists(helpFilesDir))
				return; 
    
			string specialdir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
							
			
			string installDir = specialdir + @"\VectorDraw\Common\" + Constants.build + @"\";

			// The default value of this AssemblyFoldersEx key points at installDir, so design-time
			// tools can list the assemblies stored there.
			RegistryKey keyFXReg = Registry.LocalMachine .CreateSubKey( @"SOFTWARE\Microsoft\.NETFramework\v2.0.50727\AssemblyFoldersEx\VectorDraw " + Constants.build, RegistryKeyPermissionCheck.ReadWriteSubTree);
			
			if (keyFXReg != null)
			{
				keyFXReg.SetValue(@"",installDir);
				keyFXReg.Close();
			}


			//copy Needed Files
			try
			{
				// Overwrite is true, so a reinstall replaces earlier copies.
				System.IO.File.Copy(helpFilesDir + @"VectorDraw.Serialize.xml", installDir + @"VectorDraw.Serialize.xml", true);
				System.IO.File.Copy(helpFilesDir + @"VectorDraw.Render.XML", installDir + @"VectorDraw.Render.XML", true);
				System.IO.File.Copy(helpFilesDir + @"VectorDraw.Professional.xml", installDir + @"VectorDraw.Professional.xml", true);
				System.IO.File.Copy(helpFilesDir + @"VectorDraw.Geometry.xml", installDir + @"VectorDraw.Geometry.xml", true);
				System.IO.File.Copy(helpFilesDir + @"VectorDraw.Generics.xml", installDir + @"VectorDraw.Generics.xml", true);
				System.IO.File.Copy(helpFilesDir + @"vdFramedControl.XML", installDir + @"vdFramedControl.XML", true);
          
				//register   the file    COL_vdraw6_VDF.hxc
			
				runcmdcommand(helpFilesDir,"InnovaHxReg.exe","/R /N /Namespace:VectorDraw /Description:\"VectorDraw.Render\" /Collection:COL_vdraw6_VDF.hxc");
			
			
				//register VDF.hxs
				runcmdcommand(helpFilesDir,"InnovaHxReg.exe","/R /T /namespace:VectorDraw /id:5000 /langid:1033 /helpfile:\"VDF.hxs\"");
			

				// create the names to visual iterative plug in
				runcmdcommand(helpFilesDir,"InnovaHxReg.exe","/R /P /productnamespace:MS.VSIPCC.v80 /producthxt:_DEFAULT /namespace:VectorDraw /hxt:_DEFAULT");
			
			}
			catch (Exception ex)
			{
				// Copy and registration failures are shown to the user rather than thrown, so the
				// install still completes.
				MessageBox.Show("VectorDraw Help  File Registering error.\n"+ ex.Message);
			}
		}

		protected override void OnBeforeUninstall( System.Collections.IDictionary savedState )
		{
			base.OnBeforeUninstall (savedState);

			if(!Context.Parameters.ContainsKey("DEV"))
				return;

			string helpFilesDir = Context.Parameters["DEV"];
			if (null == helpFilesDir || "" == helpFilesDir)
				return;

			helpFilesDir += @"dotnethelpfiles\";

			if (!System.IO.Directory.Exists(helpFilesDir))
				return; 
    
			string specialdir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
							
			
			string installDir = specialdir + @"\VectorDraw\Common\" + Constants.build + @"\";

			// Passing false means a missing key raises no exception.
			Registry.LocalMachine .DeleteSubKey( @"SOFTWARE\Microsoft\.NETFramework\v2.0.50727\AssemblyFoldersEx\VectorDraw " + Constants.build,false);
			

			//remove Needed Files
			try
			{
				// The files are deleted first; the three unregister runs then go in the reverse
				// order of the registration runs in OnAfterInstall.
				System.IO.File.Delete(installDir + @"VectorDraw.Serialize.xml");
				System.IO.File.Delete(installDir + @"VectorDraw.Render.XML");
				System.IO.File.Delete(installDir + @"VectorDraw.Professional.xml");
				System.IO.File.Delete(installDir + @"VectorDraw.Geometry.xml");
				System.IO.File.Delete(installDir + @"VectorDraw.Generics.xml");
				System.IO.File.Delete(installDir + @"vdFramedControl.XML");
        

				// remove the names to visual iterative plug in
				runcmdcommand(helpFilesDir,"InnovaHxReg.exe","/U /P /productnamespace:MS.VSIPCC.v80 /producthxt:_DEFAULT /namespace:VectorDraw /hxt:_DEFAULT");
			
				
				//unregister VDF.hxs
				runcmdcommand(helpFilesDir,"InnovaHxReg.exe","/U /T /namespace:VectorDraw /id:5000 /langid:1033 /helpfile:\"VDF.hxs\"");

				//unregister   the file    COL_vdraw6_VDF.hxc
            
				runcmdcommand(helpFilesDir,"InnovaHxReg.exe","/U /N /Namespace:VectorDraw /Description:\"VectorDraw.Render\" /Collection:COL_vdraw6_VDF.hxc");
			
				
			}
			catch (Exception ex)
			{
				MessageBox.Show("VectorDraw Help  File Registering error.\n"+ ex.Message);
			}


		}





		/// <summary>
		/// Runs path + cmdname, so path must end with a separator, and uses the same folder as the
		/// working directory. It blocks until the process exits and ignores its exit code, so
		/// callers' steps run strictly one after another.
		/// </summary>
		public static void runcmdcommand(string path,string cmdname,string parameters)
		{
			ProcessStartInfo psi = new ProcessStartInfo(path + cmdname, parameters);
            
			psi.WorkingDirectory =  Path.GetFullPath(path);

			psi.UseShellExecute = true;
			psi.WindowStyle = ProcessWindowStyle.Hidden;
			using (Process theProcess = Process.Start(psi))
			{
				theProcess.WaitForExit();  
			}
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
