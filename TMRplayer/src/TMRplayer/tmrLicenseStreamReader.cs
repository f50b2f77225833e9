/*
 * Reads a license file line by line, keeps only the lines that start with a known license key, and
 * validates them with tmrLicense during construction. After the path-taking constructor returns,
 * valid_license holds the outcome and error_str holds any failure message. The stream-taking
 * constructor reads nothing and leaves tmlicenseList null. Collected lines keep their file order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TMRplayer
{
    class tmrLicenseStreamReader : StreamReader
    {
        public string error_str;
        public bool valid_license;
        public List<string> tmlicenseList = null;

        public tmrLicenseStreamReader(Stream stream): base(stream)
        {
        }

        /// <summary>
        /// The base StreamReader opens the file at this path. Reading and validation both happen
        /// inside the constructor, so a missing file or a malformed license may throw before the
        /// caller gets the object.
        /// </summary>
        public tmrLicenseStreamReader(string stream, tmrLogWriter verboseLog): base(stream)
        {
            this.error_str = null;
            this.valid_license = false;

            this.tmlicenseList = new List<string>();
            this.tmrRead();
            tmrLicense r_license = new tmrLicense(this.tmlicenseList, verboseLog);
            this.valid_license = r_license.tmrValidateLicense();
            if (this.valid_license == false)
            {
                this.error_str = r_license.GetErrorString();
            } 
        }

        public void tmrRead()
        {
            // Keys are compared case-sensitively without trimming, so a line with leading spaces
            // is dropped along with unmatched lines. Reading stops when ReadLine returns null at
            // the end of the stream.
            string line = ReadLine();
            while (line != null)
            {
                if (line.StartsWith("Product-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("Issued To-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("Product Version-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("Host Name-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("Os-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("License Version-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("License Class-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("Issue Date-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("Expiration Date-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("Purpose-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("Issuer-"))
                {
                    this.tmlicenseList.Add(line);
                }
                else if (line.StartsWith("License ID-"))
                {
                    this.tmlicenseList.Add(line);
                }
                line = ReadLine();
            }
        }
    }
}
