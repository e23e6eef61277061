using System;
using System.Collections;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.Configuration;
using System.Text.RegularExpressions;

namespace UpdateDotNetConfig
{
    class Configurations
    {
        XmlDocument xmlDoc;

        private const string KeyDotNetFrameworkSoftwareMicrosoft =
            @"SOFTWARE\Microsoft\.NETFramework";

        private const string ValueInstallRoot = "InstallRoot";
        private const string FrameworkPattern = "Framework*";
        private const string ConfigDir = "CONFIG";

        /// <summary>
        /// Captures the leading major number of a folder name such as "v4.0.30319"; names without
        /// two dots, such as "v4.0", do not match.
        /// </summary>
        private const string VersionPattern =
            @"^v(\d+)\.\d+\.";

        string machineConfig = null;

        public Configurations() { }

        public Configurations(string machineConfig)
        {
            xmlDoc = new XmlDocument();
            xmlDoc.Load(machineConfig);
        }

        public bool findEntry(string xpath, string name)
        {
            return true;
        }

        public ArrayList FindMachineConfig()
        {
            // Get a list of the location of all machine.config files
            // on this system via the registry.
            // Return this as an ArrayList

            ArrayList arrList = new ArrayList();

            // Only the file name is taken, so each version folder is searched for a file named
            // like the running framework's machine config.
            System.Configuration.Configuration config = ConfigurationManager.OpenMachineConfiguration();
            string path = config.FilePath;
            string fileName = Path.GetFileName(path);

            // Determine the root of the .NET Framework from the registry.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(KeyDotNetFrameworkSoftwareMicrosoft, false);
            // When the registry key is missing, an empty list is returned and no file is changed.
            if (regKey != null)
            {
                string installRoot = (string)regKey.GetValue(ValueInstallRoot);
                regKey.Close();

                // installRoot is the Framework folder itself, so its parent is searched to also
                // find sibling folders such as Framework64.
                string parentDirectory = GetParentDirectory(installRoot);

                // Look for subdirectories of the form Framework*.
                String[] frameworkDirectories = 
                    Directory.GetDirectories(parentDirectory, FrameworkPattern);
                foreach (String frameworkDirectory in frameworkDirectories)
                {
                    // Look at the version subdirectories.
                    string[] versionDirs = Directory.GetDirectories(frameworkDirectory);
                    foreach (String versionDir in versionDirs)
                    {
                        // Determine configuration file location only .NET 2.0 or higher.
                        int iMajorVersion = GetMajorVersion(versionDir);
                        // Folders that do not match return -1 and are skipped along with version
                        // 1.
                        if (iMajorVersion >= 2)
                        {
                            machineConfig =
                                Path.Combine(Path.Combine(versionDir, ConfigDir), fileName);
                            if (File.Exists(machineConfig))
                            {
                                arrList.Add(machineConfig);
                            }
                        }
                    }
                }
            }
            return arrList;
        } // FindMachineConfig

        /// <summary>
        /// For instance, if the input is the .NET Framework root,
        /// then this method returns the Windows directory.
        /// </summary>
        private string GetParentDirectory(string dir)
        {
            // First strip off any trailing back-slashes.
            char last = dir[dir.Length - 1];
            if (last == Path.DirectorySeparatorChar ||
                last == Path.AltDirectorySeparatorChar)
            {
                dir = dir.Substring(0, dir.Length - 1);
            }

            return Path.GetDirectoryName(dir);
        }

        /// <summary>
        /// For example, given "...\v2.0.50727", this function returns 2.
        /// </summary>
        private int GetMajorVersion(string versionDir)
        {
            string version = Path.GetFileName(versionDir);
            Regex regex = new Regex(VersionPattern);
            Match match = regex.Match(version);
            if (!match.Success || match.Groups.Count < 2) return -1;

            Group group = match.Groups[1];
            // A major number beyond int range makes int.Parse throw.
            return int.Parse(group.ToString());
        }
     } // Configurations
}
