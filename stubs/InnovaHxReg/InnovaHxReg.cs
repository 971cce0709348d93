// Stand-in for the help tool InnovaHxReg.exe, which registers help collections with Windows'
// help system, a host program that is not rebuilt here. It only appends its arguments, as one
// line, to InnovaHxReg.log in its working directory, and exits 0.
using System;
using System.IO;



namespace InnovaHxReg
{
	class InnovaHxReg
	{
		static int Main(string[] args)
		{
			File.AppendAllText("InnovaHxReg.log", string.Join(" ", args) + Environment.NewLine);
			return 0;
		}
	}
}
