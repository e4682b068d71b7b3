// Stand-in for the host's object model: the host, a Windows program, is not to be had here.
// Only the members that the plug-in uses.
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    public static class Sdv
    {
        public enum SdvExitCode
        {
            Success = 0,
            SdvInternalException,
            ProjectPlatformNotSupported,
            ProjectConfigurationNotSupported,
            CategorizeModel,
            IsKernelModeNotEvaluatedToTrue,
            DriversIneligibleForVerification
        }

        /// <summary>
        /// One description for each exit code, indexed by the code's number.
        /// </summary>
        public static string[] sdvExitCodeDescriptions = new string[]
        {
            "Success.",
            "Internal exception.",
            "The project platform is not supported.",
            "The project configuration is not supported.",
            "The driver model could not be categorized.",
            "IsKernelModeToolset did not evaluate to true.",
            "The driver is ineligible for verification."
        };
    }

    public static class FileUtility
    {
        public static void AppendToErrorLog(string line)
        {
            Console.Error.WriteLine(line);
        }

        public static void AppendToInformationLog(string line)
        {
            Console.WriteLine(line);
        }

        /// <summary>
        /// The host's numbered string table is not here: the id is named, nothing more.
        /// </summary>
        public static string GetString(int id)
        {
            return "[host string " + id + "]";
        }

        public static string[] OpenFile(string path, string currentDirectory)
        {
            return File.ReadAllLines(Path.Combine(currentDirectory, path));
        }

        /// <summary>
        /// Key to value, split at the first separator; a line without it is skipped.
        /// </summary>
        public static Hashtable LoadFileIntoDictionary(string[] lines, char separator, bool trim)
        {
            Hashtable table = new Hashtable();
            foreach (string line in lines)
            {
                int at = line.IndexOf(separator);
                if (at < 0)
                {
                    continue;
                }
                string key = line.Substring(0, at), value = line.Substring(at + 1);
                table[trim ? key.Trim() : key] = trim ? value.Trim() : value;
            }
            return table;
        }

        public static bool CheckKmdfVersion(string major, string minor, int supportedMajor, int supportedMinor, ref int sdvExitCode, ref string sdvExitDescription)
        {
            int majorNumber, minorNumber;
            if (int.TryParse(major, out majorNumber) && int.TryParse(minor, out minorNumber)
                && (majorNumber > supportedMajor || (majorNumber == supportedMajor && minorNumber >= supportedMinor)))
            {
                return true;
            }
            sdvExitCode = (int)Sdv.SdvExitCode.DriversIneligibleForVerification;
            sdvExitDescription = "KMDF version " + major + "." + minor + " is below the supported version " + supportedMajor + "." + supportedMinor + ".";
            return false;
        }

        /// <summary>
        /// The NDIS version is read from an NDIS&lt;digits&gt; macro, first digit major: true for 6.0 or later.
        /// </summary>
        public static bool CheckNdisVersion(string defines)
        {
            Match version = Regex.Match(defines, @"\bNDIS(\d)\d*");
            return version.Success && int.Parse(version.Groups[1].Value) >= 6;
        }
    }
}
