/*
 * Reads the installed IIS version from the InetStp registry key, stores major and minor in public
 * fields, and returns the major number.
 */
using Microsoft.Win32;

namespace CreateWebsite
{
    class VersionInfo
    {

        /// <summary>
        /// Both fields hold the values from the last getIISversion call.
        /// </summary>
        public int   major_version;
        public int   minor_version;


        public int getIISversion()
        {
            // Resetting both fields to 0 on each call keeps them at 0 when the key is missing.
            major_version = 0;
            minor_version = 0;
            using (RegistryKey componentsKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
            {
                if (componentsKey != null)
                {
                    // get the installed IIS version
                    major_version = (int)componentsKey.GetValue(@"MajorVersion", -1);
                    minor_version = (int)componentsKey.GetValue(@"MinorVersion", -1);
                    return major_version;
                }
                else
                {
                    return 0;
                }


            }

        }

    }
}
