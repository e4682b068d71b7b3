// Stand-in for the host's plug-in base class: the host, a Windows program, is not to be had here.
// Only the members that the plug-in uses.
using System;

namespace BuildEnvironmentPluginBaseClass
{
    /// <summary>
    /// The base class of a build-environment plug-in: the host reads what the plug-in sets here.
    /// </summary>
    public abstract class BuildEnvironment
    {
        public string BuildCommand { get; set; }
        public string BuildLog { get; set; }
        public string BuildError { get; set; }
        public string DriverOutputPath { get; set; }
        public string PreBuildCommandFile { get; set; }
        public string PostBuildCommandFile { get; set; }
        public string BuildEnvironmentRootPath { get; set; }
        public string SdvInstallPath { get; set; }
        public string BuildArch { get; set; }
        public string BuildEnvironmentType { get; set; }
        public string ProjectFile { get; set; }
        public string IncludePath { get; set; }
        public string BuildType { get; set; }
        public string DriverType { get; set; }
        public string ProjectConfiguration { get; set; }
        public bool IsSupported { get; set; } = true;
        public bool IsProjectConfigurationSupported { get; set; } = true;

        public abstract bool SetBuildEnvironmentEx(bool nomodel, ref int sdvExitCode, ref string sdvExitDescription);

        protected static string ReadEnvironmentVriables(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }
    }
}
