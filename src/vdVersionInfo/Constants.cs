/*
 * Holds version strings; build also names the installer's common folder and registry key, so
 * changing it moves both.
 */
using System;



namespace vdVersionInfo
{
	//For All
	static class Constants
	{
		internal const string BetaDescription = " Release";


		
		
		//Release
		
		internal const string build = "6019";

		internal const string revision = "0";



		internal const string Standard = "6.1." + build + "." + revision;

		internal const string Converter = "3.0." + build + "." + revision;
		
		

	}
}
