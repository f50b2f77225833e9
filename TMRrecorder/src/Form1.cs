/*
 * Requests typed into the window are recorded into two files. Loading the window creates both
 * writers and opens the transaction. Each Record call appends one request to both files, and
 * closing the window ends the transaction and closes the writers. The siteNames and siteCounts
 * lists last for the whole window and are passed to every WriteAction call, whose returned site ID
 * is used in both the .dat line and the list box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TMRrecorder
{
    /// <summary>
    /// The recording window: each recorded request becomes an ACTION line of the .tmr script,
    /// between the transaction's BEGIN and END tags, and a line of the .dat file.
    /// </summary>
    public partial class Form1 : Form
    {
        private String tmr_filename;
        private String label;
        private String transaction_dat_filename;
        private String threshold;
        private String max_duration;
        private String maxwait;
        private String licenseFilename;

        private tmrStreamWriter tmrWriter;
        private tmrStreamWriter datWriter;
        private List<String> siteNames = new List<String>();
        private List<int> siteCounts = new List<int>();

        public Form1(String tmr_filename, String label, String transaction_dat_filename, String threshold, String max_duration, String maxwait, String licenseFilename)
        {
            InitializeComponent();
            this.tmr_filename = tmr_filename;
            this.label = label;
            this.transaction_dat_filename = transaction_dat_filename;
            this.threshold = threshold;
            this.max_duration = max_duration;
            this.maxwait = maxwait;
            this.licenseFilename = licenseFilename;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            tmrWriter = new tmrStreamWriter(tmr_filename, false);
            tmrWriter.WriteLicense(licenseFilename);
            // The player reads a tag's label as "(script,transaction)".
            tmrWriter.WriteTag("BEGIN_TRANSACTION", "(" + label + "," + label + ")");
            datWriter = new tmrStreamWriter(transaction_dat_filename, false);
        }

        private void buttonRecord_Click(object sender, EventArgs e)
        {
            Record(textBoxAddress.Text, textBoxPostData.Text);
        }

        /// <summary>
        /// Records a GET of the address, or a POST when there is POST data.
        /// </summary>
        public void Record(String address, String postData)
        {
            // An empty address records nothing, so pressing Enter on an empty form does nothing.
            if (address.Length == 0)
            {
                return;
            }

            // For address A and data D the action reads "POST A D"; with no data it is "GET A".
            String action = postData.Length > 0 ? "POST " + address + " " + postData : "GET " + address;
            String siteID;
            try
            {
                // A UriFormatException from WriteAction is shown as a message, and nothing is
                // added to the .dat file or the list.
                siteID = tmrWriter.WriteAction(label, action, siteNames, siteCounts);
            }
            catch (UriFormatException)
            {
                MessageBox.Show(address + " is not an absolute URL", "TMRRecorderA");
                return;
            }
            // A null ID leaves the .dat file and the list unchanged.
            if (siteID == null)
            {
                return;
            }

            datWriter.WriteDatAction(label, action, siteID, threshold, max_duration, maxwait);
            listBoxRecorded.Items.Add(siteID + "  " + action);
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The END tag has to be written before Close, in the same "(label,label)" form as the
            // BEGIN tag written on load.
            tmrWriter.WriteTag("END_TRANSACTION", "(" + label + "," + label + ")");
            tmrWriter.Close();
            datWriter.Close();
        }
    }
}
