/*
 * Runs whole trading episodes through cEyesRaccoon against the stub broker and the RaccoonDev
 * database, then checks what landed in tOrdersArchive, tExecutions, tInstruments and the broker's
 * log. It also covers a refused connect, one day of historical bars, and the ears callbacks of
 * direct broker calls. Tests steer the broker by rewriting its prices file with
 * cRaccoonTestKit.mPrices before an episode starts, and they find their own episode by comparing
 * the newest iEpisodeId before and after. On Saturday and Sunday (UTC) no episode opens, so the
 * episode tests then only check for "0" and an unchanged newest id.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using nsEyesRaccoon;
using nsMouthRaccoon;
using nsMouthSqlRaccoon;
using Xunit;

namespace nsRaccoonTests
{
    /// <summary>Episodes, the historical prices and the broker's answers, through the program's own classes.</summary>
    [Collection("Raccoon")]
    public class cMouthRaccoonTests
    {
        /// <summary>
        /// Taken once, in UTC, when the class is first used; every episode test branches on this
        /// same value.
        /// </summary>
        static readonly bool bWeekend = DateTime.UtcNow.DayOfWeek == DayOfWeek.Saturday || DateTime.UtcNow.DayOfWeek == DayOfWeek.Sunday;

        /// <summary>
        /// Lists the newest episode's orders in order id order, one per line as
        /// instrument|action|phase|status|quantity|limit. The first test narrows the list by
        /// splicing extra conditions in front of ORDER BY.
        /// </summary>
        const string sNewestEpisodeOrders = "SELECT iInstrumentId, sOrdersAction, sTradingPhase, sStatus, dQuantity, dLimitPrice FROM tOrdersArchive "
                                          + "WHERE iEpisodeId = (SELECT max(iEpisodeId) FROM tEpisodes) ORDER BY iOrderId";

        /// <summary>
        /// Runs a programme through the same entry point as the Eyes service, with argument alpha
        /// "A", and returns the episode's result once it has ended.
        /// </summary>
        static string mEpisode(string sProgramme)
        {
            return new cEyesRaccoon().mEyesEpisode(sProgramme, "A", "", "");
        }

        /// <summary>
        /// The status of the highest iEpisodeId, which is "completed" after the episodes these
        /// tests run.
        /// </summary>
        static string mNewestEpisodeStatus()
        {
            return cRaccoonTestKit.mSql("RaccoonDev", "SELECT sEpisodeRunStatus FROM tEpisodes ORDER BY iEpisodeId DESC LIMIT 1");
        }

        [Fact]
        public void EpisodeBuysWhatCrossesCancelsTheRestAndClosesWithARepricedSell()
        {
            // For TFA, the mid of 50.05 gives a BUY limit of 50.55, which is above the 50.10 ask,
            // so the order fills. TFB's limit of 19.65 stays below its 20.10 ask, so that order
            // never fills and is cancelled.
            cRaccoonTestKit.mPrices("TFA,50.00,50.10", "TFB,20.00,20.10");
            string sBefore = cRaccoonTestKit.mNewestEpisode();
            // The episode runs on another task because it waits for its closing SELL, and that
            // SELL only fills after the test moves the price below.
            var cvEpisode = Task.Run(() => mEpisode("TestFill"));
            if (bWeekend)
            {
                Assert.Equal("0", cvEpisode.Result);
                Assert.Equal(sBefore, cRaccoonTestKit.mNewestEpisode());
                return;
            }

            // Once the closing SELL is out at the old mid, the market falls to 49.00.
            Assert.True(cRaccoonTestKit.mWaitFor(() => cRaccoonTestKit.mSql("RaccoonDev",
                sNewestEpisodeOrders.Replace("ORDER BY", "AND sTradingPhase = 'Closing' AND sStatus = 'Submitted' ORDER BY")) != "", 60));
            // Once the price drops, the episode re-prices its SELL from the new 49.00 mid, and the
            // stub fills it at 49, as tExecutions shows below.
            cRaccoonTestKit.mPrices("TFA,49.00,49.00", "TFB,20.00,20.10");
            // Allows up to two minutes for the episode to re-price, fill and close. Result is read
            // only after this wait has succeeded.
            Assert.True(cvEpisode.Wait(TimeSpan.FromSeconds(120)));
            Assert.Equal("0", cvEpisode.Result);

            string sEpisode = cRaccoonTestKit.mNewestEpisode();
            Assert.NotEqual(sBefore, sEpisode);
            Assert.Equal("completed", mNewestEpisodeStatus());
            // The cancelled instrument still has its price stored: 20.05 is the mean of bid 20.00
            // and ask 20.10.
            Assert.Equal("20.05|20|20.1", cRaccoonTestKit.mSql("RaccoonDev", "SELECT dPrice, dPriceBid, dPriceAsk FROM tInstruments WHERE iInstrumentId = 902"));
            // The re-priced SELL is 49.00 times the close offset, which the code sets to 0.999 after 19:50 UTC.
            string sRepriced = DateTime.UtcNow.Hour * 60 + DateTime.UtcNow.Minute > 1190 ? "48.95" : "49";
            // The quantities fit 1000 divided by the mid, rounded down: 1000/50.05 = 19.98 gives
            // 19, and 1000/20.05 = 49.87 gives 49. The TFA limit is 50.05 × 1.01 = 50.5505, which
            // rounds to 50.55.
            Assert.Equal("901|BUY|Opening|Filled|19|50.55\n902|BUY|Opening|Cancelled|49|19.65\n901|SELL|Closing|Filled|19|" + sRepriced,
                cRaccoonTestKit.mSql("RaccoonDev", sNewestEpisodeOrders));
            // Each fill is stored at the stub's price, not at the limit. The BUY fills 19 at the
            // 50.1 ask and the SELL fills 19 at 49, each with a commission of 1.
            Assert.Equal("BUY|19|50.1|1\nSELL|19|49|1", cRaccoonTestKit.mSql("RaccoonDev",
                "SELECT o.sOrdersAction, e.dShares, o.dAvgFillPrice, e.dCommission FROM tExecutions e JOIN tOrdersArchive o USING (iOrderId) "
                + "WHERE o.iEpisodeId = (SELECT max(iEpisodeId) FROM tEpisodes) ORDER BY o.iOrderId"));
            // The stub broker writes broker.log into RACCOON_RUN, with one tab-separated line per
            // placed order.
            string sBrokerLog = File.ReadAllText(Path.Combine(cRaccoonTestKit.sRun, "broker.log"));
            // Both opening orders carry the same group tag, OCAA followed by the episode id, and
            // both end with the same final field, 1.
            Assert.Contains("\tTFA\tSTK\tSMART\tUSD\tBUY\tLMT\t19\t50.55\tOCAA" + sEpisode + "\t1", sBrokerLog);
            Assert.Contains("\tTFB\tSTK\tSMART\tUSD\tBUY\tLMT\t49\t19.65\tOCAA" + sEpisode + "\t1", sBrokerLog);
        }

        [Fact]
        public void EpisodeWithoutAFillCancelsItsOrders()
        {
            // Both limits stay under their asks (9.85 < 10.10 and 29.45 < 30.10), so nothing
            // fills.
            cRaccoonTestKit.mPrices("TNA,10.00,10.10", "TNB,30.00,30.10");
            string sBefore = cRaccoonTestKit.mNewestEpisode();
            Assert.Equal("0", mEpisode("TestNoFill"));
            if (bWeekend)
            {
                Assert.Equal(sBefore, cRaccoonTestKit.mNewestEpisode());
                return;
            }
            Assert.Equal("completed", mNewestEpisodeStatus());
            // The quantities 99 and 33 fit 1000 divided by the mids 10.05 and 30.05, rounded down.
            // Both orders end Cancelled.
            Assert.Equal("903|BUY|Opening|Cancelled|99|9.85\n904|BUY|Opening|Cancelled|33|29.45", cRaccoonTestKit.mSql("RaccoonDev", sNewestEpisodeOrders));
        }

        [Fact]
        public void EpisodeOfAnUnknownDisabledOrRunningProgrammeOpensNoEpisode()
        {
            string sBefore = cRaccoonTestKit.mNewestEpisode();
            // Each of these three programmes is turned away before an episode row is written, so
            // the newest id stays sBefore.
            Assert.Equal("0", mEpisode("NoSuchProgramme"));
            Assert.Equal("0", mEpisode("TestOff"));
            Assert.Equal("0", mEpisode("TestRunning"));
            Assert.Equal(sBefore, cRaccoonTestKit.mNewestEpisode());
        }

        [Fact]
        public void EpisodeWithTheBrokerStoppedLogsTheFailedConnectAndEnds()
        {
            string sMouthLog = nsLog.cLogMessage.sMouthLogFile;
            // Records the mouth log's current length, so the search below only sees text written
            // after this point.
            int iFrom = File.Exists(sMouthLog) ? File.ReadAllText(sMouthLog).Length : 0;
            string sPort = cMouthRaccoon.sMouthBrokerIPPortIbGatewayDev;
            // The port is a static field, so swapping it sends this episode's connect to an empty
            // port.
            cMouthRaccoon.sMouthBrokerIPPortIbGatewayDev = "4009"; // nothing listens there
            try
            {
                var cvEpisode = Task.Run(() => mEpisode("TestNoFill"));
                Assert.True(cvEpisode.Wait(TimeSpan.FromSeconds(120)));
                Assert.Equal("0", cvEpisode.Result);
            }
            finally
            {
                // The port is restored in finally, so later tests still reach the stub broker even
                // if the wait fails.
                cMouthRaccoon.sMouthBrokerIPPortIbGatewayDev = sPort;
            }
            if (!bWeekend)
            {
                // On weekends no episode opens and nothing connects, so the log line and the
                // status are checked only on weekdays.
                Assert.True(File.ReadAllText(sMouthLog).IndexOf("mMouthBrokerRaccoonConnect: Connect attempt failed", iFrom) >= 0);
                Assert.Equal("completed", mNewestEpisodeStatus());
            }

            // An order that the broker did not take is no success and has no id.
            cMouthSqlRaccoon.mMouthSqlMainRaccoonConnect();
            string sOrderIdCreated;
            // This call needs the main SQL connection opened on the line above. The inner broker
            // call's failure message comes back in place of "0".
            Assert.StartsWith("mMouthOrderPlace: mMouthBrokerOrderPlace returned a non zero return code", cMouthRaccoon.mMouthOrderPlace("TestDb", "A", "", "-1", "-1", "False",
                "1", "1", "911", "TDA", "STK", "SMART", "USD", "1.01", "yes", "LMT", "generate", "1", "20.05", "1000", "-1", "Opening", "0", out sOrderIdCreated));
            Assert.Equal("-1", sOrderIdCreated);
        }

        [Fact]
        public void HistoricalPricesOfOneDayAreStored()
        {
            // Of these four rows, only KR's two rows on 20170914 should be stored. The 20170913
            // row and the IBM row are the ones the request for that symbol and day must leave out.
            File.WriteAllText(Path.Combine(cRaccoonTestKit.sRun, "bars.csv"),
                "KR,20170914 13:30:00,20.10,20.14,20.08,20.12,1500\n"
                + "KR,20170914 21:59:55,20.40,20.41,20.38,20.39,2500\n"
                + "KR,20170913 15:00:00,19.90,19.95,19.88,19.93,1100\n"
                + "IBM,20170914 13:30:00,143.10,143.20,143.00,143.15,3000\n");
            // The broker environment is started, and shut down in finally, around the single
            // request, so a failing assert does not leave it running.
            cMouthRaccoon.mMouthBrokerConnectionEnvironmentStartup();
            try
            {
                Assert.Equal("mMouthGetHistoricalPrice: Completed method ", cMouthRaccoon.mMouthGetHistoricalPrice("54", "KR", "STK", "SMART", "USD", "-1", "20170914"));
            }
            finally
            {
                cMouthRaccoon.mMouthBrokerConnectionEnvironmentShutdown();
            }
            // The bars are keyed by request id 54, and the values come back as 20.1 for 20.10.
            Assert.Equal("2017-09-14 13:30:00|20.1|20.14|20.08|20.12|1500\n2017-09-14 21:59:55|20.4|20.41|20.38|20.39|2500",
                cRaccoonTestKit.mSql("Historical_Dev", "SELECT tBarUtc, dOpen, dHigh, dLow, dClose, dVolume FROM tHistoricalBars WHERE sReqId = '54' ORDER BY tBarUtc"));
        }

        /// <summary>
        /// The ears log is read once, at the end: under Mono a read while the program appends
        /// makes the append fail. Meanwhile the orders table tells what the callbacks stored.
        /// </summary>
        [Fact]
        public void BrokerAnswersReachTheEarsCallbacks()
        {
            // Port 4009 has no listener, so this connect returns the failure word rather than "0".
            Assert.Equal("MouthRaccoonReportsConnectionToBrokerApplicationFailed", cMouthRaccoon.mMouthBrokerRaccoonConnect("127.0.0.1", "4009"));

            cRaccoonTestKit.mPrices("TDA,5.00,5.10");
            // The next free order id: one above the highest stored id, or 1 when the table is
            // empty.
            int iOrder = int.Parse(cRaccoonTestKit.mSql("RaccoonDev", "SELECT coalesce(max(iOrderId), 0) + 1 FROM tOrdersArchive"));
            string sEars = nsLog.cLogMessage.sEarsLogFile;
            int iFrom = File.Exists(sEars) ? File.ReadAllText(sEars).Length : 0;
            // Polls for up to 15 s for the newest two TDA rows that have no episode, newest first.
            // So "Filled\nCancelled" means order iOrder + 1 filled and order iOrder was cancelled.
            // The expected text doubles as the failure message.
            Action<string> mStored = sStatuses => Assert.True(cRaccoonTestKit.mWaitFor(() => cRaccoonTestKit.mSql("RaccoonDev",
                "SELECT sStatus FROM tOrdersArchive WHERE sSymbolName = 'TDA' AND iEpisodeId IS NULL ORDER BY iOrderId DESC LIMIT 2") == sStatuses, 15), sStatuses);

            // Connects to the stub broker on 4002, then requests prices for TDA under ticker 911,
            // so they come back through the ears callbacks.
            Assert.Equal("0", cMouthRaccoon.mMouthBrokerRaccoonConnect("127.0.0.1", "4002"));
            Assert.Equal("0", cMouthRaccoon.mMouthBrokerMarketPricesRequest("911", "TDA", "STK", "SMART", "USD", "-1"));
            // A decimal comma in the culture must not make the limit 4.00 a 400 that fills at once.
            CultureInfo cvCulture = Thread.CurrentThread.CurrentCulture;
            // The culture is set only around the placement and restored right after, so the
            // asserts and later calls run in the old culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // The 4.00 limit sits under the 5.10 ask, so the order stays Submitted until it is
            // cancelled.
            string sPlaced = cMouthRaccoon.mMouthBrokerOrderPlace(iOrder.ToString(), "TDA", "STK", "SMART", "USD", "LMT", "BUY", "10", "4.00", "no", "-1", "False");
            Thread.CurrentThread.CurrentCulture = cvCulture;
            Assert.Equal("0", sPlaced);
            mStored("Submitted");
            Assert.Equal("0", cMouthRaccoon.mMouthBrokerOrderCancel(iOrder.ToString()));
            mStored("Cancelled");
            // A limit equal to the 5.10 ask crosses, so this order fills.
            Assert.Equal("0", cMouthRaccoon.mMouthBrokerOrderPlace((iOrder + 1).ToString(), "TDA", "STK", "SMART", "USD", "LMT", "BUY", "10", "5.10", "no", "-1", "False"));
            mStored("Filled\nCancelled");
            // The fill also stores an execution row with 10 shares and a commission of 1.
            Assert.True(cRaccoonTestKit.mWaitFor(() => cRaccoonTestKit.mSql("RaccoonDev",
                "SELECT dShares, dCommission FROM tExecutions WHERE sSymbolName = 'TDA'") == "10|1", 15));
            Assert.Equal("0", cMouthRaccoon.mMouthBrokerRaccoonDisConnect());

            // The reader thread's closing line is not looked for: it may meet connectionClosed's lines
            // on the locked file and go to the console. The wait keeps this read off that write.
            Thread.Sleep(2000);
            string sLog = File.ReadAllText(sEars);
            // The expected texts, listed in the order the callbacks should log them.
            foreach (string sText in new[] { "nextValidId(): Broker sends orderId:", " tickerId: 911", " and price: 5.1", "tickSnapshotEnd(): Broker sends",
                                             "openOrder(): Broker sends", " status: Submitted", " status: Cancelled", " status: Filled",
                                             "execDetails(): Broker sends", "commissionReport(): Broker sends" })
            {
                int iAt = sLog.IndexOf(sText, iFrom);
                Assert.True(iAt >= 0, "Not in the ears log, in order: " + sText);
                // Moving the start to each match makes the check ordered: a text that appears only
                // before the previous match fails.
                iFrom = iAt;
            }
        }
    }
}
