// Stands in for the host: sets up the build environment in the current folder, as the host does, and prints what the plug-in set.
using System;
using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;
using MsBuildEnvironment;

static class Program
{
    static int Main(string[] args)
    {
        // A value already set in the shell wins; otherwise the variable points at the file of the
        // loaded Microsoft.Build assembly.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MSBUILD_EXE_PATH")))
        {
            Environment.SetEnvironmentVariable("MSBUILD_EXE_PATH", typeof(Microsoft.Build.Evaluation.Project).Assembly.Location);
        }
        MsBuildEnvironmentClass environment = new MsBuildEnvironmentClass();
        // Starts at Success with its matching text. SetBuildEnvironmentEx may overwrite both
        // through ref, and the output shows whatever is left.
        int sdvExitCode = (int)Sdv.SdvExitCode.Success;
        string sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
        // Passing "/nomodel" anywhere among the arguments sets the first argument to true.
        bool set = environment.SetBuildEnvironmentEx(Array.IndexOf(args, "/nomodel") >= 0, ref sdvExitCode, ref sdvExitDescription);

        Console.WriteLine("Exit code: " + (Sdv.SdvExitCode)sdvExitCode + " (" + sdvExitCode + "): " + sdvExitDescription);
        Console.WriteLine("DriverType: " + environment.DriverType);
        Console.WriteLine("BuildArch: " + environment.BuildArch);
        Console.WriteLine("ProjectConfiguration: " + environment.ProjectConfiguration);
        Console.WriteLine("DriverOutputPath: " + environment.DriverOutputPath);
        Console.WriteLine("IncludePath: " + environment.IncludePath);
        Console.WriteLine("BuildCommand: " + environment.BuildCommand);
        // The process exit code reflects only the returned bool, never sdvExitCode: 0 when the
        // environment was set, 1 otherwise.
        return set ? 0 : 1;
    }
}
