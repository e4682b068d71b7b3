/*
 * Runs MsBuildEnvironmentClass against throwaway driver folders under the temp directory.
 * DriverFolder's constructor builds an install tree with driver-mapping lists and model folders,
 * sets the host's environment variables and switches the current folder. WriteProject then writes
 * a small MSBuild project there, and Dispose restores the folder and deletes the tree. Each test
 * class inherits this setup, and xUnit builds a new instance for every test, so each test starts
 * from the same state. ExitCode and ExitDescription are fields so tests can pass them by ref and
 * then assert what the code under test left in them.
 */
using System;
using System.IO;
using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;
using MsBuildEnvironment;
using Xunit;

// Environment variables and the current folder are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MsBuildEnvironment.Tests
{
    /// <summary>
    /// Each test gets a fresh driver folder with an install folder in it, and the environment that the host sets.
    /// </summary>
    public abstract class DriverFolder : IDisposable
    {
        /// <summary>
        /// A GUID in N format gives a unique folder name without hyphens, so leftovers from an
        /// earlier run never clash with this one.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        protected readonly string InstallPath;
        protected int ExitCode;
        /// <summary>
        /// Starts as a marker so a test can tell whether the code under test wrote any description;
        /// NoModelFailsWithoutAnExitCode expects it to stay untouched.
        /// </summary>
        protected string ExitDescription = "untouched";
        /// <summary>
        /// Captured when the field is initialised, before the constructor changes CurrentDirectory,
        /// so Dispose can put it back.
        /// </summary>
        readonly string previousDirectory = Environment.CurrentDirectory;

        protected DriverFolder()
        {
            // Field initialisers cannot read another instance field such as Folder, so InstallPath
            // is derived here.
            InstallPath = Path.Combine(Folder, "sdv");
            string mapping = Path.Combine(InstallPath, "data", "DriverMapping");
            // CreateDirectory also creates the missing parents Folder, sdv and data in one call.
            Directory.CreateDirectory(mapping);
            // WdmLibraries.txt holds one library name per line, and ExportToModel.txt maps a
            // library to a model as lib=model. GetDriverTypeTests depend on these exact entries.
            File.WriteAllLines(Path.Combine(mapping, "WdmLibraries.txt"), new[] { "wdm.lib", "ntoskrnl.lib", "wdfldr.lib" });
            File.WriteAllLines(Path.Combine(mapping, "ExportToModel.txt"), new[] { "ndis.lib=ndis", "storport.lib=storport" });
            // The list has no storport folder, and IsSupportedDriverTypeTests expects
            // CategorizeModel for that model.
            foreach (string model in new[] { "WDM", "WDF", "ndis", "ndis_wdf" })
            {
                Directory.CreateDirectory(Path.Combine(InstallPath, "osmodel", model));
            }
            // Environment changes outlive a test, so every variable is set here. The two cleared
            // with null make sure no project file choice or debug-library flag carries over from
            // an earlier test.
            Environment.SetEnvironmentVariable("MSBUILD_EXE_PATH", typeof(Microsoft.Build.Evaluation.Project).Assembly.Location);
            Environment.SetEnvironmentVariable("WDKContentRoot_SDV", Folder);
            Environment.SetEnvironmentVariable("SDV", InstallPath);
            Environment.SetEnvironmentVariable("PLATFORM_SDV", "x64");
            Environment.SetEnvironmentVariable("CONFIGURATION_SDV", "Release");
            Environment.SetEnvironmentVariable("MSBuildProjectFile_SDV", null);
            Environment.SetEnvironmentVariable("USEDEBUGLIBRARIES_SDV", null);
            // Switched last, after the tree exists; projects are written into this folder, and
            // with two of them and no MSBuildProjectFile_SDV, Set is expected to fail.
            Environment.CurrentDirectory = Folder;
        }

        /// <summary>
        /// Each parameter fills one spot in the project text, so a test changes only what it
        /// checks. The defaults describe a KMDF x64 Release driver, which the first
        /// SetBuildEnvironmentEx test expects to succeed.
        /// </summary>
        protected string WriteProject(string name = "driver.vcxproj", string driverType = "KMDF", string libraries = "wdm.lib;wdfldr.lib",
            string kmdfVersion = "1.15", string defines = "", string kernelMode = "true", string platform = "x64")
        {
            string path = Path.Combine(Folder, name);
            // The driver properties sit under a Release|platform condition, so they apply only
            // when the evaluated configuration and platform match.
            File.WriteAllText(path, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">"
                + "<PropertyGroup Label=\"Globals\"><PlatformToolset>WindowsKernelModeDriver10.0</PlatformToolset></PropertyGroup>"
                + "<PropertyGroup Condition=\"'$(Configuration)|$(Platform)'=='Release|" + platform + "'\">"
                + "<DriverType>" + driverType + "</DriverType><IsKernelModeToolset>" + kernelMode + "</IsKernelModeToolset>"
                + (kmdfVersion == null ? "" : "<KmdfVersion>" + kmdfVersion + "</KmdfVersion>") + "</PropertyGroup>"
                + "<ItemDefinitionGroup><Link><AdditionalDependencies>" + libraries + "</AdditionalDependencies>"
                + "<OutputFile>out\\driver.sys</OutputFile></Link>"
                + "<ClCompile><PreprocessorDefinitions>" + defines + "</PreprocessorDefinitions></ClCompile></ItemDefinitionGroup>"
                + "<ItemGroup><ClCompile Include=\"driver.c\" /></ItemGroup></Project>");
            return path;
        }

        public void Dispose()
        {
            // The current folder is restored before the recursive delete, so the process is not
            // sitting inside the folder it removes.
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(Folder, true);
        }
    }

    public class SetBuildEnvironmentExTests : DriverFolder
    {
        /// <summary>
        /// Not readonly, because OfTwoProjectsTheNamedOneIsBuilt replaces it to start over with a
        /// fresh object.
        /// </summary>
        MsBuildEnvironmentClass environment = new MsBuildEnvironmentClass();

        /// <summary>
        /// Passes the shared ExitCode and ExitDescription fields by ref, so the asserts can read
        /// what the call left in them.
        /// </summary>
        bool Set(bool nomodel = false)
        {
            return environment.SetBuildEnvironmentEx(nomodel, ref ExitCode, ref ExitDescription);
        }

        [Fact]
        public void SetsTheEnvironmentAndBuildCommandForAKmdfDriver()
        {
            WriteProject();
            Assert.True(Set());
            Assert.Equal("WDF", environment.DriverType);
            Assert.Equal("x64", environment.BuildArch);
            Assert.Equal("WDK", environment.BuildEnvironmentType);
            Assert.Equal("fre", environment.BuildType);
            Assert.Equal("out\\driver.sys", environment.DriverOutputPath);
            Assert.Equal("<Release|x64>", environment.ProjectConfiguration);
            Assert.StartsWith("msbuild ", environment.BuildCommand);
            Assert.Contains("/property:Configuration=\"Release\" /property:Platform=\"x64\"", environment.BuildCommand);
            Assert.Contains(" \"driver.vcxproj\"", environment.BuildCommand);
        }

        [Theory]
        [InlineData("WDKContentRoot_SDV", null)]
        [InlineData("WDKContentRoot_SDV", "/no/such/folder")]
        [InlineData("SDV", null)]
        [InlineData("SDV", "/no/such/folder")]
        public void AMissingFolderIsAnInternalException(string variable, string value)
        {
            WriteProject();
            // Only one variable is changed after the constructor's setup, so the others stay valid
            // and the expected SdvInternalException comes from this one.
            Environment.SetEnvironmentVariable(variable, value);
            Assert.False(Set());
            Assert.Equal((int)Sdv.SdvExitCode.SdvInternalException, ExitCode);
            Assert.Null(environment.BuildCommand);
        }

        [Fact]
        public void NoPlatformIsNotSupported()
        {
            WriteProject();
            Environment.SetEnvironmentVariable("PLATFORM_SDV", null);
            Assert.False(Set());
            Assert.Equal((int)Sdv.SdvExitCode.ProjectPlatformNotSupported, ExitCode);
        }

        [Theory]
        [InlineData("ExportDriver")]
        [InlineData("Application")]
        public void AnUnsupportedDriverTypeCannotBeCategorized(string driverType)
        {
            WriteProject(driverType: driverType);
            Assert.False(Set());
            Assert.Equal((int)Sdv.SdvExitCode.CategorizeModel, ExitCode);
            Assert.False(environment.IsSupported);
        }

        [Fact]
        public void AProjectOffTheKernelModeToolsetFails()
        {
            WriteProject(kernelMode: "false");
            Assert.False(Set());
            // Checks only that some failure code was set, not which one.
            Assert.NotEqual((int)Sdv.SdvExitCode.Success, ExitCode);
            Assert.Null(environment.BuildCommand);
        }

        [Fact]
        public void NoModelFailsWithoutAnExitCode()
        {
            WriteProject();
            Assert.False(Set(nomodel: true));
            // Unlike the other failures, the nomodel path is expected to keep the exit code and
            // the marker description, while still setting BuildEnvironmentType.
            Assert.Equal((int)Sdv.SdvExitCode.Success, ExitCode);
            Assert.Equal("untouched", ExitDescription);
            Assert.Equal("WDK", environment.BuildEnvironmentType);
        }

        [Fact]
        public void OfTwoProjectsTheNamedOneIsBuilt()
        {
            WriteProject("first.vcxproj");
            WriteProject("second.vcxproj");
            // A fresh object is made after the failed call, so nothing from the first attempt
            // carries into the second.
            Assert.False(Set());
            environment = new MsBuildEnvironmentClass();
            Environment.SetEnvironmentVariable("MSBuildProjectFile_SDV", "second.vcxproj");
            Assert.True(Set());
            Assert.Contains(" \"second.vcxproj\"", environment.BuildCommand);
        }

        [Fact]
        public void Win32BuildsForX86()
        {
            // The project's condition targets Release|Win32 and PLATFORM_SDV matches it. BuildArch
            // is expected to be x86, while the build command keeps Win32.
            WriteProject(platform: "Win32");
            Environment.SetEnvironmentVariable("PLATFORM_SDV", "Win32");
            Assert.True(Set());
            Assert.Equal("x86", environment.BuildArch);
            Assert.Contains("/property:Platform=\"Win32\"", environment.BuildCommand);
        }
    }

    public class GetDriverTypeTests : DriverFolder
    {
        /// <summary>
        /// The rows trace libraries to a model. wdm.lib with ntoskrnl.lib gives WDM. KMDF with
        /// ndis.lib gives wdf_ndis. A $(DDK_LIB_PATH) prefix still matches ndis.lib, and adding
        /// storport.lib gives ndis_storport. With kernelMode false, the result is an empty string.
        /// </summary>
        [Theory]
        [InlineData("WDM", "wdm.lib;ntoskrnl.lib", "true", "WDM")]
        [InlineData("KMDF", "wdm.lib;ndis.lib", "true", "wdf_ndis")]
        [InlineData("MINIPORT", "$(DDK_LIB_PATH)\\ndis.lib;storport.lib", "true", "ndis_storport")]
        [InlineData("KMDF", "wdm.lib", "false", "")]
        public void TheModelComesFromTheLinkedLibraries(string driverType, string libraries, string kernelMode, string model)
        {
            string project = WriteProject(driverType: driverType, libraries: libraries, kernelMode: kernelMode);
            Assert.Equal(model, MsBuildEnvironmentClass.GetDriverType(project, InstallPath, "x64", "Release"));
        }
    }

    public class IsSupportedDriverTypeTests : DriverFolder
    {
        /// <summary>
        /// Plain ndis is expected to be ineligible, while wdf_ndis with NDIS620_MINIPORT defined
        /// passes. WDF is ineligible when there is no KmdfVersion and when it is "1", but the rows
        /// with "1.15" pass.
        /// </summary>
        [Theory]
        [InlineData("WDM", "1.15", "", Sdv.SdvExitCode.Success)]
        [InlineData("storport", "1.15", "", Sdv.SdvExitCode.CategorizeModel)]
        [InlineData("wdf_ndis", "1.15", "NDIS620_MINIPORT", Sdv.SdvExitCode.Success)]
        [InlineData("ndis", "1.15", "", Sdv.SdvExitCode.DriversIneligibleForVerification)]
        [InlineData("WDF", null, "", Sdv.SdvExitCode.DriversIneligibleForVerification)]
        [InlineData("WDF", "1", "", Sdv.SdvExitCode.DriversIneligibleForVerification)]
        public void TheModelMustBeInstalledAndEligible(string model, string kmdfVersion, string defines, Sdv.SdvExitCode expected)
        {
            string project = WriteProject(kmdfVersion: kmdfVersion, defines: defines);
            bool supported = MsBuildEnvironmentClass.IsSupportedDriverType(model, project, "x64", "Release", ref ExitCode, ref ExitDescription, InstallPath);
            Assert.Equal(expected == Sdv.SdvExitCode.Success, supported);
            Assert.Equal((int)expected, ExitCode);
        }
    }

    public class IsSupportedProjectConfigurationTests : DriverFolder
    {
        /// <summary>
        /// USEDEBUGLIBRARIES_SDV set to true rejects even x64. Set to false, ia64 is rejected as a
        /// platform. Left unset, the same ia64 is expected to pass.
        /// </summary>
        [Theory]
        [InlineData("true", "x64", Sdv.SdvExitCode.ProjectConfigurationNotSupported)]
        [InlineData("false", "ia64", Sdv.SdvExitCode.ProjectPlatformNotSupported)]
        [InlineData(null, "ia64", Sdv.SdvExitCode.Success)]
        public void DebugLibrariesAndOtherPlatformsAreNotSupported(string debugLibraries, string platform, Sdv.SdvExitCode expected)
        {
            Environment.SetEnvironmentVariable("USEDEBUGLIBRARIES_SDV", debugLibraries);
            Environment.SetEnvironmentVariable("PLATFORM_SDV", platform);
            bool supported = new MsBuildEnvironmentClass().IsSupportedProjectConfiguration("driver.vcxproj", ref ExitCode, ref ExitDescription);
            Assert.Equal(expected == Sdv.SdvExitCode.Success, supported);
            Assert.Equal((int)expected, ExitCode);
        }
    }
}
