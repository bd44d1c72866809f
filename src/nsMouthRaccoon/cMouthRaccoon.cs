/*
 * Runs trading episodes, and a historical price download, against a broker through one shared
 * IBApi client socket, with the cMouthSqlRaccoon layer holding settings, instrument rows, order
 * records and stored prices. mMouthEpisode is the entry point: it opens SQL, reads control values,
 * connects to the broker, prices each instrument, places opening orders, waits for a fill, then
 * cancels unfilled orders or closes the open positions, and disconnects. Methods pass results as
 * strings, "0" meaning success and any other text being an error message. Most methods overwrite
 * the same static result and message fields, so each result must be read before the next call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using nsMouthSqlRaccoon;
using nsLog;
using System.Globalization;
using IBApi;

// This module is used by:  1) EyesRaccoon, which uses it to execute Gets and Inserts to the SQL Server Database (via the mMouthSql methods
//                          2) RaccoonMouth, which runs it to connect to the IB Brokerage application, to move data, commands and enquiries between
//                             RaccoonLeg and IB 
namespace nsMouthRaccoon
{
    /// <summary>
    /// Every member is static, so the configuration, the broker socket, the reader signal and the
    /// result fields below are one set of values for the whole process. Every caller reads and
    /// changes the same copies.
    /// </summary>
    public class cMouthRaccoon
    {
        // Public (all apps) parameters are generally initialised via AppSettings
        public static string sMouthEnvironmentProOrDev = System.Configuration.ConfigurationManager.AppSettings["sEnvironmentProOrDev"];
        /// <summary>
        /// Must be exactly "Tws" or "IbGateway" for mMouthBrokerConnectionEnvironmentStartup to
        /// pick one of the four port settings below; any other text leaves the chosen port at "-1".
        /// </summary>
        public static string sMouthBrokerTwsOrIbGateway = System.Configuration.ConfigurationManager.AppSettings["sBrokerTwsOrIbGateway"];
        /// <summary>
        /// Passed unchanged as the logging-type argument of every nsLog.cLogMessage.mLogMessage
        /// call in this class, so one setting controls how all of this class's messages are
        /// written.
        /// </summary>
        public static string sMouthWhatTypeOfLogging = System.Configuration.ConfigurationManager.AppSettings["sMouthWhatTypeOfLogging"];
        /// <summary>
        /// Text form of the priority threshold. It is converted once into
        /// iMouthMessagePriorityToAction, which every log call passes beside its own message
        /// priority of 1 to 4.
        /// </summary>
        public static string sMouthMessagePriorityToAction = System.Configuration.ConfigurationManager.AppSettings["sMouthMessagePriorityToAction"];
        /// <summary>
        /// The host handed to eConnect in mMouthBrokerRaccoonConnect; the same host is used
        /// whichever of the four ports is chosen.
        /// </summary>
        public static string sMouthBrokerIPAddress = System.Configuration.ConfigurationManager.AppSettings["sMouthBrokerIPAddress"];
        /// <summary>
        /// The four port settings stay as text until connect time, when mMouthBrokerRaccoonConnect
        /// converts the chosen one with Convert.ToInt32. A non-numeric port therefore fails only
        /// then, inside that method's catch, and is logged rather than stopping class start-up.
        /// </summary>
        public static string sMouthBrokerIPPortTwsDev = System.Configuration.ConfigurationManager.AppSettings["sBrokerIPPortTwsDev"];
        public static string sMouthBrokerIPPortTwsPro = System.Configuration.ConfigurationManager.AppSettings["sBrokerIPPortTwsPro"];
        public static string sMouthBrokerIPPortIbGatewayDev = System.Configuration.ConfigurationManager.AppSettings["sBrokerIPPortIbGatewayDev"];
        public static string sMouthBrokerIPPortIbGatewayPro = System.Configuration.ConfigurationManager.AppSettings["sBrokerIPPortIbGatewayPro"];

        /// <summary>
        /// The wrapper from nsEarsRaccoon owns the client socket and the reader signal. The two
        /// fields below take them once at class initialisation, so every broker call here and the
        /// reader thread started in mMouthBrokerRaccoonConnect work on the same objects, and
        /// messages from the broker are handled by this wrapper's callbacks, not by this class.
        /// </summary>
        private static nsEarsRaccoon.cEWrapperImpl cvMouthRaccoonEWrapper = new nsEarsRaccoon.cEWrapperImpl();
        /// <summary>
        /// Used for connect, disconnect, IsConnected, placeOrder and cancelOrder. Market-data and
        /// history requests go through cvMouthRaccoonEWrapper.fEarsEClientSocket, the same property
        /// this field was read from.
        /// </summary>
        private static IBApi.EClientSocket cvMouthRaccoonClientSocket = cvMouthRaccoonEWrapper.fEarsEClientSocket;
        /// <summary>
        /// Handed to each new EReader and waited on by the reader thread, which calls processMsgs
        /// each time the signal is raised.
        /// </summary>
        private static IBApi.EReaderSignal cvMouthRaccoonReaderSignal = cvMouthRaccoonEWrapper.cvEarsSignal;

        /// <summary>
        /// Nearly every method sets this just before returning it, so after any call it holds that
        /// call's result; callers compare it with "0" for success.
        /// </summary>
        public static string sMouthRaccoonValueToReturn; // value returned by each Eyes-related call to MouthRaccoon
        /// <summary>
        /// Holds results that are only logged or are replaced by the next call without a check.
        /// Nested calls overwrite it, so it must be read straight after the call that set it.
        /// </summary>
        public static string sMouthRaccoonReturnValueReceived; // used when the returned value from mMouthRaccoon should be ignored
        /// <summary>
        /// Built up before each log call and then passed to mLogMessage; several methods also
        /// return it as their error text, so its last value is the last message built anywhere in
        /// this class.
        /// </summary>
        public static string sMouthRaccoonMessageString; // used to build up the return message for logging,outside of flow of message ast method return value

        /// <summary>
        /// Captured once at class initialisation and never refreshed by a method in this class;
        /// code here that needs the current time reads System.DateTime.UtcNow directly.
        /// </summary>
        public static DateTime dtMouthUtcNow = DateTime.UtcNow;
        /// <summary>
        /// Convert.ToInt32 turns a missing, null setting into 0 but throws on non-numeric text.
        /// Because this runs in the static initialiser, such text makes the first use of the class
        /// fail.
        /// </summary>
        public static int iMouthMessagePriorityToAction = Convert.ToInt32(sMouthMessagePriorityToAction);

        // This is necessary so that the log file goes to a new line when using Notepad
        public static string sMouthCrLf = "\n                                                 ";

        // Introduces a global log name variable, and sets to -1 to signal use of the default log file name in the program
        public static string sMouthLogFile = "-1";

        /// <summary>
        /// Runs one episode and returns "0" on every normal exit, or the error message when
        /// mMouthSqlEpisodeDatabaseStart returns a non-"0" code. The first parameter picks the
        /// path: "GetHistoricalPrices" runs the download only, any other text is a programme name
        /// whose settings come from SQL. Broker connection, price gathering, order placement and
        /// the waits all block the calling thread, so one call can last from seconds to many hours.
        /// Each path closes the main SQL connection before it returns.
        /// </summary>
        public static string mMouthEpisode(string sMouthEpisodeParameter1, string sMouthEpisodeParameter2, string sMouthEpisodeParameter3, string sMouthEpisodeParameter4)
        {
            // The first two parameters carry the programme name and its argument into every SQL
            // lookup made during this episode.
            string sProgrammeName = sMouthEpisodeParameter1;
            string sProgrammeArgumentAlpha = sMouthEpisodeParameter2;
            string sProgrammeSection;

            // Call mMouthSqlEpisodeDatabaseStart to get the:
            // 1) holding times between ProgrammeSections
            // 2) what PriceFieldId should be used for the first batch of prices
            // 3) Whether the programme has been enabled
            // 4) what the next available episode number is

            string sHoldTimeBeforeGettingPricesSeconds = "-1";
            // "-1" is the placeholder this class uses for a value not yet set; each of these is
            // overwritten by the out parameters of mMouthSqlEpisodeDatabaseStart before it is
            // read.
            string sHoldTimeBeforeClosingOrdersSeconds = "-1";
            string sHoldTimeBeforeClosingTradesSeconds = "-1";
            int iHoldTimeBeforeGettingPricesSeconds = -1;
            string sOrdersPlaceYesOrNo = "-1";
            string sPriceFieldId = "-1";
            string sOrdersAction = "-1";
            string sSequenceNumberMax = "-1";
            string sLotValueDollarsTarget = "-1";
            string sProgrammeEnabledYesOrNo = "-1";
            string sEpisodeId = "-1";
            string sEpisodeEndStatus;
            string sPositionOpenYesOrNo = "-1";
            string sWhichOrders = "-1";
            string sEpisodeStatus = "-1";
            string sWaitForWhatNetPosition = "-1";
            string sAllOrNone = "-1";
            // mMouthOrdersCancel skips any order id whose text equals this value exactly, so with
            // "0" every listed id is cancelled unless one of them is the text "0".
            string sOrderIdToSkip = "0";
            // Only written into mMouthOrdersCancel's log lines, to show which caller asked for the
            // cancel.
            string sCalledFromThread = "Mouth";
            // Set to "All" before the opening wait, so the position lookup there covers every
            // order rather than one id.
            string sOrderId = "-1";
            // Filled by mMouthSqlEpisodeDatabaseStart and used only when closing positions, as the
            // number of seconds between re-pricings of each closing order.
            string sPriceChangeIntervalSeconds = "-1";

            // Start Database connection
            sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonConnect();
            // Both the main and the price-reader connections are opened through the SQL class
            // before either branch runs. Each result overwrites the last without a check, so a
            // failed connect shows up only in the later SQL calls.
            sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlPriceReaderRaccoonConnect();

            // Empty for the historical path. The episode path sets a named section before each
            // stage, and every SQL lookup receives the current section.
            sProgrammeSection = "";

            // A case-sensitive exact match; only this text takes the download path, which skips
            // the episode settings and all of the enable checks below.
            if (sMouthEpisodeParameter1 == "GetHistoricalPrices")
            {
                // The broker must be connected before the download because
                // mMouthGetHistoricalPrice sends its requests on the shared socket. The start-up
                // result is not checked here.
                sMouthRaccoonReturnValueReceived = mMouthBrokerConnectionEnvironmentStartup();

                // Blocks for about 195 seconds per weekday in the range, as traced in
                // mMouthGetHistoricalPrices, before the shutdown below runs.
                sMouthRaccoonReturnValueReceived = mMouthGetHistoricalPrices(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection);

                // Disables the price turnstile, disconnects the broker and closes the turnstile
                // SQL connection, in that order.
                sMouthRaccoonReturnValueReceived = mMouthBrokerConnectionEnvironmentShutdown();

                sMouthRaccoonMessageString = "mMouthEpisode: BrokerConnectionEnvironment Shutdown complete, with returncode:: " + sMouthRaccoonReturnValueReceived + sMouthCrLf + " Raccoon Application continues to run."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonDisConnect();

                // The download's own result was logged by its inner calls but is not passed on;
                // this path always reports "0" to the caller.
                sMouthRaccoonValueToReturn = "0";

                return sMouthRaccoonValueToReturn;



            }
            else
            {
                // Section names are passed to every SQL call below, so the database side can tell
                // which stage of the episode is asking.
                sProgrammeSection = "ProgrammeSection1";

                #region Database to retrieve programme control values
                // Fills all control values in one call. Besides a numeric id, sEpisodeId may come
                // back as "running" or "weekend", which the filter below treats as reasons to stop
                // before any broker work starts.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlEpisodeDatabaseStart(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, out sHoldTimeBeforeGettingPricesSeconds, out sHoldTimeBeforeClosingOrdersSeconds, out sHoldTimeBeforeClosingTradesSeconds, out sOrdersPlaceYesOrNo, out sProgrammeEnabledYesOrNo, out sEpisodeId, out sPriceFieldId, out sOrdersAction, out sSequenceNumberMax, out sLotValueDollarsTarget, out sPriceChangeIntervalSeconds);

                // Overrides whatever action the database returned, so every opening order in this
                // episode is requested with the action "generate"; mMouthSqlOrderPlaceDatabase
                // then returns the action actually sent to the broker.
                sOrdersAction = "generate";

                sMouthRaccoonMessageString = "mMouthEpisode: mMouthSqlEpisodeDatabaseStart completed, with the following parameters output: " + sMouthCrLf
                                                                        + "sHoldTimeBeforeGettingPricesSeconds: " + sHoldTimeBeforeGettingPricesSeconds + sMouthCrLf
                                                                        + "sHoldTimeBeforeClosingOrdersSeconds: " + sHoldTimeBeforeClosingOrdersSeconds + sMouthCrLf
                                                                        + "sHoldTimeBeforeClosingTradesSeconds: " + sHoldTimeBeforeClosingTradesSeconds + sMouthCrLf
                                                                        + "sOrdersPlaceYesOrNo: " + sOrdersPlaceYesOrNo + sMouthCrLf
                                                                        + "sProgrammeEnabledYesOrNo: " + sProgrammeEnabledYesOrNo + sMouthCrLf
                                                                        + "sEpisodeId: " + sEpisodeId + sMouthCrLf
                                                                        + "sPriceFieldId: " + sPriceFieldId + sMouthCrLf
                                                                        + "sSequenceNumberMax: " + sSequenceNumberMax + sMouthCrLf
                                                                        + "sPriceChangeIntervalSeconds: " + sPriceChangeIntervalSeconds;

                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                #endregion

                #region Enablment Filter

                // The checks run in this order, so a "running" or "weekend" episode id wins over a
                // disabled flag or a non-zero return code. Every exit here closes only the main
                // SQL connection, as the broker is not connected yet, and the first three return
                // "0" so the caller treats them as normal skips.
                if (sEpisodeId == "running")
                {
                    sMouthRaccoonMessageString = "mMouthEpisode: sEpisodeId is running, so a previous episode is still running. Exiting this episode, without logging a new EpisodeId"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonDisConnect();
                    sMouthRaccoonValueToReturn = "0";
                    return sMouthRaccoonValueToReturn;
                }
                else if (sEpisodeId == "weekend")
                {
                    sMouthRaccoonMessageString = "mMouthEpisode: Current day is a weekend day, so the stock market is closed. Exiting this episode, without logging a new EpisodeId"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonDisConnect();
                    sMouthRaccoonValueToReturn = "0";
                    return sMouthRaccoonValueToReturn;
                }
                else if (sProgrammeEnabledYesOrNo == "no")
                {
                    sMouthRaccoonMessageString = "mMouthEpisode: sProgrammeEnabledYesOrNo is set to no. Exiting episode."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonDisConnect();
                    sMouthRaccoonValueToReturn = "0";
                    return sMouthRaccoonValueToReturn;

                }
                else if (sMouthRaccoonReturnValueReceived != "0")
                {
                    // Logged at priority 1, unlike the skips above, and the message itself becomes
                    // the return value, so the caller sees a result other than "0".
                    sMouthRaccoonMessageString = "mMouthEpisode: mMouthSqlEpisodeDatabaseStart returned non zero code, so the episode has no settings. Exiting episode: " + sMouthRaccoonReturnValueReceived; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonDisConnect();
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
                #endregion



                else
                {
                    // From here on the episode is live: the broker is connected and prices, orders
                    // and waits follow in a fixed order.
                    sProgrammeSection = "ProgrammeSection2";

                    #region Turn on Turnstile and Connect mouth to broker
                    // Opens the turnstile SQL connection, connects to the broker and enables price
                    // arrivals. The result is only logged, and the episode goes on to request
                    // prices whatever it returned.
                    sMouthRaccoonReturnValueReceived = mMouthBrokerConnectionEnvironmentStartup();
                    sMouthRaccoonMessageString = "mMouthEpisode: BrokerConnectionEnvironment Startup complete, with returncode:: " + sMouthRaccoonReturnValueReceived; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    #endregion


                    #region Get Prices section
                    // Price gathering must come before order placement, because mMouthOrderPlace
                    // reads the stored instrument price from SQL when it sets each limit.
                    sProgrammeSection = "ProgrammeSection3";

                    // The trading phase chooses both the price offset fraction (open or close) and
                    // whether orders join a one-cancels-all group in mMouthOrderPlace. It stays
                    // "Opening" until the wait for a fill ends.
                    sEpisodeStatus = "Opening";

                    sMouthRaccoonMessageString = "mMouthEpisode: !!!! Sleeping for sHoldTimeBeforeGettingPricesSeconds before getting prices " + sMouthCrLf
                                                                            + "sHoldTimeBeforeGettingPricesSeconds: " + sHoldTimeBeforeGettingPricesSeconds; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                    try
                    {
                        // For example "30" sleeps 30000 ms. Text that is not an integer, or a
                        // negative value that makes Thread.Sleep throw, lands in the catch, which
                        // logs the value and carries on without waiting.
                        iHoldTimeBeforeGettingPricesSeconds = Convert.ToInt32(sHoldTimeBeforeGettingPricesSeconds);
                        Thread.Sleep(1000 * iHoldTimeBeforeGettingPricesSeconds);
                        sMouthRaccoonMessageString = "mMouthEpisode: !!!! Sleep complete "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                    }
                    catch
                    {
                        sMouthRaccoonMessageString = "mMouthEpisode: !!!! CATCH statment in sleeping before getting prices " + sMouthCrLf
                                                                                + "sHoldTimeBeforeGettingPricesSeconds: " + sHoldTimeBeforeGettingPricesSeconds; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    }

                    // Logs the inputs of the price walk so the section name can be matched with
                    // the SQL side's records.
                    sMouthRaccoonMessageString = "mMouthEpisode: Running mMouthInstrumentPricesByProgrammeGetAndSave, with the following parameters: " + sMouthCrLf
                                                                                    + "sProgrammeName: " + sProgrammeName + sMouthCrLf
                                                                                    + "sProgrammeArgumentAlpha: " + sProgrammeArgumentAlpha + sMouthCrLf
                                                                                    + "sProgrammeSection: " + sProgrammeSection; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                    // Gets and stores a fresh price for every instrument of the programme so that
                    // order placement works from current prices. Its result is not checked; the
                    // episode goes on to orders either way.
                    sMouthRaccoonReturnValueReceived = mMouthInstrumentPricesByProgrammeGetAndSave(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sSequenceNumberMax);

                    
                    #endregion

                    #region AddUseOneCancelsAlloption

                    // Order placement is the only stage that depends on the enable flag for
                    // orders; the waits and closes below run whether or not any order was sent.
                    sProgrammeSection = "ProgrammeSection4";

                    // mMouthBrokerOrderPlace sets AllOrNone only for the exact text "True", so
                    // "False" lets every opening order fill in part.
                    sAllOrNone = "False";

                    // Only the exact text "yes" places orders; any other value, including "-1",
                    // goes to the else branch.
                    if (sOrdersPlaceYesOrNo == "yes")
                    {
                            sMouthRaccoonMessageString = "mMouthEpisode: Running mMouthOrdersByProgrammePlace..";
                            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                            // Places one opening limit order per programme instrument, all in the
                            // same one-cancels-all group; the result is not checked.
                            sMouthRaccoonReturnValueReceived = mMouthOrdersByProgrammePlace(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sEpisodeId, sSequenceNumberMax, sPriceFieldId, sOrdersAction, sLotValueDollarsTarget, sEpisodeStatus, sAllOrNone);
                    }
                    else
                    {
                            sMouthRaccoonMessageString = "mMouthEpisode: Not placing orders, as sOrdersPlaceYesOrNo is not set to yes"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    }

                    #endregion

                    #region Wait for the Position to open from orders

                    // The wait below is the only way the episode learns that an order has traded;
                    // it reads the position count from SQL, which the wrapper's callbacks keep up
                    // to date.
                    sProgrammeSection = "ProgrammeSection5NetsCast";

                    sMouthRaccoonMessageString = "mMouthEpisode: All orders placed. Now waiting for the order wait period (typically 10 minutes) to see whether of these orders trade"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                    // The wait returns as soon as the open-position count is non-zero, that is
                    // once any opening order has filled at least in part.
                    sWaitForWhatNetPosition = "yes";

                    sOrderId = "All";
                    // Passing "0" as the re-pricing interval turns off the re-pricing branch
                    // inside the wait, so opening orders keep their prices; "All" asks the SQL
                    // layer about every order rather than one id. The state found comes back in
                    // sPositionOpenYesOrNo.
                    sMouthRaccoonReturnValueReceived = mMouthWaitForNetTradingPosition(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sEpisodeId, sHoldTimeBeforeClosingOrdersSeconds, sWaitForWhatNetPosition, out sPositionOpenYesOrNo, sOrderId, "0", sEpisodeStatus);

                    int iHoldTimeBeforeClosingTradesSeconds = -1;
                    // Converted before the branch because the trade branch uses it both for the
                    // close time in its log line and for its sleep; non-numeric text throws here,
                    // and this method has no catch around it.
                    iHoldTimeBeforeClosingTradesSeconds = Convert.ToInt32(sHoldTimeBeforeClosingTradesSeconds);

                    #endregion

                    // The stages below split on whether the wait saw a fill.
                    sProgrammeSection = "ProgrammeSection6";

                    // From here on any order placed uses the close offset fraction.
                    sEpisodeStatus = "Closing";

                    // If there is no open position after the wait above, cancel all orders and exit
                    if (sPositionOpenYesOrNo == "no")
                    {
                        // Only "no" takes this branch. The wait leaves "no" when the hold time ran
                        // out with no fill, and also when the hold time was 0 or less, since the
                        // wait loop then never runs.
                        sMouthRaccoonMessageString = "mMouthEpisode: mMouthWaitForNetTradingPosition: " + sMouthCrLf
                                                                            + "Completed mMouthWaitForNetTradingPosition loop," + sMouthCrLf
                                                                            + " for time length: " + sHoldTimeBeforeClosingOrdersSeconds + sMouthCrLf
                                                                            + " without any trades. " + sMouthCrLf
                                                                            + "Now moving on to close the orders and complete the episode"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");


                        #region Close all unfilled and partial filled orders
                        // Selects orders that are unfilled or only partly filled, so every opening
                        // order still working at the broker is cancelled.
                        sWhichOrders = "UnFilledPartialFilled";
                        // Each cancel is only sent here; the broker confirms it later through the
                        // wrapper.
                        sMouthRaccoonReturnValueReceived = mMouthOrdersCancel(sWhichOrders, sOrderIdToSkip, sCalledFromThread);

                        sMouthRaccoonMessageString = "mMouthEpisode: Orders closed. Now waiting for 10 seconds for the Broker notifies " + sMouthCrLf + "these closures through the ears thread, to mark them as closed in the SQL database." + sMouthCrLf + "(if this is not done, they continue to show as -Submitted- in tOrdersArchive."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                        // Gives the ears thread time to record the broker's cancel notices in SQL
                        // before the episode is marked complete and the broker connection is shut.
                        Thread.Sleep(5000);
                        #endregion


                        sEpisodeEndStatus = "completed";
                        // Marks the episode "completed" in the database before the broker
                        // connection is closed.
                        sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlEpisodeDatabaseEnd(sEpisodeId, sEpisodeEndStatus);

                        // Shutdown runs after the episode is recorded as ended, so the turnstile
                        // stops storing prices only once nothing else needs them.
                        sMouthRaccoonReturnValueReceived = mMouthBrokerConnectionEnvironmentShutdown();
                        sMouthRaccoonMessageString = "mMouthEpisode: BrokerConnectionEnvironment Shutdown complete, with returncode:: " + sMouthRaccoonReturnValueReceived + sMouthCrLf + " Raccoon Application continues to run."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                        // The main SQL connection is closed last, after every SQL write of this
                        // episode.
                        sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonDisConnect();
                        sMouthRaccoonValueToReturn = "0";
                        return sMouthRaccoonValueToReturn;
                    }
                    // If there is an open position after the wait above...
                    else
                    {
                        // The log line works out the close time as the current UTC time plus the
                        // trade hold time; with 300 seconds and a current time of 14:00:00 it
                        // shows 14:05:00, in the current culture's long time format.
                        sMouthRaccoonMessageString = "mMouthEpisode: mMouthWaitForNetTradingPosition: TRADE!" + sMouthCrLf
                                                                            + "One(or more) of the orders has traded." + sMouthCrLf
                                                                            + "(So now abandoning the wait)." + sMouthCrLf + sMouthCrLf
                                                                            + "Now starting the wait for the trade wait period, which is:" + sMouthCrLf
                                                                            + "sHoldTimeBeforeClosingTradesSeconds: " + sHoldTimeBeforeClosingTradesSeconds + " seconds." + sMouthCrLf
                                                                            + " to allow the market to return to normality." + sMouthCrLf
                                                                            + "(before then closing all open trade positions, and exiting the episode)" + sMouthCrLf
                                                                            + sMouthCrLf
                                                                            + "This will happen at UTC time: "
                                                                            + System.DateTime.UtcNow.AddSeconds(iHoldTimeBeforeClosingTradesSeconds).ToLongTimeString(); nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                        // While the system gathers the new broker data, sleep for the wait period
                        Thread.Sleep(iHoldTimeBeforeClosingTradesSeconds * 1000);

                        // After the hold, every open position is closed with an opposite order.
                        sProgrammeSection = "ProgrammeSection7";

                        // Logged before the close walk, which can take hours, so the log shows
                        // when closing began.
                        sMouthRaccoonMessageString = "mMouthEpisode: Now close the open Trade positions. "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                        // 1) So we only select the currently open position(s)
                        sWhichOrders = "PartialFilledFullyFilled";

                        // Closing orders are also sent without all-or-none.
                        sAllOrNone = "False";

                        // Closes positions one at a time. For each, mMouthPositionClose blocks
                        // until that position is flat or its eight-hour wait runs out, so this
                        // call can take many hours when several positions are open.
                        sMouthRaccoonReturnValueReceived = mMouthPositionsAllClose(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sWhichOrders, sEpisodeStatus, sAllOrNone, sPriceChangeIntervalSeconds);

                        sEpisodeEndStatus = "Wait 5 seconds at the end";
                        // A short pause after the closes, before the episode is recorded as ended.
                        Thread.Sleep(5000);


                        #region Close the Episode step 1 of 2
                        // The section name is set for logging only; no SQL call follows under this
                        // name before the episode ends.
                        sProgrammeSection = "ProgrammeSection9";
                        #endregion

                        sMouthRaccoonMessageString = "mMouthEpisode: : mMouthWaitForNetTradingPosition complete. The closing order(s) have now tradedExiting Episode with success."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                        // Records the end status the same way as the no-fill branch, so both paths
                        // leave the episode "completed".
                        sEpisodeEndStatus = "completed";
                        sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlEpisodeDatabaseEnd(sEpisodeId, sEpisodeEndStatus);

                        // Shutdown follows the same order as in the no-fill branch: turnstile off,
                        // broker off, turnstile SQL closed.
                        sMouthRaccoonReturnValueReceived = mMouthBrokerConnectionEnvironmentShutdown();
                        sMouthRaccoonMessageString = "mMouthEpisode: BrokerConnectionEnvironment Shutdown complete, with returncode:: " + sMouthRaccoonReturnValueReceived + sMouthCrLf + " Raccoon Application continues to run."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                        // Now disconnect from sql   
                        sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonDisConnect();
                        sMouthRaccoonValueToReturn = "0";
                        return sMouthRaccoonValueToReturn;
                    }
                }
            }
        }
        /// <summary>
        /// Steps through sequence numbers 1 to sSequenceNumberMax, looking up each instrument in
        /// SQL and getting and saving its price. Sequence 1 is handled before the loop, so it is
        /// always fetched even when the maximum is 0 or not a number; with "3" the numbers run 1,
        /// 2, 3. Non-zero results of the inner calls are not checked, and only an exception ends
        /// the walk, returning the catch message. Returns "0" when the walk finishes.
        /// </summary>
        public static string mMouthInstrumentPricesByProgrammeGetAndSave(string sProgrammeName, string sProgrammeArgumentAlpha, string sProgrammeSection, string sSequenceNumberMax)
        {

            // The text and integer forms of the current sequence number are kept side by side: the
            // integer drives the loop, the text goes to SQL.
            string sSequenceNumberNow = "1";
            int iSequenceNumberNow = 1;
            int iSequenceNumberMax = -1;

            // The same value is passed with every instrument's price to
            // mMouthSqlInstrumentPriceUpdate, which decides what it means.
            string sRejectPriceFractionGreaterThan = "0";
            string sPriceValue = "-1";
            string sPriceBidValue = "-1";
            string sPriceAskValue = "-1";

            // Fixed at "1" here, whatever price field id the episode settings named; both the
            // price read and the price update receive it.
            string sPriceFieldId = "1";


            // a) Ascertain the maximum sequence number from table, for loop operation

            sMouthRaccoonMessageString = "mMouthInstrumentPricesByProgrammeGetAndSave: Calling mMouthSqlInstrumentDetailsGet() with sProgrammeName = " + sProgrammeName + " .."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            // Each lookup fills all of these through out parameters, so one sequence number's
            // values are fully replaced by the next.
            string sInstrumentId = "-1";
            string sSymbolName = "-1";
            string sSecTypeName = "-1";
            string sExchangeName = "-1";
            string sCurrencyBaseName = "-1";
            string sOrderPriceOpenOffsetFraction = "-1";
            string sOrderPriceCloseOffsetFraction = "-1";
            string sTradableYesOrNo = "-1";
            string sPositionSize = "-1";

            // Last parameter set to -1 to not filter on InstrumentPrice
            string sInstrumentId_Parameter = "-1";

            #region Convert string to int - and abort if fails
            try
            {
                // TryParse does not throw on bad text; it leaves iSequenceNumberMax at 0, so the
                // loop below is skipped and only sequence 1 is priced.
                Int32.TryParse(sSequenceNumberMax, out iSequenceNumberMax);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthInstrumentPricesByProgrammeGetAndSave: Error converting sSequenceNumberMax string to int. Aborting.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 2, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion Convert string to int - and abort if fails

            #region Get Instrument details for first sequence number
            try
            {
                // Sequence 1 is read first; its details feed the first price request below.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlInstrumentDetailsGet(out sInstrumentId, out sSymbolName, out sSecTypeName, out sExchangeName, out sCurrencyBaseName, out sOrderPriceOpenOffsetFraction, out sOrderPriceCloseOffsetFraction, out sTradableYesOrNo, out sPositionSize, sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sSequenceNumberNow, sInstrumentId_Parameter);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthInstrumentPricesByProgrammeGetAndSave: !!!! " + sMouthCrLf + "Catch entered when calling first mMouthSqlInstrumentDetailsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion Get Instrument details for first sequence number


            sMouthRaccoonMessageString = "mMouthInstrumentPricesByProgrammeGetAndSave:" + sMouthCrLf
                                                                            + "sSequenceNumberNow is: " + sSequenceNumberNow + sMouthCrLf
                                                                            + "sSequenceNumberMax is: " + sSequenceNumberMax + sMouthCrLf
                                                                            + "sInstrumentId is: " + sInstrumentId + sMouthCrLf
                                                                            + "sSymbolName is: " + sSymbolName + sMouthCrLf
                                                                            + "sSecTypeName is: " + sSecTypeName + sMouthCrLf
                                                                            + "sExchangeName is: " + sExchangeName + sMouthCrLf
                                                                            + "sCurrencyBaseName is: " + sCurrencyBaseName + sMouthCrLf
                                                                            + "sTradableYesOrNo is: " + sTradableYesOrNo;
            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            
            // Reset before each request; mMouthInstrumentPriceGetAndSave sets its own out values
            // to "-1" on entry in any case.
            sPriceValue = "-1.0";


            #region Get and save the price
            try
            {
                // Requests a broker snapshot, reads the arrived prices from SQL and stores them;
                // the out price values are only kept for the next pass to overwrite.
                sMouthRaccoonReturnValueReceived = mMouthInstrumentPriceGetAndSave(out sPriceValue, out sPriceBidValue, out sPriceAskValue, sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sPriceFieldId, sRejectPriceFractionGreaterThan);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthInstrumentPricesByProgrammeGetAndSave: !!!! " + sMouthCrLf + "Catch entered when calling first mMouthInstrumentPriceGetAndSave !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion Get and save price


            // b) Call the method that gets and saves the prices, passing it:
            // 1) the instrumentid, symbolname etc:

            iSequenceNumberNow++;

            #region Looping through df_ManyTBills rows
            // Runs for sequence numbers 2 up to the maximum inclusive; a maximum of 3 gives two
            // more passes, and a maximum of 1 or less gives none.
            while (iSequenceNumberNow <= iSequenceNumberMax)
            {
                // Converted to text because the SQL lookup takes the sequence number as a string.
                sSequenceNumberNow = iSequenceNumberNow.ToString();

                //Last parameter variable to required non filtering value
                sInstrumentId_Parameter = "-1";

                #region Get Instrument details for sequence number now
                try
                {
                    // Each pass re-reads the instrument by its sequence number, so the order of
                    // rows in the programme table sets the order of price requests.
                    sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlInstrumentDetailsGet(out sInstrumentId, out sSymbolName, out sSecTypeName, out sExchangeName, out sCurrencyBaseName, out sOrderPriceOpenOffsetFraction, out sOrderPriceCloseOffsetFraction, out sTradableYesOrNo, out sPositionSize, sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sSequenceNumberNow, sInstrumentId_Parameter);
                }
                catch
                {
                    sMouthRaccoonMessageString = "mMouthInstrumentPricesByProgrammeGetAndSave: !!!! " + sMouthCrLf + "Catch entered when calling subsequents mMouthSqlInstrumentDetailsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
               #endregion Get Instrument details for sequence number now

                sMouthRaccoonMessageString = "mMouthInstrumentPricesByProgrammeGetAndSave:" + sMouthCrLf
                                                                                + "iSequenceNumberNow is: " + sSequenceNumberNow + sMouthCrLf
                                                                                + "sSequenceNumberMax is: " + sSequenceNumberMax + sMouthCrLf
                                                                                + "sInstrumentId is: " + sInstrumentId + sMouthCrLf
                                                                                + "sSymbolName is: " + sSymbolName + sMouthCrLf
                                                                                + "sSecTypeName is: " + sSecTypeName + sMouthCrLf
                                                                                + "sExchangeName is: " + sExchangeName + sMouthCrLf
                                                                                + "sCurrencyBaseName is: " + sCurrencyBaseName + sMouthCrLf
                                                                                + "sTradableYesOrNo is: " + sTradableYesOrNo;
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA"); 
                
                sPriceValue = "-1.0";


                #region Get and save the price
                try
                {
                    sMouthRaccoonReturnValueReceived = mMouthInstrumentPriceGetAndSave(out sPriceValue, out sPriceBidValue, out sPriceAskValue, sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sPriceFieldId, sRejectPriceFractionGreaterThan);
                }
                catch
                {
                    sMouthRaccoonMessageString = "mMouthInstrumentPricesByProgrammeGetAndSave: !!!! " + sMouthCrLf + "Catch entered when calling subsequent mMouthInstrumentPriceGetAndSave !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
                #endregion Get and save the price

                // Advanced after the price step, so a thrown exception returns before the counter
                // moves.
                iSequenceNumberNow++;
            }
            #endregion Looping through df_ManyTBills rows

            // "0" only means the walk finished; single instruments may still have failed inside,
            // which is only visible in the log.
            sMouthRaccoonValueToReturn = "0";
            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Places one opening limit order per sequence number, 1 to sSequenceNumberMax, in the same
        /// walk shape as the price method above: look up the instrument, pick the offset fraction
        /// for the trading phase, then call mMouthOrderPlace. All orders of one call share a
        /// one-cancels-all group name built from the episode id. Sequence 1 is always attempted;
        /// results of mMouthOrderPlace, including its refusals, are not checked, and only an
        /// exception stops the walk.
        /// </summary>
        public static string mMouthOrdersByProgrammePlace(string sProgrammeName, string sProgrammeArgumentAlpha, string sProgrammeSection, string sEpisodeId, string sSequenceNumberMax, string sPriceFieldId, string sOrdersAction, string sLotValueDollarsTarget, string sTradingPhase, string sAllOrNone)
        {

            string sSequenceNumberNow = "1";
            int iSequenceNumberNow = 1;
            int iSequenceNumberMax;
           
            // Every order from this method is a limit order, so mMouthBrokerOrderPlace sets a
            // limit price on each.
            string sOrderType = "LMT";
            // Passed as "-1" for opening orders; the SQL order step receives
            // sLotValueDollarsTarget alongside it.
            string sPositionSize = "-1";
            string sOrderPriceOffsetFraction = "-1";
            string sOrderId = "-1";
            // Receives the new order id from each mMouthOrderPlace call but is not kept between
            // passes.
            string sOrderIdCreated = "-1";

            #region Get Instrument details for first sequence number

            sMouthRaccoonMessageString = "mMouthOrdersByProgrammePlace: Calling mMouthSqlInstrumentDetailsGet() with: " + sMouthCrLf +
                                                                        " sProgrammeName = " + sProgrammeName + sMouthCrLf +
                                                                        " sProgrammeSection = " + sProgrammeSection + sMouthCrLf +
                                                                        " sEpisodeId = " + sEpisodeId + sMouthCrLf +
                                                                        " sSequenceNumberMax = " + sSequenceNumberMax;
            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            string sSymbolName = "-1";
            string sSecTypeName = "-1";
            string sExchangeName = "-1";
            string sCurrencyBaseName = "-1";
            string sInstrumentId = "-1";
            string sOrderPriceOpenOffsetFraction = "-1";
            string sOrderPriceCloseOffsetFraction = "-1";
            string sTradableYesOrNo = "-1";
            string sInstrumentPrice = "-1";
            string sOcaGroup = "-1";

            // For episode id "57" the group is "OCAA57", so orders from episodes with different
            // ids fall into different groups.
            sOcaGroup = "OCAA" + sEpisodeId;

            #endregion

            #region Get Instrument
            try
            {
                // Here the ninth out value is read as the instrument's stored price, which
                // mMouthOrderPlace passes on to the SQL order step.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlInstrumentDetailsGet(out sInstrumentId, out sSymbolName, out sSecTypeName, out sExchangeName, out sCurrencyBaseName, out sOrderPriceOpenOffsetFraction, out sOrderPriceCloseOffsetFraction, out sTradableYesOrNo, out sInstrumentPrice, sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sSequenceNumberNow, "-1");

            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthOrdersByProgrammePlace: !!!! " + sMouthCrLf + "Catch entered when calling first mMouthSqlInstrumentDetailsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion
            
            try
            {
                // TryParse always assigns its out value, giving 0 for bad text, which skips the
                // loop so only sequence 1 gets an order.
                Int32.TryParse(sSequenceNumberMax, out iSequenceNumberMax);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthOrdersByProgrammePlace: Error converting sSequenceNumberMax string to int. Aborting.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 2, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }


            // This order pricing assumes that the same sOrderPriceOffsetFraction will be applied to the market subsequently, as well
            sOrderPriceOffsetFraction = "-1";
            // Only "Opening" or "Closing" pick a fraction; any other phase text leaves the offset
            // at "-1".
            if (sTradingPhase == "Opening")
            {
                sOrderPriceOffsetFraction = sOrderPriceOpenOffsetFraction;
            }

            if (sTradingPhase == "Closing")
            {
                sOrderPriceOffsetFraction = sOrderPriceCloseOffsetFraction;
            }




            // The log line records the offset actually used beside both candidate fractions, so a
            // wrong phase shows up as "-1" here.
            sMouthRaccoonMessageString = "mMouthOrdersByProgrammePlace:" + sMouthCrLf
                                                                        + "sSequenceNumberNow is: " + sSequenceNumberNow + sMouthCrLf
                                                                        + "sSequenceNumberMax is: " + sSequenceNumberMax + sMouthCrLf
                                                                        + "sEpisodeId is: " + sEpisodeId + sMouthCrLf
                                                                        + "sOcaGroup is: " + sOcaGroup + sMouthCrLf
                                                                        + "sAllOrNone is: " + sAllOrNone + sMouthCrLf
                                                                        + "sInstrumentId is: " + sInstrumentId + sMouthCrLf
                                                                        + "sSymbolName is: " + sSymbolName + sMouthCrLf
                                                                        + "sSecTypeName is: " + sSecTypeName + sMouthCrLf
                                                                        + "sExchangeName is: " + sExchangeName + sMouthCrLf
                                                                        + "sCurrencyBaseName is: " + sCurrencyBaseName + sMouthCrLf
                                                                        + "sOrderPriceOpenOffsetFraction is: " + sOrderPriceOpenOffsetFraction + sMouthCrLf
                                                                        + "sOrderPriceCloseOffsetFraction is: " + sOrderPriceCloseOffsetFraction + sMouthCrLf
                                                                        + "sOrderPriceOffsetFraction is: " + sOrderPriceOffsetFraction + sMouthCrLf
                                                                        + "sPriceFieldId is: " + sPriceFieldId + sMouthCrLf
                                                                        + "sTradableYesOrNo is: " + sTradableYesOrNo + sMouthCrLf
                                                                        + "sInstrumentPrice is: " + sInstrumentPrice;
            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            // An order id of "0" asks mMouthOrderPlace for a new order rather than a change to an
            // existing one.
            sOrderId = "0";

            try
            {
                // Group name and all-or-none text from the caller go to every order; with phase
                // "Opening" mMouthOrderPlace attaches the group.
                sMouthRaccoonReturnValueReceived = mMouthOrderPlace(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sEpisodeId, sOcaGroup, sAllOrNone, sSequenceNumberNow, sSequenceNumberMax, sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sOrderPriceOffsetFraction, sTradableYesOrNo, sOrderType, sOrdersAction, sPriceFieldId, sInstrumentPrice, sLotValueDollarsTarget, sPositionSize, sTradingPhase, sOrderId, out sOrderIdCreated);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthPriceByProgrammeAndSequenceNumGetAndSave: !!!! " + sMouthCrLf + "Catch entered when calling first mMouthInstrumentPriceGetAndSave !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

            // Advanced only after the first order step returned without an exception.
            iSequenceNumberNow++;

            sOrderPriceOpenOffsetFraction = "-1";
            sOrderPriceCloseOffsetFraction = "-1";

            #region Looping through df_ManyTBills rows

            // Runs for sequence numbers 2 up to the maximum inclusive, repeating the lookup, phase
            // choice and order step for each.
            while (iSequenceNumberNow <= iSequenceNumberMax)
            {

                sSequenceNumberNow = iSequenceNumberNow.ToString();

                #region Get Instrument
                try
                {
                    // Looks up the instrument for the current sequence number; "-1" as the last
                    // argument means no order-id filter.
                    sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlInstrumentDetailsGet(out sInstrumentId, out sSymbolName, out sSecTypeName, out sExchangeName, out sCurrencyBaseName, out sOrderPriceOpenOffsetFraction, out sOrderPriceCloseOffsetFraction, out sTradableYesOrNo, out sInstrumentPrice, sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sSequenceNumberNow, "-1");
                }
                catch
                {
                    sMouthRaccoonMessageString = "mMouthOrdersByProgrammePlace: !!!! " + sMouthCrLf + "Catch entered when calling subsequents mMouthSqlInstrumentDetailsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
                #endregion

                // This order pricing assumes that the same sOrderPriceOffsetFraction will be applied to the market subsequently, as well
                sOrderPriceOffsetFraction = "-1";
                if (sTradingPhase == "Opening")
                {
                    sOrderPriceOffsetFraction = sOrderPriceOpenOffsetFraction;
                }

                if (sTradingPhase == "Closing")
                {
                    sOrderPriceOffsetFraction = sOrderPriceCloseOffsetFraction;
                }

                sMouthRaccoonMessageString = "mMouthOrdersByProgrammePlace:" + sMouthCrLf
                                                                            + "sSequenceNumberNow is: " + sSequenceNumberNow + sMouthCrLf
                                                                            + "sSequenceNumberMax is: " + sSequenceNumberMax + sMouthCrLf
                                                                            + "sEpisodeId is: " + sEpisodeId + sMouthCrLf
                                                                            + "sOcaGroup is: " + sOcaGroup + sMouthCrLf
                                                                            + "sInstrumentId is: " + sInstrumentId + sMouthCrLf  
                                                                            + "sSymbolName is: " + sSymbolName + sMouthCrLf
                                                                            + "sSecTypeName is: " + sSecTypeName + sMouthCrLf
                                                                            + "sExchangeName is: " + sExchangeName + sMouthCrLf
                                                                            + "sCurrencyBaseName is: " + sCurrencyBaseName + sMouthCrLf
                                                                            + "sOrderPriceOpenOffsetFraction is: " + sOrderPriceOpenOffsetFraction + sMouthCrLf
                                                                            + "sOrderPriceCloseOffsetFraction is: " + sOrderPriceCloseOffsetFraction + sMouthCrLf
                                                                            + "sOrderPriceOffsetFraction is: " + sOrderPriceOffsetFraction + sMouthCrLf
                                                                            + "sPriceFieldId is: " + sPriceFieldId + sMouthCrLf
                                                                            + "sTradableYesOrNo is: " + sTradableYesOrNo + sMouthCrLf
                                                                            + "sInstrumentPrice is: " + sInstrumentPrice;
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                // Reset each pass so every sequence number asks for a new order.
                sOrderId = "0";

                try
                {
                    // Same call as for sequence 1; each order joins the episode's group.
                    sMouthRaccoonReturnValueReceived = mMouthOrderPlace(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sEpisodeId, sOcaGroup, sAllOrNone, sSequenceNumberNow, sSequenceNumberMax, sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sOrderPriceOffsetFraction, sTradableYesOrNo, sOrderType, sOrdersAction, sPriceFieldId, sInstrumentPrice, sLotValueDollarsTarget, sPositionSize, sTradingPhase, sOrderId, out sOrderIdCreated);
                }
                catch
                {
                    sMouthRaccoonMessageString = "mMouthPriceByProgrammeAndSequenceNumGetAndSave: !!!! " + sMouthCrLf + "Catch entered when calling first mMouthInstrumentPriceGetAndSave !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }

                // The counter moves only after an order step that did not throw.
                iSequenceNumberNow++;

            }
            #endregion

            sMouthRaccoonValueToReturn = "0";
            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Gets one instrument's price in three steps that must run in order: ask the broker for a
        /// market-data snapshot, read the prices stored in SQL, then save them against the
        /// instrument. The method itself does not wait between the request and the read. The first
        /// step that returns non-"0" or throws ends the method with its message; the price out
        /// values start as "-1" and are filled only by the SQL read.
        /// </summary>
        public static string mMouthInstrumentPriceGetAndSave(out string sPriceValue, out string sPriceBidValue, out string sPriceAskValue, string sInstrumentId, string sSymbol, string sSecType, string sExchange, string sCurrency, string sPriceFieldId, string sRejectPriceFractionGreaterThan)
        {
            // Passed in the primary-exchange slot of mMouthBrokerMarketPricesRequest, which
            // mMouthBrokerContractGet only logs, so "-1" has no effect on the contract.
            string sNextValidIdentifier = "-1";

            // Starts at "-1" so an early return before any step completes never reports success.
            sMouthRaccoonValueToReturn = "-1";

            // Set byref variables to error conditions, so they aren't output as empty strings
            sPriceValue = "-1";
            sPriceBidValue = "-1";
            sPriceAskValue = "-1";

            sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: Starting..";
            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");


            sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: Input parameters: " + sMouthCrLf
                                                                            + "sInstrumentId: " + sInstrumentId + sMouthCrLf
                                                                            + "sSymbol: " + sSymbol + sMouthCrLf
                                                                            + "sSecType: " + sSecType + sMouthCrLf
                                                                            + "sExchange: " + sExchange + sMouthCrLf
                                                                            + "sCurrency: " + sCurrency + sMouthCrLf
                                                                            + "sPriceFieldId: " + sPriceFieldId;
            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {
                // The instrument id doubles as the market-data request id, so prices coming back
                // from the broker carry the instrument id.
                sMouthRaccoonReturnValueReceived = mMouthBrokerMarketPricesRequest(sInstrumentId, sSymbol, sSecType, sExchange, sCurrency, sNextValidIdentifier);

                if (sMouthRaccoonReturnValueReceived != "0")
                {
                    sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: mMouthBrokerMarketPricesRequest returned non zero code: " + sMouthRaccoonReturnValueReceived; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: !!!! Catch statement entered on calling mMouthBrokerMarketPricesRequest !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

            try
            {
                // Call the sql connection object to get the prices that have arrived, from the EarsSql price_arrivals table
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainPriceArrivalsGet(out sPriceValue, out sPriceBidValue, out sPriceAskValue, sPriceFieldId, sInstrumentId);

                // The field id chooses which stored price is read; a non-"0" result stops the
                // method before the save step.
                if (sMouthRaccoonReturnValueReceived != "0")
                {
                    sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: mMouthSqlMainPriceArrivalsGet returned non zero code: " + sMouthRaccoonReturnValueReceived; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: !!!! Catch statement entered on calling mMouthSqlMainPriceArrivalsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

            // Shows only the main price; bid and ask are logged by the SQL layer if at all.
            sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: Price received is: " + sPriceValue; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {
                // Save the Mid, Bid, and Ask prices
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlInstrumentPriceUpdate(sInstrumentId, sPriceFieldId, sPriceValue, sPriceBidValue, sPriceAskValue, sRejectPriceFractionGreaterThan);

                // Logged at priority 3, lower than the other failures here, and the message is
                // returned; callers that ignore results carry on to the next instrument.
                if (sMouthRaccoonReturnValueReceived != "0")
                {
                    sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: mMouthSqlInstrumentPriceUpdate returned non zero code: " + sMouthRaccoonReturnValueReceived; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthInstrumentPriceGetAndSave: !!!! Catch statement entered on calling mMouthSqlInstrumentPriceUpdate !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }


            // Reached only when request, read and save all returned "0".
            sMouthRaccoonValueToReturn = "0";
            return sMouthRaccoonValueToReturn;

        }
        /// <summary>
        /// Places or re-prices one order through four gates: the instrument must be tradable,
        /// mMouthSqlOrderPlaceDatabase must return "0", it must grant permission, and the broker
        /// send must succeed. The SQL step supplies the order id, quantity, limit price and final
        /// action, so the broker receives the database's values, not the caller's. Any refusal
        /// returns a message instead of "0" and leaves sOrderIdCreated at "-1". Opening orders join
        /// the caller's one-cancels-all group; orders in any other phase go out without one.
        /// </summary>
        public static string mMouthOrderPlace(string sProgrammeName, string sProgrammeArgumentAlpha, string sProgrammeSection, string sEpisodeId, string sOcaGroup, string sAllOrNone, string sSequenceNumberNow, string sSequenceNumberMax, string sInstrumentId, string sSymbolName, string sSecTypeName, string sExchangeName, string sCurrencyBaseName, string sOrderPriceOffsetFraction, string sTradableYesOrNo, string sOrderType, string sOrdersAction, string sPriceFieldId, string sInstrumentPrice, string sLotValueDollarsTarget, string sPositionSize, string sTradingPhase, string sOrderId, out string sOrderIdCreated)
        {
            // Starts at "-1" so a return before the broker send never reports success.
            sMouthRaccoonValueToReturn = "-1";

            sMouthRaccoonMessageString = "Starting mMouthOrderPlace, with the following parameters: " + sMouthCrLf +
                " sProgrammeName = " + sProgrammeName + sMouthCrLf +
                " sProgrammeArgumentAlpha = " + sProgrammeArgumentAlpha + sMouthCrLf +
                " sProgrammeSection = " + sProgrammeSection + sMouthCrLf +
                " sEpisodeId = " + sEpisodeId + sMouthCrLf +
                " sOcaGroup = " + sOcaGroup + sMouthCrLf +
                " sAllOrNone = " + sAllOrNone + sMouthCrLf +
                " sSequenceNumberNow = " + sSequenceNumberNow + sMouthCrLf +
                " sSequenceNumberMax = " + sSequenceNumberMax + sMouthCrLf +
                " sInstrumentId = " + sInstrumentId + sMouthCrLf +
                " sSymbolName = " + sSymbolName + sMouthCrLf +
                " sSecTypeName = " + sSecTypeName + sMouthCrLf +
                " sExchangeName = " + sExchangeName + sMouthCrLf +
                " sCurrencyBaseName = " + sCurrencyBaseName + sMouthCrLf +
                " sOrderPriceOffsetFraction = " + sOrderPriceOffsetFraction + sMouthCrLf +
                " sTradableYesOrNo = " + sTradableYesOrNo + sMouthCrLf +
                " sOrderType = " + sOrderType + sMouthCrLf +
                " sOrdersAction = " + sOrdersAction + sMouthCrLf +
                " sPriceFieldId = " + sPriceFieldId + sMouthCrLf +
                " sInstrumentPrice = " + sInstrumentPrice + sMouthCrLf +
                " sLotValueDollarsTarget = " + sLotValueDollarsTarget + sMouthCrLf+
                " sPositionSize = " + sPositionSize + sMouthCrLf +
                " sOrderId (0 for new order) = " + sOrderId;
            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");


            // These three are filled only by the SQL order step and then passed to the broker.
            string sNextValidIdentifier = "-1";
            string sOrderQuantity = "-1";
            string sOrderLimitPrice = "-1";

            // Stays "no" unless the SQL step sets it to exactly "yes".
            string sPermissionToPlaceOrder = "no";

            string sOrdersAction_Output = "-1";

            string sUseOneCancelsAll = "-1";

            // Only the opening phase uses the group, so closing and re-priced orders are never
            // attached to one and one fill cannot cancel them.
            if (sTradingPhase == "Opening")
            {
                sUseOneCancelsAll = "yes";
            }
            else
            {
                sUseOneCancelsAll = "no";
            }

            // Set before any exit so every return leaves the out value defined.
            sOrderIdCreated = "-1";

            // Passes the orders action (e.g buy) to a variable for later pass to broker
            sOrdersAction_Output = sOrdersAction;

            // Only the exact text "yes" is tradable; for anything else no SQL record is written
            // and nothing is sent to the broker.
            if (sTradableYesOrNo == "yes")
            {
                // Do Nothing - continue
            }
            else
            {
                sMouthRaccoonMessageString = "mMouthOrderPlace: Stock: " + sInstrumentId + " symbol: " + sSymbolName + " is a non-trading item. Not placing order"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

            try
            {
                // Writes the order record and returns, through out parameters, the order id,
                // quantity, limit price, final action and whether the order may go out. sOrderId
                // "0" is passed for a new order and an existing id for a re-price.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlOrderPlaceDatabase(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sEpisodeId, sSequenceNumberNow, sSequenceNumberMax, sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sOrderPriceOffsetFraction, sOrderType, sOrdersAction, out sOrdersAction_Output, sPriceFieldId, sInstrumentPrice, sLotValueDollarsTarget, out sNextValidIdentifier, out sOrderQuantity, out sOrderLimitPrice, out sPermissionToPlaceOrder, sPositionSize, sTradingPhase, sOrderId);
                if (sMouthRaccoonReturnValueReceived != "0")
                {
                    sMouthRaccoonMessageString = "mMouthOrderPlace: mMouthSqlOrderPlaceDatabase:  returned a non zero return code. Not placing order"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthOrderPlace: Catch when running mMouthSqlOrderPlaceDatabase. Not placing order ";nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }


            // Permission is a separate gate from the return code: a "0" result with permission
            // other than "yes" still sends nothing.
            if (sPermissionToPlaceOrder == "yes")
            {
                // Do nothing - continue
            }
            else
            {
                sMouthRaccoonMessageString = "mMouthOrderPlace: Order NOT placed, as sPermissionToPlaceOrder not set to yes"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }




            // Send the order to the broker
            try
            {
                // The id sent to the broker is the one the SQL step returned.
                // mMouthBrokerOrderPlace converts id, quantity and price from text, so a
                // non-numeric value from SQL stops the send there.
                sMouthRaccoonReturnValueReceived = mMouthBrokerOrderPlace(sNextValidIdentifier, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sOrderType, sOrdersAction_Output, sOrderQuantity, sOrderLimitPrice, sUseOneCancelsAll, sOcaGroup, sAllOrNone);
                if (sMouthRaccoonReturnValueReceived != "0")
                {
                    sMouthRaccoonMessageString = "mMouthOrderPlace: mMouthBrokerOrderPlace returned a non zero return code. Order not placed: " + sMouthRaccoonReturnValueReceived; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthOrderPlace: Catch when running mMouthBrokerOrderPlace."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }





                // Logged only after the broker accepted the placeOrder call without an exception.
                sMouthRaccoonMessageString = "mMouthOrderPlace: Order placed, with parameters: " + sMouthCrLf +
                    "sInstrumentId: " + sInstrumentId + sMouthCrLf +
                    "sSymbolName: " + sSymbolName + sMouthCrLf +
                    "sSecTypeName: " + sSecTypeName + sMouthCrLf +
                    "sExchangeName: " + sExchangeName + sMouthCrLf +
                    "sCurrencyName: " + sCurrencyBaseName + sMouthCrLf +
                    "sNextValidOrderIdentifier: " + sNextValidIdentifier + sMouthCrLf +
                    "sOrderType: " + sOrderType + sMouthCrLf +
                    "sOrdersActionOutput: " + sOrdersAction_Output + sMouthCrLf +
                    "sOrderQuantity: " + sOrderQuantity + sMouthCrLf +
                    "sOrderLimitPrice: " + sOrderLimitPrice + sMouthCrLf +
                    "sOcaGroup: " + sOcaGroup + sMouthCrLf +
                    "sPermissionToPlaceOrder: " + sPermissionToPlaceOrder + sMouthCrLf +
                    "sPositionSize: " + sPositionSize;

            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            // The id returned is the one the database supplied, set only once the broker has taken
            // the order.
            sOrderIdCreated = sNextValidIdentifier;



            // "0" means the order was handed to the socket; whether it fills is learned later
            // through the position lookups.
            sMouthRaccoonValueToReturn = "0";
            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Polls the open-position count for sOrderId every four seconds until it matches the
        /// wanted state or sHoldTimeBeforeClosingOrdersSeconds pass, and leaves the last state seen
        /// in sPositionOpenYesOrNo. sWaitForWhatNetPosition "yes" waits for any fill; "no" waits
        /// until the position is flat. When sPriceChangeIntervalSeconds is above 0 the order is
        /// re-priced from a fresh market price each time that many seconds pass. Returns "0" on
        /// both a match and a time-out, so callers read the out value; exceptions in SQL or order
        /// calls end the wait early with a message.
        /// </summary>
        public static string mMouthWaitForNetTradingPosition(string sProgrammeName, string sProgrammeArgumentAlpha, string sProgrammeSection, string sEpisodeId, string sHoldTimeBeforeClosingOrdersSeconds, string sWaitForWhatNetPosition, out string sPositionOpenYesOrNo, string sOrderId, string sPriceChangeIntervalSeconds, string sTradingPhase)
        {
            string sValueToReturn = "-1";
            // Only shown in the log lines; nothing in this method changes it.
            string sNumberOfTradesSoFar = "-1";
            DateTime dWaitForNetTradingPositionStartUtcDateTime;
            DateTime dCurrentUtcDateTimeInLoop;
            int iNumberOfSecondsInLoop;
            // Counts seconds since the last re-price, or since the wait began when there has been
            // none.
            int iSecondsSinceLastPriceChange = -1;
            int iHoldTimeBeforeClosingOrdersSeconds;
            // Counts re-prices for the log only.
            int iPriceChangesNumber = 0;
            int iPriceChangeIntervalSeconds = -1;
            TimeSpan tsOrdersLiveForSpan;
            TimeSpan tsPriceChangeIntervalSpan;
            string sOriginalExec_Status = "-1";
            DateTime dDateTimeLastPriceChange;
            string sSymbolName = "-1";
            string sSecTypeName = "-1";
            string sExchangeName = "-1";
            string sCurrencyBaseName = "-1";
            string sOrderPriceOpenOffsetFraction = "-1";
            string sOrderPriceCloseOffsetFraction = "-1";
            string sTradableYesOrNo = "-1";
            string sInstrumentPrice = "-1";
            string sInstrumentPriceBid = "-1";
            string sInstrumentPriceAsk = "-1";
            string sRejectPriceFractionGreaterThan = "0";

            #region Convert strings to Integers
            // Not inside a try, so non-numeric text throws out of the method; "0" is how the
            // opening wait turns re-pricing off.
            iPriceChangeIntervalSeconds = Convert.ToInt32(sPriceChangeIntervalSeconds);
            #endregion

            // Make the logic the opposite, as we are using the same logic used in place loop. We are waiting for a net closing position
            // for all orders to be zero.
            sPositionOpenYesOrNo = sWaitForWhatNetPosition;

            // Starting from the opposite of the wanted state makes the loop condition true at
            // first, so at least one poll happens; waiting for "yes" starts at "no". Any other
            // wanted text leaves "-1", which also differs and so enters the loop.
            if (sPositionOpenYesOrNo == "yes")
            {
                sOriginalExec_Status = "no";
            }
            if (sPositionOpenYesOrNo == "no")
            {
                sOriginalExec_Status = "yes";
            }

            sPositionOpenYesOrNo = sOriginalExec_Status;

            #region Convert string to int - and abort if fails
            try
            {
                // A non-integer hold time returns a message here, after the out value was already
                // set.
                iHoldTimeBeforeClosingOrdersSeconds = Convert.ToInt32(sHoldTimeBeforeClosingOrdersSeconds);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: Catch when converting sHoldTimeBeforeClosingOrdersSeconds to INT";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sValueToReturn = sMouthRaccoonMessageString;
                return sValueToReturn;
            }
            #endregion

            // Get time when the wait started
            dWaitForNetTradingPositionStartUtcDateTime = System.DateTime.UtcNow;

            // Elapsed seconds start near 0 and are compared with the hold time, so a hold time of
            // 0 or less skips the loop and returns the starting state.
            dCurrentUtcDateTimeInLoop = System.DateTime.UtcNow;

            tsOrdersLiveForSpan = dCurrentUtcDateTimeInLoop - dWaitForNetTradingPositionStartUtcDateTime;
            // TotalSeconds is cast down to whole seconds, so 9.8 seconds counts as 9.
            iNumberOfSecondsInLoop = (int)tsOrdersLiveForSpan.TotalSeconds;

            // Set the date time of the last price change, to begin the looping
            dDateTimeLastPriceChange = System.DateTime.UtcNow;

            // Loop while time limit not reached and order doesn't equal sPositionOpenYesOrNo
            while (iNumberOfSecondsInLoop < iHoldTimeBeforeClosingOrdersSeconds && sPositionOpenYesOrNo != sWaitForWhatNetPosition)
            {
                // Re-declared each pass, so sPriceFieldId is "-1" when the re-pricing branch asks
                // for a price and is filled only by the position lookups that follow.
                string sInstrumentId = "-1";
                string sLongOrShortOfOrder = "-1";
                string sPriceFieldId = "-1";
                string sPositionSize = "-1";
                string sPositionsOpenNumber = "-1";

                tsPriceChangeIntervalSpan = System.DateTime.UtcNow - dDateTimeLastPriceChange;
                // Minutes and seconds only: a gap of 2 minutes 5 seconds gives 125.
                iSecondsSinceLastPriceChange = tsPriceChangeIntervalSpan.Seconds + (60 * tsPriceChangeIntervalSpan.Minutes);

                sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: PriceChange variables are:" + sMouthCrLf
                                                                + " iSecondsSinceLastPriceChange is: " + iSecondsSinceLastPriceChange + sMouthCrLf
                                                                + " iPriceChangesNumber is: " + iPriceChangesNumber + sMouthCrLf
                                                                + " dDateTimeLastPriceChange.Hour is: " + dDateTimeLastPriceChange.Hour + sMouthCrLf
                                                                + " dDateTimeLastPriceChange.Minute is: " + dDateTimeLastPriceChange.Minute + sMouthCrLf
                                                                + " iPriceChangeIntervalSeconds is: " + iPriceChangeIntervalSeconds;
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");


                #region PriceChangeIf

                // Re-prices only when the interval is non-zero and strictly exceeded; with an
                // interval of 60 and a 4-second poll, the first re-price happens on the first poll
                // more than 60 seconds after the wait began.
                if (iSecondsSinceLastPriceChange > iPriceChangeIntervalSeconds && iPriceChangeIntervalSeconds != 0)
                {
                    sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition:  Inside PriceChangeIf statment." + sMouthCrLf
                                                                                    + " Re-setting order's price ";

                    nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                    // Reset before the work, so the next interval counts from now even when the
                    // order step below refuses.
                    dDateTimeLastPriceChange = System.DateTime.UtcNow;

                    iPriceChangesNumber++;

                    #region Get New Price for Closure

                    // Cleared so that the log line after the lookup shows only values from this
                    // pass.
                    sSymbolName = "-1";
                    sSecTypeName = "-1";
                    sExchangeName = "-1";
                    sCurrencyBaseName = "-1";
                    sOrderPriceOpenOffsetFraction = "-1";
                    sOrderPriceCloseOffsetFraction = "-1";
                    sTradableYesOrNo = "-1";
                    sInstrumentPrice = "-1";

                    try
                    {
                        // Sequence "-1" together with the order id makes the lookup find the
                        // instrument by order instead of by programme sequence.
                        sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlInstrumentDetailsGet(out sInstrumentId, out sSymbolName, out sSecTypeName, out sExchangeName, out sCurrencyBaseName, out sOrderPriceOpenOffsetFraction, out sOrderPriceCloseOffsetFraction, out sTradableYesOrNo, out sInstrumentPrice, sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, "-1", sOrderId);
                    }
                    catch
                    {
                        sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: !!!! " + sMouthCrLf + "Catch entered when calling mMouthSqlInstrumentDetailsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                        sValueToReturn = sMouthRaccoonMessageString;
                        return sValueToReturn;
                    }

                    sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: PriceIf: mMouthSqlInstrumentDetailsGet:" + sMouthCrLf
                                                                + "sInstrumentId is: " + sInstrumentId + sMouthCrLf
                                                                + "sSymbolName is: " + sSymbolName + sMouthCrLf
                                                                + "sSecTypeName is: " + sSecTypeName + sMouthCrLf
                                                                + "sExchangeName is: " + sExchangeName + sMouthCrLf
                                                                + "sCurrencyBaseName is: " + sCurrencyBaseName + sMouthCrLf
                                                                + "sTradableYesOrNo is: " + sTradableYesOrNo + sMouthCrLf
                                                                + "sProgrammeName is: " + sProgrammeName + sMouthCrLf
                                                                + "sProgrammeArgumentAlpha is: " + sProgrammeArgumentAlpha + sMouthCrLf
                                                                + "sProgrammeSection is: " + sProgrammeSection + sMouthCrLf
                                                                + "sOrderId is: " + sOrderId;
                    nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                    try
                    {
                        // Fetches and stores a fresh price; sInstrumentPrice then holds the value
                        // the re-priced order is built from.
                        sMouthRaccoonReturnValueReceived = mMouthInstrumentPriceGetAndSave(out sInstrumentPrice, out sInstrumentPriceBid, out sInstrumentPriceAsk, sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sPriceFieldId, sRejectPriceFractionGreaterThan);
                    }
                    catch
                    {
                        sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: mMouthInstrumentPriceGetAndSave !!!! " + sMouthCrLf + "Catch entered when calling first mMouthInstrumentPriceGetAndSave !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                        sValueToReturn = sMouthRaccoonMessageString;
                        return sValueToReturn;
                    }

                        try
                        {
                            // Returns the open side, episode id, price field and size for the
                            // order; the side decides the action that closes the position.
                            sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlPositionOpenDetailsGet(sOrderId, out sInstrumentId, out sEpisodeId, out sLongOrShortOfOrder, out sPriceFieldId, out sPositionSize, out sPositionsOpenNumber);
                        }
                        catch
                        {
                            sMouthRaccoonMessageString = "mMouthPositionClose: !!!! " + sMouthCrLf + "Catch entered when calling first mMouthSqlPositionOpenDetailsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                            sValueToReturn = sMouthRaccoonMessageString;
                            return sValueToReturn;
                        }

                        sMouthRaccoonMessageString = "mMouthPositionClose: mMouthSqlPositionOpenDetailsGet:" + sMouthCrLf
                                                                                        + "sInstrumentId is: " + sInstrumentId + sMouthCrLf
                                                                                        + "sEpisodeId is: " + sEpisodeId + sMouthCrLf
                                                                                        + "sLongOrShort is: " + sLongOrShortOfOrder + sMouthCrLf
                                                                                        + "sPriceFieldId is: " + sPriceFieldId + sMouthCrLf
                                                                                        + "sPositionSize is: " + sPositionSize + sMouthCrLf
                                                                                        + "sOrderId is: " + sOrderId + sMouthCrLf
                                                                                        + "sPositionsOpenNumber is: " + sPositionsOpenNumber;

                        nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                        // This variable is needed to flip the order's action, from the currently open position to a closing position
                        string sOrderActionClosing = "-1";

                        // A "Long" position is closed with SELL; any other text, including "-1",
                        // gets BUY.
                        if (sLongOrShortOfOrder == "Long")
                        {
                            sOrderActionClosing = "SELL";
                        }
                        else
                        {
                            sOrderActionClosing = "BUY";
                        }

                        #region If no trade, Send his price to the method that does the order selling price offset.

                        // Minutes since midnight UTC; 1190 is 19:50, so a re-price after 19:50 UTC
                        // uses a close offset fraction of "0.999" instead of the instrument's own.
                        if ((dDateTimeLastPriceChange.Hour * 60) + dDateTimeLastPriceChange.Minute > 1190)
                    {
                        sOrderPriceCloseOffsetFraction = "0.999";
                    }

                    // Receives the id from the order step but is not used after it.
                    string sOrderIdCreated = "-1";

                    try
                        {
                            // Passes the existing order id rather than "0", the caller's phase,
                            // and "-1" for group, all-or-none and lot target. The log line below
                            // is written whatever mMouthOrderPlace returned.
                            sMouthRaccoonReturnValueReceived = mMouthOrderPlace(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sEpisodeId, "-1", "-1", "-1", "-1", sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sOrderPriceCloseOffsetFraction, sTradableYesOrNo, "LMT", sOrderActionClosing, sPriceFieldId, sInstrumentPrice, "-1", "-1", sTradingPhase, sOrderId, out sOrderIdCreated);

                            sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: mMouthOrderPlace: Order price updated " + sMouthCrLf + " for order: " + sOrderId; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                            sValueToReturn = sMouthRaccoonMessageString;
                        }
                        catch
                        {
                            sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: mMouthOrderPlace: !!!! Catch entered !!!! "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                            sValueToReturn = sMouthRaccoonMessageString;
                            return sValueToReturn;
                        }

                        #endregion

                    #endregion
                }
                #endregion
                // This is where the check for a trade occurs

                try
                {
                        // This poll runs on every pass, re-priced or not, and sPositionsOpenNumber
                        // is what the exit test below reads.
                        sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlPositionOpenDetailsGet(sOrderId, out sInstrumentId, out sEpisodeId, out sLongOrShortOfOrder, out sPriceFieldId, out sPositionSize, out sPositionsOpenNumber);

                        sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: mMouthSqlPositionOpenDetailsGet " + sMouthCrLf
                                                                        + " sProgrammeSection is: " + sProgrammeSection + sMouthCrLf
                                                                        + " sPositionsOpenNumber returned is: " + sPositionsOpenNumber;
                    nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                }
                catch
                {
                    sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: Catch when running mMouthSqlPositionOpenDetailsGet"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sValueToReturn = sMouthRaccoonMessageString;
                    return sValueToReturn;
                }


                // Cleared before the test so that a stale state from the last pass is never kept.
                sPositionOpenYesOrNo = "-1";

                // Any text other than "0" counts as open, including "-1".
                if (sPositionsOpenNumber != "0")
                {
                    sPositionOpenYesOrNo = "yes";
                }
                if (sPositionsOpenNumber == "0")
                {
                    sPositionOpenYesOrNo = "no";
                }

                // The full loop state is logged each pass, which makes the poll history readable
                // from the log alone.
                sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition:" + sMouthCrLf
                                                                + "sOrderId input is: " + sOrderId + sMouthCrLf
                                                                + "iNumberOfSecondsInLoop is: " + iNumberOfSecondsInLoop + sMouthCrLf
                                                                + "tsOrdersLiveForSpan.Seconds is: " + tsOrdersLiveForSpan.Seconds + sMouthCrLf
                                                                + "tsOrdersLiveForSpan.Minutes is: " + tsOrdersLiveForSpan.Minutes + sMouthCrLf
                                                                + "iSecondsSinceLastPriceChange is: " + iSecondsSinceLastPriceChange + sMouthCrLf
                                                                + "dCurrentUtcDateTimeInLoop is: " + dCurrentUtcDateTimeInLoop.ToLongTimeString() + sMouthCrLf
                                                                + "dWaitForNetTradingPositionStartUtcDateTime is: " + dWaitForNetTradingPositionStartUtcDateTime.ToLongTimeString() + sMouthCrLf
                                                                + "iHoldTimeBeforeClosingOrdersSeconds is: " + iHoldTimeBeforeClosingOrdersSeconds + sMouthCrLf
                                                                + "sNumberOfTradesSoFar is: " + sNumberOfTradesSoFar + sMouthCrLf
                                                                + "sWaitForWhatNetPosition is: " + sWaitForWhatNetPosition + sMouthCrLf
                                                                + "sPositionOpenYesOrNo is: " + sPositionOpenYesOrNo;

                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                // Rest while changes happen in external systems
                Thread.Sleep(4000);


                // Elapsed time is measured after the sleep, so the loop can run past the hold time
                // by about one four-second poll plus the call times.
                dCurrentUtcDateTimeInLoop = System.DateTime.UtcNow;

                tsOrdersLiveForSpan = dCurrentUtcDateTimeInLoop - dWaitForNetTradingPositionStartUtcDateTime;
                iNumberOfSecondsInLoop = (int)tsOrdersLiveForSpan.TotalSeconds;




                tsPriceChangeIntervalSpan = System.DateTime.UtcNow - dDateTimeLastPriceChange;
                // Used only by the next pass's log line; the top of the loop recomputes it with
                // minutes included before the re-pricing test.
                iSecondsSinceLastPriceChange = tsPriceChangeIntervalSpan.Seconds;


            }

            // Both a match and a time-out end here with "0"; sPositionOpenYesOrNo tells them
            // apart.
            sValueToReturn = "0";
            return sValueToReturn;

        }
        /// <summary>
        /// Cancels at the broker every order id that mMouthSqlOrdersGet lists for sWhichOrders,
        /// except sOrderIdToSkip. The ids arrive as one comma-separated string; an empty string
        /// means nothing to cancel and returns "0". Each cancel is only sent here, and the broker
        /// confirms it later through the wrapper. A thrown exception stops the loop and returns its
        /// message, and later ids in the list are then not cancelled.
        /// </summary>
        public static string mMouthOrdersCancel(string sWhichOrders, string sOrderIdToSkip, string sCalledFromThread)
        {
            string sOrdersCsv = "-1";

            sMouthRaccoonMessageString = "mMouthOrdersCancel: Starting, with parameters:" + sMouthCrLf
                                                                    + " sWhichOrders: " + sWhichOrders + sMouthCrLf
                                                                    + " sOrderIdToSkip: " + sOrderIdToSkip + sMouthCrLf
                                                                    + " sCalledFromThread: " + sCalledFromThread;
            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");


            try
            {
                // sWhichOrders names the order states to list, for example "UnFilledPartialFilled"
                // from the episode.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlOrdersGet(out sOrdersCsv, sWhichOrders);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthOrdersCancel: Catch when running mMouthSqlOrdersGet"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

            // Only the empty string takes this branch; "-1" or any other text goes on to the
            // split.
            if (sOrdersCsv == "")
            {
                sMouthRaccoonMessageString = "mMouthOrdersCancel: No orders present in sOrdersCsv return string, so exiting sOrdersCsv"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = "0";
                return sMouthRaccoonValueToReturn;
            }
            else
            {
                string[] sarOrdersArray;

                // Split keeps empty pieces, so "7,,9" gives three entries; the empty one reaches
                // mMouthBrokerOrderCancel, whose conversion fails inside its own catch and returns
                // a message without stopping this loop.
                sarOrdersArray = sOrdersCsv.Split(',');

                foreach (var sOrderId in sarOrdersArray)
                {

                    // Exact text match: "07" does not match a skip id of "7".
                    if (sOrderId != sOrderIdToSkip)
                    {

                        sMouthRaccoonMessageString = "mMouthOrdersCancel: " + sMouthCrLf
                                                                + " alsOrderArrayList sOrdersId value = " + sOrderId + sMouthCrLf
                                                                + " sCalledFromThread: " + sCalledFromThread; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                        try
                        {
                            // The result is not checked; a cancel refused because the socket is
                            // down is only logged inside mMouthBrokerOrderCancel.
                            sMouthRaccoonReturnValueReceived = mMouthBrokerOrderCancel(sOrderId);
                        }
                        catch
                        {
                            sMouthRaccoonMessageString = "mMouthWaitForNetTradingPosition: Catch when running mMouthSqlOrdersGet"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                            sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                            return sMouthRaccoonValueToReturn;                          
                        }
                    }
                }
                // Returns "0" after the loop whatever the single cancels returned.
                sMouthRaccoonValueToReturn = "0";
                return sMouthRaccoonValueToReturn;
            }

        }
        /// <summary>
        /// Closes every position behind the order ids that mMouthSqlOrdersGet lists for
        /// sWhichOrders, one at a time, through mMouthPositionClose. Each close waits for its own
        /// position to go flat before the next starts. Returns "0" when all are done; the closes'
        /// results are not checked, and only an exception stops the walk.
        /// </summary>
        public static string mMouthPositionsAllClose(string sProgrammeName, string sProgrammeArgumentAlpha, string sProgrammeSection, string sWhichOrders, string sTradingPhase, string sAllOrNone, string sPriceChangeIntervalSeconds)
        {
            string sOrdersCsv = "-1";

            try
            {
                // With "PartialFilledFullyFilled" from the episode, only orders that opened a
                // position are listed.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlOrdersGet(out sOrdersCsv, sWhichOrders);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthPositionsAllClose: Catch when running mMouthSqlOrdersGet"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

            string[] sarOrdersArray;

            // An empty CSV gives no entries, so no position close is run for an empty order id.
            sarOrdersArray = sOrdersCsv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Positions are closed in the order the SQL string lists them.
            foreach (var sOrderId in sarOrdersArray)
            {
                sMouthRaccoonMessageString = "mMouthPositionsAllClose: Closing position for order." + sMouthCrLf
                                                                    + " alsOrderArrayList sOrdersId value = " + sOrderId + sMouthCrLf
                                                                    + " sOrdersCsv (parent) is: " + sOrdersCsv + sMouthCrLf
                                                                    + " sWhichOrders is: " + sWhichOrders;
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                try
                {
                    // The phase, all-or-none text and re-pricing interval go unchanged to each
                    // close, so every closing order is priced the same way.
                    sMouthRaccoonReturnValueReceived = mMouthPositionClose(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sOrderId, sTradingPhase, sAllOrNone, sPriceChangeIntervalSeconds);
                }
                catch
                {
                    sMouthRaccoonMessageString = "mMouthPositionsAllClose: Catch when running mMouthSqlOrdersGet"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }

            }

            // "0" only means the walk finished; a close that timed out still ends with "0" from
            // mMouthPositionClose.
            sMouthRaccoonValueToReturn = "0";
            return sMouthRaccoonValueToReturn;

        }
        /// <summary>
        /// Closes the position opened by one order: it finds the instrument by order id, refreshes
        /// its price, reads the position's side and size, places an opposite limit order of that
        /// size at the phase's offset, then waits up to eight hours for the position to go flat
        /// while re-pricing every sPriceChangeIntervalSeconds. Returns "0" after the wait whatever
        /// the outcome; only exceptions in the lookups or the order step return a message.
        /// </summary>
        public static string mMouthPositionClose(string sProgrammeName, string sProgrammeArgumentAlpha, string sProgrammeSection, string sOrderToClose, string sTradingPhase, string sAllOrNone, string sPriceChangeIntervalSeconds)

        {
            // From tOrdersArhive
            string sInstrumentId = "-1";
            string sEpisodeId = "-1";
            string sLongOrShortOfOrder = "-1";
            string sPriceFieldId = "-1";
            string sPositionSize = "-1";
            string sPositionsOpenNumber = "-1";

            string sSymbolName = "-1";
            string sSecTypeName = "-1";
            string sExchangeName = "-1";
            string sCurrencyBaseName = "-1";
            string sTradableYesOrNo = "-1";
            string sOrderPriceCloseOffsetFraction = "-1";
            string sOrderPriceOpenOffsetFraction = "-1";
            string sOrderPriceOffsetFraction = "-1";
            // Left at "-1" so the lookup below finds the instrument by order id, not by sequence.
            string sSequenceNumberNow = "-1";


            string sInstrumentPrice = "-1";
            string sInstrumentPriceBid = "-1";
            string sInstrumentPriceAsk = "-1";
            string sRejectPriceFractionGreaterThan = "0";

            // Starts as the order to close for the lookups; it is set to "0" before the new order
            // is placed.
            string sOrderId = sOrderToClose;
            string sOrderIdCreated = "-1";
            // Set just before the wait to the eight-hour cap.
            string sHoldTimeBeforeClosingOrdersSeconds = "-1";

            #region Common Query
            // Used for close of long and short positions

            try
            {
                // The ninth out value fills sInstrumentPrice, which the price refresh below
                // overwrites.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlInstrumentDetailsGet(out sInstrumentId, out sSymbolName, out sSecTypeName, out sExchangeName, out sCurrencyBaseName, out sOrderPriceOpenOffsetFraction, out sOrderPriceCloseOffsetFraction, out sTradableYesOrNo, out sInstrumentPrice, sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sSequenceNumberNow, sOrderId);

            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthOrdersByProgrammePlace: !!!! " + sMouthCrLf + "Catch entered when calling first mMouthSqlInstrumentDetailsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion

            sMouthRaccoonMessageString = "mMouthPositionClose: mMouthSqlInstrumentDetailsGet:" + sMouthCrLf
                                                                                + "sInstrumentId is: " + sInstrumentId + sMouthCrLf
                                                                                + "sSymbolName is: " + sSymbolName + sMouthCrLf
                                                                                + "sSecTypeName is: " + sSecTypeName + sMouthCrLf
                                                                                + "sExchangeName is: " + sExchangeName + sMouthCrLf
                                                                                + "sCurrencyBaseName is: " + sCurrencyBaseName + sMouthCrLf
                                                                                + "sTradableYesOrNo is: " + sTradableYesOrNo + sMouthCrLf
                                                                                + "sProgrammeName is: " + sProgrammeName + sMouthCrLf
                                                                                + "sProgrammeArgumentAlpha is: " + sProgrammeArgumentAlpha + sMouthCrLf
                                                                                + "sProgrammeSection is: " + sProgrammeSection + sMouthCrLf
                                                                                + "sSequenceNumberNow is: " + sSequenceNumberNow + sMouthCrLf
                                                                                + "sOrderId is: " + sOrderId;

            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {
                // sPriceFieldId is still "-1" here, since only the position lookup that follows
                // sets it.
                sMouthRaccoonReturnValueReceived = mMouthInstrumentPriceGetAndSave(out sInstrumentPrice, out sInstrumentPriceBid, out sInstrumentPriceAsk, sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sPriceFieldId, sRejectPriceFractionGreaterThan);

            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthPositionClose: mMouthInstrumentPriceGetAndSave !!!! " + sMouthCrLf + "Catch entered when calling first mMouthInstrumentPriceGetAndSave !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

                try
                {
                    // Looked up by the order being closed; the size it returns goes to the new
                    // order so the close matches the open position.
                    sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlPositionOpenDetailsGet(sOrderToClose, out sInstrumentId, out sEpisodeId, out sLongOrShortOfOrder, out sPriceFieldId, out sPositionSize, out sPositionsOpenNumber);
                }
                catch
                {
                    sMouthRaccoonMessageString = "mMouthPositionClose: !!!! " + sMouthCrLf + "Catch entered when calling first mMouthSqlPositionOpenDetailsGet !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }

                sMouthRaccoonMessageString = "mMouthPositionClose: mMouthSqlPositionOpenDetailsGet:" + sMouthCrLf
                                                                                + "sInstrumentId is: " + sInstrumentId + sMouthCrLf
                                                                                + "sEpisodeId is: " + sEpisodeId + sMouthCrLf
                                                                                + "sLongOrShort is: " + sLongOrShortOfOrder + sMouthCrLf
                                                                                + "sPriceFieldId is: " + sPriceFieldId + sMouthCrLf
                                                                                + "sPositionSize is: " + sPositionSize + sMouthCrLf
                                                                                + "sOrderId is: " + sOrderToClose + sMouthCrLf
                                                                                + "sPositionsOpenNumber is: " + sPositionsOpenNumber;

                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                // This variable is needed to flip the order's action, from the currently open position to a closing position
                string sOrderActionClosing = "-1";

                // A "Long" position is sold; any other side text, including "-1", is bought back.
                if (sLongOrShortOfOrder == "Long")
                {
                    sOrderActionClosing = "SELL";
                }
                else
                {
                    sOrderActionClosing = "BUY";
                }

                // With any phase other than these two the offset stays "-1".
                if (sTradingPhase == "Opening")
                {
                    sOrderPriceOffsetFraction = sOrderPriceOpenOffsetFraction;
                }

                if (sTradingPhase == "Closing")
                {
                    sOrderPriceOffsetFraction = sOrderPriceCloseOffsetFraction;
                }

            
            sOrderId = "0"; // Zero to generate a new order
            try
            {
                // The new order's id comes back in sOrderIdCreated, which the wait below polls; if
                // mMouthOrderPlace refuses, it stays "-1".
                sMouthRaccoonReturnValueReceived = mMouthOrderPlace(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sEpisodeId, "-1", sAllOrNone, "-1", "-1", sInstrumentId, sSymbolName, sSecTypeName, sExchangeName, sCurrencyBaseName, sOrderPriceOffsetFraction, sTradableYesOrNo, "LMT", sOrderActionClosing, sPriceFieldId, sInstrumentPrice, "-1", sPositionSize, sTradingPhase, sOrderId, out sOrderIdCreated);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthPositionClose: mMouthOrderPlace: !!!! Catch entered !!!! "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

                // Waiting for "no" means waiting until no position remains open for the new order.
                string sWaitForWhatNetPosition = "no";
                string sPositionOpenYesOrNo = "-1";

                sHoldTimeBeforeClosingOrdersSeconds = "28800"; // 8 hours

                // Re-pricing runs here with the interval from the episode settings, so a closing
                // order that has not filled is placed again at a fresh price each interval.
                sMouthRaccoonReturnValueReceived = mMouthWaitForNetTradingPosition(sProgrammeName, sProgrammeArgumentAlpha, sProgrammeSection, sEpisodeId, sHoldTimeBeforeClosingOrdersSeconds, sWaitForWhatNetPosition, out sPositionOpenYesOrNo, sOrderIdCreated, sPriceChangeIntervalSeconds, sTradingPhase);
            // Returns "0" whether the wait ended flat or timed out; the out state is not passed
            // on.
            sMouthRaccoonValueToReturn = "0";
            return sMouthRaccoonValueToReturn;

        }

        /// <summary>
        /// Downloads trade history for one fixed stock contract over a range of days, newest first,
        /// calling mMouthGetHistoricalPrice for each weekday. Each weekday takes about 195 seconds:
        /// 190 of sleeps inside that method and 5 here. Returns the shared result field, which then
        /// holds the last inner call's message; a thrown exception stops the walk and returns its
        /// catch message.
        /// </summary>
        public static string mMouthGetHistoricalPrices(string sProgrammeName, string sProgrammeArgumentAlpha, string sProgrammeSection)
        {
            string sSharesInstrumentId = "-1";
            string sSymbol = "-1";
            string sSecType = "-1";
            string sExchange = "-1";
            string sPrimaryExch = "-1";
            string sCurrency = "-1";
            string sEndDate = "-1";

            // The dates are read as day/month/year whatever the current culture. The loop walks
            // backwards from the start date to the end date, inclusive.
            DateTime dtStartDateTime = DateTime.ParseExact("14/09/2017", "dd/MM/yyyy", CultureInfo.InvariantCulture);
            DateTime dtEndDateTime = DateTime.ParseExact("15/09/2016", "dd/MM/yyyy", CultureInfo.InvariantCulture);

            // The cursor starts at the later date and moves back one day per pass until it passes
            // the earlier one, which is still included.
            DateTime dtHistoricalDateTime = dtStartDateTime;




            // The contract fields and instrument id are fixed here rather than read from the
            // database; the instrument id also becomes the request id of every history request.
            sSecType = "STK";
            sExchange = "SMART";
            sCurrency = "USD";
            sSharesInstrumentId = "54";
            sSymbol = "KR";

            // Inclusive on the end date: the pass for the end date runs and the next step back
            // ends the loop.
            while (dtHistoricalDateTime >= dtEndDateTime)
            {
                // DayOfWeek.ToString gives the enum member names, which do not change with
                // culture, so weekends are skipped on any machine; holidays are still requested.
                if (dtHistoricalDateTime.DayOfWeek.ToString() != "Saturday" && dtHistoricalDateTime.DayOfWeek.ToString() != "Sunday")
                {
                    sEndDate = dtHistoricalDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture); // This uses the IB API historical data format
                    sMouthRaccoonMessageString = "mMouthGetHistoricalPrices: " + sMouthCrLf
                        + "Historical date is: " + dtHistoricalDateTime.ToLongDateString() + sMouthCrLf
                        + "sEndDate date is: " + sEndDate + sMouthCrLf
                        + "Day of week is: " + dtHistoricalDateTime.DayOfWeek;
                    nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
                    try
                    {
                        // Its result is not checked; each weekday's requests run whatever the
                        // previous day returned.
                        sMouthRaccoonReturnValueReceived = mMouthGetHistoricalPrice(sSharesInstrumentId, sSymbol, sSecType, sExchange, sCurrency, sPrimaryExch, sEndDate);

                        // A short gap between days on top of the inner method's own waits.
                        Thread.Sleep(5000);
                    }
                    catch
                    {
                        sMouthRaccoonMessageString = "mMouthGetHistoricalPrices: CATCH hit when running mMouthGetHistoricalPrice. Aborting method..";
                        nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
                        sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                        return sMouthRaccoonValueToReturn;
                    }

                }

                // AddDays(-1) keeps the time of day, so the comparison with the end date stays
                // exact.
                dtHistoricalDateTime = dtHistoricalDateTime.AddDays(-1);
            }
            // Holds whatever the last call in this class wrote to the shared field, normally the
            // completion message of the last day.
            return sMouthRaccoonValueToReturn;
        }

        /// <summary>
        /// Requests 17 half-hour blocks of 5-second trade bars for one day, ending at 14:00, 14:30
        /// and so on to 22:00, so together they cover 13:30 to 22:00 of that date. Every request
        /// uses the instrument id as its request id, and the bars arrive later through the
        /// wrapper's callbacks; the sleeps give them time before the next request. Sleeping 10 s
        /// after the first 16 requests, 20 s after the last and 10 s at the end totals 190 s per
        /// call.
        /// </summary>
        public static string mMouthGetHistoricalPrice(string sSharesInstrumentId, string sSymbol, string sSecType, string sExchange, string sCurrency, string sPrimaryExch, string sEndDate)
        {
            int iSharesInstrumentId = -1;

            string sEndDateTimeUTC = "-1";

            Contract cMouthHistoricalPricesContract;
            try
            {
                // The contract result is not checked; only an exception stops the method.
                sMouthRaccoonReturnValueReceived = mMouthBrokerContractGet(out cMouthHistoricalPricesContract, sSymbol, sSecType, sExchange, sCurrency, sPrimaryExch);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthGetHistoricalPrice: CATCH hit when running mMouthBrokerContractGet. Aborting method..";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }



            #region Convert string to int - and abort if fails
            try
            {
                // Non-numeric text gives request id 0 rather than an exception.
                Int32.TryParse(sSharesInstrumentId, out iSharesInstrumentId);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthGetHistoricalPrice: Error converting InstrumentId string to int. Aborting method.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 2, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion Convert string to int - and abort if fails

            try
            {
                // One empty options list is reused by all 17 requests.
                List<TagValue> mktDataOptions = new List<TagValue>();

                // The date and time are joined as "yyyyMMdd HH:mm:ss" text with no time zone
                // appended.
                sEndDateTimeUTC = sEndDate + " 14:00:00";
                sMouthRaccoonMessageString = "mMouthGetHistoricalPrice: sEndDateTimeUTC is: " + sEndDateTimeUTC;
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                // Holds the log message until the completion message replaces it; an exception
                // before then returns the catch message instead.
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                // "1800 S" with "5 secs" bars gives up to 360 bars for the half hour ending at the
                // given time. "TRADES" asks for trade prices, useRTH 1 limits the data to regular
                // trading hours, and formatDate 1 asks for dates as text.
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                // Each following end time is 30 minutes later, so consecutive 1800-second windows
                // meet without overlap or gap.
                sEndDateTimeUTC = sEndDate + " 14:30:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                // Requests are sent one at a time with a pause after each, never several at once.
                sEndDateTimeUTC = sEndDate + " 15:00:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 15:30:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 16:00:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 16:30:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                // Same request with the window ending at 17:00, covering 16:30 to 17:00.
                sEndDateTimeUTC = sEndDate + " 17:00:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 17:30:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 18:00:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 18:30:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                // Same request with the window ending at 19:00, covering 18:30 to 19:00.
                sEndDateTimeUTC = sEndDate + " 19:00:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 19:30:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 20:00:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 20:30:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                // Same request with the window ending at 21:00, covering 20:30 to 21:00.
                sEndDateTimeUTC = sEndDate + " 21:00:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 21:30:00";
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(10000); // Gives 10 seconds for processing time

                sEndDateTimeUTC = sEndDate + " 22:00:00";
                // The last window ends at 22:00 and covers 21:30 to 22:00.
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqHistoricalData(iSharesInstrumentId, cMouthHistoricalPricesContract, sEndDateTimeUTC, "1800 S", "5 secs", "TRADES", 1, 1, mktDataOptions);
                Thread.Sleep(20000); // Gives 20 seconds for processing time, because it is the last request
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthGetHistoricalPrice: reqHistoricalData. CATCH !!!!. Aborting method.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }


            // A further pause after the last request's own wait before the method reports
            // completion.
            Thread.Sleep(10000); // Gives 10 seconds for processing time

            sMouthRaccoonMessageString = "mMouthGetHistoricalPrice: Completed method "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            // The completion message is returned, not "0", so callers cannot test this method's
            // result against "0".
            sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
            return sMouthRaccoonValueToReturn;


        }
        /// <summary>
        /// Sends one market-data snapshot request for an instrument and returns "0" once it is
        /// sent. The prices arrive later through the wrapper's callbacks, not through this method.
        /// Steps run in order: build the contract, convert the id, check the connection, send; the
        /// first failure returns its message.
        /// </summary>
        public static string mMouthBrokerMarketPricesRequest(string sSharesInstrumentId, string sSymbol, string sSecType, string sExchange, string sCurrency, string sPrimaryExch)
        {
            // Starts at "-1" so an early return never reports success.
            sMouthRaccoonValueToReturn = "-1";

            Contract cMouthMarketPricesRequestContract;
            try
            {
                sMouthRaccoonReturnValueReceived = mMouthBrokerContractGet(out cMouthMarketPricesRequestContract, sSymbol, sSecType, sExchange, sCurrency, sPrimaryExch);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerMarketPricesRequest: CATCH hit when running mMouthBrokerContractGet. Aborting method..";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

            int iSharesInstrumentId = -1;

            sMouthRaccoonMessageString = "mMouthBrokerMarketPricesRequest: Starting.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");


            #region Convert string to int - and abort if fails
            try
            {
                // Non-numeric text gives request id 0 instead of an exception.
                Int32.TryParse(sSharesInstrumentId, out iSharesInstrumentId);
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerMarketPricesRequest: Error converting InstrumentId string to int. Aborting method.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 2, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion Convert string to int - and abort if fails

            #region Check to see if Broker is Alive
            try
            {
                // Checked before sending, so a dropped connection returns a clear message instead
                // of a request on a closed socket.
                if (cvMouthRaccoonClientSocket.IsConnected())
                {
                    // Do nothing, and continue on..
                }
                else
                {
                    sMouthRaccoonMessageString = "mMouthBrokerMarketPricesRequest: RaccoonMouth not connected to Broker. Aborting.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 2, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerMarketPricesRequest: !!!! Catch entered when running cvMouthRaccoonClientSocket.IsConnected !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion Check to see if Broker is Alive

            try
            {

                List<TagValue> mktDataOptions = new List<TagValue>();
                // The empty generic tick list with snapshot true asks for one snapshot of the
                // default fields, which ends on its own rather than streaming, so no cancel call
                // is needed afterwards.
                cvMouthRaccoonEWrapper.fEarsEClientSocket.reqMktData(iSharesInstrumentId, cMouthMarketPricesRequestContract, "", true, mktDataOptions);

                sMouthRaccoonValueToReturn = "0";
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerMarketPricesRequest: !!!! Catch entered when running cvMouthRaccoonEWrapper.fEarsEClientSocket.reqMktData !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }

            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Builds an IBApi contract and a hidden order from text values and sends them on the
        /// shared socket under the given order id. Returns "0" once placeOrder has been called;
        /// fills and status come later through the wrapper. A lost connection or any failed
        /// conversion returns a message and sends nothing.
        /// </summary>
        public static string mMouthBrokerOrderPlace(string sNextValidIdentifier, string sContractSymbol, string sContractSecType, string sContractExchange, string sContractCurrency, string sOrderType, string sOrderAction, string sOrderQuantity, string sOrderLimitPrice, string sUseOneCancelsAll, string sOcaGroup, string sAllOrNone)
        {
            sMouthRaccoonValueToReturn = "-1";

            sMouthRaccoonMessageString = "-1";

            #region Check to see if Broker is Alive
            try
            {
                // Checked first so that nothing is built or converted when the socket is down.
                if (cvMouthRaccoonClientSocket.IsConnected())
                {
                    //do nothing just continue
                }
                else
                {
                    sMouthRaccoonMessageString = "mMouthBrokerOrderPlace: !!!! Catch statement entered !!!! Raccoon reports not connected to broker. Command not run"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerOrderPlace: !!!! Catch statement entered on checking IsConnected !!!! "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion Check to see if Broker is Alive

            nsLog.cLogMessage.mLogMessage("mMouthBrokerOrderPlace: Placing Limit Order..", sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {
                // All three conversions run before anything is sent, so a bad id, quantity or
                // price leaves the broker untouched; the price is read with the invariant culture,
                // so "12.5" parses the same on any machine.
                int iOrderId = Convert.ToInt32(sNextValidIdentifier);
                int iQty = Convert.ToInt32(sOrderQuantity);
                double dLmtPrice = Convert.ToDouble(sOrderLimitPrice, CultureInfo.InvariantCulture);

                //adding an IBAPI contract..
                Contract cMouthBrokerOrderPlaceContract = new Contract();
                // Only symbol, security type, currency and exchange are set; no contract id or
                // primary exchange is used.
                cMouthBrokerOrderPlaceContract.Symbol = sContractSymbol;
                cMouthBrokerOrderPlaceContract.SecType = sContractSecType;
                cMouthBrokerOrderPlaceContract.Currency = sContractCurrency;
                cMouthBrokerOrderPlaceContract.Exchange = sContractExchange;

                //Next we create an order
                Order ibApiOrder = new Order();

                // The action text goes to the broker as given: "BUY" or "SELL" from the closing
                // paths, or whatever mMouthSqlOrderPlaceDatabase returned for opening orders.
                ibApiOrder.Action = sOrderAction;
                ibApiOrder.OrderType = sOrderType;
                ibApiOrder.TotalQuantity = iQty;
                // Every order is sent hidden, so it is not shown in the displayed market depth.
                ibApiOrder.Hidden = true;
                // The limit price is set only for "LMT" orders; other order types keep the library
                // default.
                if (sOrderType == "LMT") { ibApiOrder.LmtPrice = dLmtPrice; }

                // Only the exact text "True" sets all-or-none; "False", "-1" or any other text
                // clears it.
                if (sAllOrNone == "True") { ibApiOrder.AllOrNone = true; } else { ibApiOrder.AllOrNone = false; }




                // One Cancels All group for the order
                if (sUseOneCancelsAll == "yes")
                {
                    // OcaType 1 has the broker cancel the group's other orders when one of them
                    // fills.
                    ibApiOrder.OcaGroup = sOcaGroup;
                    ibApiOrder.OcaType = 1;
                }

                //Place order with next valid order number, as returned from the broker.
                cvMouthRaccoonClientSocket.placeOrder(iOrderId, cMouthBrokerOrderPlaceContract, ibApiOrder);

            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerOrderPlace: !!!! Catch statement entered on placeOrder !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;

            }

            // Logged after placeOrder returned without an exception; this does not mean the broker
            // accepted the order.
            nsLog.cLogMessage.mLogMessage("mMouthBrokerOrderPlace: Order Placed", sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");

            sMouthRaccoonValueToReturn = "0";
            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Sends a cancel for one order id on the shared socket after checking the connection.
        /// Returns "0" once the request is sent, not when the broker confirms it; a lost connection
        /// or an id that is not an integer returns a message.
        /// </summary>
        public static string mMouthBrokerOrderCancel(string sOrderToClose)
        {
            sMouthRaccoonValueToReturn = "-1";

            sMouthRaccoonMessageString = "-1";

            int iMouthOrderId = -1;

            #region Check to see if Broker is Alive
            try
            {
                if (cvMouthRaccoonClientSocket.IsConnected())
                {
                    //do nothing just continue
                }
                else
                {
                    sMouthRaccoonMessageString = "mMouthBrokerOrderCancel: !!!! Catch statement entered !!!! Raccoon reports not connected to broker. Command not run"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerOrderCancel: !!!! Catch statement entered on checking IsConnected !!!! "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;
            }
            #endregion Check to see if Broker is Alive

            nsLog.cLogMessage.mLogMessage("mMouthBrokerOrderCancel: Cancelling Order Id: " + sOrderToClose, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {

                // Empty or non-numeric text throws here and is caught below, so the cancel is not
                // sent.
                iMouthOrderId = Convert.ToInt32(sOrderToClose);

                cvMouthRaccoonClientSocket.cancelOrder(iMouthOrderId);

            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerOrderCancel: !!!! Catch statement entered on cancelOrder !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                return sMouthRaccoonValueToReturn;

            }

            // Logged after the request was sent; the broker's confirmation arrives later through
            // the wrapper.
            nsLog.cLogMessage.mLogMessage("mMouthBrokerOrderCancel: Order Cancelled", sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");

            sMouthRaccoonValueToReturn = "0";
            return sMouthRaccoonValueToReturn;


        }
        /// <summary>
        /// Builds an IBApi contract from symbol, security type, exchange and currency; the primary
        /// exchange is only logged. The contract always comes back through the out value, except
        /// when logging the inputs throws, which gives null and a message. Returns "0" when the
        /// fields were set.
        /// </summary>
        public static string mMouthBrokerContractGet(out Contract cvRaccoonMouthContract, string sSymbol, string sSecType, string sExchange, string sCurrency, string sPrimaryExch)
        {
            // Starts as a failure text so that any path not reaching the success assignment
            // reports failure.
            sMouthRaccoonValueToReturn = "mMouthBrokerContractGet: Failed";

            try
            {
                sMouthRaccoonMessageString = "mMouthBrokerContractGet: Parameters: " + sMouthCrLf
                                                                                + "sSymbol: " + sSymbol + sMouthCrLf
                                                                                + "sSecType: " + sSecType + sMouthCrLf
                                                                                + "sExchange: " + sExchange + sMouthCrLf
                                                                                + "sCurrency: " + sCurrency + sMouthCrLf
                                                                                + "sPrimaryExch: " + sPrimaryExch;

                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerContractGet: !!!! Catch entered when logging input parameters !!!!"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                // The out value must be assigned before returning, so the early exit hands back
                // null.
                cvRaccoonMouthContract = null;
                return sMouthRaccoonValueToReturn;
            }





            // Created outside the try so the out value below is assigned on both the success and
            // the catch path.
            Contract cContract = new Contract();

            try
            {
                //adding an IBAPI contract
                cContract.Symbol = sSymbol;
                cContract.SecType = sSecType;
                cContract.Exchange = sExchange;
                cContract.Currency = sCurrency;

                // Reached only when all four fields were set.
                sMouthRaccoonValueToReturn = "0";
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerContractGet: !!!! Catch statement entered !!!! "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;

            }

            cvRaccoonMouthContract = cContract;
            return sMouthRaccoonValueToReturn;


        }

        /// <summary>
        /// Brings up the broker side in a fixed order: open the turnstile SQL connection, pick the
        /// port, connect the socket and start the reader, then enable the price-arrivals turnstile
        /// so incoming prices are stored. mMouthBrokerConnectionEnvironmentShutdown undoes the same
        /// steps in reverse. An exception in any step skips the rest and puts the catch message in
        /// the shared result.
        /// </summary>
        public static string mMouthBrokerConnectionEnvironmentStartup()
        {
            // Stays "-1" unless one of the four environment and broker pairs below matches.
            string sMouthBrokerIPPort = "-1";

            sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentStartup: Calling mMouthSqlTurnstileRaccoonConnect()..";
            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {
                // The connection result is not checked; the broker connect below runs either way.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlTurnstileRaccoonConnect();


                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentStartup: Calling mMouthBrokerRaccoonConnect()..";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");


                // Select the broker port for the environment and broker application

                if (sMouthEnvironmentProOrDev == "Dev" && sMouthBrokerTwsOrIbGateway == "Tws") { sMouthBrokerIPPort = sMouthBrokerIPPortTwsDev; }
                if (sMouthEnvironmentProOrDev == "Pro" && sMouthBrokerTwsOrIbGateway == "Tws") { sMouthBrokerIPPort = sMouthBrokerIPPortTwsPro; }
                if (sMouthEnvironmentProOrDev == "Dev" && sMouthBrokerTwsOrIbGateway == "IbGateway") { sMouthBrokerIPPort = sMouthBrokerIPPortIbGatewayDev; }
                // With both settings holding expected values exactly one of the four lines
                // matches; otherwise the port stays "-1" and is passed to the connect as it is.
                if (sMouthEnvironmentProOrDev == "Pro" && sMouthBrokerTwsOrIbGateway == "IbGateway") { sMouthBrokerIPPort = sMouthBrokerIPPortIbGatewayPro; }

                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentStartup: Connecting to Broker, on port: " + sMouthBrokerIPPort;
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                // The result is not checked; the turnstile is enabled below even when the socket
                // did not connect.
                sMouthRaccoonReturnValueReceived = mMouthBrokerRaccoonConnect(sMouthBrokerIPAddress, sMouthBrokerIPPort);

                //Turns on Turnstile to allow the ears thread to receive price arrivals..
                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentStartup: Calling mMouthSqlTurnstilePriceArrivalsTurnstile() to enable..";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                // The method both returns a value and writes the same field through its out
                // parameter; the assignment happens after the call, so the log below shows the
                // returned value.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlTurnstilePriceArrivalsTurnstile(out sMouthRaccoonReturnValueReceived, "TurnstileEnable");

                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentStartup: mMouthSqlTurnstilePriceArrivalsTurnstile()" + sMouthCrLf
                                                                                                + "output is:" + sMouthRaccoonReturnValueReceived;
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentStartup: !!!! Catch statement entered on mMouthSqlTurnstileRaccoonConnect or mMouthBrokerRaccoonConnect or mMouthSqlTurnstilePriceArrivalsTurnstile"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
            }



            // Returns the shared result field; on the normal path the last method here to set it
            // is mMouthBrokerRaccoonConnect, so its "0" or failure text becomes the start-up
            // result.
            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Disables the price-arrivals turnstile first, so no more prices are stored, then
        /// disconnects the broker and closes the turnstile SQL connection. The value returned is
        /// the last step's result, held in sMouthRaccoonReturnValueReceived; the catch writes its
        /// message to sMouthRaccoonValueToReturn instead.
        /// </summary>
        public static string mMouthBrokerConnectionEnvironmentShutdown()
        {
            try
            {
                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentShutdown: Calling mMouthSqlTurnstilePriceArrivalsTurnstile() to Disable..";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                // As in start-up, the returned value overwrites the out value in the same field.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlTurnstilePriceArrivalsTurnstile(out sMouthRaccoonReturnValueReceived, "TurnstileDisable");
                //Disables Turnstle
                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentShutdown: Calling mMouthBrokerRaccoonDisConnect()..";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                // Disconnecting the socket also lets the reader thread leave its loop once it next
                // wakes.
                sMouthRaccoonReturnValueReceived = mMouthBrokerRaccoonDisConnect();

                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentShutdown: Calling mMouthSqlTurnstileRaccoonDisConnect()..";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

                // The turnstile connection closes last, after the turnstile has been disabled
                // through it.
                sMouthRaccoonReturnValueReceived = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlTurnstileRaccoonDisConnect();

            }
            catch
            {

                sMouthRaccoonMessageString = "mMouthBrokerConnectionEnvironmentShutdown: !!!! Catch statement entered on mMouthSqlTurnstileRaccoonConnect or mMouthBrokerRaccoonConnect or mMouthSqlTurnstilePriceArrivalsTurnstile"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;

            }
            return sMouthRaccoonReturnValueReceived;
        }

        /// <summary>
        /// Connects the shared socket to the broker application at the given host and port with
        /// client id 0, then, if connected, starts an EReader and a thread that passes queued
        /// messages to the wrapper's callbacks. Returns "0" only when the reader and thread both
        /// started; a refused connection or a failure starting them leaves the initial failure
        /// text.
        /// </summary>
        public static string mMouthBrokerRaccoonConnect(string sMouthBrokerIPAddress, string sMouthBrokerIPPort)
        {

            // Stays the failure text unless the reader and thread start below.
            sMouthRaccoonValueToReturn = "MouthRaccoonReportsConnectionToBrokerApplicationFailed";

            nsLog.cLogMessage.mLogMessage("mMouthBrokerRaccoonConnect: Connecting to broker..", sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            int iBrokerIPPort;
            try
            {
                // A port that is not an integer throws here and is logged by the catch; the
                // IsConnected check below then reports the failure.
                iBrokerIPPort = Convert.ToInt32(sMouthBrokerIPPort); // the port is an Int32, so we convert it

                //Connects to Gateway
                cvMouthRaccoonClientSocket.eConnect(sMouthBrokerIPAddress, iBrokerIPPort, 0);

            }
            catch
            {
                nsLog.cLogMessage.mLogMessage("mMouthBrokerRaccoonConnect: !!!! Catch statement entered when calling method eConnect !!!! ", sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            }


            // The connection state, not the eConnect call, decides whether the reader is started.
            if (cvMouthRaccoonClientSocket.IsConnected())
            {
                //Creates a "reader", which allows you to process messages.
                //When messages are in the queue, decodes received messages from TWS and dispatches different callback methods of the EWrapper

                try
                {
                    // A new reader is created on each successful connect, tied to the shared
                    // socket and signal.
                    EReader cvMouthRaccoonReader = new EReader(cvMouthRaccoonClientSocket, cvMouthRaccoonReaderSignal);

                    //Read the info that TWS have told us..
                    cvMouthRaccoonReader.Start();

                    //One more thread to check for new data to be read
                    Thread tMouthRaccoonThread = new Thread(() =>
                    {
                        // Logged under "ears" because this thread runs the wrapper's callbacks.
                        nsLog.cLogMessage.mLogMessage("mMouthBrokerRaccoonConnect: tMouthRaccoonThread thread Starting..", sMouthWhatTypeOfLogging, 4, iMouthMessagePriorityToAction, "ears", sMouthLogFile, "N");

                        // The thread is a foreground thread and keeps running while the socket
                        // reports connected; the check runs only when waitForSignal returns.
                        while (cvMouthRaccoonClientSocket.IsConnected())
                        {
                            //waits for signal before proceeding
                            cvMouthRaccoonReaderSignal.waitForSignal();
                            //processes the received messages, through the EWrapper callback methods
                            cvMouthRaccoonReader.processMsgs();

                        }
                        nsLog.cLogMessage.mLogMessage("mMouthBrokerRaccoonConnect: tMouthRaccoonThread thread Closing " + sMouthCrLf
                                                                                                + "(this is normal behaviour if it occurs during mMouthBrokerRaccoonDisConnect)..", sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "ears", sMouthLogFile, "N");
                    });

                    // start the thread
                    tMouthRaccoonThread.Start();

                    // Logged after both the reader and the thread have started.
                    nsLog.cLogMessage.mLogMessage("mMouthBrokerRaccoonConnect: Started RaccoonEars broker listening thread", sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
                    nsLog.cLogMessage.mLogMessage("mMouthBrokerRaccoonConnect: Completed connection to broker", sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");

                    sMouthRaccoonValueToReturn = "0";
                }
                catch
                {
                    nsLog.cLogMessage.mLogMessage("mMouthBrokerRaccoonConnect: !!!! Catch statement entered on cvMouthRaccoonReader start or thread start !!!! ", sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                }
            }
            else
            {
                // This log names the broker applications as the likely cause; the code itself only
                // knows that IsConnected was false.
                nsLog.cLogMessage.mLogMessage("mMouthBrokerRaccoonConnect: Connect attempt failed. Perhaps the Trader Workstation app, or IB Gateway app is not running", sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }

            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Disconnects and closes the shared socket, returning "0" only if IsConnected is false
        /// afterwards. When the socket is already disconnected it returns a message without trying;
        /// if the state check throws, the disconnect is still attempted.
        /// </summary>
        public static string mMouthBrokerRaccoonDisConnect()
        {
            // Stays the failure text unless the final state check finds the socket disconnected.
            sMouthRaccoonValueToReturn = "MouthRaccoonReportsDisConnectionFromBrokerApplicationFailed";

            try
            {
                if (cvMouthRaccoonClientSocket.IsConnected())
                {
                    // Carry on down to disconnect it too
                }
                else
                {
                    sMouthRaccoonMessageString = "mMouthBrokerRaccoonDisConnect: MouthRaccoon reports not connected to broker," + sMouthCrLf
                                                                                    + "so no need to attempt a disconnect"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    sMouthRaccoonValueToReturn = sMouthRaccoonMessageString;
                    return sMouthRaccoonValueToReturn;
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerRaccoonDisConnect: !!!! Catch statement entered on checking IsConnected !!!! "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }

            sMouthRaccoonMessageString = "mMouthBrokerRaccoonDisConnect: Disconnecting MouthRaccoon from broker.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {
                // eDisconnect ends the session and Close follows it; the reader thread sees
                // IsConnected false when it next wakes and ends.
                cvMouthRaccoonClientSocket.eDisconnect();

                cvMouthRaccoonClientSocket.Close();

                

                // The state after Close decides the result, not whether the calls returned
                // normally.
                if (cvMouthRaccoonClientSocket.IsConnected())
                {
                    sMouthRaccoonMessageString = "mMouthBrokerRaccoonDisConnect: Disconnection failed"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
                }
                else
                {
                    sMouthRaccoonMessageString = "mMouthBrokerRaccoonDisConnect: Disconnection complete"; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "N");
                    sMouthRaccoonValueToReturn = "0";
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthBrokerRaccoonDisConnect: !!!! Catch statement entered !!!! "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            }
            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Opens cMouthSqlRaccoon's main SQL connection unless it is already open.
        /// SqlConnection.Open throws on a connection that is already open, hence the state check
        /// first, which returns a message instead of "0". Returns "0" only when the state reads
        /// "Open" after the call; a failed open leaves the initial failure text.
        /// </summary>
        public static string mMouthSqlMainRaccoonConnect()
        {
            // Stays the failure text unless the state reads "Open" after the open call.
            sMouthRaccoonValueToReturn = "mMouthSqlMainRaccoonConnectFailed";

            sMouthRaccoonMessageString = "mMouthSqlMainRaccoonConnect: Connecting MouthRaccoon to SQL Server..";

            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {
                // Check to see if connection is still open (can happen during error situations, for example if SQL server doesn't respond
                // in time..)

                if (nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlMainConnection.State.ToString() == "Open")
                {
                    sMouthRaccoonValueToReturn =
                        "mMouthSqlMainRaccoonDisConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf
                        + "is already in state: Open. So Connection has not been attempted.";
                    return sMouthRaccoonValueToReturn;


                }
            }
            catch
            {
                // A failed state check is logged and the open is still tried.
                sMouthRaccoonMessageString = "mMouthSqlMainRaccoonConnect: !!!! Catch statement entered on checking SQL connection state";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }

            #region Attempt Sql Connection
            try
            {
                // The same connection object is reused across calls, so it can be opened again
                // after a close.
                nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlMainConnection.Open();

                //See if message is returned to indicate success
                if (nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlMainConnection.State.ToString() == "Open")
                {
                    sMouthRaccoonValueToReturn = "0";
                }
                else
                {
                    sMouthRaccoonValueToReturn = "mMouthSqlMainRaccoonConnect: Connection to SQL Server failed";
                }
            }
            catch
            {
                // The catch leaves the initial failure text as the result.
                sMouthRaccoonMessageString = "mMouthEpisode: !!!! Catch statement entered on connecting to SQL Server "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }
            #endregion SQL connection stuff

            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// Closes the main SQL connection unless it already reads "Closed". Any state other than
        /// "Open" after Close counts as success and returns "0"; an already closed connection
        /// returns a message logged at priority 2.
        /// </summary>
        public static string mMouthSqlMainRaccoonDisConnect()
        {
            // Stays the failure text unless the state check after Close passes.
            sMouthRaccoonValueToReturn = "MouthRaccoonReportsmMouthSqlMainRaccoonDisConnectFailed";

            // Check to see if connection is still open (can happen during error situations, for example if SQL server doesn't respond
            // in time..)
            try
            {
                // ConnectionState is an Enumerated type. The state you need to know
                // is "closed"
                if (nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlMainConnection.State.ToString() == "Closed")
                {
                    sMouthRaccoonValueToReturn =
                        "mMouthSqlMainRaccoonDisConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf
                        + "is already in state: Closed. So disconnection has not been attempted.";
                    nsLog.cLogMessage.mLogMessage(sMouthRaccoonValueToReturn, sMouthWhatTypeOfLogging, 2, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    return sMouthRaccoonValueToReturn;


                }
            }
            catch
            {
                nsLog.cLogMessage.mLogMessage("mMouthSqlMainRaccoonDisConnect: !!!! Catch statement entered on checking SQL connection state", sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }

            #region SQL Disconnect
            try
            {
                // Close runs even when the state check above threw.
                nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlMainConnection.Close();

                //See if message is returned to indicate success
                if (nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlMainConnection.State.ToString() == "Open")
                {
                    sMouthRaccoonValueToReturn = "mMouthSqlMainRaccoonDisConnect: DisConnection from SQL Server failed";
                }
                else
                {
                    sMouthRaccoonValueToReturn = "0";
                }
            }
            catch
            {
                nsLog.cLogMessage.mLogMessage("mMouthSqlMainRaccoonDisConnect: !!!! Catch statement entered on disconnecting from SQL Server ", sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }

            #endregion SQL connection stuff


            return sMouthRaccoonValueToReturn;

        }
        /// <summary>
        /// The same steps as mMouthSqlMainRaccoonConnect, applied to cMouthSqlRaccoon's turnstile
        /// connection.
        /// </summary>
        public static string mMouthSqlTurnstileRaccoonConnect()
        {
            sMouthRaccoonValueToReturn = "mMouthSqlTurnstileRaccoonConnectFailed";

            sMouthRaccoonMessageString = "mMouthSqlTurnstileRaccoonConnect: Connecting MouthRaccoon to SQL Server..";

            nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");

            try
            {
                // Check to see if connection is still open (can happen during error situations, for example if SQL server doesn't respond
                // in time..)

                if (nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlTurnstileConnection.State.ToString() == "Open")
                {
                    sMouthRaccoonValueToReturn =
                        "mMouthSqlTurnstileRaccoonConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf
                        + "is already in state: Open. So Connection has not been attempted.";
                    return sMouthRaccoonValueToReturn;


                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthSqlTurnstileRaccoonConnect: !!!! Catch statement entered on checking SQL connection state";
                nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }


            #region Attempt Sql Connection
            try
            {
                // Reached after a state other than "Open", or after the state check threw and was
                // logged.
                nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlTurnstileConnection.Open();

                //See if message is returned to indicate success
                if (nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlTurnstileConnection.State.ToString() == "Open")
                {
                    sMouthRaccoonValueToReturn = "0";
                }
                else
                {
                    sMouthRaccoonValueToReturn = "mMouthSqlTurnstileRaccoonConnect: Connection to SQL Server failed";
                }
            }
            catch
            {
                sMouthRaccoonMessageString = "mMouthEpisode: !!!! Catch statement entered on connecting to SQL Server "; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }
            #endregion SQL connection stuff

            return sMouthRaccoonValueToReturn;
        }
        /// <summary>
        /// The same steps as mMouthSqlMainRaccoonDisConnect, applied to cMouthSqlRaccoon's
        /// turnstile connection.
        /// </summary>
        public static string mMouthSqlTurnstileRaccoonDisConnect()
        {
            sMouthRaccoonValueToReturn = "MouthRaccoonReportsmMouthSqlTurnstileRaccoonDisConnectFailed";

            // Check to see if connection is still open (can happen during error situations, for example if SQL server doesn't respond
            // in time..)
            try
            {
                // ConnectionState is an Enumerated type. The state you need to know
                // is "closed"
                if (nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlTurnstileConnection.State.ToString() == "Closed")
                {
                    sMouthRaccoonValueToReturn =
                        "mMouthSqlTurnstileRaccoonDisConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf
                        + "is already in state: Closed. So disconnection has not been attempted.";
                    nsLog.cLogMessage.mLogMessage(sMouthRaccoonValueToReturn, sMouthWhatTypeOfLogging, 2, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
                    return sMouthRaccoonValueToReturn;


                }
            }
            catch
            {
                nsLog.cLogMessage.mLogMessage("mMouthSqlTurnstileRaccoonDisConnect: !!!! Catch statement entered on checking SQL connection state", sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }

            #region SQL Disconnect
            try
            {
                // Close runs even when the state check above threw; the state after it decides the
                // result.
                nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlTurnstileConnection.Close();

                //See if message is returned to indicate success
                if (nsMouthSqlRaccoon.cMouthSqlRaccoon.cvMouthSqlTurnstileConnection.State.ToString() == "Open")
                {
                    sMouthRaccoonValueToReturn = "mMouthSqlTurnstileRaccoonDisConnect: DisConnection from SQL Server failed";
                }
                else
                {
                    sMouthRaccoonValueToReturn = "0";
                }
            }
            catch
            {
                nsLog.cLogMessage.mLogMessage("mMouthSqlTurnstileRaccoonDisConnect: !!!! Catch statement entered on disconnecting from SQL Server ", sMouthWhatTypeOfLogging, 1, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            }

            #endregion SQL connection stuff


            return sMouthRaccoonValueToReturn;

        }
        /// <summary>
        /// Echoes its four parameters in one string that starts with "0: ", so a caller can check a
        /// round trip through this class; the result is never the plain "0" that other methods
        /// return.
        /// </summary>
        public static string mMouthTest(string sMouthTestParameter1, string sMouthTestParameter2, string sMouthTestParameter3, string sMouthTestParameter4)
        {
            sMouthRaccoonMessageString = "mMouthTest: MouthRaccoonReportsMouthTestSuccessful.."; nsLog.cLogMessage.mLogMessage(sMouthRaccoonMessageString, sMouthWhatTypeOfLogging, 3, iMouthMessagePriorityToAction, "mouth", sMouthLogFile, "BA");
            sMouthRaccoonValueToReturn = "0: Parameter 1 is: " + sMouthTestParameter1 + ", Parameter 2 is: " + sMouthTestParameter2 + ", Parameter 3 is: " + sMouthTestParameter3 + ", Parameter 4 is: " + sMouthTestParameter4 + ". Are input values returned from MouthRaccoon. MouthRaccoonReportsmMouthTestCompletedSuccessfully. ";
            return sMouthRaccoonValueToReturn;
        }

    }
}
