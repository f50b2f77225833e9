/*
 * Checks the command-line arguments for a playback run, reads the optional verbose and visible
 * flags, then builds the playback form and runs it as the Windows Forms message loop. Arguments
 * are positional: input file, script or output name, a comma-separated time string, a duration,
 * and up to two option words. The output and log names come from tmrRegistry before the form is
 * created, and the form receives both the raw args[1] and the derived output name. The window is
 * capped to the primary screen size and kept off the taskbar, and it starts minimized unless
 * "visible" was given.
 */
using System;
using System.Windows.Forms;

namespace TMRplayer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
           
            // Declare local variables
            bool runVisible = false;
            bool verbose = false;
             
            string filename = null;
            string outputFilename = null;
         
            // Each missing positional argument is reported by both a message box and a console
            // line, and the program exits without creating the form, so at least four arguments
            // are required.
            if (args.Length == 0)
            {
                System.Windows.Forms.MessageBox.Show("Please enter recording input filename.");
                Console.WriteLine("Please enter recording output filename.");
                return;
            }

            if (args.Length == 1)
            {
                System.Windows.Forms.MessageBox.Show("Please enter recording scriptname");
                Console.WriteLine("Please enter recording output filename.");
                return;
            }

            if (args.Length == 2)
            {
                System.Windows.Forms.MessageBox.Show("Please enter time string, dd,mm,yyyy,hh,mm,ss");
                Console.WriteLine("Please enter time string, dd,mm,yyyy,hh,mm,ss");
                return;
            }

            if (args.Length == 3)
            {
                System.Windows.Forms.MessageBox.Show("Please enter duration");
                Console.WriteLine("Please enter duration.");
                return;
            }

            // Option words are matched case-insensitively by substring, so one argument such as
            // "verbose_visible" sets both flags. With six arguments, either position may carry
            // either flag, and any arguments past the sixth are ignored.
            if (args.Length == 5)
            {
                if (args[4].ToLower().Contains("verbose"))
                {
                    verbose = true;
                }
                if (args[4].ToLower().Contains("visible"))
                {
                    runVisible = true;
                }
            }
            else if (args.Length == 6)
            {
                if (args[4].ToLower().Contains("verbose"))
                {
                    verbose = true;
                }
                if (args[4].ToLower().Contains("visible"))
                {
                    runVisible = true;
                }
                if (args[5].ToLower().Contains("visible"))
                {
                    runVisible = true;
                }
                if (args[5].ToLower().Contains("verbose"))
                {
                    verbose = true;
                }
            }

            string timeString = args[2];
             
            // The time string must split into exactly six comma-separated fields, meaning five
            // commas. Only the field count is checked here, and the raw string is passed on to the
            // form unchanged.
            String[] array_values = timeString.Split(new char[] { ',' });
            if (array_values.Length != 6)
            {
                System.Windows.Forms.MessageBox.Show("Time is in incorrect format, dd,MM,yyyy,hh,mm");
                Console.WriteLine("Time is in incorrect format, dd,MM,yyyy,hh,mm");
                return;
            }

            filename = args[0];
            outputFilename = args[1];
            tmrRegistry reg = new tmrRegistry();
            outputFilename = reg.getOutputName(outputFilename);
            // The log name is built from the raw args[1] rather than from outputFilename, and it
            // also depends on the verbose flag.
            String TempLogName = reg.getLogName(args[1], verbose);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var playback_form = new Form1(filename, args[1], outputFilename, timeString, args[3], TempLogName, verbose); 
            // Size capping happens before the final WindowState is chosen. A form taller or wider
            // than the primary screen is shrunk to the screen size minus 60 pixels in that
            // dimension only.
            playback_form.WindowState = FormWindowState.Minimized;
            if (playback_form.Height > Screen.PrimaryScreen.Bounds.Height)
            {
                playback_form.Height = Screen.PrimaryScreen.Bounds.Height-60;
            }
            if (playback_form.Width > Screen.PrimaryScreen.Bounds.Width)
            {
                playback_form.Width = Screen.PrimaryScreen.Bounds.Width-60;
            }
           
            if (runVisible)
            {
                playback_form.WindowState = FormWindowState.Normal;

            }
            else
            {
                playback_form.WindowState = FormWindowState.Minimized;
            }
            // The window stays off the taskbar even when it runs visible. Application.Run blocks
            // until the form closes.
            playback_form.ShowInTaskbar = false;
            Application.Run(playback_form);
        }
    }
}
