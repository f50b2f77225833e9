/*
 * Tests TMRplayer playback end to end. Each test writes an encoded script into its own temp
 * folder, builds Form1 with output paths under that folder, and checks the CSV timings file and
 * log that playback leaves behind. A loopback HttpListener on a worker thread plays the server and
 * records each request's method, path and body. Further tests cover a request that gets no answer,
 * the licence gate, and tmrActions.parse on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using TMRplayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TMR.Tests
{
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own random folder.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public PlayerTests()
        {
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            // The recursive delete also removes the script, CSV and log files that the form wrote.
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// Non-empty lines are encoded with the player's own Encode, so the file is in the form the
        /// player reads. Blank lines stay empty and act as separators. The reader is given an empty
        /// MemoryStream only so that Encode can be called.
        /// </summary>
        private string WriteScript(params string[] lines)
        {
            tmrStreamReader encoder = new tmrStreamReader(new MemoryStream());
            string script = Path.Combine(temp, "login.tmr");
            File.WriteAllLines(script, Array.ConvertAll(lines, line => line.Length == 0 ? "" : encoder.Encode(line)));
            return script;
        }

        private Form1 NewForm(string script)
        {
            // The comma-separated start time passed here is what every CSV row's timestamp is
            // asserted against.
            return new Form1(script, "Login", Path.Combine(temp, "Login.csv"), "14,12,2026,09,30,00", "5", Path.Combine(temp, "log.txt"), true);
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port. Stopping the listener frees it, so
        /// a test can bind HttpListener to it or leave it closed so a connection fails.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void PlaysTheScriptAgainstTheServerAndWritesItsTimings()
        {
            int port = FreePort();
            string site = "http://127.0.0.1:" + port;
            List<string> seen = new List<string>();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(site + "/");
            listener.Start();
            Thread server = new Thread(() =>
            {
                // The loop serves exactly two requests, one for each ACTION line. It answers 200
                // and then 404, so both codes must reach the CSV.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    using (StreamReader body = new StreamReader(context.Request.InputStream))
                    {
                        // A GET has an empty body, so its entry ends in a trailing space, as the
                        // assertion below expects.
                        seen.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body.ReadToEnd());
                    }
                    context.Response.StatusCode = i == 0 ? 200 : 404;
                    context.Response.Close();
                }
            });
            server.Start();
            string script = WriteScript("BEGIN_TRANSACTION (Login,Login)", "",
                "ACTION (Login,127.0.0.1-0) GET " + site + "/TMR/default.asp",
                "ACTION (Login,127.0.0.1-1) POST " + site + "/TMR/login.asp user=tmr&password=secret",
                "END_TRANSACTION (Login,Login)", "");

            using (Form1 form = NewForm(script))
            {
                // Playback is called directly, without Show, and the CSV is read once it returns.
                form.Playback();
            }
            // Joining the server thread, with a 5 second limit, makes sure both entries are in
            // seen before they are checked.
            server.Join(5000);
            listener.Close();

            Assert.Equal(new[] { "GET /TMR/default.asp ", "POST /TMR/login.asp user=tmr&password=secret" }, seen);
            string[] output = File.ReadAllLines(Path.Combine(temp, "Login.csv"));
            // There is one row per action carrying a timing and a status, then a transaction row
            // with a timing but no status.
            Assert.Equal(3, output.Length);
            Assert.Matches(@"^Login,127\.0\.0\.1-0,14/12/2026 09:30:00,\d+,200$", output[0]);
            Assert.Matches(@"^Login,127\.0\.0\.1-1,14/12/2026 09:30:00,\d+,404$", output[1]);
            Assert.Matches(@"^Login,Login,14/12/2026 09:30:00,\d+$", output[2]);
        }

        [Fact]
        public void AnActionThatGetsNoAnswerIsWrittenWithStatusZero()
        {
            // Nothing listens on the freed port, so the GET cannot connect.
            string script = WriteScript("BEGIN_TRANSACTION (Login,Login)", "",
                "ACTION (Login,127.0.0.1-0) GET http://127.0.0.1:" + FreePort() + "/TMR/default.asp",
                "END_TRANSACTION (Login,Login)");

            using (Form1 form = NewForm(script))
            {
                form.Playback();
            }

            // A failed request is written with 0 in the status column.
            Assert.Matches(@"^Login,127\.0\.0\.1-0,14/12/2026 09:30:00,\d+,0$", File.ReadAllLines(Path.Combine(temp, "Login.csv"))[0]);
        }

        [Fact]
        public void TheLicenceGateStopsAScriptWhoseLicenceDoesNotValidate()
        {
            // The script starts with licence header lines whose ID does not validate, so no action
            // may be played.
            string script = WriteScript("Product-TMR-SERVER", "License ID-ABCDEFG000000000000000000000000", "",
                "BEGIN_TRANSACTION (Login,Login)", "", "ACTION (Login,127.0.0.1-0) GET http://127.0.0.1:9/", "END_TRANSACTION (Login,Login)");
            Form1 form = NewForm(script);

            // Show runs the form's own startup path. The loop pumps messages for up to 500 × 10
            // ms, about 5 seconds, until the form disposes itself.
            form.Show();
            for (int i = 0; i < 500 && !form.IsDisposed; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            Assert.True(form.IsDisposed);
            // No CSV is written because playback never ran, and the log names the licence file it
            // looked for.
            Assert.False(File.Exists(Path.Combine(temp, "Login.csv")));
            Assert.Contains("TMR-SERVER.txt", File.ReadAllText(Path.Combine(temp, "log.txt")));
        }

        [Fact]
        public void ParseReadsTheTagFormAndTheFourFiveAndSixTokenActionForms()
        {
            tmrActions tag = new tmrActions();
            // The tag form is "TAG (script,transaction)".
            tag.parse("END_TRANSACTION (Login,Checkout)");
            Assert.Equal(new[] { "END_TRANSACTION", "Login", "Checkout" }, new[] { tag.str_Tag, tag.str_Scriptname, tag.str_TransactionName });

            tmrActions get = new tmrActions();
            // Four tokens give a GET with no post data, so str_PostData stays null.
            get.parse("ACTION (Login,host-0) GET http://host/a");
            Assert.Equal(new[] { "ACTION", "Login", "host-0", "GET", "http://host/a", null },
                new[] { get.str_Tag, get.str_Scriptname, get.str_submetric_name, get.str_Action, get.str_Url, get.str_PostData });

            tmrActions post = new tmrActions();
            // A fifth token becomes the post data, and str_iFrame stays null.
            post.parse("ACTION (Login,host-1) POST http://host/login user=tmr");
            Assert.Equal(new[] { "POST", "http://host/login", "user=tmr", null }, new[] { post.str_Action, post.str_Url, post.str_PostData, post.str_iFrame });

            tmrActions frame = new tmrActions();
            // A sixth token becomes str_iFrame.
            frame.parse("ACTION (Login,host-2) POST http://host/login user=tmr main");
            Assert.Equal(new[] { "host-2", "user=tmr", "main" }, new[] { frame.str_submetric_name, frame.str_PostData, frame.str_iFrame });
        }
    }
}
