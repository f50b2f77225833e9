/*
 * Reads a license held as "Key-value" lines, rebuilds an ID from the field values and compares it
 * with the stored License ID, then checks the host MAC address and the expiration date.
 * tmrValidateLicense runs parseLicense, then the checksum, MAC and expiry checks in that order,
 * stopping at the first failure and recording a message for GetErrorString.
 * tmrValidateLicenseInScript runs only parsing and the checksum. The checksum sums ASCII bytes of
 * each field into several accumulators, folds each one through combine and encodes it with to64.
 * Results are logged through an optional tmrLogWriter.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace TMRplayer
{
    class tmrLicense
    {
        List<string> licenseList;
        string product_name;
        string product_name_input;
        string product_version;
        string issued_to;
        string host_name;
        string os;
        string license_version;
        string license_class;
        string issue_date;
        string expiration_date;
        string purpose;
        string issuer;
        string license_id;
        string info2;
        bool have_expiration;
        string error_str;
        string ChecksumString;
        tmrLogWriter logWriter;

        /// <summary>
        /// licenseList is null after this constructor, so parseLicense needs an instance made with
        /// the list-taking constructor.
        /// </summary>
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
            this.logWriter = null;
            this.error_str = null;
          }

        /// <summary>
        /// The list reference is stored, not copied. Its lines are in the key-prefixed form that
        /// tmrLicenseStreamReader.tmrRead collects.
        /// </summary>
        public tmrLicense(List<string> licenseFileList, tmrLogWriter in_logWriter)
        {
            this.licenseList = licenseFileList;
            this.logWriter = in_logWriter;
        }
 
        public bool tmrValidateLicenseInScript()
        {
            // Only the checksum decides the result here. No MAC or expiry check runs, and
            // error_str is not set.
            bool status = parseLicense();
            status = ValidateChecksum();
            if (status == false)
            {
                return false;
            }
            return true;
        }

        public bool tmrValidateLicense()
        {
            // The first failing check sets error_str and returns false. error_str stays null when
            // all three checks pass.
            bool status = 
                        parseLicense();
            status = ValidateChecksum();
            if (status == false)
            {
                this.error_str = "Invalid Checksum";
                return false;
            }
            status = ValidateMacAddress();
            if (status == false)
            {
                this.error_str = "Invalid MAC address";
                return false;
            }
            status = ValidateExpiration();
            if (status == false)
            {
                this.error_str = "License has expired";
                return false;
            }

            return status;
        }

        public string GetErrorString()
        {
            return this.error_str;
        }


        #region License parser
        /// <summary>
        /// This function is used to parse license from file.
        /// Read the list of license parameters and store them in local data members
        /// </summary>
        /// <returns></returns>
        public bool parseLicense()
        {
            // An empty list returns false before any field is set. Otherwise the method returns
            // true even when some keys are absent and their fields stay null.
            int count = this.licenseList.Count;
            if (count == 0)
            {
                return false;
            }
     
            for (int i = 0; i < count; i++)
            {
                string line = this.licenseList[i].ToString();
               
                // Each line is matched by its key prefix, and the text after the prefix is stored.
                // A later line with the same key overwrites the earlier value.
                if (line.StartsWith("Product-"))
                {
                    Console.WriteLine(line);
                    this.product_name_input = line;
                    this.product_name = line.Substring("Product-".Length);
                }
                else if (line.StartsWith("Issued To-"))
                {                
                    Console.WriteLine(line);
                    this.issued_to = line.Substring("Issued To-".Length);
                }
                if (line.StartsWith("Product Version-"))
                {
                    Console.WriteLine(line);
                    this.product_version = line.Substring("Product Version-".Length);
                }
                else if (line.StartsWith("Host Name-"))
                {
                    Console.WriteLine(line);
                    int index = line.IndexOf(';');
                    int len = "Host Name-".Length;
                    string marker = line.Substring("Host Name-".Length);
                    this.host_name = marker;
                    // A value of exactly "*" is replaced by the literal "HostName", so the
                    // checksum hashes that word.
                    if (host_name == "*")
                    {
                        host_name = "HostName";
                    }
                }
                else if (line.StartsWith("Os-"))
                {
                    Console.WriteLine(line);
                    this.os = line.Substring("Os-".Length);
                    // As with the host name, a value of exactly "*" becomes the literal "Os"
                    // before hashing.
                    if (os == "*")
                    {
                        os = "Os";
                    }
                }
                else if (line.StartsWith("License Version-"))
                {
                    Console.WriteLine(line);
                    this.license_version = line.Substring("License Version-".Length);
                }
                else if (line.StartsWith("License Class-"))
                {
                    Console.WriteLine(line);
                    this.license_class = line.Substring("License Class-".Length);
                }
                else if (line.StartsWith("Issue Date-"))
                {
                    Console.WriteLine(line);
                    this.issue_date = line.Substring("Issue Date-".Length);
                }
                else if (line.StartsWith("Expiration Date-"))
                {
                    Console.WriteLine(line);
                    // have_expiration is set only here. Without an Expiration Date line,
                    // ValidateExpiration treats the license as non-expiring.
                    this.have_expiration = true;
                    this.expiration_date = line.Substring("Expiration Date-".Length);
                }
                else if (line.StartsWith("Purpose-"))
                {
                    Console.WriteLine(line);
                    this.purpose = line.Substring("Purpose-".Length);
                }
                else if (line.StartsWith("Issuer-"))
                {
                    Console.WriteLine(line);
                    this.issuer = line.Substring("Issuer-".Length);
                }
                else if (line.StartsWith("License ID-"))
                {
                    Console.WriteLine(line);
                    this.license_id = line.Substring("License ID-".Length);
                    // info2 holds the first seven characters of the License ID. ValidateChecksum
                    // uses it both as the prefix of the generated ID and as the source of id_to.
                    // An ID shorter than seven characters makes Substring throw.
                    info2 = license_id.Substring(0,7);
                }
            }

            return true;
        }

        public bool ValidateChecksum()
        {

            // Each field feeds carryOver plus one of several accumulators. Some fields weight byte
            // i by (i+1) % 21, while others add raw bytes. For example, product name "AB" adds
            // 65*1 + 66*2 = 197 to both sum and carryOver.
            int sum = 0;
            int count = 501;
            int tempest = 0;

            int zetten = 0;
            int __CNT = 0;
            int id_to = 0;
            int issueDate = 0;

            int lic_Ver = 0;
            int p_ver = 0;
            int host = 0;
            byte[] bytes = new byte[50]; 
            int carryOver = 0;

            bytes = Encoding.ASCII.GetBytes(this.product_name);
            for (int i = 0; i < bytes.Length; i++)
            {
                // The weight cycles 1 to 20 and then 0, so every 21st byte (i = 20, 41, ...)
                // contributes nothing.
                count = ((i + 1) % 21);
                carryOver += bytes[i] * count;
                sum += bytes[i] * count;
            }
            bytes = null;

            // issued_to goes into tempest, while product_version is added to sum along with the
            // product name.
            bytes = Encoding.ASCII.GetBytes(this.issued_to);
            for (int i = 0; i < bytes.Length; i++)
            {
                carryOver += bytes[i];
                tempest += bytes[i];
            }
            bytes = null;

            bytes = Encoding.ASCII.GetBytes(this.product_version);
            for (int i = 0; i < bytes.Length; i++)
            {
                carryOver += bytes[i];
                sum += bytes[i];
            }
            bytes = null;

            bytes = Encoding.ASCII.GetBytes(this.host_name);
            for (int i = 0; i < bytes.Length; i++)
            {
                count = ((i + 1) % 21);
                carryOver += bytes[i] * count;
                host += bytes[i] * count;
            }
            bytes = null;

            bytes = Encoding.ASCII.GetBytes(this.os);
            for (int i = 0; i < bytes.Length; i++)
            {
                count = ((i + 1) % 21);
                carryOver += bytes[i] * count;
                zetten += bytes[i] * count;
            }
            bytes = null;

            // License version and license class share the lic_Ver accumulator.
            bytes = Encoding.ASCII.GetBytes(this.license_version);
            for (int i = 0; i < bytes.Length; i++)
            {
                carryOver += bytes[i];
                lic_Ver += bytes[i];
            }
            bytes = null;

            bytes = Encoding.ASCII.GetBytes(this.license_class);
            for (int i = 0; i < bytes.Length; i++)
            {
                carryOver += bytes[i];
                lic_Ver += bytes[i];
            }
            bytes = null;

            bytes = Encoding.ASCII.GetBytes(this.issue_date);
            for (int i = 0; i < bytes.Length; i++)
            {
                carryOver += bytes[i];
                issueDate += bytes[i];
                count += bytes[i];
            }
            bytes = null;

            // The expiration date is optional. Without it __CNT stays 0, and combine(id_to, 0)
            // yields 172032, which to64 encodes as "..e".
            if (this.expiration_date != null)
            {
                bytes = Encoding.ASCII.GetBytes(this.expiration_date);
                for (int i = 0; i < bytes.Length; i++)
                {
                    count = ((i + 1) % 21);
                    carryOver += bytes[i] * count;
                    __CNT += bytes[i] * count;
                    count += bytes[i];
                }
            }
            bytes = null;
            
            // Purpose and issuer go into carryOver only.
            bytes = Encoding.ASCII.GetBytes(this.purpose);
            for (int i = 0; i < bytes.Length; i++)
            {
                carryOver += bytes[i];
            }
            bytes = null;

            
            // Starting of the license id begins with the 1st 7 chars as given in the license file             
            bytes = Encoding.ASCII.GetBytes(this.info2);
            // id_to is the byte sum of those seven characters, and it is paired with every
            // accumulator in combine.
            for (int i = 0; i < bytes.Length; i++)
            {
                carryOver += bytes[i];
                id_to += bytes[i];
            }
            bytes = null;

            bytes = Encoding.ASCII.GetBytes(this.issuer);
            for (int i = 0; i < bytes.Length; i++)
            {
                carryOver += bytes[i];
            }
            string source = "";
            string part;

            // The generated ID is the seven-character prefix followed by eight three-character
            // parts, in the fixed order sum, tempest, host, zetten, lic_Ver, issueDate, __CNT,
            // carryOver. That makes it 31 characters long, and reordering the parts changes the
            // result.
            ChecksumString = this.info2;

            part = to64(source, combine(id_to, sum), 3);
            ChecksumString = ChecksumString + part;        
            part = to64(source, combine(id_to, tempest), 3);
            ChecksumString = ChecksumString + part; 
            part = to64(source, combine(id_to, host), 3);
            ChecksumString = ChecksumString + part; 
            part = to64(source, combine(id_to, zetten), 3);
            ChecksumString = ChecksumString + part; 
            part = to64(source, combine(id_to, lic_Ver), 3);
            ChecksumString = ChecksumString + part;  
            part = to64(source, combine(id_to, issueDate), 3);
            ChecksumString = ChecksumString + part; 
            part = to64(source, combine(id_to, __CNT), 3);
            ChecksumString = ChecksumString + part; 
            part = to64(source, combine(id_to, carryOver), 3);
            ChecksumString = ChecksumString + part; 

            Console.WriteLine("GENERATED = " + ChecksumString);
            Console.WriteLine("INPUT  = " + license_id);

            // This is an exact, case-sensitive comparison against the whole License ID text.
            if (ChecksumString == license_id)
            {
                if (this.logWriter != null)
                {
                    this.logWriter.WriteLog("TMR-SERVER License Checksum matches");
                }
                return true;
            }
            else
            {
                if (this.logWriter != null)
                {
                    this.logWriter.WriteLog("TMR-SERVER License Checksum does not match, Invalid license");
                }
                return false;
            }
        }

        public bool ValidateMacAddress()
        {
            // A host name starting with "*;" skips the MAC check. Otherwise its first 17
            // characters must be a dash-separated address such as "AA-BB-CC-DD-EE-FF", and a
            // shorter value throws here, outside the try block.
            if (this.host_name.StartsWith("*;"))
            {
                return true;
            }
            string mac_addr = this.host_name.Substring(0, 17);
            try
            {
                NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in nis)
                {
                    // PhysicalAddress.ToString gives uppercase hex without separators, such as
                    // "001A2B3C4D5E". This is reformatted as "00-1A-2B-3C-4D-5E" for an exact,
                    // case-sensitive match, and shorter addresses are skipped.
                    string strPhyAdd = ni.GetPhysicalAddress().ToString();
                    if (strPhyAdd.Length >= 12)
                    {
                        string str_new_add = strPhyAdd.Substring(0, 2) + "-" +
                                             strPhyAdd.Substring(2, 2) + "-" +
                                             strPhyAdd.Substring(4, 2) + "-" +
                                             strPhyAdd.Substring(6, 2) + "-" +
                                             strPhyAdd.Substring(8, 2) + "-" +
                                             strPhyAdd.Substring(10, 2);
                        if (this.logWriter != null)
                        {
                            this.logWriter.WriteLog("TMR-SERVER license MACaddress comparison, Found: " + str_new_add + "  Want " + mac_addr);
                        }
                        if (str_new_add == mac_addr)
                        {
                            return true;
                        }
                    }
                    
                }
                // This is reached only when no interface matched. Any exception while enumerating
                // interfaces also returns false.
                if (this.logWriter != null)
                {
                    this.logWriter.WriteLog("TMR-SERVER License MACaddress does not match, Invalid license.");
                }
           }
                catch
                {
                     return false;
                }
            return false;
        }

        public bool ValidateExpiration()
        {
            if (this.have_expiration == false)
            {
                return true;
            }

            int year = 2013;
            int month = 1;
            int day = 1;

            try
            {
                // A fixed layout is expected: a two-digit day at position 0, a three-letter month
                // name at position 3 and a four-digit year at position 7, with any separator
                // characters between them.
                string get_marker = this.expiration_date.Substring(0, 2);
                string get_next = (this.expiration_date.Substring(3, 3)).ToLower();
                string get_next1 = this.expiration_date.Substring(7, 4);

                year = Convert.ToInt32(get_next1);
                day = Convert.ToInt32(get_marker);
                // An unknown month gives 0, which makes the DateTime constructor throw. The catch
                // below turns that into false.
                month = this.ConvertMonth(get_next);

                DateTime tmr_date = new DateTime(year, month, day);
                // The expiry must be strictly later than the current local time. An expiry date of
                // today counts as past, because its midnight has already gone by.
                if (tmr_date > DateTime.Now)
                {
                    return true;
                }
                if (this.logWriter != null)
                {
                    this.logWriter.WriteLog("TMR-SERVER License has expired, " + this.expiration_date);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region TMRDate/Time

        public int ConvertMonth(string inMonth)
        {
            // Months are matched by substring in fixed order, and the first hit (1 to 12) is
            // returned, or 0 when none matches. Lowercase input is expected, as ValidateExpiration
            // supplies.
            if(inMonth.Contains ("jan")) {return 1;}
            if(inMonth.Contains ("feb")) {return 2;}
            if(inMonth.Contains ("mar")) {return 3;}
            if(inMonth.Contains ("apr")) {return 4;}
            if(inMonth.Contains ("may")) {return 5;}
            if(inMonth.Contains ("jun")) {return 6;}
            if(inMonth.Contains ("jul")) {return 7;}
            if(inMonth.Contains ("aug")) {return 8;}
            if(inMonth.Contains ("sep")) {return 9;}
            if(inMonth.Contains ("oct")) {return 10;}
            if(inMonth.Contains ("nov")) {return 11;}
            if(inMonth.Contains ("dec")) {return 12;}
            return 0;
        }

        #endregion

        #region Checksum related
        /// <summary>
        /// Checksum utility - combine
        /// </summary>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        /// <returns></returns>
        public long combine(int val1, int val2)
        {
            // Both inputs are reduced modulo 336 and multiplied, so the product is between 0 and
            // 112225. A product below 5376 gets 5376 added, is shifted left 5 bits and ORed with
            // its own low 4 bits; for example, 0 becomes 5376 and then 172032. Every result is at
            // least 5376, which gives to64 three non-zero steps.
            int temp1 = ((val1) % 336) * ((val2) % 336);
            if (temp1 < 5376)
            {
                temp1 += 5376;
                temp1 = temp1 << 5 | temp1 & 0xF;
            }
            return temp1;
        }
        
        /// <summary>
        /// Checksum utility - to64
        /// </summary>
        /// <param name="inputstr"></param>
        /// <param name="value"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public string to64(string inputstr, long value, int count)
        {
            string itoa64 = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            char[] chararr = itoa64.ToCharArray(0, itoa64.Length);
            // Up to count characters are appended, taking the least significant 6 bits first as
            // table indexes, and encoding stops early once value reaches 0. For example, 172032
            // gives indexes 0, 0 and 42, which is "..e". inputstr is a prefix, and
            // ValidateChecksum passes an empty one.
            while (--count >= 0 && value > 0)
            {
                char bv = chararr[value & 0x3f];
                inputstr = inputstr + bv.ToString();
                value >>= 6;
            }
            return inputstr;
        }
        #endregion
    }
}
