/*
 * Opens a license file by path and keeps only lines whose prefixes tmrLicense.parseLicense
 * recognises. It hands those lines to a new tmrLicense and runs the full validation. The outcome
 * is left in public fields for the caller: valid_license, plus error_str on failure. Only the path
 * constructor does this work; the stream constructor just opens the reader.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TMRrecorder
{
    class tmrLicenseStreamReader : StreamReader
    {

        /// <summary>
        /// True only when every check in tmrValidateLicense passed.
        /// </summary>
        public bool valid_license;
        /// <summary>
        /// Failure message copied from tmrLicense; null when the license is valid.
        /// </summary>
        public string error_str;
        public List<string> tmlicenseList;


        //default constructor - uses same constructor as base
	    public tmrLicenseStreamReader(System.IO.Stream stream) : base(stream)
	    {
            //do nothing
	    }

        //pass in file name here
	    public tmrLicenseStreamReader(string stream) : base(stream)
	    {       
            // Reading and validation both happen inside the constructor, so the fields are ready
            // as soon as construction returns.
            error_str = null;
            valid_license = false;

            tmlicenseList = new List<string>();

            //call our function that reads the rest of the file
            tmrRead();

            tmrLicense myLicense = new tmrLicense(tmlicenseList);
            valid_license = myLicense.tmrValidateLicense();

            if (!valid_license)
            {
                error_str = myLicense.GetErrorString();
            }
	    }

        //custom function that reads the rest of the file
        public void tmrRead()
        {
            //variables and read first line
            string line = this.ReadLine();
            string tokens = null;

            //loop while we still have lines to read
            tokens = line;
            // Any line whose prefix is not a license field is dropped, and the kept lines stay in
            // file order.
            while (tokens != null)
            {
                //add recognized license lines to the list
                if (tokens.StartsWith("Product-")) 
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("Issued To-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("Product Version-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("Host Name-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("Os-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("License Version-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("License Class-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("Issue Date-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("Expiration Date-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("Purpose-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("Issuer-"))
                {
                    tmlicenseList.Add(tokens);
                }
                else if (tokens.StartsWith("License ID-"))
                {
                    tmlicenseList.Add(tokens);
                }

                //read the next line
                tokens = this.ReadLine();
                // ReadLine returns null at end of file, which ends the read.
                if (tokens == null)
                {
                    return;
                }
            }
        }
    }
}
