/*
 * Tests TMRrecorder: recording a transaction through Form1, reading the settings line, writing
 * .dat action rows and checking a licence. Both projects define tmrStreamReader, so the aliases
 * tell the player's script reader apart from the recorder's settings reader. The constructor
 * writes one licence file into a per-test temp folder. The recording test and the licence test
 * both use it.
 */
using System;
using System.IO;
using System.Text;
using TMRrecorder;
using Xunit;
using PlayerReader = TMRplayer.tmrStreamReader;
using SettingsReader = TMRrecorder.tmrStreamReader;

namespace TMR.Tests
{
    public class RecorderTests : IDisposable
    {
        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string license;

        public RecorderTests()
        {
            Directory.CreateDirectory(temp);
            // A licence of the right form whose ID does not match its fields.
            license = Path.Combine(temp, "TMR-SERVER.txt");
            // These are twelve fields. The recorded script carries all twelve, as checked in the
            // recording test.
            File.WriteAllLines(license, new[] { "Product-TMR-SERVER", "Issued To-TMR tests", "Product Version-1.0", "Host Name-*;tester",
                "Os-*", "License Version-1", "License Class-Server", "Issue Date-01 Jan 2026", "Expiration Date-01 Jan 2099",
                "Purpose-Test", "Issuer-Tester", "License ID-ABCDEFG000000000000000000000000" });
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        [Fact]
        public void RecordsTheTransactionIntoTheScriptAndTheDatFile()
        {
            string tmr = Path.Combine(temp, "login.tmr");
            string dat = Path.Combine(temp, "login.dat");
            // The values "5", "30" and "10" reappear as columns of every .dat row.
            Form1 form = new Form1(tmr, "Login", dat, "5", "30", "10", license);

            form.Show();
            // An empty post data argument records a GET. The third call's non-empty post data
            // records a POST.
            form.Record("http://host/a", "");
            form.Record("http://host/b", "");
            // Submetric numbering counts per host, so a new host starts again at other-0.
            form.Record("http://other/login", "user=tmr");
            // The expected output has only three ACTION lines, so this empty call is not recorded
            // as an action.
            form.Record("", "");
            form.Close();

            // The player's reader decodes the script and keeps licence lines apart from
            // transaction lines.
            using (PlayerReader reader = new PlayerReader(tmr))
            {
                Assert.Equal(12, reader.tmlicenseList.Count);
                Assert.Equal(new[] {
                    "BEGIN_TRANSACTION (Login,Login)",
                    "ACTION (Login,host-0) GET http://host/a",
                    "ACTION (Login,host-1) GET http://host/b",
                    "ACTION (Login,other-0) POST http://other/login user=tmr",
                    "END_TRANSACTION (Login,Login)" }, reader.tmActionsList);
            }
            Assert.Equal(new[] {
                "ACTION,host-0,host-0,http://host/a,5,30,10,0",
                "ACTION,host-1,host-1,http://host/b,5,30,10,0",
                "ACTION,other-0,other-0,http://other/login,5,30,10,0" }, File.ReadAllLines(dat));
        }

        private static SettingsReader ReadSettings(string line)
        {
            // The single line is wrapped as a stream so that tmrRead parses it as a settings file.
            SettingsReader reader = new SettingsReader(new MemoryStream(Encoding.ASCII.GetBytes(line)));
            reader.tmrRead();
            return reader;
        }

        [Fact]
        public void TheSettingsLineNeedsSixFieldsAndReadsVerboseOnlyFromExactlySeven()
        {
            // Five fields are too few, so valid is false.
            Assert.False(ReadSettings("a.tmr,Login,a.dat,5,30").valid);

            SettingsReader seven = ReadSettings("a.tmr,Login,a.dat,5,30,10,verbose");
            Assert.True(seven.valid);
            Assert.Equal(new[] { "a.tmr", "Login", "a.dat", "5", "30", "10", "verbose" },
                new[] { seven.tmr_filename, seven.label, seven.transaction_dat_filename, seven.threshold, seven.duration, seven.wait, seven.verbose });

            // Eight fields still count as valid, but verbose is left null because it is read only
            // when there are exactly seven.
            SettingsReader eight = ReadSettings("a.tmr,Login,a.dat,5,30,10,verbose,extra");
            Assert.True(eight.valid);
            Assert.Null(eight.verbose);
        }

        [Fact]
        public void DatActionsKeepTheUrlOfAGetOrAnotherMethodAndThePartBeforeTheQueryOfAPost()
        {
            MemoryStream stream = new MemoryStream();
            tmrStreamWriter writer = new tmrStreamWriter(stream);

            // The comma inside the URL is written as %2C, so the comma-separated row keeps its
            // columns aligned.
            writer.WriteDatAction("Login", "GET http://host/a?x=1,2", "host-0", "5", "30", "10");
            // For a POST, only the part of the URL before '?' is kept.
            writer.WriteDatAction("Login", "POST http://host/login?user=tmr", "host-1", "5", "30", "10");
            // A javascript: URL produces no row at all.
            writer.WriteDatAction("Login", "GET javascript:void(0)", "host-2", "5", "30", "10");
            // Any method other than POST keeps its full URL, as a GET does.
            writer.WriteDatAction("Login", "PUT http://host/item", "host-3", "5", "30", "10");

            Assert.Equal("ACTION,host-0,host-0,http://host/a?x=1%2C2,5,30,10,0" + Environment.NewLine
                + "ACTION,host-1,host-1,http://host/login,5,30,10,0" + Environment.NewLine
                + "ACTION,host-3,host-3,http://host/item,5,30,10,0" + Environment.NewLine, Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Fact]
        public void TheLicenceCheckRefusesALicenceWhoseIdDoesNotMatch()
        {
            // The check prints the checksum that it generates: keep it out of the test's output.
            TextWriter console = Console.Out;
            Console.SetOut(TextWriter.Null);
            try
            {
                using (tmrLicenseStreamReader reader = new tmrLicenseStreamReader(license))
                {
                    Assert.False(reader.valid_license);
                    // The exact error text is asserted, not only the failure.
                    Assert.Equal("Invalid Checksum", reader.error_str);
                }
            }
            finally
            {
                // Console.Out is restored in finally, so a failing assert cannot leave the console
                // silenced for later tests.
                Console.SetOut(console);
            }
        }
    }
}
