/*
 * Reads the TMR install and web directories from the HKEY_LOCAL_MACHINE registry under
 * SOFTWARE\ALVOVEL\TMR. Each value is returned without a trailing backslash, so callers can append
 * "\name". A missing key or value gives null, after a console message.
 */
using System;
using Microsoft.Win32;

namespace TMRrecorder
{
    class tmrRegistry
    {
        public string getInstallDirectory()
        {
            string directory = null;
            RegistryKey rk = Registry.LocalMachine;
            rk = rk.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");
            if (rk == null)
            {
                Console.WriteLine("unable to find installation directory");
                return null;
            }
            // Missing value returns null after closing the key.
            object val = rk.GetValue("InstallDirectory");
            if (val == null)
            {
                rk.Close();
                Console.WriteLine("unable to find installation directory");
                return null;
            }

            string tmp2 = val.ToString();
            directory = val.ToString();
            // A single trailing backslash is removed; an empty value would make this index throw.
            if (tmp2[tmp2.Length - 1].Equals('\\'))
            {
                directory = directory.Substring(0, directory.Length - 1);
            }

            rk.Close();

            return directory;
        }

        public string getWebDirectory()
        {
            string directory = null;
            RegistryKey rk = Registry.LocalMachine;
            rk = rk.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");
            if (rk == null)
            {
                Console.WriteLine("unable to find TMR registry directory");
                return null;
            }
            // Same lookup as getInstallDirectory, but for the WebDirectory value.
            object val = rk.GetValue("WebDirectory");
            if (val == null)
            {
                rk.Close();
                Console.WriteLine("unable to find web directory");
                return null;
            }

            string tmp2 = val.ToString();
            directory = val.ToString();
            if (tmp2[tmp2.Length - 1].Equals('\\'))
            {
                directory = directory.Substring(0, directory.Length - 1);
            }

            rk.Close();

            return directory;
        }
    }
}
