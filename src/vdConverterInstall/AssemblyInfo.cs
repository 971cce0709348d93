using System.Reflection;

[assembly: AssemblyTitle("vdConverterInstall")]
[assembly: AssemblyVersion(vdVersionInfo.Constants.Converter)]
[assembly: AssemblyFileVersion(vdVersionInfo.Constants.Converter)]
