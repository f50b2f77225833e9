/*
 * Reads one comma-separated header line from a .tmr file and keeps its fields as strings, with a
 * flag telling whether the line had enough fields.
 */
using System;
using System.IO;

namespace TMRrecorder
{
    class tmrStreamReader : StreamReader
    {
        public String tmr_filename;
        public String verbose;
        public String threshold;
        public String duration;
        public String wait;
        public String label;
        public String transaction_dat_filename;

        public bool valid;

        public tmrStreamReader(Stream stream)
            : base(stream)
        {

        }

        public tmrStreamReader(String path)
            : base(path)
        {
            // Only the path constructor parses the header at once; a reader built from a Stream
            // leaves the fields unset until tmrRead is called.
            tmrRead();
            
 
        }

        public void tmrRead()
        {
            this.valid = false;

            String tmpStr = this.ReadLine();
            if (tmpStr == null)
                return;

            String[] split_tmp = tmpStr.Split(',');
            if (split_tmp == null)
                return;

             // Six fields are required; with fewer, valid stays false and the fields keep their
             // earlier values.
             if (split_tmp.Length < 6)
                 return;

            this.tmr_filename = split_tmp[0];
            this.label = split_tmp[1];
            this.transaction_dat_filename = split_tmp[2];
            this.threshold = split_tmp[3];
            this.duration = split_tmp[4];
            this.wait = split_tmp[5];

            // Only a line of exactly seven fields sets verbose; with eight or more the extra
            // fields, including the seventh, are ignored.
            if (split_tmp.Length == 7)
            {
                this.verbose = split_tmp[6];
            }

            this.valid = true;
        }
    }
}
