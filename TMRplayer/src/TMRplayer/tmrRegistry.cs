/*
 * Builds file-system paths for the player from values stored under a fixed product key in
 * HKEY_LOCAL_MACHINE. Most methods read the InstallDirectory, JavaHome or WebDirectory string,
 * strip or account for a trailing backslash, and either return that directory or build a license,
 * CSV output or log file path beneath it. getJavaImage tries a registry lookup, then a disk scan,
 * then a second registry value, to find a java.exe. The class keeps no fields, so every call
 * reopens its key and sees current registry contents. Failures return null, most after printing a
 * console message.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows.Forms.Design;


namespace TMRplayer
{
    class tmrRegistry
    {

        /// <summary>
        /// Returns the install directory joined with tmr-license.txt, adding a separator only when
        /// the stored value lacks a trailing backslash.
        /// </summary>
        private string getLicenseName()
        {
            string strOutfolder;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;

            // OpenSubKey returns null when the key is absent, which is handled just below, so a
            // missing install yields null rather than an exception.
            key = key.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");

            if (key == null)
            {
                Console.WriteLine("unable to find installation directory");
                return null;
            }


            object o = key.GetValue("InstallDirectory");

            if (o == null)
            {
                key.Close();
                Console.WriteLine("unable to find installation directory");
                return null;
            }
            string str_val = o.ToString();

            // Both branches give the same result for "C:\App\" and "C:\App":
            // "C:\App\tmr-license.txt".
            if (str_val[str_val.Length - 1].Equals('\\'))
                strOutfolder = o.ToString() + "tmr-license.txt";
            else
                strOutfolder = o.ToString() + "\\" + "tmr-license.txt";


            key.Close();
            return strOutfolder;
        }


        /// <summary>
        /// Returns the InstallDirectory value with at most one trailing backslash removed, so
        /// callers can append "\name" themselves.
        /// </summary>
        public String getInstallDirectory()
        {
            string strOutfolder = null;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;

            key = key.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");

            if (key == null)
            {
                Console.WriteLine("unable to find installation directory");
                return null;
            }


            object o = key.GetValue("InstallDirectory");

            if (o == null)
            {
                key.Close();
                Console.WriteLine("unable to find installation directory");
                return null;
            }
            string str_val = o.ToString();
            strOutfolder = o.ToString();
            // For example, "C:\App\" becomes "C:\App", and "C:\App" is returned unchanged.
            if (str_val[str_val.Length - 1].Equals('\\'))
                strOutfolder = strOutfolder.Substring(0,strOutfolder.Length-1);


            key.Close();
            return strOutfolder;
        }


        /// <summary>
        /// Builds the CSV output path in the tmp subfolder of the install directory; for
        /// InstallDirectory "C:\App" and scriptname "run" the result is "C:\App\tmp\run.csv". The
        /// folder is not created here.
        /// </summary>
        public String getOutputName(string scriptname)
        {
            string strOutfolder = null;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;

            key = key.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");

            if (key == null)
            {
                Console.WriteLine("unable to find installation directory");
                return null;
            }


            object o = key.GetValue("InstallDirectory");

            if (o == null)
            {
                key.Close();
                Console.WriteLine("unable to find installation directory");
                return null;
            }
            string str_val = o.ToString();

            if (str_val[str_val.Length - 1].Equals('\\'))
                strOutfolder = o.ToString() + "tmp\\"  + scriptname +".csv";
            else
                strOutfolder = o.ToString() + "\\" + "tmp\\" + scriptname + ".csv";


            key.Close();
            return strOutfolder;
        }


        /// <summary>
        /// Same as getOutputName, except a local-time suffix is inserted before ".csv", so runs of
        /// one script land in separate files unless two fall within the same second.
        /// </summary>
        public String getOutputName_with_timestamp(string scriptname)
        {
            string strOutfolder = null;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;

            key = key.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");

            if (key == null)
            {
                Console.WriteLine("unable to find installation directory");
                return null;
            }


            object o = key.GetValue("InstallDirectory");

            if (o == null)
            {
                key.Close();
                Console.WriteLine("unable to find installation directory");
                return null;
            }
            // The suffix is an underscore, two-digit day, abbreviated month name from the current
            // culture, four-digit year, an underscore, then 24-hour hours, minutes and seconds.
            var currentTime = DateTime.Now.ToString("_ddMMMyyyy_HHmmss");
            string str_val = o.ToString();

            if (str_val[str_val.Length - 1].Equals('\\'))
                strOutfolder = o.ToString() + "tmp\\" + scriptname + currentTime + ".csv";
            else
                strOutfolder = o.ToString() + "\\" + "tmp\\" + scriptname + currentTime + ".csv";


            key.Close();
            return strOutfolder;
        }

        /// <summary>
        /// Builds the log file path
        /// "&lt;install&gt;\log\TMRPlayerB_LOG_&lt;scriptname&gt;_&lt;time&gt;.txt"; how finely the
        /// time is given depends on verbose.
        /// </summary>
        public String getLogName(string scriptname, bool verbose)
        {
            string strlogName = null;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;

            key = key.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");

            if (key == null)
            {
                Console.WriteLine("unable to find installation directory");
                return null;
            }


            object o = key.GetValue("InstallDirectory");

            if (o == null)
            {
                key.Close();
                Console.WriteLine("unable to find installation directory");
                return null;
            }
            string currentTime;
            // Verbose adds hours and minutes, giving a new log name each minute; otherwise only
            // the date is used, so every call on the same day returns the same name for a script.
            if (verbose == true)
            {
                var datetime = DateTime.Now;
                currentTime = datetime.ToString("ddMMMyyyy_HHmm");
            }
            else {
                currentTime = DateTime.Now.ToString("ddMMMyyyy");
            }
            string str_val = o.ToString();

            if (str_val[str_val.Length - 1].Equals('\\'))
                strlogName = o.ToString() + "log\\TMRPlayerB_LOG_" + scriptname + "_" + currentTime + ".txt";
            else
                strlogName = o.ToString() + "\\log\\" + "TMRPlayerB_LOG_" + scriptname + "_" + currentTime + ".txt";


            key.Close();
            return strlogName;
        }
        /// <summary>
        /// Returns the first java.exe found: the Java runtime registry entry, then a probe of every
        /// drive letter, then the JavaHome value under the product key; null if none succeeds.
        /// </summary>
        public string getJavaImage()
        {
            string str = null;

            // find java to use
            str = getJavaFromJavaSoftRegistry();
            if (str != null)
                return str;

            // C is tried first and A and B last; on each drive jre7 is checked before jre6, and
            // Program Files before Program Files (x86), so the first hit in this order wins.
            string drive_letters = "CDEFGHIJKLMNOPQRSTUVWXYZAB";
            char[] drive_letter_arr = drive_letters.ToCharArray(0, drive_letters.Length);
            for (int i = 0; i < drive_letter_arr.Length; i++)
            {

                if (System.IO.File.Exists(drive_letter_arr[i] + ":\\\\Program Files\\java\\jre7\\bin\\java.exe"))
                    return drive_letter_arr[i] + ":\\\\Program Files\\java\\jre7\\bin\\java.exe";


                if (System.IO.File.Exists(drive_letter_arr[i] + ":\\\\Program Files\\java\\jre6\\bin\\java.exe"))
                    return drive_letter_arr[i] + ":\\\\Program Files\\java\\jre6\\bin\\java.exe";

                if (System.IO.File.Exists(drive_letter_arr[i] + ":\\\\Program Files (x86)\\java\\jre7\\bin\\java.exe"))
                    return drive_letter_arr[i] + ":\\\\Program Files (x86)\\java\\jre7\\bin\\java.exe";
                if (System.IO.File.Exists(drive_letter_arr[i] + ":\\\\Program Files (x86)\\java\\jre6\\bin\\java.exe"))
                    return drive_letter_arr[i] + ":\\\\Program Files (x86)\\java\\jre6\\bin\\java.exe";

            }

            // Reached only when neither the Java runtime registry entry nor any probed path
            // produced a result.
            str = getJavaFromTMRRegistry();
            if (str != null)
                return str;



            return null;
        }

        /// <summary>
        /// Reads JavaHome from the product key and returns "&lt;JavaHome&gt;\bin\java.exe" without
        /// checking that the file exists.
        /// </summary>
        public string getJavaFromTMRRegistry()
        {
            // Any exception during the lookup is swallowed and the method falls through to return
            // null.
            try
            {
                string strJavaHome = null;

                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;

                key = key.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");

                if (key == null)
                {
                    Console.WriteLine("unable to find TMR registry directory");
                    return null;
                }


                object o = key.GetValue("JavaHome");

                if (o == null)
                {
                    key.Close();
                    return null;
                }
                key.Close();

                string str_val = o.ToString();
                strJavaHome = o.ToString();

                // Empty or one-character values are treated as unset.
                if (strJavaHome.Length <= 1)
                    return null;
                

                // For example, "C:\jre\" and "C:\jre" both end up as "C:\jre\bin\java.exe".
                if (str_val[str_val.Length - 1].Equals('\\'))
                    strJavaHome = strJavaHome.Substring(0, strJavaHome.Length - 1);

                strJavaHome = strJavaHome + "\\bin\\java.exe";
                return strJavaHome;

            }
            catch
            {
            }
            return null;

        }

        /// <summary>
        /// Two-step lookup: CurrentVersion names a version subkey, and that subkey's JavaHome gives
        /// the runtime folder, to which "\bin\java.exe" is appended.
        /// </summary>
        public string getJavaFromJavaSoftRegistry()
        {
            try
            {
                string strJavaHome = null;
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
                key = key.OpenSubKey("SOFTWARE\\JavaSoft\\Java Runtime Environment");

                if (key == null)
                {
                    Console.WriteLine("unable to find Java Runtime Environment registry directory");
                    return null;
                }

                // The first key is closed before the second is opened, since only the version
                // string is needed from it.
                object o = key.GetValue("CurrentVersion");

                if (o == null)
                {
                    key.Close();
                    return null;
                }
                key.Close();

                string str_val = o.ToString();

                key = Microsoft.Win32.Registry.LocalMachine;
                // The subkey name is the CurrentVersion text exactly as stored.
                key = key.OpenSubKey("SOFTWARE\\JavaSoft\\Java Runtime Environment\\" + str_val);

                if (key == null)
                {
                    Console.WriteLine("unable to find SOFTWARE\\JavaSoft\\Java Runtime Environment\\" + str_val + " registry directory");
                    return null;
                }

                object o2 = key.GetValue("JavaHome");
                if (o2 == null)
                {
                    key.Close();
                    return null;
                }
                key.Close();

                string str_val2 = o2.ToString();
                strJavaHome = o2.ToString();

                // Any exception, such as a denied key access, is caught below and turns into a
                // null result.
                if (str_val2[str_val2.Length - 1].Equals('\\'))
                    strJavaHome = strJavaHome.Substring(0, strJavaHome.Length - 1);

                strJavaHome = strJavaHome + "\\bin\\java.exe";
                return strJavaHome;

            }
            catch
            {
            }
            return null;

        }

        /// <summary>
        /// Returns the WebDirectory value from the product key, with at most one trailing backslash
        /// removed; null if the key or value is missing.
        /// </summary>
        public string getWebDirectory()
        {
            string strWeb = null;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;

            key = key.OpenSubKey("SOFTWARE\\ALVOVEL\\TMR");

            if (key == null)
            {
                Console.WriteLine("unable to find TMR registry directory");
                return null;
            }


            object o = key.GetValue("WebDirectory");

            if (o == null)
            {
                key.Close();
                Console.WriteLine("unable to find web directory");
                return null;
            }
            string str_val = o.ToString();
            strWeb = o.ToString();

            if (str_val[str_val.Length - 1].Equals('\\'))
                strWeb = strWeb.Substring(0,strWeb.Length-1);

            key.Close();
            return strWeb;


        }
    }
}
