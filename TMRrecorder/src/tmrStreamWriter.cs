/*
 * Writes recorder output through a StreamWriter. When bEncode is set, each line is turned into its
 * ASCII bytes, each shifted up by ROT and written as space-separated decimal numbers. WriteAction
 * counts visits per host in two parallel lists that the caller owns and passes back on every call,
 * so that each recorded action gets an id made of its host and a running count. WriteDatAction
 * writes plain comma-separated entries, and WriteLicense copies a text file line by line through
 * the same encoding. EncodeWithROT and DecodeWithROT are a separate character-rotating pair that
 * keeps its output printable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace TMRrecorder
{
    public class tmrStreamWriter : StreamWriter
    {
        private const int ROT = 28;    // seemed reasonable as a small value that somewhat obfuscated the .tmr file after starting with space as an initial value

        /// <summary>
        /// Set to true by every constructor; setting it to false makes Encode return its text
        /// unchanged, so WriteTag, WriteOneLine, WriteAction and WriteLicense then write plain
        /// text.
        /// </summary>
        public bool bEncode;

        public tmrStreamWriter(Stream stream) : base(stream)
        {
            bEncode = true;
        }

        public tmrStreamWriter(Stream stream, Encoding encoding) : base(stream, encoding)
        {
            bEncode = true;
        }

        public tmrStreamWriter(String path, Boolean append) : base(path,append)
        {
            bEncode = true;
        }

        public void WriteTag(String strTag, String strLabel)
        {
            String strLine = strTag + " " + strLabel;
            String strEncodedLine = Encode(strLine);
            WriteLine(strEncodedLine);
            // The empty WriteLine emits a bare line break after the encoded tag, so a blank line
            // separates it from what follows.
            WriteLine("");
        }

        public void WriteOneLine(String str)
        {
            String strEncodedLine = Encode(str);
            WriteLine(strEncodedLine);
        }

		/// <summary>
		/// Applies the same shift as Encode but returns the raw bytes and ignores bEncode; Decode
		/// reverses it.
		/// </summary>
		public byte[] EncodeByte(string in_str)
		{
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] tmpBytes = encoding.GetBytes(in_str);
            
            for (int i = 0; i < tmpBytes.Length; i++)
            {
                tmpBytes[i] += ROT;
            }

            return tmpBytes;
		}
		
        public string Encode(string in_str)
        {
            if (bEncode)
            {
                // ASCIIEncoding turns non-ASCII characters into '?', so every byte is at most 127
                // and stays at most 155 after the shift. For example, "AB" gives 65 and 66, which
                // become "93 94".
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] tmpBytes = encoding.GetBytes(in_str);
                string strTmp = "";
                
                for (int i = 0; i < tmpBytes.Length; i++)
                {
                    tmpBytes[i] += ROT;
                    strTmp = strTmp + tmpBytes[i] + " ";
                }

                // The loop leaves a trailing space after the last number, and this trims it off;
                // empty input yields an empty string.
                strTmp = strTmp.TrimEnd(new char[] { ' ' });

                return strTmp;
            }
            else
            {
                return in_str;
            }
        }

        public string Decode(byte[] in_bytes)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();

            for (int i = 0; i < in_bytes.Length; i++)
            {
                // Shifts the caller's array in place, so the array passed in holds the decoded
                // bytes afterwards.
                in_bytes[i] -= ROT;
            }

            return encoding.GetString(in_bytes);
        }

        public string EncodeWithROT(string in_str)
        {
            byte space = Convert.ToByte(' ');
            byte tilde = Convert.ToByte('~');
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] tmpBytes = encoding.GetBytes(in_str);
            
            for (int i = 0; i < tmpBytes.Length; i++)
            {
                // tilde - ROT is 98. Bytes 99 ('c') through 126 are mirrored down to 59 through
                // 32, so 'c' becomes ';' and '~' becomes a space. Lower bytes move up by 28, so
                // 'a' (97) becomes '}' (125) and a space becomes '<' (60).
                if (tmpBytes[i] > tilde - ROT)
                {
                    tmpBytes[i] = (byte)(space + (tilde - tmpBytes[i]));
                }
                else
                {
                    tmpBytes[i] += ROT;
                }
            }

            return encoding.GetString(tmpBytes);
        }

        public string DecodeWithROT(string in_str)
        {
            byte space = Convert.ToByte(' ');
            byte tilde = Convert.ToByte('~');
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] tmpBytes = encoding.GetBytes(in_str);
            
            for (int i = 0; i < tmpBytes.Length; i++)
            {
                // This undoes EncodeWithROT: values below 60 came from the mirrored range, so 59
                // gives back 'c'. The round trip holds only for characters from space to tilde.
                if (tmpBytes[i] < space + ROT)
                {
                    tmpBytes[i] = (byte) (tilde - (tmpBytes[i] - space)); 
                }
                else
                {
                    tmpBytes[i] -= ROT;
                }
            }

            return encoding.GetString(tmpBytes);
        }

        public string WriteAction(String strTraceName, String strAction, List<String> tmSiteNamesList, List<int> tmSiteCountList)
        {
            String strTmRSiteID = null;

            // Empty actions and javascript GETs are skipped, and the method then returns null.
            if (strAction.Length > 0 && !strAction.Contains("GET javascript"))
            {
                // The action must look like "METHOD URL ..."; the second space-separated token is
                // parsed as an absolute URI, and Uri throws if it is not one.
                String[] tmpStringArray = strAction.Split(new char[] {' '});
                Uri tmpURI = new Uri(tmpStringArray[1]);
                String tmpHost = tmpURI.Host;
                int nSiteCount;
                int index;

                // Index i of the host list matches index i of the count list. A host's first
                // action gets count 0 and each later one adds 1, so the ids run "host-0", "host-1"
                // and so on.
                if (tmSiteNamesList.Contains(tmpHost))
                {
                    index = tmSiteNamesList.IndexOf(tmpHost);
                    nSiteCount = tmSiteCountList.ElementAt(index);
                    nSiteCount++;
                    tmSiteCountList.RemoveAt(index);
                    tmSiteCountList.Insert(index, nSiteCount);
                }
                else
                {
                    tmSiteNamesList.Add(tmpHost);
                    // The host was just appended, so its index is the last position, and its count
                    // of 0 goes to the same place in the count list.
                    int currTmSiteListSize = tmSiteNamesList.IndexOf(tmpHost);
                    tmSiteCountList.Insert(currTmSiteListSize, 0);
                    nSiteCount = 0;
                }

                strTmRSiteID = tmpHost + "-" + nSiteCount.ToString();
                if (strAction.Contains(","))
                {
                    // Escaping commas in the action leaves the comma inside "(trace,site)" as the
                    // only literal comma on the line.
                    strAction = strAction.Replace(",", "%2C");
                }
                String tmpStr = "ACTION (" + strTraceName + "," + strTmRSiteID + ") " + strAction;
                String encodedString = Encode(tmpStr);
                
                WriteLine(encodedString);
                // Each action is flushed right away, so it reaches the stream even if the writer
                // is never closed.
                Flush();
            }
            
            return strTmRSiteID;

        }

        /// <summary>
        /// Writes an unencoded comma-separated entry, regardless of bEncode. The URL part keeps
        /// only the text after "GET ", or for POST the text up to the first space or '?', or for
        /// another method the text after the method.
        /// </summary>
        public void WriteDatAction(String strTraceName, string strAction, String strTag, String strThreshold, String strDuration, String strWait)
        {
            if (strAction.Length > 0 && !strAction.Contains("GET javascript"))
            {
                string tmpStr = null;
                string strSiteBaseName = strTag;

                if (strAction.StartsWith("GET "))
                {
                    tmpStr = strAction.Substring(4, strAction.Length - 4);
                }
                else if (strAction.StartsWith("POST "))
                {
                    string tmpStr2 = strAction.Substring(5, strAction.Length - 5);
                    int index = tmpStr2.IndexOf(' ');
                    if (index <= 0)
                    {
                        index = tmpStr2.IndexOf('?');
                        if (index > 0)
                        {
                            tmpStr = tmpStr2.Substring(0, index);
                        }
                        else
                        {
                            tmpStr = tmpStr2;
                        }
                    }
                    else
                    {
                        tmpStr = tmpStr2.Substring(0, index);
                    }
                }
                else
                {
                    tmpStr = strAction.Substring(strAction.IndexOf(' ') + 1);
                }

                // Escaping the commas keeps the URL in one field, so the line always has eight
                // comma-separated fields: ACTION, the tag twice, the URL, threshold, duration,
                // wait and 0.
                if (tmpStr.Contains(","))
                {
                    tmpStr = tmpStr.Replace(",", "%2C");
                }

                WriteLine("ACTION,"+strSiteBaseName+","+strSiteBaseName+","+tmpStr+","+strThreshold+","+strDuration+","+strWait+",0");
                Flush();
            }
            
        }

        public int WriteLicense(String tmLicenseFile)
        {
            // Any exception, such as a missing file, is caught without a message, and the method
            // returns 1 either way. If reading fails partway, the lines already written stay in
            // the output and the closing blank line is not written.
            try
            {
                using (StreamReader tmpStreamFileReader = new StreamReader(tmLicenseFile))
                {
                    string readStr = tmpStreamFileReader.ReadLine();
                    string tmpStr;

                    while (readStr != null)
                    {
                        tmpStr = Encode(readStr);
                        WriteLine(tmpStr);
                        readStr = tmpStreamFileReader.ReadLine();
                    }
                }

                WriteLine("");
            }
            catch (Exception)
            {

            }

            return 1;
        }
    }
}
