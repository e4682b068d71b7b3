/*
 * Prepares an MSBuild-based build environment for a driver verification run. It reads environment
 * variables for the WDK content root, the SDV install path, the target platform and the
 * configuration, then evaluates a .vcxproj through the MSBuild evaluation API to decide whether
 * the driver can be verified. SetBuildEnvironmentEx runs the setup steps in a fixed order and
 * stops at the first failure; every step reports through the same sdvExitCode and
 * sdvExitDescription ref pair, and on success the msbuild command line is composed. The driver
 * model comes from the project's DriverType and IsKernelModeToolset properties and, for
 * kernel-mode projects, from matching the linked libraries against mapping files under the SDV
 * install path. A static driveroutputpath field is written as a side effect of the static
 * GetDriverType and later copied into DriverOutputPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;


using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;
using BuildEnvironmentPluginBaseClass;

using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;


namespace MsBuildEnvironment
{
   /// <summary>
    /// This MSBuild Environment class extends the build environment plugin base class.
    /// It provide details about building with msbuild and also some helper methods for operations like parsing the project file etc.,
    /// </summary>
   public class MsBuildEnvironmentClass : BuildEnvironment
    {          
        /// <summary>
        /// Gets or sets the emitmessage for msbuild
        /// </summary>
        public bool EmitMessage
        {
            get 
            {
                // Reads false until SetAndCheckWDKContentRoot finds the content root folder, which
                // is the only place in this class that raises the flag.
                return emitmessage;

            }
            set 
            {
                emitmessage = value;
            }
        }   
       
        /// <summary>
        /// Gets or sets the build Platform for msbuild
        /// </summary>
        public string Platform
        {
            get
            {
                // Filled by SetProjectConfiguration from PLATFORM_SDV and passed unchanged as the
                // Platform property to each project evaluation and to the msbuild command line.
                return platform;
            }
            set
            {
                platform = value;
            }
        }

        /// <summary>
        /// Gets or sets the solution configuration for msbuild
        /// </summary>
        public string Configuration
        {
            // Filled by SetProjectConfiguration from CONFIGURATION_SDV and used the same way as
            // Platform.
            get { return configuration; }
            set { configuration = value; }
        }


        /// <summary>
        /// This method sets an MSBuild environment and checks if everything has been set correctly. MSBuild commands are also generated here
        /// using the project configuration and solution configuration. This method is not used by SDV(SDV does not set the environment internally)
        /// </summary>
        /// <param name="nomodel">specification of a driver-type to nomodel</param>
        /// <param name="sdvExitCode">exit code of the process</param>
        /// <param name="sdvExitDescription">description of the exit code</param>
        /// <returns> environment is successfully set</returns>
        public override bool SetBuildEnvironmentEx(Boolean nomodel, ref int sdvExitCode, ref string sdvExitDescription)
        {
            // The order matters because later steps read what earlier ones set: SetSdvEnvironment
            // fills SdvInstallPath, which GetProperties needs for the osmodel and DriverMapping
            // lookups, and SetFinalMsBuildProperties reads the Platform, Configuration and
            // ProjectFile values that GetProperties fills.
            bool status = SetAndCheckWDKContentRoot(ref sdvExitCode, ref sdvExitDescription);
            if (status)
            {
                // Each guard skips the remaining steps once status is false, so sdvExitCode and
                // sdvExitDescription keep the values written by the step that failed.
                status = SetSdvEnvironment(status, ref sdvExitCode, ref sdvExitDescription);
            }
            if (status)
            {
                status = GetBuildPlatform(status, ref sdvExitCode, ref sdvExitDescription);                
            }
            if (status)
            {
                // With nomodel true this step returns false without evaluating the project, so the
                // command line is not composed and the whole call returns false.
                status = SetInitialBuildProperties(nomodel, ref sdvExitCode, ref sdvExitDescription);
            }

            if (status)
            {
                // Runs only after a successful evaluation, so ProjectFile, Platform, Configuration
                // and driveroutputpath already hold the values from GetProperties.
                SetFinalMsBuildProperties();
            }
            return status;
        }

        private void SetFinalMsBuildProperties()
        {
            PreBuildCommandFile = string.Empty;
            // The banner is printed only when both values are present; the command below is built
            // in either case, with empty quotes for a missing value.
            if (!String.IsNullOrEmpty(Platform) && !String.IsNullOrEmpty(Configuration))
            {
                Console.WriteLine("SDV is building for <" + Configuration + "|" + Platform + ">");
            }
            // The command builds the single project with one node, forces a rebuild, skips project
            // references and code analysis, and points the compiler, linker and librarian tool
            // paths at the interceptor folder under %SDV%, which the shell expands when it runs
            // the line. Standard output goes to build.log and standard error to build.err in the
            // current directory, while /fl makes msbuild write its own msbuild.log.
            this.BuildCommand = "msbuild /m:1 /t:build "
                + " /fl /property:Configuration=" + "\"" + Configuration + "\""
                + " /property:Platform=" + "\"" + Platform + "\""
                + " /p:forcerebuild=true"
                + " /p:trackfileaccess=false"
                + " /p:BuildProjectReferences=false"
                + " /p:runcodeanalysis=false"
                + " /p:CLToolPath=\"%SDV%\\bin\\interceptor\""
                + " /p:LinkToolPath=\"%SDV%\\bin\\interceptor\""
                + " /p:LibToolPath=\"%SDV%\\bin\\interceptor\""
                + " \"" + ProjectFile + "\"" +
                        "> build.log 2>build.err";
            PostBuildCommandFile = string.Empty;
            this.BuildLog = "msbuild.log";
            this.BuildError = "msBuild.log";
            this.BuildError = string.Empty;
            // Copies the static output path stored by the most recent GetDriverType call; it stays
            // empty when that call took no branch that reads OutputFile.
            this.DriverOutputPath = driveroutputpath;
        }

        private bool SetAndCheckWDKContentRoot(ref int sdvExitCode, ref string sdvExitDescription)
        {
            // An unset or empty WDKContentRoot_SDV fails in the else branch; a value that names a
            // missing folder fails below with its own message.
            BuildEnvironmentRootPath = ReadEnvironmentVriables("WDKContentRoot_SDV");
            if (!string.IsNullOrEmpty(BuildEnvironmentRootPath))
            {
                if (Directory.Exists(BuildEnvironmentRootPath))
                {
                    emitmessage = true;
                    return true;
                }
                // Both failures use the internal-exception code but write different descriptions,
                // so the log tells an unset variable apart from a wrong folder.
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = "The WDKContentRoot is set to a folder that does not exit on disk.";
                FileUtility.AppendToErrorLog("The WDKContentRoot is set to a folder that does not exit on disk.");
                return false;
            }
            else
            {
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = "WDKContentRoot environment variable must not be null or empty.";
                FileUtility.AppendToErrorLog("WDKContentRoot environment variable must not be null or empty.");
                return false;
            }
        }

        private bool SetSdvEnvironment(bool status, ref int sdvExitCode, ref string sdvExitDescription)
        {
            //Read SDV environment.
            SdvInstallPath = ReadEnvironmentVriables("SDV");
            // Check SDV environment.
            if (String.IsNullOrEmpty(SdvInstallPath))
            {
                // The description is taken from the table indexed by the exit code, while the
                // error log gets a separate string looked up by its own id.
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                FileUtility.AppendToErrorLog(FileUtility.GetString(294));
                status = false;
            }
            else
            {
                // With a non-empty path the result depends only on whether that folder exists; the
                // incoming status is overwritten in both branches.
                status = CheckSdvInstallPath(ref sdvExitCode, ref sdvExitDescription);
            }
            return status;
        }

        private bool GetBuildPlatform(bool status, ref int sdvExitCode, ref string sdvExitDescription)
        {
            // Example: PLATFORM_SDV set to ' Win32 ' is lowered and trimmed to 'win32' and then
            // mapped to 'x86'; 'x64' and 'arm' stay as they are.
            BuildArch = ReadEnvironmentVriables("PLATFORM_SDV");
            if (!string.IsNullOrEmpty(BuildArch))
            {
                BuildArch = BuildArch.ToLower(CultureInfo.InvariantCulture).Trim();
                if (BuildArch.Equals("win32", StringComparison.OrdinalIgnoreCase))
                {
                    BuildArch = "x86";
                }
                // Only BuildArch is normalized here; the Platform property that
                // SetProjectConfiguration later reads from the same variable keeps its original
                // spelling, such as Win32.
                FileUtility.AppendToInformationLog(FileUtility.GetString(1020) + FileUtility.GetString(1136) + BuildArch);
            }
            else
            {
                // A missing platform is reported with the platform-not-supported code rather than
                // the internal-exception code the other environment checks use.
                sdvExitCode = (int)Sdv.SdvExitCode.ProjectPlatformNotSupported;
                sdvExitDescription = "PLATFORM_SDV environment variable must not be null or empty.";
                FileUtility.AppendToErrorLog("PLATFORM_SDV environment variable must not be null or empty.");
                status = false;
            }
            return status;
        }

        private bool SetInitialBuildProperties(bool nomodel, ref int sdvExitCode, ref string sdvExitDescription)
        {
            //MSBuild builds only WDK 
            BuildEnvironmentType = "WDK";
            // The project is evaluated only when a model is wanted; BuildEnvironmentType is set
            // before this check in both cases.
            if (!nomodel)
            {
                return GetProperties(ref sdvExitCode, ref sdvExitDescription); 
            }
            return false;
        }

        private bool CheckSdvInstallPath(ref int sdvExitCode, ref string sdvExitDescription)
        {
            // Reached only with a non-empty SdvInstallPath; a missing folder gets the same exit
            // code as an unset variable but logs a different string.
            if (!Directory.Exists(SdvInstallPath))
            {
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                FileUtility.AppendToErrorLog(FileUtility.GetString(295));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The project is evaluated
        /// </summary>
        /// <param name="sdvExitCode">exit code of the process</param>
        /// <param name="sdvExitDescription">description of the exit code</param>
        /// <returns> project is successfully evaluated</returns>
        internal bool GetProperties(ref int sdvExitCode, ref string sdvExitDescription)
        {
            // info carries the running result; once it turns false the nested checks below are
            // skipped, and any check that fails may overwrite the exit code and description.
            bool info = true;
            string PlatformToolSet = string.Empty, drivertype_property = string.Empty;

            // A ProjectFile set beforehand is kept; otherwise one .vcxproj is picked from the
            // current directory, and that lookup ends the process when the directory has none.
            if (string.IsNullOrEmpty(ProjectFile))
            {
                ProjectFile = GetProjectFileName("*.vcxproj");                
            }

            // An empty name here means several project files with no match for
            // MSBuildProjectFile_SDV, or a chosen file with no PlatformToolset.
            if (!String.IsNullOrEmpty(ProjectFile))
            {
                // Must run before the configuration checks because it fills Platform and
                // Configuration from the environment.
                SetProjectConfiguration(ProjectFile);
                info = CheckPlatformConfiguration(info, ref sdvExitCode, ref sdvExitDescription); //PLATFORM_CONFIG checks
                if (info)
                {
                    //Project Properties
                    LoadProjectInformation(ref PlatformToolSet, ref drivertype_property, ProjectFile, Platform, Configuration);
                    // drivertype_property arrives upper-cased and trimmed from
                    // LoadProjectInformation, so an empty DriverType fails here with the
                    // categorize-model code.
                    info = CheckDriverTypeProperty(info, drivertype_property, ref sdvExitCode, ref sdvExitDescription);
                    if (info)
                    {
                        // The toolset result is stored in info, yet the steps below still run and
                        // compute a driver type; a failed toolset check keeps the return value
                        // false even when the driver type is accepted.
                        info = CheckPlatformToolSet(info, PlatformToolSet, ref sdvExitCode, ref sdvExitDescription);                        
                        // Empty when no property named INCLUDE, in any case, exists after
                        // evaluation.
                        IncludePath = GetPropData(ProjectFile, "INCLUDE", Platform, Configuration);
                        // BuildType is always fre for SDV
                        BuildType = "fre";  

                        //Driver Model
                        DriverType = GetDriverType(ProjectFile, SdvInstallPath, Platform, Configuration);
                        // Example: 'KMDF' becomes 'wdf' and 'kmdf_ndis' becomes 'wdf_ndis'; only
                        // values containing kmdf are lower-cased here, others keep the casing
                        // GetDriverType returned.
                        if (DriverType.ToLower(CultureInfo.InvariantCulture).Trim().Contains("kmdf"))
                        {
                            DriverType = DriverType.ToLower(CultureInfo.InvariantCulture).Trim().Replace("kmdf", "wdf");
                        }
                        // The type is empty when the toolset matched none of GetDriverType's
                        // branches or when a user-mode project has no UmdfVersion.
                        if (!String.IsNullOrEmpty(DriverType))
                        {
                            // IsSupportedDriverType also checks the NDIS or KMDF version when the
                            // type contains ndis or wdf, writing its own exit code on failure.
                            if (!IsSupportedDriverType(DriverType, ProjectFile, Platform, Configuration, ref sdvExitCode, ref sdvExitDescription, SdvInstallPath))
                            {
                                IsSupported = false;
                                info = false;
                            }
                        }
                        else
                        {
                            sdvExitCode = (int)Sdv.SdvExitCode.CategorizeModel;
                            sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                            FileUtility.AppendToErrorLog(Sdv.sdvExitCodeDescriptions[sdvExitCode]);
                            IsSupported = false;
                            info = false;
                        }

                    }
                    else
                    {
                        IsSupported = false;
                        info = false;
                        //sdvExitCode & sdvExitDescription are set in CheckDriverTypeProperty method. Hence returning to main method.
                    }
                }
            }
            else
            {
                // Only a console message is written here; the exit code and description keep
                // whatever values the caller passed in.
                Console.WriteLine("No project files are found.");
                info = false;
            }            
            return info;
        }  

    
        /// <summary>
        /// Checks if the platform toolset value is sane
        /// </summary>
        /// <param name="PlatformToolSet">value of the platform toolset</param>
        /// <returns>if the platform toolset value is sane</returns>
        private bool CheckPlatformToolSet(bool status, string PlatformToolSet, ref int sdvExitCode, ref string sdvExitDescription)
        {
            // An incoming false passes straight through, so an earlier failure's exit code is
            // kept.
            if (status)
            {
                // IsKernelModeToolset must equal 'true' ignoring case; for example 'True' passes,
                // while 'false' or an empty value fails with the same kernel-mode exit code.
                if (string.IsNullOrEmpty(PlatformToolSet))
                {
                    sdvExitCode = (int)Sdv.SdvExitCode.IsKernelModeNotEvaluatedToTrue;
                    sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                    status = false;
                }
                else if (!PlatformToolSet.Equals(kernelModeToolsetStringValue, StringComparison.OrdinalIgnoreCase))
                {
                    sdvExitCode = (int)Sdv.SdvExitCode.IsKernelModeNotEvaluatedToTrue;
                    sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                    status = false;
                }
            }
            return status;
        }//CheckPlatformToolSet


        /// <summary>
        /// Checks if the drivertype value is sane
        /// </summary>
        /// <param name="drivertype">value of the driver type</param>
        /// <returns>if the drivertype value is sane</returns>
        private bool CheckDriverTypeProperty(bool status, string drivertype, ref int sdvExitCode, ref string sdvExitDescription)
        {
            // The value is expected upper-cased by LoadProjectInformation, but each comparison
            // lowers and trims it again, so any casing is accepted.
            if (string.IsNullOrEmpty(drivertype))
            {
                sdvExitCode = (int)Sdv.SdvExitCode.CategorizeModel;
                sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                status = false;
            }
            else // if DriverType is not null
            {
                //SDV does not run on EXPORTDRIVER. If someone runs on this driver the DriverType causes DriverModel to be WDM but the exports are resolved.
                if (drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Equals("exportdriver"))
                {
                    sdvExitCode = (int)Sdv.SdvExitCode.CategorizeModel;
                    sdvExitDescription = "EXPORTDRIVERS are not supported at this time. The supported drivertypes are WDM,KMDF and MINIPORTs of type NDIS or Storport.";
                    status = false;
                }
                //is the driver type supported by SDV?
                else if (!drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Equals("wdm") && !drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Equals("storport") && !drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Equals("ndis") && !drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Equals("kmdf") && !drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Equals("miniport"))
                {
                    // Reached for any value other than wdm, storport, ndis, kmdf or miniport in
                    // any case; for example ' Ndis ' passes while 'umdf' ends up here.
                    sdvExitCode = (int)Sdv.SdvExitCode.CategorizeModel;
                    sdvExitDescription = "This is not a supported drivertype. The supported drivertypes are WDM,KMDF and MINIPORTs of type NDIS or Storport.";
                    status = false;
                }
            }
            return status;
        }//CheckDriverTypeProperty

        private bool CheckPlatformConfiguration(bool status, ref int sdvExitCode, ref string sdvExitDescription)
        {
            // All three checks run even after one fails, so with both values empty the platform
            // code overwrites the configuration code, and IsSupportedProjectConfiguration may
            // overwrite both.
            if (string.IsNullOrEmpty(Configuration))
            {
                sdvExitCode = (int)Sdv.SdvExitCode.ProjectConfigurationNotSupported;
                sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                IsProjectConfigurationSupported = false;
                status = false;
            }
            if (string.IsNullOrEmpty(Platform))
            {
                sdvExitCode = (int)Sdv.SdvExitCode.ProjectPlatformNotSupported;
                sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];

                FileUtility.AppendToErrorLog(Sdv.sdvExitCodeDescriptions[sdvExitCode]);
                IsProjectConfigurationSupported = false;
                status = false;
            }
            // This check reads the environment variables directly rather than the Platform and
            // Configuration properties.
            if (!IsSupportedProjectConfiguration(ProjectFile, ref sdvExitCode, ref sdvExitDescription))
            {
                IsProjectConfigurationSupported = false;
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Static method to get Driver Type. This is used across engines in binary rewriter.
        /// </summary>
        /// <param name="projectname"></param>
        /// <param name="platform"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static string GetDriverType(string projectname, string SdvInstallPath, string platform, string config)
        {
            // The result depends on two evaluated properties: IsKernelModeToolset and the
            // upper-cased DriverType. Kernel-mode projects read their linked libraries and the
            // mapping files and are classified by library; the user-mode toolset string only
            // checks UmdfVersion; any other toolset value yields an empty string.
            string liblist = string.Empty;
            string[] libraryArray, WdmLibraries;
            Hashtable ExportLibrary2Plugin;
            string PlatformToolSet = string.Empty, drivertype_property = string.Empty;
            string outdir = string.Empty; // output directory specified by the project file. If the msbuild flag /p:OUTDIR is used by a customer it overrides the one in the msbuild file

            LoadProjectInformation(ref PlatformToolSet, ref drivertype_property, projectname, platform, config);

            // Example for KMDF: libraries that all count as WDM give 'WDM', which is reported as
            // 'WDF'; a classification of 'ndis' becomes 'wdf_ndis'; a classification already equal
            // to 'wdf' in any case is returned unchanged.
            if (PlatformToolSet.Equals(kernelModeToolsetStringValue, StringComparison.OrdinalIgnoreCase) && drivertype_property == "KMDF")
            {
                liblist = LoadDriverModelData(projectname, SdvInstallPath, liblist, out libraryArray, out WdmLibraries, out ExportLibrary2Plugin, out outdir, platform, config);
                // Every branch that reads OutputFile writes it into the static field, so the most
                // recent call decides the value every instance later copies.
                driveroutputpath = outdir;

                string driverType = GetDriverType(WdmLibraries, ExportLibrary2Plugin, libraryArray);
                if (driverType.Equals("WDM"))
                {
                    return "WDF";
                }

                if (!String.IsNullOrEmpty(driverType))
                {
                    if (!driverType.Equals("wdf", StringComparison.OrdinalIgnoreCase))
                    {
                        return "wdf_" + driverType;
                    }
                    return driverType;
                }
                return driverType;
            }
            else if (PlatformToolSet.Equals("WindowsUserModeDriver8.0"))
            {
                // Only whether UmdfVersion is present matters; its value is not inspected.
                string driverType = GetPropData(projectname, "UmdfVersion", platform, config);
                outdir = GetItemMetaData(projectname, "OutputFile", platform, config);
                driveroutputpath = outdir;
                return !(String.IsNullOrEmpty(driverType)) ? "UMDF" : string.Empty;
            }
            else if (PlatformToolSet.Equals(kernelModeToolsetStringValue, StringComparison.OrdinalIgnoreCase) && drivertype_property == "WDM")
            {
                // The WDM, ExportDriver, MINIPORT and fallback branches run the same library
                // classification and differ only in which DriverType value reaches them.
                liblist = LoadDriverModelData(projectname, SdvInstallPath, liblist, out libraryArray, out WdmLibraries, out ExportLibrary2Plugin, out outdir, platform, config);
                driveroutputpath = outdir;
                return GetDriverType(WdmLibraries, ExportLibrary2Plugin, libraryArray);
            }
            else if (PlatformToolSet.Equals(kernelModeToolsetStringValue, StringComparison.OrdinalIgnoreCase) &&  drivertype_property == "ExportDriver")
            {
                liblist = LoadDriverModelData(projectname, SdvInstallPath, liblist, out libraryArray, out WdmLibraries, out ExportLibrary2Plugin, out outdir, platform, config);
                driveroutputpath = outdir;
                return GetDriverType(WdmLibraries, ExportLibrary2Plugin, libraryArray);
            }
            else if (PlatformToolSet.Equals(kernelModeToolsetStringValue, StringComparison.OrdinalIgnoreCase) && drivertype_property.Equals("MINIPORT"))
            {
                liblist = LoadDriverModelData(projectname, SdvInstallPath, liblist, out libraryArray, out WdmLibraries, out ExportLibrary2Plugin, out outdir, platform, config);
                driveroutputpath = outdir;
                return GetDriverType(WdmLibraries, ExportLibrary2Plugin, libraryArray);
            }
            else if (PlatformToolSet.Equals(kernelModeToolsetStringValue, StringComparison.OrdinalIgnoreCase)) // Default value if driver type cannot be evaluated
            {
                // Fallback for a kernel-mode toolset whose DriverType matched none of the names
                // above, including an empty DriverType.
                liblist = LoadDriverModelData(projectname, SdvInstallPath, liblist, out libraryArray, out WdmLibraries, out ExportLibrary2Plugin, out outdir, platform, config);
                driveroutputpath = outdir;
                return GetDriverType(WdmLibraries, ExportLibrary2Plugin, libraryArray);
            }
            // Reached when IsKernelModeToolset is neither 'true' in any case nor the exact
            // user-mode string.
            return string.Empty;
        }

        private static void LoadProjectInformation(ref string PlatformToolSet, ref string drivertype_property, string projectname, string platform, string config)
        {
            // The project is loaded with the fixed tools version and no global properties, then
            // Platform and Configuration are set as properties and the project is re-evaluated so
            // conditions that test them take effect. The Dummy.obj Link item gives the evaluation
            // a Link item to which Link item-definition metadata applies, as in each helper below.
            Project project = new Microsoft.Build.Evaluation.Project(projectname, null, toolsVersion);
            project.AddItem("Link", "Dummy.obj");
            project.SetProperty("Platform", platform);
            project.SetProperty("Configuration", config);
            project.ReevaluateIfNecessary();
            // A missing DriverType evaluates to an empty string, which stays empty after
            // upper-casing and trimming.
            drivertype_property = project.GetPropertyValue("DriverType").ToUpper(CultureInfo.InvariantCulture).Trim();
            // Kept raw, without trimming or case change; callers compare it to 'true' ignoring
            // case.
            PlatformToolSet = project.GetPropertyValue("IsKernelModeToolset");            
            // Each helper that creates a Project unloads it from the global collection before
            // returning, so evaluations of the same file do not accumulate there.
            ProjectCollection.GlobalProjectCollection.UnloadProject(project);

        }

        /// <summary>
        /// An underscore marks a combined type such as 'wdf_ndis', which must match an osmodel
        /// folder with the same parts in any order; a plain type needs a folder of exactly that
        /// name under osmodel. After a match, an ndis part runs the NDIS version check and a wdf
        /// part the KMDF check; when both appear, the KMDF result replaces the NDIS one.
        /// </summary>
        public static bool IsSupportedDriverType(string drivertype, string projectname, string platform, string config, ref int sdvExitCode, ref string sdvExitDescription, string SdvInstallPath)
        {
            // Starts false, so a type with no matching folder is reported unsupported.
            bool status = false;
            if (drivertype.Contains("_"))
            {
                if (!CheckIfHybridDriverModelsAreSupported(drivertype, ref sdvExitCode, ref sdvExitDescription, SdvInstallPath))
                {
                    return status;
                }
                status = true;
                if (drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Contains("ndis"))
                {
                    status = NdisVersionCheck(projectname, platform, config, ref sdvExitCode, ref sdvExitDescription);
                }
                if (drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Contains("wdf"))
                {
                    status = CheckKmdfVersionAgainstSupportedVersion(projectname, platform, config, ref sdvExitCode, ref sdvExitDescription);
                }
            }
            //is the driver type suported by sdv
            else if (System.IO.Directory.Exists(SdvInstallPath + "\\osmodel\\" + drivertype))
            {
                // The folder exists, so the type is accepted unless one of the version checks
                // below rejects it.
                status = true;
                if (drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Contains("ndis"))
                {
                    status = NdisVersionCheck(projectname, platform, config, ref sdvExitCode, ref sdvExitDescription);
                }
                if (drivertype.ToLower(CultureInfo.InvariantCulture).Trim().Contains("wdf"))
                {
                    status = CheckKmdfVersionAgainstSupportedVersion(projectname, platform, config, ref sdvExitCode, ref sdvExitDescription);
                }
            }
            else
            {
                // The description names the driver type so the user sees which value was rejected.
                sdvExitCode = (int)Sdv.SdvExitCode.CategorizeModel;
                sdvExitDescription = string.Format(CultureInfo.CurrentCulture, "Driver type is '{0}'. This driver type is not supported by SDV.  Please consult the documentation for supported driver types.", drivertype);
            }
            return status;
        }


        private static bool CheckIfHybridDriverModelsAreSupported(string drivertype, ref int sdvExitCode, ref string sdvExitDescription, string SdvInstallPath)
        {
            // Returns true at the first underscore folder whose parts equal the driver type's
            // parts; for example 'ndis_wdf' matches a folder named 'wdf_ndis'. Folder listing
            // errors are caught below and turned into an internal-exception exit code with the
            // exception message as description.
            try
            {
                // Only folders whose names contain an underscore are hybrid candidates. Each
                // folder name is the last part of its full path.
                string[] hybridmodels = Directory.GetDirectories(SdvInstallPath + "\\osmodel\\", "*_*");
                foreach (var hybridmodel in hybridmodels)
                {
                    string supported_drivertype = Path.GetFileName(hybridmodel);
                    if (DoHybridCheckPerFolder(drivertype, supported_drivertype, ref sdvExitCode, ref sdvExitDescription))
                    {
                        drivertype = supported_drivertype;
                        return true;
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = string.Format(CultureInfo.InvariantCulture, e.Message);
                return false;
            }
            catch (PathTooLongException e)
            {
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = string.Format(CultureInfo.InvariantCulture, e.Message);
                return false;
            }
            catch (ArgumentException e)
            {
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = string.Format(CultureInfo.InvariantCulture, e.Message);
                return false;
            }
            catch (IOException e)
            {
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = string.Format(CultureInfo.InvariantCulture, e.Message);
                return false;
            }
            // No folder matched; the exit code and description keep the values they had before the
            // call.
            return false;
        }

        private static bool DoHybridCheckPerFolder(string drivertype, string supported_drivertype, ref int sdvExitCode, ref string sdvExitDescription)
        {
            try
            {
                // Both names are split on underscores and sorted so part order does not matter;
                // 'wdf_ndis' and 'ndis_wdf' both become [ndis, wdf].
                string[] supportedParts = supported_drivertype.Split('_');
                Array.Sort(supportedParts, StringComparer.InvariantCulture);
                string[] driverTypeParts = drivertype.Split('_');
                Array.Sort(driverTypeParts, StringComparer.InvariantCulture);

                // A different part count rejects the folder at once, so 'wdf_ndis' never matches
                // 'wdf_ndis_x'.
                if (!(supportedParts.Length == driverTypeParts.Length))
                    return false;

                for (int i = 0; i < driverTypeParts.Length; i++)
                {
                    // Parts are compared pairwise after sorting, ignoring case, so 'WDF_ndis'
                    // still matches 'ndis_wdf'.
                    if (!driverTypeParts[i].Equals(supportedParts[i], System.StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (ArgumentNullException e)
            {
                // Any of these exceptions rejects this folder and records an internal-exception
                // code with the message as description.
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = string.Format(CultureInfo.InvariantCulture, e.Message);
                return false;
            }
            catch (InvalidOperationException e)
            {
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = string.Format(CultureInfo.InvariantCulture, e.Message);
                return false;
            }
            catch (ArgumentException e)
            {
                sdvExitCode = (int)Sdv.SdvExitCode.SdvInternalException;
                sdvExitDescription = string.Format(CultureInfo.InvariantCulture, e.Message);
                return false;
            }
        }

        private static bool NdisVersionCheck(string projectname, string platform, string config, ref int sdvExitCode, ref string sdvExitDescription)
        {
            // The version string is every distinct non-blank C_DEFINES property value and
            // PreprocessorDefinitions metadata value joined together; FileUtility.CheckNdisVersion
            // judges that whole string.
            string version = GetNdisVersionProperty(projectname, platform, config);
            if (!String.IsNullOrEmpty(version))
            {
                if (!FileUtility.CheckNdisVersion(version))
                {
                    sdvExitCode = (int)Sdv.SdvExitCode.DriversIneligibleForVerification;
                    sdvExitDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                    return false;
                }
                else
                    return true;
            }
            // An empty string means neither source yielded a value, which is reported as
            // ineligible with its own description.
            sdvExitCode = (int)Sdv.SdvExitCode.DriversIneligibleForVerification;
            sdvExitDescription = "SDV does not support this NDIS driver. PreprocessorDefinitions property could not be evaluated for this driver.";
            return false;

        }

        public bool IsSupportedProjectConfiguration(string projectfile, ref int sdvExitCode, ref string sdvExitCodeDescription)
        {
            try
            {
                // The platform is judged only when USEDEBUGLIBRARIES_SDV is set: 'true' in any
                // case fails with the configuration code, any other value then requires win32, x64
                // or arm in any case. With the debug variable unset the method returns true.
                string PlatformShortName = System.Environment.GetEnvironmentVariable("PLATFORM_SDV");
                string isDebug = System.Environment.GetEnvironmentVariable("USEDEBUGLIBRARIES_SDV");
                // A null PLATFORM_SDV makes Equals throw, and the catch below turns that into a
                // configuration-not-supported result carrying the exception text.
                bool validPlatform = PlatformShortName.Equals("win32", StringComparison.OrdinalIgnoreCase) || PlatformShortName.Equals("x64", StringComparison.OrdinalIgnoreCase) || PlatformShortName.Equals("arm", StringComparison.OrdinalIgnoreCase);
                if (!string.IsNullOrEmpty(isDebug)) // if the UseDebugLibraries variable is set, then it must be set to false.
                {
                    // Example: 'TRUE' fails here; 'false' or 'no' moves on to the platform check.
                    bool result = isDebug.Equals("true", StringComparison.OrdinalIgnoreCase);
                    if (result) // if the user set it to True when running SDV, fail.
                    {
                        sdvExitCode = (int)Sdv.SdvExitCode.ProjectConfigurationNotSupported;
                        sdvExitCodeDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                        return false;
                    }

                    if (!validPlatform)
                    {
                        sdvExitCode = (int)Sdv.SdvExitCode.ProjectPlatformNotSupported;
                        sdvExitCodeDescription = Sdv.sdvExitCodeDescriptions[sdvExitCode];
                        return false;
                    }
                    return true;
                }

                return true;
            }
            catch (System.Exception exc)
            {
                // Any exception in this method is reported with the configuration code and logged
                // to the error log.
                sdvExitCode = (int)Sdv.SdvExitCode.ProjectConfigurationNotSupported;
                sdvExitCodeDescription = exc.Message;

                FileUtility.AppendToErrorLog(exc.Message);
                return false;
            }
        }

        private void SetProjectConfiguration(string projectfile)
        {
            try
            {
                // Values come straight from the environment, so an unset variable leaves Platform
                // or Configuration null, which CheckPlatformConfiguration then reports. Example:
                // CONFIGURATION_SDV Release and PLATFORM_SDV x64 give '<Release|x64>'.
                string PlatformShortName = System.Environment.GetEnvironmentVariable("PLATFORM_SDV");
                string ConfigurationName = System.Environment.GetEnvironmentVariable("CONFIGURATION_SDV");
                Platform = PlatformShortName;
                Configuration = ConfigurationName;
                ProjectConfiguration = "<" + ConfigurationName + "|" + PlatformShortName + ">";
            }
            catch (System.Exception)
            {
                // On failure ProjectConfiguration is cleared while Platform and Configuration keep
                // whatever was assigned before the exception.
                ProjectConfiguration = string.Empty;
            }
        }

        private static string LoadDriverModelData(string projectname, string SdvInstallPath, string liblist, out string[] libraryArray, out string[] WdmLibraries, out Hashtable ExportLibrary2Plugin, out string outputpath, string platform, string config)
        {
            char[] EntrySplitter = new char[] { ';' };
            liblist = GetItemMetaData(projectname, "AdditionalDependencies", platform, config);
            outputpath = GetItemMetaData(projectname, "OutputFile", platform, config);
            // Empty entries are dropped, so 'a.lib;;dir\\b.lib;' gives two entries; each keeps its
            // path, which GetDriverType strips later.
            libraryArray = liblist.Split(EntrySplitter, StringSplitOptions.RemoveEmptyEntries);
            // Both mapping files live under the data\\DriverMapping folder of the SDV install; the
            // export map is loaded into a table with '=' as the key and value separator.
            WdmLibraries = FileUtility.OpenFile(SdvInstallPath + "\\data\\DriverMapping\\WdmLibraries.txt", System.Environment.CurrentDirectory);
            string[] data = FileUtility.OpenFile(SdvInstallPath + "\\data\\DriverMapping\\ExportToModel.txt", System.Environment.CurrentDirectory);
            ExportLibrary2Plugin = FileUtility.LoadFileIntoDictionary(data, '=', true);
            return liblist;
        }

       

        private static bool CheckKmdfVersionAgainstSupportedVersion(string projectname, string platform, string configuration, ref int sdvExitCode, ref string sdvExitDescription)
        {
            // Example: KmdfVersion '1.9' gives major '1' and minor '9', which
            // FileUtility.CheckKmdfVersion judges together with the values 1 and 7 passed below; a
            // value without a dot, such as '1', is rejected before that.
            string kmdfversion = string.Empty;
            string[] kmdfversions;
            string kmdfversionmajor = string.Empty;
            string kmdfversionminor = string.Empty;

            if (string.IsNullOrEmpty(kmdfversionmajor))
            {
                kmdfversion = GetPropData(projectname, "KmdfVersion", platform, configuration);
                if (string.IsNullOrEmpty(kmdfversion))
                {
                    sdvExitCode = (int)Sdv.SdvExitCode.DriversIneligibleForVerification;
                    sdvExitDescription = "SDV does not support this KMDF driver. KmdfVersion property should not be null or empty.";
                    return false;
                }
                else
                {
                    // The raw value is logged before parsing so a rejected version can be traced
                    // in the information log.
                    FileUtility.AppendToInformationLog("The value of KmdfVersion is " + kmdfversion);
                    if (kmdfversion.Contains("."))
                    {
                        // Only the first two parts are used; '1.11.0' gives major '1' and minor
                        // '11'.
                        kmdfversions = kmdfversion.Split('.');
                        kmdfversionmajor = kmdfversions[0];
                        kmdfversionminor = kmdfversions[1];
                        FileUtility.AppendToInformationLog("The value of kmdfversionmajor is " + kmdfversionmajor);
                        FileUtility.AppendToInformationLog("The value of kmdfversionminor is " + kmdfversionminor);
                    }
                    else
                    {
                        sdvExitCode = (int)Sdv.SdvExitCode.DriversIneligibleForVerification;
                        sdvExitDescription = "SDV does not support this KMDF driver. KmdfVersion property is invalid. KmdfVersion property is equals " + kmdfversion + ".";
                        return false;
                    }
                }
            }
            // A value of '.' splits into two empty parts and is rejected here.
            if (string.IsNullOrEmpty(kmdfversionmajor) && string.IsNullOrEmpty(kmdfversionminor))
            {
                sdvExitCode = (int)Sdv.SdvExitCode.DriversIneligibleForVerification;
                sdvExitDescription = "SDV does not support this KMDF driver. KmdfVersion property is equals " + kmdfversion + ". The Kmdf Major Version and Kmdf Minor Version should not be null or empty";
                return false;
            }
            // CheckKmdfVersion writes its own exit code and description when it rejects the
            // version.
            if (!FileUtility.CheckKmdfVersion(kmdfversionmajor, kmdfversionminor, 1, 7, ref sdvExitCode, ref sdvExitDescription))
            {
                return false;
            }
            return true;
        }

        private static string GetNdisVersionProperty(string projectname, string platform, string config)
        {
            string version = string.Empty;
            // C_DEFINES is read as a project property and PreprocessorDefinitions as metadata on
            // any item, with duplicate values dropped.
            ArrayList Ndisdata = GetPropertiesData(projectname, "C_DEFINES", "PreprocessorDefinitions", platform, config);
            foreach (string value in Ndisdata)
            {
                // Blank entries are skipped and the rest are joined with no separator, in the
                // order GetPropertiesData returned them.
                if (!String.IsNullOrEmpty(value) && !String.IsNullOrWhiteSpace(value))
                {
                    version += value;
                }
            }
            return version;
        }

        /// <summary>
        /// Gets the driver type based on the compiler & linker options. Called when project contains the PlatformToolSet property = true for WDK projects
        /// </summary>
        /// <param name="WdmLibraries">Libraries</param>
        /// <param name="ExportLibrary2Plugin">List of Libraries</param>
        /// <param name="libraryArray">The actual libraries used to build</param>
        /// <returns>driver type</returns>
        private static string GetDriverType(string[] WdmLibraries, Hashtable ExportLibrary2Plugin, string[] libraryArray)
        {
            // Each entry is reduced to its name after the last backslash. It counts as WDM when
            // WdmLibraries lists it or when a file with '.li' appended to the full entry exists;
            // otherwise its distinct name is kept. All entries WDM gives 'WDM'; otherwise matches
            // in the export map are joined with underscores in list order. No match, or a null or
            // empty array, gives 'WDM'.
            string drivertype = string.Empty;
            int noOfWDMlibs = 0;
            string libtype = string.Empty;
            ArrayList nonWDMLibsList = new ArrayList();

            string library = string.Empty;

            if (libraryArray != null)
            {
                for (int i = 0; i < libraryArray.Length; i++)
                {
                    // Example: 'C:\\kit\\lib\\foo.lib' becomes 'foo.lib'; with no backslash
                    // LastIndexOf returns -1 and the whole trimmed entry is kept.
                    library = libraryArray[i].Substring((libraryArray[i].LastIndexOf("\\", System.StringComparison.OrdinalIgnoreCase) + 1), (libraryArray[i].Length - (libraryArray[i].LastIndexOf("\\", System.StringComparison.OrdinalIgnoreCase) + 1))).Trim();
                    if (!String.IsNullOrEmpty(library))
                    {
                        if (CheckAgainstWdmLibraries(WdmLibraries, library))
                        {
                            noOfWDMlibs++;
                        }
                        else if (System.IO.File.Exists(libraryArray[i]+".li"))
                        {
                            // The .li check uses the full entry with its path, not the stripped
                            // name.
                            noOfWDMlibs++;
                        }
                        else
                        {
                            // Each non-WDM name is kept once, so a library listed twice is looked
                            // up once.
                            if (!nonWDMLibsList.Contains(library))
                            {
                                nonWDMLibsList.Add(library);
                            }
                        }
                    }
                }
                // Every entry must have counted; an entry that trims to an empty name is never
                // counted, which sends the result to the export lookup.
                if (noOfWDMlibs == libraryArray.Length)
                {
                    drivertype = "WDM";
                }
                else
                {
                    for (int i = 0; i < nonWDMLibsList.Count; i++)
                    {
                        // Example: non-WDM names b.lib mapped to 'ndis' and c.lib mapped to 'wdf'
                        // give 'ndis_wdf'; a name with no mapping adds nothing.
                        libtype = CheckAgainstExportLibraries(ExportLibrary2Plugin, nonWDMLibsList[i].ToString());
                        // The first matched type starts the result and later matches are appended
                        // after an underscore; the two branches produce the same effect for the
                        // first entry.
                        if (i == 0)
                        {
                            if (!string.IsNullOrEmpty(libtype))
                            {
                                drivertype = libtype;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(libtype))
                            {
                                if (string.IsNullOrEmpty(drivertype))
                                {
                                    drivertype = libtype;
                                }
                                else
                                {
                                    drivertype += "_" + libtype;
                                }
                            }
                        }
                    }
                }
            }
            // Nothing matched the export map, so the driver is treated as WDM.
            if (string.IsNullOrEmpty(drivertype))
            {
                return "WDM";
            }
            return drivertype;
        }

        private static bool CheckAgainstWdmLibraries(string[] WdmLibraries, string library)
        {
            // Every line of the WDM list is compared to the name after trimming, ignoring case;
            // the first equal line ends the search.
            foreach (string LibName in WdmLibraries)
            {
                if (LibName.ToLower(CultureInfo.InvariantCulture).Trim().Equals(library.ToLower(CultureInfo.InvariantCulture).Trim(), StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static string CheckAgainstExportLibraries(Hashtable Export_List, string library)
        {
            // Keys are compared after trimming, ignoring case; the mapped value comes back
            // lower-cased and trimmed, so a key b.lib mapped to ' NDIS ' yields 'ndis'.
            foreach (string key in Export_List.Keys)
            {
                if (key.ToLower(CultureInfo.InvariantCulture).Trim().Equals(library.ToLower(CultureInfo.InvariantCulture).Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return Export_List[key].ToString().ToLower(CultureInfo.InvariantCulture).Trim();
                }
            }
            return string.Empty;
        }

        private static string GetItemMetaData(string projectname, string metaDataName, string platform, string configuration)
        {
            // Returns the evaluated value of the first metadata with exactly this case-sensitive
            // name on any item, in item order, with the project unloaded on both paths; empty when
            // no item carries it.
            Project project = new Microsoft.Build.Evaluation.Project(projectname, null, toolsVersion);
            project.AddItem("Link", "Dummy.obj");
            project.SetProperty("Platform", platform);
            project.SetProperty("Configuration", configuration);
            project.ReevaluateIfNecessary();

            foreach (ProjectItem item in project.Items)
            {
                foreach (ProjectMetadata data in item.Metadata)
                {
                    if (data.Name.Equals(metaDataName))
                    {
                        ProjectCollection.GlobalProjectCollection.UnloadProject(project);
                        // Each found value is written to the information log along with the
                        // metadata name.
                        FileUtility.AppendToInformationLog(metaDataName + " is " + data.EvaluatedValue);
                        return data.EvaluatedValue;
                    }
                }
            }
            ProjectCollection.GlobalProjectCollection.UnloadProject(project);
            return string.Empty;
        }

        private static string GetPropData(string projectname, string propName, string platform, string configuration)
        {
            // Matches the first property whose name equals propName ignoring case, or returns
            // empty. The evaluated properties include those MSBuild creates from environment
            // variables, so a name such as INCLUDE can come from the process environment.
            Project project = new Microsoft.Build.Evaluation.Project(projectname, null, toolsVersion);
            project.AddItem("Link", "Dummy.obj");
            project.SetProperty("Platform", platform);
            project.SetProperty("Configuration", configuration);
            project.ReevaluateIfNecessary();

            foreach (ProjectProperty property in project.Properties)
            {
                if (property.Name.Equals(propName, System.StringComparison.OrdinalIgnoreCase))
                {
                    ProjectCollection.GlobalProjectCollection.UnloadProject(project);
                    return property.EvaluatedValue;
                }

            }
            ProjectCollection.GlobalProjectCollection.UnloadProject(project);
            return string.Empty;
        }

        private static ArrayList GetPropertiesData(string projectname, string propName, string metaDataName, string platform, string configuration)
        {
            // Collects distinct evaluated values, first from properties named propName and then
            // from item metadata named metaDataName, both ignoring case, keeping first-seen order.
            ArrayList evaluatedValuesList = new ArrayList();

            Project project = new Microsoft.Build.Evaluation.Project(projectname, null, toolsVersion);
            project.AddItem("Link", "Dummy.obj");
            project.SetProperty("Platform", platform);
            project.SetProperty("Configuration", configuration);
            project.ReevaluateIfNecessary();
            foreach (ProjectProperty property in project.Properties)
            {
                if (property.Name.Equals(propName, System.StringComparison.OrdinalIgnoreCase))
                {
                    if (!evaluatedValuesList.Contains(property.EvaluatedValue))
                    {
                        evaluatedValuesList.Add(property.EvaluatedValue);
                    }
                }
            }
            // Metadata is gathered from every item, including the dummy Link item, so
            // item-definition values appear here once.
            foreach (ProjectItem item in project.Items)
            {
                foreach (ProjectMetadata data in item.Metadata)
                {
                    if (data.Name.Equals(metaDataName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (!evaluatedValuesList.Contains(data.EvaluatedValue))
                        {
                            evaluatedValuesList.Add(data.EvaluatedValue);
                        }
                    }
                }
            }

            // The project is unloaded only after both passes, since the loops read its evaluated
            // state.
            ProjectCollection.GlobalProjectCollection.UnloadProject(project);
            return evaluatedValuesList;
        }

        private static string GetProjectFileName(string filetypes)
        {
            // Get the files with specified extensions
            DirectoryInfo currentDirectory = new DirectoryInfo(System.Environment.CurrentDirectory);
            // Only the current working directory is searched. With no match the process ends with
            // exit code -1; with one, that file is used; with several, MSBuildProjectFile_SDV must
            // name one ignoring case, and an unset variable logs an error and returns empty. The
            // file name is returned only when its evaluated PlatformToolset is non-empty.
            FileInfo[] availableProjects = currentDirectory.GetFiles(filetypes);
            // Get the number of found files    
            int count = availableProjects.Count();

            // if no project files are found - exit
            if (count == 0)
            {
                Console.WriteLine("No project files could be found in the current directory.");
                Console.WriteLine("Please ensure that SDV is executed in the driver directory.");
                // The process ends here, so callers never see a result for an empty directory.
                Environment.Exit(-1);
            }
            // default is first file
            FileInfo file = availableProjects[0];

            // if more then one project file found
            // then search if project file which should be build was set by user
            if (count > 1)
            {
                // file is cleared so a name that matches none of the files leaves it null and the
                // method returns empty.
                file = null;
                string name = ReadEnvironmentVriables("MSBuildProjectFile_SDV");
                if (!string.IsNullOrEmpty(name))
                {
                    foreach (FileInfo fi in availableProjects)
                    {
                        if (fi.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            file = fi;
                            break;
                        }
                    }
                }
                else
                {
                    Console.WriteLine("More that one project was found in this folder.");
                    Console.WriteLine("Please specify the target you want to build by setting SDV_MSBUILD_TARGET on the commandline.");
                    FileUtility.AppendToErrorLog(FileUtility.GetString(295));
                    return string.Empty;
                }
            }
            if (file != null && file.Exists)
            {
                // test if this is a WDK driver project
                // non WDK projects are no kernel mode drivers
                ProjectInstance sdvProject = new ProjectInstance(file.Name, null, toolsVersion);
                // The bare file name is passed to ProjectInstance, so it is resolved against the
                // current directory; a project without a PlatformToolset property is rejected with
                // an empty result.
                string platformToolSet = sdvProject.GetPropertyValue("PlatformToolset");
                if (!string.IsNullOrEmpty(platformToolSet))
                {
                    return file.Name;
                }
            }
            return string.Empty;
        }
        #region Constructor
        /// <summary>
        /// Public constructor
        /// </summary>
        public MsBuildEnvironmentClass()
            : base()
        {
        }
        #endregion

        #region private variables
        /// <summary>
        /// Holds the value of the tools version for msbuild on the machine.
        /// </summary>
        private static string toolsVersion = "14.0";

        /// <summary>
        /// Hold the emitmessage boolean 
        /// </summary>
        private bool emitmessage;

        /// <summary>
        /// Hold the Platform value of the build environment is build using 
        /// </summary>
        private string platform;

        /// <summary>
        /// Hold the Configuration value of the build environment is build using 
        /// </summary>
        private string configuration;

        /// <summary>
        /// Hold the value of the Kernel Toolset
        /// </summary>
        private static string kernelModeToolsetStringValue = "true";

        /// <summary>
        /// Hold the value of the driver output path
        /// </summary>
        private static string driveroutputpath = string.Empty;
        #endregion
    }//MsBuildEnvironmentClass
}//MsBuildEnvironment
