/*
 * Provides the shared fixture and helpers for the Raccoon tests. xUnit builds one cRaccoonTestKit
 * for the whole "Raccoon" collection, and it loads data/tests.sql into RaccoonDev before the first
 * test. The static helpers run psql, rewrite the stub broker's prices file, poll conditions and
 * call the Eyes SOAP endpoint. cRaccoonProcess starts Raccoon.exe under mono and collects its
 * console on a background thread, so tests can wait for lines and type input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace nsRaccoonTests
{
    /// <summary>
    /// What the tests share: the set-up of ./raccoon.sh test (PostgreSQL, stubs/SqlServer and
    /// stubs/Broker, with the broker's files in RACCOON_RUN), the tests' own data, and ways to look
    /// at the database, to move the broker's prices and to run Raccoon.exe as a user does.
    /// </summary>
    public class cRaccoonTestKit
    {
        /// <summary>
        /// Falls back to .run, relative to the working directory, when RACCOON_RUN is unset.
        /// </summary>
        public static readonly string sRun = Environment.GetEnvironmentVariable("RACCOON_RUN") ?? ".run";

        public cRaccoonTestKit()
        {
            Directory.CreateDirectory(Path.Combine("logs", "RaccoonDevLogs"));
            // Loads the tests' rows; with ON_ERROR_STOP, any SQL error fails the fixture.
            mPsql("RaccoonDev", "-f", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "tests.sql"));
        }

        /// <summary>Runs constant SQL in a database; rows come back as lines of |-separated values.</summary>
        public static string mSql(string sDatabase, string sSql)
        {
            return mPsql(sDatabase, "-c", sSql);
        }

        static string mPsql(string sDatabase, string sOption, string sArgument)
        {
            var cvStart = new ProcessStartInfo("psql") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // -X skips psqlrc, -q quiets messages, and -A with -t prints bare rows with | between
            // fields. The argument is wrapped in double quotes, with inner quotes escaped by a
            // backslash.
            cvStart.Arguments = "-X -q -At -v ON_ERROR_STOP=1 -d " + sDatabase + " " + sOption + " \"" + sArgument.Replace("\"", "\\\"") + "\"";
            using (var cvPsql = Process.Start(cvStart))
            {
                // All output is read before waiting for exit. Trim drops the trailing newline, so
                // a query with no rows gives "".
                string sOut = cvPsql.StandardOutput.ReadToEnd();
                string sError = cvPsql.StandardError.ReadToEnd();
                cvPsql.WaitForExit();
                // A non-zero exit fails the test with psql's error text as the message.
                Assert.True(cvPsql.ExitCode == 0, sError);
                return sOut.Trim();
            }
        }

        /// <summary>Rewrites the broker's prices file (symbol,bid,ask), read at each request.</summary>
        public static void mPrices(params string[] sarLines)
        {
            // Lines are joined with \n and end with one: mPrices("TFA,50.00,50.10") writes
            // "TFA,50.00,50.10\n".
            File.WriteAllText(Path.Combine(sRun, "prices.csv"), string.Join("\n", sarLines) + "\n");
        }

        public static string mNewestEpisode()
        {
            return mSql("RaccoonDev", "SELECT iEpisodeId FROM tEpisodes ORDER BY iEpisodeId DESC LIMIT 1");
        }

        public static bool mWaitFor(Func<bool> mCondition, int iSeconds)
        {
            var cvWatch = Stopwatch.StartNew();
            // Checks the condition first, so one that is already true returns at once. Otherwise
            // it polls every 200 ms and gives up once more than iSeconds have passed, which is
            // about 75 polls for 15 s.
            while (!mCondition())
            {
                if (cvWatch.Elapsed.TotalSeconds > iSeconds) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>Posts a SOAP 1.2 call to the EyesRaccoon service and returns its result.</summary>
        public static string mSoap(string sOperation, params string[] sarNamesAndValues)
        {
            const string sEndPoint = "http://127.0.0.1:18733/R/cvServiceEndPoint";
            var cvBody = new StringBuilder();
            // Names and values come in pairs. Each pair becomes one child element of the
            // operation, with the value inserted as given.
            for (int i = 0; i < sarNamesAndValues.Length; i += 2)
                cvBody.Append("<" + sarNamesAndValues[i] + ">" + sarNamesAndValues[i + 1] + "</" + sarNamesAndValues[i] + ">");
            string sEnvelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">"
                + "<s:Header><a:Action s:mustUnderstand=\"1\">http://Microsoft.ServiceModel.Samples/intEyesRaccoon/" + sOperation + "</a:Action>"
                + "<a:To s:mustUnderstand=\"1\">" + sEndPoint + "</a:To></s:Header><s:Body><" + sOperation + " xmlns=\"http://Microsoft.ServiceModel.Samples\">"
                + cvBody + "</" + sOperation + "></s:Body></s:Envelope>";
            using (var cvHttp = new HttpClient())
            {
                var cvContent = new StringContent(sEnvelope, Encoding.UTF8, "application/soap+xml");
                // Blocks on the POST and reads the whole reply.
                string sAnswer = cvHttp.PostAsync(sEndPoint, cvContent).Result.Content.ReadAsStringAsync().Result;
                string sTag = "<" + sOperation + "Result>";
                int iStart = sAnswer.IndexOf(sTag);
                Assert.True(iStart >= 0, sAnswer);
                // Returns the text between <opResult> and </opResult>. A reply without the opening
                // tag fails the assert and shows the whole reply.
                return sAnswer.Substring(iStart + sTag.Length, sAnswer.IndexOf("</" + sOperation + "Result>") - iStart - sTag.Length);
            }
        }

        public static string mWsdl()
        {
            // Returns "" when the request fails or takes more than 5 s, so a caller gets an empty
            // string rather than an exception while the service is not answering.
            using (var cvHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
            {
                try { return cvHttp.GetStringAsync("http://127.0.0.1:18733/R?wsdl").Result; }
                catch (AggregateException) { return ""; }
            }
        }
    }

    /// <summary>
    /// Links the collection name to the fixture: every class marked [Collection("Raccoon")] shares
    /// one cRaccoonTestKit, and their tests run one at a time.
    /// </summary>
    [CollectionDefinition("Raccoon")]
    public class cRaccoonCollection : ICollectionFixture<cRaccoonTestKit>
    {
    }

    /// <summary>The built Raccoon.exe, run under Mono as a user runs it, its console at hand.</summary>
    public class cRaccoonProcess : IDisposable
    {
        readonly Process cvMono;
        readonly List<string> cvLines = new List<string>();

        public cRaccoonProcess()
        {
            var cvStart = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Raccoon.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            cvMono = Process.Start(cvStart);
            // The reader is a background thread, so it never keeps the test process alive. It
            // reads until mono closes its output and adds each line under the same lock that
            // mWaitForLine takes.
            new Thread(() =>
            {
                string sLine;
                while ((sLine = cvMono.StandardOutput.ReadLine()) != null) lock (cvLines) cvLines.Add(sLine);
            }) { IsBackground = true }.Start();
        }

        /// <summary>Waits for a console line holding the text, after the first iFrom lines; returns its index.</summary>
        public int mWaitForLine(string sText, int iFrom = 0, int iSeconds = 60)
        {
            int iFound = -1;
            bool bFound = cRaccoonTestKit.mWaitFor(() =>
            {
                // Searches from index iFrom onward; pass a returned index plus one to find a later
                // line.
                lock (cvLines) iFound = cvLines.FindIndex(iFrom, l => l.Contains(sText));
                return iFound >= 0;
            }, iSeconds);
            // On failure, the message lists every console line seen so far.
            lock (cvLines) Assert.True(bFound, "No console line with: " + sText + "\n" + string.Join("\n", cvLines));
            return iFound;
        }

        public void mType(string sLine)
        {
            cvMono.StandardInput.WriteLine(sLine);
            // Flushed so the program receives the line at once.
            cvMono.StandardInput.Flush();
        }

        public bool mExited(int iSeconds)
        {
            // True if mono exited within iSeconds.
            return cvMono.WaitForExit(iSeconds * 1000);
        }

        public void Dispose()
        {
            // Kills a program that is still running, so it does not outlive the test.
            if (!cvMono.HasExited) cvMono.Kill();
            cvMono.Dispose();
        }
    }
}
