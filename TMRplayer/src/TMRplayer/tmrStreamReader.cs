/*
 * Reads a text file in which each line holds space-separated decimal byte values, each raised by
 * ROT, and sorts the decoded lines into license entries, action entries and three single settings.
 * The path constructor creates the lists, calls tmrRead to decode every line, then sets
 * valid_license. Encode and Decode are inverse shifts over ASCII bytes, and DecodeByte applies the
 * reverse shift to raw bytes. The Stream constructor only sets bEncode, so the lists must be
 * created before tmrRead is called on such a reader.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace TMRplayer
{
    public class tmrStreamReader : StreamReader
    {
        /// <summary>
        /// Added to each byte on encode and subtracted on decode; byte arithmetic wraps, so a
        /// decoded byte below 28 comes out as 228 or higher.
        /// </summary>
        private const int ROT = 28;
        
        public bool valid_license;

        public List<string> tmlicenseList;
        public List<string> tmActionsList;
        public string strSubMetric;
        public string strMethod;
        public string strFileFormat;
        public bool bEncode;
 
        public tmrStreamReader(Stream stream)
          : base(stream)
        {
            this.bEncode = true;
        }

        public tmrStreamReader(string path):
            base(path)
        {
            this.bEncode = true;
            this.valid_license = false;
            tmlicenseList = new List<string>();
            tmActionsList = new List<string>();
            tmrRead();
            // Set true whenever tmrRead returns without throwing, whatever lines it found.
            valid_license = true;
        }


       

        public void tmrRead()
        {
            string strInput = ReadLine();
            string strDecode = Decode(strInput);
            
            // The loop ends through the return at end of input; each pass files the current line
            // under its first matching prefix, and lines matching none are dropped.
            while (strDecode != null)
            {
                if (strDecode.StartsWith("Product-"))
                {
                    tmlicenseList.Add(strDecode);
                      
                }
                else if (strDecode.StartsWith("Issued To-"))
                {  
                    
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("Product Version-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("Host Name-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("Os-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("License Version-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("License Class-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("Issue Date-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("Expiration Date-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("Purpose-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("Issuer-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("License ID-"))
                {
                    tmlicenseList.Add(strDecode);
                }
                else if (strDecode.StartsWith("SUBMETRIC"))
                {
                    // Repeated SUBMETRIC, METHOD or FILEFORMAT lines overwrite each other, so the
                    // last one read wins.
                    strSubMetric = strDecode;
                }
                else if (strDecode.StartsWith("METHOD"))
                {
                    strMethod = strDecode;
                }
                else if (strDecode.StartsWith("FILEFORMAT"))
                {
                    strFileFormat = strDecode;
                }
                else if (strDecode.StartsWith("ACTION"))
                {
                    
                    tmActionsList.Add(strDecode);
                }
                else if (strDecode.StartsWith("BEGIN_TRANSACTION"))
                {

                    tmActionsList.Add(strDecode);
                }
                else if (strDecode.StartsWith("END_TRANSACTION"))
                {

                    tmActionsList.Add(strDecode);
                }


                strInput = ReadLine();
                
                if (strInput == null)
                    return;

                // Empty lines skip Decode, which would fail on them, and become "", which matches
                // no prefix.
                if (strInput == "")
                    strDecode = "";
                else 
                    strDecode = Decode(strInput);




            }

        }

        /// <summary>
        /// Example: "Hi" gives bytes 72 105, shifted to 100 133 and returned as "100 133".
        /// ASCIIEncoding turns characters above 127 into '?', so shifted values stay at most 155
        /// and never wrap.
        /// </summary>
        public string Encode(string in_str)
        {
            System.Text.ASCIIEncoding ae = new System.Text.ASCIIEncoding();


            byte[] in_bytes = ae.GetBytes(in_str);
            string out_str = "";

            for (int i = 0; i < in_bytes.Length; i++)
            {

                in_bytes[i] += ROT;
                out_str += in_bytes[i] + " ";


            }

            out_str = out_str.TrimEnd(' ');

            return out_str;
        }

        /// <summary>
        /// Shifts the caller's array in place, so it holds the decoded bytes afterwards; results
        /// above 127 come out as '?'.
        /// </summary>
        public string DecodeByte(byte[] in_bytes)
        {
            System.Text.ASCIIEncoding ae = new System.Text.ASCIIEncoding();

            for (int i = 0; i < in_bytes.Length; i++)
            {

                in_bytes[i] -= ROT;
            }

            return ae.GetString(in_bytes);
        }


        public string Decode(string encoded_line)
        {

            System.Text.ASCIIEncoding ae = new System.Text.ASCIIEncoding();

            // Each token must be a decimal from 0 to 255; an empty token from doubled spaces
            // throws FormatException and a value over 255 throws OverflowException.
            string[] en_chars = encoded_line.Split(' ');

            Byte[] in_bytes = new Byte[en_chars.Length];

            for (int i = 0; i < en_chars.Length; i++)
            {
                in_bytes[i] = Convert.ToByte(en_chars[i]);
                in_bytes[i] -= ROT;



            }


            return ae.GetString(in_bytes);

        }
    }
}
