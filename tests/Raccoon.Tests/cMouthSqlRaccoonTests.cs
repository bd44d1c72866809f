/*
 * Calls cMouthSqlRaccoon's database steps directly and plays the broker by invoking
 * cEWrapperImpl's handlers by hand. This tests episodes, order sizing, positions, price checks and
 * the price turnstile without a broker. The helpers flatten each call's out parameters into one
 * |-joined string or array, so a single assert checks a whole result. Handler tests start with
 * connectAck and call connectionClosed in finally, so each cEWrapperImpl is closed even when an
 * assert fails.
 */
using System;
using nsEarsRaccoon;
using nsMouthSqlRaccoon;
using Xunit;

namespace nsRaccoonTests
{
    /// <summary>The database's rules, through cMouthSqlRaccoon's calls and cEWrapperImpl's handlers.</summary>
    [Collection("Raccoon")]
    public class cMouthSqlRaccoonTests
    {
        /// <summary>
        /// Puts the return value, the enabled flag, the episode and the max first, then the other
        /// outputs, so tests can join a slice such as indices 3 to 11 into one string.
        /// </summary>
        static string[] mStart(string sProgramme)
        {
            string sPrices, sOrders, sTrades, sPlace, sEnabled, sEpisode, sField, sAction, sMax, sLot, sInterval;
            string sReturn = cMouthSqlRaccoon.mMouthSqlEpisodeDatabaseStart(sProgramme, "A", "", out sPrices, out sOrders, out sTrades, out sPlace,
                out sEnabled, out sEpisode, out sField, out sAction, out sMax, out sLot, out sInterval);
            return new[] { sReturn, sEnabled, sEpisode, sMax, sPrices, sOrders, sTrades, sPlace, sField, sAction, sLot, sInterval };
        }

        /// <summary>Returns the order id, then return value, action, quantity, limit price and permission.</summary>
        static string[] mPlace(string sEpisode, string sFraction, string sAction, string sPrice, string sLot, string sPositionSize, string sPhase, string sOrderId)
        {
            string sActionOut, sId, sQuantity, sLimit, sPermission;
            // Programme TestDb and instrument 911 (TDA, STK, SMART, USD) are fixed. The caller
            // supplies the fraction, price, lot, position size and phase, plus the existing order
            // id when re-pricing.
            string sReturn = cMouthSqlRaccoon.mMouthSqlOrderPlaceDatabase("TestDb", "A", "", sEpisode, "1", "1", "911", "TDA", "STK", "SMART", "USD",
                sFraction, "LMT", sAction, out sActionOut, "1", sPrice, sLot, out sId, out sQuantity, out sLimit, out sPermission, sPositionSize, sPhase, sOrderId);
            return new[] { sId, string.Join("|", sReturn, sActionOut, sQuantity, sLimit, sPermission) };
        }

        /// <summary>
        /// Joins the return value with the six position outputs. Passing "All" instead of an order
        /// id leaves the per-order fields empty, and the last field reads 1 while a position is
        /// open and 0 once it is closed.
        /// </summary>
        static string mPosition(string sOrderId)
        {
            string sInstrument, sEpisode, sLongOrShort, sField, sSize, sOpen;
            string sReturn = cMouthSqlRaccoon.mMouthSqlPositionOpenDetailsGet(sOrderId, out sInstrument, out sEpisode, out sLongOrShort, out sField, out sSize, out sOpen);
            return string.Join("|", sReturn, sInstrument, sEpisode, sLongOrShort, sField, sSize, sOpen);
        }

        static bool mListed(string sWhichOrders, string sOrderId)
        {
            string sCsv;
            Assert.Equal("0", cMouthSqlRaccoon.mMouthSqlOrdersGet(out sCsv, sWhichOrders));
            // Commas on both sides match whole ids only: for the list "12,15", the text ",12,15,"
            // contains ",15," but not ",5,".
            return ("," + sCsv + ",").Contains("," + sOrderId + ",");
        }

        static string mTurnstile(string sAction)
        {
            string sOut;
            // Returns the turnstile call's result and drops the out text.
            return cMouthSqlRaccoon.mMouthSqlTurnstilePriceArrivalsTurnstile(out sOut, sAction);
        }

        static string mPriceRead()
        {
            string sMid, sBid, sAsk;
            // Reads the stored price of instrument 911 for field "1" and returns
            // result|mid|bid|ask.
            string sReturn = cMouthSqlRaccoon.mMouthSqlMainPriceArrivalsGet(out sMid, out sBid, out sAsk, "1", "911");
            return string.Join("|", sReturn, sMid, sBid, sAsk);
        }

        [Fact]
        public void EpisodeStartsUnlessItsProgrammeIsUnknownRunningOrItIsAWeekend()
        {
            cMouthSqlRaccoon.mMouthSqlMainRaccoonConnect();
            string[] sarUnknown = mStart("NoSuchProgramme");
            // An unknown programme is reported in the return text, with enabled "no" and an empty
            // episode.
            Assert.EndsWith("Return code is: Programme unknown", sarUnknown[0]);
            Assert.Equal("no|", string.Join("|", sarUnknown, 1, 2));

            string[] sarFirst = mStart("TestDb");
            Assert.Equal("0|yes", string.Join("|", sarFirst, 0, 2));
            // TestDb's settings as loaded from tests.sql: max 1, prices 0, orders 6, trades 2,
            // place yes, field 1, action generate, lot 1000, interval 5.
            Assert.Equal("1|0|6|2|yes|1|generate|1000|5", string.Join("|", sarFirst, 3, 9));
            // A second start while the first episode is still open gives "running" instead of an
            // id.
            string sSecond = mStart("TestDb")[2];
            if (DateTime.UtcNow.DayOfWeek == DayOfWeek.Saturday || DateTime.UtcNow.DayOfWeek == DayOfWeek.Sunday)
            {
                // On weekends both starts give "weekend" and no episode opens, so there is nothing
                // to end.
                Assert.Equal("weekend|weekend", sarFirst[2] + "|" + sSecond);
                return;
            }
            Assert.True(int.Parse(sarFirst[2]) > 0);
            Assert.Equal("running", sSecond);
            Assert.Equal("0", cMouthSqlRaccoon.mMouthSqlEpisodeDatabaseEnd(sarFirst[2], "completed"));
            Assert.Equal("completed", cRaccoonTestKit.mSql("RaccoonDev", "SELECT sEpisodeRunStatus FROM tEpisodes WHERE tEndUtc IS NOT NULL ORDER BY tEndUtc DESC LIMIT 1"));
            // Ending the first episode frees the programme, so the third start gets a new, higher
            // id.
            string sThird = mStart("TestDb")[2];
            Assert.True(int.Parse(sThird) > int.Parse(sarFirst[2]));
            // The third episode is ended too, so later starts of TestDb are not refused as
            // running.
            cMouthSqlRaccoon.mMouthSqlEpisodeDatabaseEnd(sThird, "completed");
        }

        [Fact]
        public void OrdersGetTheirQuantityAndLimitAndPositionsCloseOnTheClosingFill()
        {
            cMouthSqlRaccoon.mMouthSqlMainRaccoonConnect();
            var cvEars = new cEWrapperImpl();
            cvEars.connectAck();
            try
            {
                // The episode is inserted by hand as completed, so orders can name an episode
                // without calling mMouthSqlEpisodeDatabaseStart.
                string sEpisode = cRaccoonTestKit.mSql("RaccoonDev", "INSERT INTO tEpisodes (sProgrammeName, sProgrammeArgumentAlpha, iPriceFieldId, tEndUtc, sEpisodeRunStatus) "
                                                                    + "VALUES ('TestDb', 'A', 1, now(), 'completed') RETURNING iEpisodeId");
                // A lot of 10 at a 20.05 mid sizes to 0 shares (10/20.05 = 0.49), so permission is
                // "no". The limit is still 20.05 × 1.01 = 20.2505, which rounds to 20.25.
                Assert.Equal("0|BUY|0|20.25|no", mPlace(sEpisode, "1.01", "generate", "20.05", "10", "-1", "Opening", "0")[1]);
                // A price that is not a number is refused and also gets permission "no".
                string sRefused = mPlace(sEpisode, "1.01", "generate", "abc", "1000", "-1", "Opening", "0")[1];
                Assert.Contains("Return code is: Order refused", sRefused);
                Assert.EndsWith("|no", sRefused);

                // A lot of 1000 gives 1000/20.05 = 49.87, so 49 shares at 20.25 with permission
                // "yes", and the order is listed as unfilled.
                string[] sarOpen = mPlace(sEpisode, "1.01", "generate", "20.05", "1000", "-1", "Opening", "0");
                Assert.Equal("0|BUY|49|20.25|yes", sarOpen[1]);
                Assert.True(mListed("UnFilledPartialFilled", sarOpen[0]));
                // Plays the broker's full fill of 49 at 20.1. The handler then opens a Long
                // position of 49 and moves the order to the filled list.
                cvEars.orderStatus(int.Parse(sarOpen[0]), "Filled", 49, 0, 20.1, 0, 0, 20.1, 0, "");
                Assert.Equal("0|911|" + sEpisode + "|Long|1|49|1", mPosition(sarOpen[0]));
                Assert.Equal("0||||||1", mPosition("All"));
                Assert.True(mListed("PartialFilledFullyFilled", sarOpen[0]));
                Assert.False(mListed("UnFilledPartialFilled", sarOpen[0]));

                // The closing SELL takes its size from the position size of 49 (lot -1) and its
                // limit from 20.00 × 0.99 = 19.8. It gets the next order id.
                string[] sarClose = mPlace(sEpisode, "0.99", "SELL", "20.00", "-1", "49", "Closing", "0");
                Assert.Equal("0|SELL|49|19.8|yes", sarClose[1]);
                Assert.Equal(int.Parse(sarOpen[0]) + 1, int.Parse(sarClose[0]));
                // Passing the closing order's id re-prices that order in place: it keeps the same
                // id, with limit 19.60 × 0.99 = 19.404, rounded to 19.4.
                string[] sarRepriced = mPlace(sEpisode, "0.99", "SELL", "19.60", "-1", "-1", "Closing", sarClose[0]);
                Assert.Equal(sarClose[0] + "|0|SELL|49|19.4|yes", sarRepriced[0] + "|" + sarRepriced[1]);
                Assert.True(mListed("UnFilledPartialFilled", sarClose[0]));

                // Filling the close takes the position to Flat with size 0 and removes both orders
                // from the lists.
                cvEars.orderStatus(int.Parse(sarClose[0]), "Filled", 49, 0, 19.4, 0, 0, 19.4, 0, "");
                Assert.Equal("0|911|" + sEpisode + "|Flat|1|0|0", mPosition(sarClose[0]));
                Assert.Equal("0||||||0", mPosition("All"));
                Assert.False(mListed("PartialFilledFullyFilled", sarOpen[0]));
                Assert.False(mListed("UnFilledPartialFilled", sarClose[0]));
            }
            finally
            {
                cvEars.connectionClosed();
            }
        }

        [Fact]
        public void PriceIsRefusedWhenNotANumberOrMovedTooFar()
        {
            cMouthSqlRaccoon.mMouthSqlMainRaccoonConnect();
            // A price of 20 with last argument "0" is accepted and stored with bid 19.9 and ask
            // 20.1.
            Assert.Equal("0", cMouthSqlRaccoon.mMouthSqlInstrumentPriceUpdate("911", "1", "20", "19.9", "20.1", "0"));
            // With "0.1", a jump from 20 to 25 is refused while 20 to 21 passes. A non-number is
            // also refused, so the row keeps the last accepted price of 21.
            Assert.StartsWith("Price refused", cMouthSqlRaccoon.mMouthSqlInstrumentPriceUpdate("911", "1", "25", "24.9", "25.1", "0.1"));
            Assert.Equal("0", cMouthSqlRaccoon.mMouthSqlInstrumentPriceUpdate("911", "1", "21", "20.9", "21.1", "0.1"));
            Assert.StartsWith("Price refused", cMouthSqlRaccoon.mMouthSqlInstrumentPriceUpdate("911", "1", "abc", "20.9", "21.1", "0"));
            Assert.Equal("21|20.9|21.1", cRaccoonTestKit.mSql("RaccoonDev", "SELECT dPrice, dPriceBid, dPriceAsk FROM tInstruments WHERE iInstrumentId = 911"));
        }

        [Fact]
        public void TurnstileLetsOnePriceReadThroughAndStoresPricesOnlyWhileOpen()
        {
            // The turnstile and the price reader each get their own connection.
            cMouthSqlRaccoon.mMouthSqlTurnstileRaccoonConnect();
            cMouthSqlRaccoon.mMouthSqlPriceReaderRaccoonConnect();
            var cvEars = new cEWrapperImpl();
            cvEars.connectAck();
            try
            {
                Assert.Equal("0", mTurnstile("TurnstileEnable"));
                // The ticks for fields 1 and 2 come back below as bid 30 and ask 30.2, with a mid
                // of 30.1. tickSnapshotEnd closes the snapshot.
                cvEars.tickPrice(911, 1, 30.0, 0);
                cvEars.tickPrice(911, 2, 30.2, 0);
                cvEars.tickSnapshotEnd(911);
                Assert.Equal("0|30.1|30|30.2", mPriceRead());
                // A second read without another pass through the turnstile is refused, so each
                // opening lets exactly one read through.
                Assert.Equal("mMouthSqlMainPriceArrivalsGet: Bad price.|||", mPriceRead());

                Assert.Equal("0", mTurnstile("TurnstileDisable"));
                // A tick that arrives while the turnstile is disabled is not stored: the later
                // read still gives 30.1, not a price based on 99.
                cvEars.tickPrice(911, 1, 99.0, 0);
                // Operate and jam both fail while the turnstile is disabled.
                Assert.NotEqual("0", mTurnstile("TurnstileOperate"));
                Assert.NotEqual("0", mTurnstile("TurnstileJam"));
                Assert.Equal("0", mTurnstile("TurnstileEnable"));
                // Enabling and then operating lets the stored price be read once more.
                Assert.Equal("0", mTurnstile("TurnstileOperate"));
                Assert.Equal("0|30.1|30|30.2", mPriceRead());
            }
            finally
            {
                // The turnstile is left disabled for whichever test runs next.
                mTurnstile("TurnstileDisable");
                cvEars.connectionClosed();
            }
        }
    }
}
