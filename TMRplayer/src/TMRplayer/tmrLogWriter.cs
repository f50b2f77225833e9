/*
 * Writes log entries to a file, each prefixed by the local time and a comma and flushed right
 * away.
 */
using System;
using System.IO;

namespace TMRplayer
{
    public class tmrLogWriter : StreamWriter
    {
        public tmrLogWriter(string path, bool b)
            : base(path)
        {
        }

        public void WriteLog(String logstr)
        {
            String temp = DateTime.Now.ToString("yyyy-MMM-dd HH:mm:ss");
            this.WriteLine(temp + "," + logstr);
            // Flushing after each entry means it reaches the file without waiting for the writer
            // to be disposed.
            this.Flush();
        }
    }
}
