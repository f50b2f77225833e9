/*
 * Starts the recorder: it takes six settings from the command line when exactly seven arguments
 * are given, or from recorder.txt under the registry web directory when there are none. It then
 * requires TMR-SERVER.txt in the install directory to exist and to pass tmrLicenseStreamReader
 * validation before any window opens. On success it runs Form1 with the settings and the license
 * path.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace TMRrecorder
{
    static class tmrRecorder
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string threshold = null;
            string maxwait = null;
            string max_duration = null;
            string tmr_filename = null;
            string label = null;
            string full_filename = null;
            string transaction_dat_filename = null;

            // With no arguments, the settings come from recorder.txt; tmrStreamReader reports
            // through its valid flag whether it read the file.
            if (args.Length == 0)
            {
                // Get options from recorder.txt
                try
                {
                    tmrRegistry myRegistry = new tmrRegistry();
                    full_filename = myRegistry.getWebDirectory() + @"\res\recorder\recorder.txt";
                    tmrStreamReader myReader = new tmrStreamReader(full_filename);
                    if (!myReader.valid)
                    {
                        System.Windows.Forms.MessageBox.Show("Unable to read " + full_filename);
                        return;
                    }
                    tmr_filename = myReader.tmr_filename;
                    max_duration = myReader.duration;
                    maxwait = myReader.wait;
                    threshold = myReader.threshold;
                    label = myReader.label;
                    transaction_dat_filename = myReader.transaction_dat_filename;
                    myReader = null;
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Unable to find or read " + full_filename + " " + e.ToString());
                    return;
                }
            }
            else if (args.Length == 7)  // else if argument count is not 7 it is wrong
            {
                // Get command line options if specified
                tmr_filename = args[0];
                // The arguments are positional: file name, label, transaction data file,
                // threshold, maximum duration and maximum wait, in that order.
                label = args[1];
                transaction_dat_filename = args[2];
                threshold = args[3];
                max_duration = args[4];
                maxwait = args[5];
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("incorrect startup options");
                return;
            }

            // Check for TMR-SERVER.txt license
            try
            {
                // The license check runs before visual styles are set or any form is created, so a
                // bad license only ever shows a message box.
                tmrRegistry myRegistryLicense = new tmrRegistry();
                string fileLoc = myRegistryLicense.getInstallDirectory() + "\\TMR-SERVER.txt";
                if(!File.Exists(fileLoc))
                {
                    MessageBox.Show("TMR-SERVER.txt license not found.\n\nCopy license to " + fileLoc, "TMRRecorderA License Error");
                    // Environment.Exit ends the process at once with exit code 0.
                    Environment.Exit(0);
                    Application.Exit();
                    return;
                }
                // Constructing the reader reads the file and validates the license.
                tmrLicenseStreamReader licenseReader = new tmrLicenseStreamReader(fileLoc);
                if (!licenseReader.valid_license)
                {
                    MessageBox.Show("TMR-SERVER.txt license is not valid, exiting...\n\n" + licenseReader.error_str, "TMRRecorderA License Error");
                    return;
                }
            }
            catch
            {
                // Any exception in the check, including a failed registry lookup, ends start-up
                // with this message.
                MessageBox.Show("TMR-SERVER.txt license validation excecption, exiting...");
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            tmrRegistry licenseRegistry = new tmrRegistry();
            // The same license path is recomputed here and passed to the form.
            string licenseFilename = licenseRegistry.getInstallDirectory() + "\\TMR-SERVER.txt";
            
            Application.Run(new Form1(tmr_filename, label, transaction_dat_filename, threshold, max_duration, maxwait, licenseFilename));
        }
    }
}
