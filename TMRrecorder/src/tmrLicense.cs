/*
 * Reads license fields from a list of text lines and checks them. parseLicense must run first: it
 * fills the fields that the three checks read. ValidateChecksum hashes the fields into byte sums.
 * It pairs each sum with the sum of the license ID's first seven characters through combine,
 * encodes each pair with to64, and compares the result with the stored license ID.
 * tmrValidateLicense then checks the host MAC address and the expiration date, stopping at the
 * first failure and recording a message for GetErrorString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;

namespace TMRrecorder
{
    class tmrLicense
    {
        /// <summary>
        /// Raw license lines; only the list constructor sets this, and parseLicense reads it.
        /// </summary>
        List<string> licenseList;
        
        String product_name;
        String product_name_input;
        String product_version;
        String issued_to;
        String host_name;
        String os;
        String license_version;
        String license_class;
        String issue_date;
        String expiration_date;
        String purpose;
        String issuer;
        String license_id;
        /// <summary>
        /// First seven characters of the license ID. They become the start of the regenerated ID,
        /// and their byte sum is the first factor of every encoded group.
        /// </summary>
        String info2;
        /// <summary>
        /// Set only when an "Expiration Date-" line is parsed; when false, ValidateExpiration
        /// accepts the license without reading a date.
        /// </summary>
        bool   have_expiration;

        /// <summary>
        /// Message for the first check that failed in tmrValidateLicense; it stays null when every
        /// check passes.
        /// </summary>
        String error_str;

        /// <summary>
        /// License ID rebuilt from the parsed fields, compared against license_id.
        /// </summary>
        String ChecksumString;

        public tmrLicense()
        {
            licenseList = null;
            product_name = null;
            product_version = null;
            issued_to = null;
            host_name = null;
            os = null;
            license_version = null;
            license_class = null;
            issue_date = null;
            expiration_date = null;
            purpose = null;
            issuer = null;
            license_id = null;
            info2 = null;
            ChecksumString = null;
            error_str = null;
        }

        public tmrLicense(List<string> licenseFileList) 
        {
            licenseList     = licenseFileList;
        }

        /// <summary>
        /// Checks only the checksum, with no MAC or expiration test and no error message set.
        /// </summary>
        public bool tmrValidateLicenseInScript()
        { 
            bool valid;
            
            valid = parseLicense();

            valid = ValidateChecksum();

            if (!valid)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Runs the checks in order (checksum, MAC address, expiration) and returns false with a
        /// matching error_str at the first one that fails.
        /// </summary>
        public bool tmrValidateLicense()
        {
            bool valid;

            valid = parseLicense();

            valid = ValidateChecksum();

            if (!valid)
            {
                error_str = "Invalid Checksum"; 

                return false;
            }

            valid = ValidateMacAddress();

            if (!valid)
            {
                error_str = "Invalid MAC address"; 

                return false;
            }

            valid = ValidateExpiration();

            if (!valid)
            {
                error_str = "License has expired"; 

                return false;
            }

            return valid;
        }


        public string GetErrorString()
        { 
            return error_str;
        }

        /// <summary>
        /// Each line is matched by prefix, and the text after the prefix becomes the field value. A
        /// repeated prefix overwrites the earlier value, and a field whose line is absent stays
        /// null. The method returns false only for an empty list.
        /// </summary>
        public bool parseLicense()
        {
            // License File  

            int numLines = licenseList.Count;

            if (numLines == 0)
            {
                return false;
            }

            for (int i = 0; i < numLines; i++)
            {
                String tokens = licenseList[i].ToString();

                if (tokens.StartsWith("Product-"))
                {   
                     
                    Console.WriteLine(tokens);
                    product_name_input = tokens;
                    product_name = tokens.Substring("Product-".Length);
                }
                else if (tokens.StartsWith("Issued To-"))
                {
                    Console.WriteLine(tokens);
                    issued_to = tokens.Substring("Issued To-".Length);
                }

                if (tokens.StartsWith("Product Version-"))
                {
                    Console.WriteLine(tokens);
                    product_version = tokens.Substring("Product Version-".Length);
                }
                else if (tokens.StartsWith("Host Name-"))
                {
                    Console.WriteLine(tokens);
                    int colonIndex = tokens.IndexOf(';');
                    int prefixLength = "Host Name-".Length;
                    String tma;
                    tma = tokens.Substring("Host Name-".Length);
                    host_name = tma;
                    // A wildcard host is replaced by a fixed word, so the checksum hashes
                    // "HostName" rather than "*".
                    if (host_name == "*")
                    {
                        host_name = "HostName";
                    }
                }
                else if (tokens.StartsWith("Os-"))
                {
                    Console.WriteLine(tokens);
                    os = tokens.Substring("Os-".Length);
                    if (os == "*")
                    {
                        os = "Os";
                    }
                }
                else if (tokens.StartsWith("License Version-"))
                {
                    Console.WriteLine(tokens);
                    license_version = tokens.Substring("License Version-".Length);
                }
                else if (tokens.StartsWith("License Class-"))
                {
                    Console.WriteLine(tokens);
                    license_class = tokens.Substring("License Class-".Length);
                }
                else if (tokens.StartsWith("Issue Date-"))
                {
                    Console.WriteLine(tokens);
                    issue_date = tokens.Substring("Issue Date-".Length);
                }
                else if (tokens.StartsWith("Expiration Date-"))
                {
                    Console.WriteLine(tokens);
                    have_expiration = true;
                    expiration_date = tokens.Substring("Expiration Date-".Length);
                }
                else if (tokens.StartsWith("Purpose-"))
                {
                    Console.WriteLine(tokens);
                    purpose = tokens.Substring("Purpose-".Length);
                }
                else if (tokens.StartsWith("Issuer-"))
                {
                    Console.WriteLine(tokens);
                    issuer = tokens.Substring("Issuer-".Length);
                }
                else if (tokens.StartsWith("License ID-"))
                {
                    Console.WriteLine(tokens);
                    license_id = tokens.Substring("License ID-".Length);
                    // The ID must have at least seven characters, or Substring throws
                    // ArgumentOutOfRangeException.
                    info2 = license_id.Substring(0, 7);
                }
            }

            return true;
        }

        /// <summary>
        /// Each field adds its ASCII bytes to the overall checksum and to one or more group sums.
        /// Some fields weight bytes by position, and the rest add them plainly.
        /// </summary>
        public bool ValidateChecksum()
        {
            int   weight = 0;
            int   datestring = 501;
            int   osstring = 0;
            int   hoststring = 0;
            int   mainstring = 0;
            int   oslicstring = 0;
            int   projstring = 0;
            int   lic_a1string = 0;
            int   lic_a2string = 0;
            int   issuestring = 0;
            int   checksum = 0;
 
            byte[] ascii = Encoding.ASCII.GetBytes(product_name);
            for (int i = 0; i < ascii.Length; i++)
            {
                // Weight cycles 1 to 20 and is 0 at every 21st character; the third byte is
                // multiplied by 3, and the 21st contributes nothing.
                weight = ((i + 1) % 21);

                checksum += ascii[i] * weight;
                mainstring += ascii[i] * weight;
            }

            ascii = null;
            ascii = Encoding.ASCII.GetBytes(issued_to);
            for (int i = 0; i < ascii.Length; i++)
            {
                checksum += ascii[i];
                issuestring += ascii[i];
            }

            ascii = null;
            ascii = Encoding.ASCII.GetBytes(product_version);
            for (int i = 0; i < ascii.Length; i++)
            {
                checksum += ascii[i];
                mainstring += ascii[i];
            }

            ascii = null;
            ascii = Encoding.ASCII.GetBytes(host_name); 
            for (int i = 0; i < ascii.Length; i++)
            {
                weight = ((i + 1) % 21);

                checksum += ascii[i] * weight;
                projstring += ascii[i] * weight;
            }

            ascii = null;
            ascii = Encoding.ASCII.GetBytes(os);
            for (int i = 0; i < ascii.Length; i++)
            {
                weight = ((i + 1) % 21);

                checksum += ascii[i] * weight;
                osstring += ascii[i] * weight;
            }

            ascii = null;
            ascii = Encoding.ASCII.GetBytes(license_version);
            for (int i = 0; i < ascii.Length; i++)
            {
                checksum += ascii[i];
                oslicstring += ascii[i];
            }

            ascii = null;
            ascii = Encoding.ASCII.GetBytes(license_class);
            for (int i = 0; i < ascii.Length; i++)
            {
                checksum += ascii[i];
                oslicstring += ascii[i];
            }

            ascii = null;
            ascii = Encoding.ASCII.GetBytes(issue_date);
            for (int i = 0; i < ascii.Length; i++)
            {
                checksum += ascii[i];
                lic_a1string += ascii[i];
                datestring += ascii[i];
            }
            ascii = null;

            // Expiration is optional; without it this loop is skipped and lic_a2string stays 0.
            if (expiration_date != null)
            {
                ascii = Encoding.ASCII.GetBytes(expiration_date);
                
                for (int i = 0; i < ascii.Length; i++)
                {
                    weight = ((i + 1) % 21);
                    checksum += ascii[i] * weight;
                    lic_a2string += ascii[i] * weight;
                    datestring += ascii[i];
                }
            }
            ascii = null;

            // Purpose and issuer feed only the overall checksum, not any separate group.
            ascii = Encoding.ASCII.GetBytes(purpose);
            for (int i = 0; i < ascii.Length; i++)
            {
                checksum += ascii[i];
            }
            ascii = null;

            // hoststring comes from the license ID's own prefix, so the first seven ID characters
            // seed every group below.
            ascii = Encoding.ASCII.GetBytes(info2);
            for (int i = 0; i < ascii.Length; i++)
            {
                checksum += ascii[i];
                hoststring += ascii[i];
            }
            ascii = null;
             
            ascii = Encoding.ASCII.GetBytes(issuer);
            for (int i = 0; i < ascii.Length; i++)
            {
                checksum += ascii[i];
            }

            string inputString = "";
            // Result is the seven-character prefix followed by eight groups of up to three
            // characters each. A group is shorter only when its combined value needs fewer base-64
            // digits.
            ChecksumString = info2;

            String tmpstr = to64(inputString, combine(hoststring, mainstring), 3);
            ChecksumString += tmpstr;
            tmpstr = to64(inputString, combine(hoststring, issuestring), 3);
            ChecksumString += tmpstr;
            tmpstr = to64(inputString, combine(hoststring, projstring), 3); 
            ChecksumString += tmpstr;
            tmpstr = to64(inputString, combine(hoststring, osstring), 3);
            ChecksumString += tmpstr;
            tmpstr = to64(inputString, combine(hoststring, oslicstring), 3);
            ChecksumString += tmpstr;
            tmpstr = to64(inputString, combine(hoststring, lic_a1string), 3);
            ChecksumString += tmpstr;
            tmpstr = to64(inputString, combine(hoststring, lic_a2string), 3);
            ChecksumString += tmpstr;
            tmpstr = to64(inputString, combine(hoststring, checksum), 3);
            ChecksumString += tmpstr;
           
            System.Console.WriteLine("GENERATED = " + ChecksumString); 
            System.Console.WriteLine("INPUT  = " + license_id); 
            // Exact, case-sensitive comparison; any difference in any field's bytes changes at
            // least the final group.
            if (ChecksumString != license_id)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The host value is either "*;" followed by anything, which matches any machine, or it
        /// starts with a dash-separated MAC address of 17 characters.
        /// </summary>
        public bool ValidateMacAddress()
        { 
            if (host_name.StartsWith("*;"))
            {
                return true;
            }

            string tma = host_name.Substring(0, 17);

            try
            {
                foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    // PhysicalAddress.ToString gives hex digits without separators, so dashes are
                    // inserted after every two characters before the comparison, which is
                    // case-sensitive.
                    String fullmac = nic.GetPhysicalAddress().ToString();
                    // Addresses shorter than six bytes, such as an empty loopback address, are
                    // skipped.
                    if (fullmac.Length >= 12)
                    {
                        String newmac = fullmac.Substring(0, 2) + "-" + fullmac.Substring(2, 2) + "-" + fullmac.Substring(4, 2) + "-" + fullmac.Substring(6, 2) + "-" + fullmac.Substring(8, 2) + "-" + fullmac.Substring(10, 2);
                        if (newmac == tma)
                        {
                              return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            // Reached when no interface matches or the interface query threw.
            return false;
        }

        /// <summary>
        /// Expects the day of month in characters 0-1, a month abbreviation in 3-5 and a four-digit
        /// year in 7-10.
        /// </summary>
        public bool ValidateExpiration()
        {
            // Check the date first
            // If have expiration if false, return true

            if (have_expiration == false)
            {
                return true;
            }

            int year;
            int month = 1;
            int day = 1;

            try
            {
                string tmonth = expiration_date.Substring(0, 2);
                string tdate = expiration_date.Substring(3, 3);
                string tyear = expiration_date.Substring(7, 4);
                year = Convert.ToInt32(tyear);
                // The first two characters are parsed as the day of the month.
                day = Convert.ToInt32(tmonth);
                // An unrecognised month gives 0, which makes the DateTime constructor throw, so
                // the catch returns false.
                month = ConvertMonth(tdate.ToLower());
                System.DateTime expdate = new System.DateTime(year, month, day);
                // The expiry moment is midnight at the start of the stated day in local time, so
                // the license fails from that day on.
                if (expdate > System.DateTime.Now)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }            

            return false;
        }

        /// <summary>
        /// Tests are substring matches taken in calendar order, and the caller lowercases the text
        /// first; "june" returns 6, and text with no abbreviation returns 0.
        /// </summary>
        public int ConvertMonth(string inMonth)
        {
            if (inMonth.Contains("jan")) return 1;
            if (inMonth.Contains("feb")) return 2;
            if (inMonth.Contains("mar")) return 3;
            if (inMonth.Contains("apr")) return 4;
            if (inMonth.Contains("may")) return 5;
            if (inMonth.Contains("jun")) return 6;
            if (inMonth.Contains("jul")) return 7;
            if (inMonth.Contains("aug")) return 8;
            if (inMonth.Contains("sep")) return 9;
            if (inMonth.Contains("oct")) return 10;
            if (inMonth.Contains("nov")) return 11;
            if (inMonth.Contains("dec")) return 12;

            return 0;
        }

        /// <summary>
        /// Example: val1=700, val2=10 gives 28*10=280. That is below 5376, so 280+5376=5656, and
        /// 5656&lt;&lt;5 = 180992, plus 5656&amp;15 = 8, gives 181000. Products of 5376 or more
        /// pass through unchanged.
        /// </summary>
        public long combine(int val1, int val2)
        {
            int res;
            res = ((val1 % 336) * (val2 % 336));
            if (res < 5376)
            {
                res = res + 5376;
                res = (res << 5) + (res & 15);
            }
            return res;
        }

        /// <summary>
        /// Appends base-64 digits to inputstr, least significant six bits first, stopping after
        /// count digits or when value reaches 0. 181000 with count 3 yields indices 8, 12, 44,
        /// which give "6Ag", and a value of 0 adds nothing.
        /// </summary>
        public string to64(string inputstr, long value, int count)
        {
            string digits = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            char[] todig;
            int index;
            todig = digits.ToCharArray(0, digits.Length);

            while ((--count) >= 0 && value > 0) //count must be zero or more and value must be greater than zero
            {
                index = (int)(value & 63); //so that value gets limited to 64 different possible combinations
                inputstr += todig[index];
                value >>= 6;
            }
            return inputstr;
        }




    }
}
