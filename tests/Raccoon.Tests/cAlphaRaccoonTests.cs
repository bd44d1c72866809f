/*
 * Starts Raccoon as a separate process through cRaccoonProcess, reads its console output and types
 * into it, then checks the start, the shutdown on Enter, the rerun on r and the remote exit. Each
 * wait returns the index of the line it matched, and the next wait starts from that index, so the
 * expected lines must appear in the order written. The WSDL fetched from the EyesRaccoon service
 * shows whether the service is up: it lists the operations while Raccoon runs, and the tests
 * expect it to be empty once the service has stopped.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace nsRaccoonTests
{
    /// <summary>Raccoon.exe started as a user starts it, and shut down by Enter and by mEyesRaccoonExit.</summary>
    [Collection("Raccoon")]
    public class cAlphaRaccoonTests
    {
        /// <summary>
        /// These are the shutdown messages in the order Raccoon must print them, and
        /// mWaitForShutDownSteps waits for each one in turn.
        /// </summary>
        static readonly string[] sarShutDownSteps =
        {
            "mAlphaShutDownApplication: Disconnecting RaccoonMouth from broker",
            "mAlphaShutDownApplication: Calling mMouthSqlMainRaccoonDisConnect..",
            "mAlphaShutDownApplication: Calling mMouthSqlPriceReaderRaccoonDisConnect..",
            "mAlphaShutDownApplication: Calling mMouthSqlTurnstileRaccoonDisConnect..",
            "mAlphaShutDownApplication: Stopping the EyesRaccoon WCF service..",
        };

        /// <summary>
        /// Each step is searched for from the line where the previous one was found, so the steps
        /// must appear in this order; the method returns the line where the last step was found.
        /// </summary>
        static int mWaitForShutDownSteps(cRaccoonProcess cvRaccoon, int iFrom)
        {
            foreach (string sStep in sarShutDownSteps) iFrom = cvRaccoon.mWaitForLine(sStep, iFrom);
            return iFrom;
        }

        [Fact]
        public void StartServesTheWsdlEnterShutsDownAndRRunsItAgain()
        {
            // Its port taken, the service cannot listen: no start is reported, only the hint to run again.
            var cvPortTaken = new TcpListener(IPAddress.Any, 18733);
            // Holding port 18733 on all addresses keeps Raccoon's service from listening, and
            // stopping the listener before typing r lets the rerun start the service.
            cvPortTaken.Start();
            using (var cvRaccoon = new cRaccoonProcess())
            {
                int iHint = cvRaccoon.mWaitForLine("Gone into Catch statement while starting ServiceHost (WCF)");
                iHint = cvRaccoon.mWaitForLine("Press the r key, and press enter to run Raccoon again", iHint);
                cvPortTaken.Stop();
                cvRaccoon.mType("r");

                int iLine = cvRaccoon.mWaitForLine("!!!! DEV DEV DEV DEV !!!!", iHint);
                iLine = cvRaccoon.mWaitForLine("sEyesRaccoonCommandPort: 18733", iLine);
                iLine = cvRaccoon.mWaitForLine("The EyesRaccoon WCF in-application service has been started", iLine);
                // A second search for the shorter text, given no start index, must land on the
                // same line, so no earlier line from the failed start may report a start.
                Assert.Equal(iLine, cvRaccoon.mWaitForLine("has been started"));
                iLine = cvRaccoon.mWaitForLine("Press <ENTER> to exit from Raccoon", iLine);
                Assert.Contains("mEyesEpisode", cRaccoonTestKit.mWsdl());

                // Typing an empty line sends Enter, which begins the ordered shutdown.
                cvRaccoon.mType("");
                iLine = mWaitForShutDownSteps(cvRaccoon, iLine);
                iLine = cvRaccoon.mWaitForLine("Press the r key, and press enter to run Raccoon again", iLine);
                Assert.Equal("", cRaccoonTestKit.mWsdl());

                cvRaccoon.mType("r");
                iLine = cvRaccoon.mWaitForLine("Press <ENTER> to exit from Raccoon", iLine);
                Assert.Contains("mEyesRaccoonExit", cRaccoonTestKit.mWsdl());

                cvRaccoon.mType("");
                // After the second shutdown, Enter at the run-again prompt instead of r ends the
                // process.
                cvRaccoon.mWaitForLine("Press the r key", iLine);
                cvRaccoon.mType("");
                Assert.True(cvRaccoon.mExited(30));
            }
        }

        [Fact]
        public void RemoteExitAnswersZeroAfterTheOrderedShutDown()
        {
            using (var cvRaccoon = new cRaccoonProcess())
            {
                int iLine = cvRaccoon.mWaitForLine("Press <ENTER> to exit from Raccoon");

                // The remote exit takes the broker address and port as named arguments and must
                // answer "0".
                Assert.Equal("0", cRaccoonTestKit.mSoap("mEyesRaccoonExit", "sBrokerIPAddress", "127.0.0.1", "sBrokerIPPort", "4002"));
                mWaitForShutDownSteps(cvRaccoon, iLine);
                // The WSDL is polled until it comes back empty, for up to 10, since the service
                // stops last.
                Assert.True(cRaccoonTestKit.mWaitFor(() => cRaccoonTestKit.mWsdl() == "", 10));
            }
        }
    }
}
