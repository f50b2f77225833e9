/*
 * The window replays a recorded script once, as soon as it is first shown, and then closes itself.
 * Form1_Shown first calls ValidateLicense, which checks both the server licence file and the
 * licence list kept inside the script. Only if both pass does Playback read the script lines, send
 * each ACTION through Send and write timing lines to the output file. Every message goes through
 * Log, which uses the log writer that the constructor opens and Dispose closes. An exception from
 * Playback is logged and ends the run.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace TMRplayer
{
    /// <summary>
    /// The playback window: checks the licences, replays the script's actions and writes their
    /// timings to the output file, then closes itself.
    /// </summary>
    public partial class Form1 : Form
    {
        private string filename;
        private string scriptname;
        private string outputFilename;
        private string timeString;
        private string duration;
        private bool verbose;
        private tmrLogWriter logWriter;

        public Form1(string filename, string scriptname, string outputFilename, string timeString, string duration, string logName, bool verbose)
        {
            InitializeComponent();
            this.filename = filename;
            this.scriptname = scriptname;
            this.outputFilename = outputFilename;
            this.timeString = timeString;
            this.duration = duration;
            this.verbose = verbose;
            this.logWriter = new tmrLogWriter(logName, true);
        }

        /// <summary>
        /// Close follows both a failed validation and a caught playback error, so each showing of
        /// the window makes exactly one attempt.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            if (ValidateLicense())
            {
                try
                {
                    Playback();
                }
                catch (Exception err)
                {
                    Log("Playback error, " + err.Message);
                }
            }
            Close();
        }

        /// <summary>
        /// The server's licence must validate, and so must the licence that the recorder copied
        /// into the script; nothing is played otherwise.
        /// </summary>
        private bool ValidateLicense()
        {
            // An exception raised while reading either licence is logged and counts as a failed
            // check, so it never reaches Form1_Shown.
            try
            {
                string licenseFilename = new tmrRegistry().getInstallDirectory() + "\\TMR-SERVER.txt";
                using (tmrLicenseStreamReader licenseReader = new tmrLicenseStreamReader(licenseFilename, logWriter))
                {
                    if (!licenseReader.valid_license)
                    {
                        Log("TMR-SERVER.txt license is not valid, " + licenseReader.error_str);
                        return false;
                    }
                }
                using (tmrStreamReader reader = new tmrStreamReader(filename))
                {
                    if (!new tmrLicense(reader.tmlicenseList, logWriter).tmrValidateLicenseInScript())
                    {
                        Log("License in script " + filename + " is not valid");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception err)
            {
                Log("License validation failed, " + err.Message);
                return false;
            }
        }

        public void Playback()
        {
            // timeString holds six comma-separated numbers in the order day, month, year, hour,
            // minute, second. Fewer fields, or a field that is not a number, throws here, before
            // the output file is created.
            string[] time = timeString.Split(',');
            // The invariant culture keeps "/" and ":" as the separators whatever the machine's
            // locale. Every output line carries this same start stamp.
            string startTime = new DateTime(Convert.ToInt32(time[2]), Convert.ToInt32(time[1]), Convert.ToInt32(time[0]),
                Convert.ToInt32(time[3]), Convert.ToInt32(time[4]), Convert.ToInt32(time[5])).ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            // duration is given in whole seconds; for example "30" gives a timeout of 30000 ms for
            // each request.
            int timeout = Convert.ToInt32(duration) * 1000;
            Log("Playing " + scriptname + " from " + filename);

            using (tmrStreamReader reader = new tmrStreamReader(filename))
            using (StreamWriter output = new StreamWriter(outputFilename, false))
            {
                // One timer runs from BEGIN_TRANSACTION to END_TRANSACTION. An END with no earlier
                // BEGIN reports 0 ms, and lines with any other tag are skipped.
                Stopwatch transactionTimer = new Stopwatch();
                foreach (string line in reader.tmActionsList)
                {
                    tmrActions action = new tmrActions();
                    action.parse(line);
                    if (action.str_Tag == "BEGIN_TRANSACTION")
                    {
                        Log("Begin transaction " + action.str_TransactionName);
                        transactionTimer.Restart();
                    }
                    else if (action.str_Tag == "ACTION")
                    {
                        // The timer covers sending the request, waiting, and reading the whole
                        // body in Send, so the time it records includes the download.
                        Stopwatch requestTimer = Stopwatch.StartNew();
                        int status = Send(action, timeout);
                        requestTimer.Stop();
                        if (verbose)
                        {
                            Log(action.str_Action + " " + action.str_Url + ", status " + status + ", " + requestTimer.ElapsedMilliseconds + " ms");
                        }
                        // ACTION lines have five fields: script, sub-metric, start stamp,
                        // milliseconds and status. Transaction lines below leave out the status.
                        output.WriteLine(string.Join(",", action.str_Scriptname, action.str_submetric_name, startTime, requestTimer.ElapsedMilliseconds, status));
                    }
                    else if (action.str_Tag == "END_TRANSACTION")
                    {
                        transactionTimer.Stop();
                        Log("End transaction " + action.str_TransactionName + ", " + transactionTimer.ElapsedMilliseconds + " ms");
                        output.WriteLine(string.Join(",", action.str_Scriptname, action.str_TransactionName, startTime, transactionTimer.ElapsedMilliseconds));
                    }
                }
            }
        }

        /// <summary>
        /// Sends the action's request and reads the whole answer; returns its HTTP status code, or
        /// 0 when no answer came.
        /// </summary>
        private int Send(tmrActions action, int timeout)
        {
            try
            {
                // A URL that is not HTTP makes this cast throw. That exception, like a
                // UriFormatException, is not a WebException, so it leaves Send and ends the whole
                // playback.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(action.str_Url);
                request.Method = action.str_Action;
                request.Timeout = timeout;
                if (action.str_Action == "POST")
                {
                    // A null PostData sends an empty body with ContentLength 0. Encoding.ASCII
                    // turns any non-ASCII character into '?'.
                    byte[] body = Encoding.ASCII.GetBytes(action.str_PostData ?? "");
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader answer = new StreamReader(response.GetResponseStream()))
                {
                    // The body is read to the end only so that the timing covers the full
                    // download; the text itself is discarded.
                    answer.ReadToEnd();
                    return (int)response.StatusCode;
                }
            }
            catch (WebException err)
            {
                // GetResponse also throws for error statuses, so a 404 answer still returns 404
                // here. A timeout or a refused connection has no response and returns 0.
                Log(action.str_Url + ", " + err.Message);
                HttpWebResponse response = err.Response as HttpWebResponse;
                return response == null ? 0 : (int)response.StatusCode;
            }
        }

        /// <summary>
        /// Playback runs on the UI thread inside the Shown handler, so Refresh makes the text box
        /// repaint at once rather than only after the whole script has run.
        /// </summary>
        private void Log(string line)
        {
            logWriter.WriteLog(line);
            textBoxLog.AppendText(line + Environment.NewLine);
            textBoxLog.Refresh();
        }
    }
}
