/*
 * Receives the broker API's callbacks as the EWrapper behind an EClientSocket and turns them into
 * log lines and SQL Server stored-procedure calls. Configuration values read at type
 * initialization build two connection strings: one for the main database and one for the
 * historical database. connectAck opens the two static connections, connectionClosed closes them,
 * and every instance's commands run on them. Prices, order events and historical bars each go to a
 * stored procedure. An execution first asks cMouthRaccoon to cancel other open orders, and
 * snapshot ends and commission reports call a turnstile in cMouthSqlRaccoon. Most other callbacks
 * only log what they receive.
 */
using System;
using System.Collections.Generic;
using IBApi;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Configuration;

using nsMouthRaccoon;
using nsMouthSqlRaccoon;
using nsLog;

namespace nsEarsRaccoon
{
    /// <summary>
    /// Implements every EWrapper callback. Callbacks that write to SQL reuse one command object per
    /// stored procedure, so a call resets that command's parameters before adding its own.
    /// </summary>
    public class cEWrapperImpl : EWrapper
    {
        /// <summary>
        /// Holds the last order id the broker reported through nextValidId. It is read and written
        /// only through fEarsNextOrderId.
        /// </summary>
        private int iEarsNextOrderId;
        /// <summary>
        /// The socket is built in the constructor with this object as its wrapper, so callbacks
        /// from the broker arrive at the methods below.
        /// </summary>
        private EClientSocket cvEarsClientSocket;
        /// <summary>
        /// Created before the socket and handed to it. It is public and readonly, so other code can
        /// use the same signal object the socket was given.
        /// </summary>
        public readonly EReaderSignal cvEarsSignal;

        // Passed from config file...
        public static string sEarsEnvironmentProOrDev = ConfigurationManager.AppSettings["sEnvironmentProOrDev"];
        /// <summary>
        /// Each AppSettings value is read once, when the type initializes. A missing key gives
        /// null, and a null joins into the connection strings below as empty text.
        /// </summary>
        public static string sEarsSqlServerIpAddress = ConfigurationManager.AppSettings["sEarsSqlServerIpAddress"];
        public static string sEarsSqlServerInstanceName = ConfigurationManager.AppSettings["sEarsSqlServerInstanceName"];
        /// <summary>
        /// The database name is this prefix followed by the environment value. For example, a
        /// prefix "Ears_" with environment "Dev" gives Database=Ears_Dev.
        /// </summary>
        public static string sEarsSqlServerDatabaseNamePrefix = ConfigurationManager.AppSettings["sEarsSqlServerDatabaseNamePrefix"];
        /// <summary>
        /// The login is built the same way as the database name: this prefix followed by the
        /// environment value.
        /// </summary>
        public static string sEarsSqlServerLoginPrefix = ConfigurationManager.AppSettings["sEarsSqlServerLoginPrefix"];
        /// <summary>
        /// Appended at the end of the main connection string, after its fixed password text.
        /// </summary>
        public static string sEarsSqlServerWidget = ConfigurationManager.AppSettings["sEarsSqlServerWidget"];
        /// <summary>
        /// The login prefix for the historical database, also suffixed with the environment value.
        /// </summary>
        public static string sEarsSqlHistoricalLoginPrefix = ConfigurationManager.AppSettings["sEarsSqlHistoricalLoginPrefix"];
        /// <summary>
        /// Appended at the end of the historical connection string, in the same place that
        /// sEarsSqlServerWidget takes in the main one.
        /// </summary>
        public static string sEarsSqlHistoricalWidget = ConfigurationManager.AppSettings["sEarsSqlHistoricalWidget"];
        /// <summary>
        /// Passed unchanged as the second argument of every cLogMessage.mLogMessage call in this
        /// class.
        /// </summary>
        public static string sEarsWhatTypeOfLogging = ConfigurationManager.AppSettings["sEarsWhatTypeOfLogging"];
        /// <summary>
        /// The raw text of the priority threshold. iEarsMessagePriorityToAction parses it and
        /// declares it after this field, so the text is already set when the parse runs.
        /// </summary>
        public static string sEarsMessagePriorityToAction = ConfigurationManager.AppSettings["sEarsMessagePriorityToAction"];
        /// <summary>
        /// A newline followed by a run of spaces. It starts each field of a multi-line log message
        /// on its own indented line.
        /// </summary>
        public static string sEarsCrLf = "\n" + "                                                    ";

        /// <summary>
        /// Static initializers run in text order, so every config field used here must stay
        /// declared above this line. Moved below it, they would still be null when the string is
        /// built, and those parts would come out empty.
        /// </summary>
        private static string sEarsSqlConnectionString = "Server=" + sEarsSqlServerIpAddress + "\\" + sEarsSqlServerInstanceName +
                                                                    "; Database=" + sEarsSqlServerDatabaseNamePrefix + sEarsEnvironmentProOrDev +
                                                                    "; User id=" + sEarsSqlServerLoginPrefix + sEarsEnvironmentProOrDev +
                                                                    "; Password=<PASSWORD_PREFIX>" + sEarsSqlServerWidget;

        /// <summary>
        /// Uses the same server and instance as the main connection. The database name is fixed
        /// text "Historical_" plus the environment value, so only the login and the widget differ
        /// by config.
        /// </summary>
        private static string sEarsSqlHistoricalConnectionString = "Server=" + sEarsSqlServerIpAddress + "\\" + sEarsSqlServerInstanceName +
                                                                    "; Database=Historical_" + sEarsEnvironmentProOrDev +
                                                                    "; User id=" + sEarsSqlHistoricalLoginPrefix + sEarsEnvironmentProOrDev +
                                                                    "; Password=<PASSWORD_PREFIX>" + sEarsSqlHistoricalWidget;

        /// <summary>
        /// Created but not opened here, and static, so all instances share it. connectAck opens it
        /// and connectionClosed closes it. A command run while it is closed throws, and that
        /// method's catch logs the failure.
        /// </summary>
        static SqlConnection cvEarsSqlConnection = new SqlConnection(sEarsSqlConnectionString);
        /// <summary>
        /// The shared historical connection. It is opened and closed alongside cvEarsSqlConnection,
        /// and only cvEarsSqlHistoricalCommand uses it.
        /// </summary>
        static SqlConnection cvEarsSqlHistoricalConnection = new SqlConnection(sEarsSqlHistoricalConnectionString);

        /// <summary>
        /// Set once, when the type initializes, and not refreshed afterwards. Each callback that
        /// writes to SQL takes its own UtcNow for its timestamp.
        /// </summary>
        public static DateTime dtEarsUtcNow = System.DateTime.UtcNow;

        /// <summary>
        /// The price command for this instance, bound to the shared static connection. CommandType
        /// is set to StoredProcedure on each use in tickPrice rather than here.
        /// </summary>
        private SqlCommand cvEarsSqlPriceCommand = new SqlCommand("pEarsPriceArrivalsUpdate", cvEarsSqlConnection);
        private SqlCommand cvEarsSqlOrdersCommand = new SqlCommand("pEarsOrders", cvEarsSqlConnection);
        /// <summary>
        /// Built on the main connection but not used by any method here. The turnstile calls go
        /// through cMouthSqlRaccoon instead.
        /// </summary>
        private SqlCommand cvEarsSqlTurnstileCommand = new SqlCommand("pEarsPriceArrivalsTurnstile", cvEarsSqlConnection);
        /// <summary>
        /// The only command on the historical connection. historicalData fills it with one bar at a
        /// time.
        /// </summary>
        private SqlCommand cvEarsSqlHistoricalCommand = new SqlCommand("pEarsGetHistoricalData", cvEarsSqlHistoricalConnection);

        /// <summary>
        /// Convert.ToInt32 returns 0 for a null string, so a missing key gives 0. Non-numeric text
        /// throws during type initialization, and then no member of this class can be used.
        /// </summary>
        public static int iEarsMessagePriorityToAction = Convert.ToInt32(sEarsMessagePriorityToAction);
        /// <summary>
        /// Passed as the log-file argument of every log call. It is never changed in this class.
        /// </summary>
        public static string sEarsLogFile = "-1";



        /// <summary>
        /// Builds the signal first because the socket constructor takes it. It does not open any
        /// SQL connection; that waits for connectAck.
        /// </summary>
        public cEWrapperImpl()
        {
            this.cvEarsSignal = new EReaderMonitorSignal();
            // Passes this object as the wrapper, so the socket delivers its callbacks to this
            // instance.
            this.cvEarsClientSocket = new EClientSocket(this, this.cvEarsSignal);

        }

        /// <summary>
        /// Allows the socket to be replaced. A replacement does not change cvEarsSignal, which
        /// keeps the object created in the constructor.
        /// </summary>
        public EClientSocket fEarsEClientSocket
        {
            get { return cvEarsClientSocket; }
            set { cvEarsClientSocket = value; }
        }

        /// <summary>
        /// Holds the value nextValidId stores, for code that places orders.
        /// </summary>
        public int fEarsNextOrderId
        {
            get { return iEarsNextOrderId; }
            set { iEarsNextOrderId = value; }
        }

        /// <summary>
        /// Opens both shared SQL connections once the broker acknowledges the connection. Nothing
        /// else in this class opens them, so SQL writes before this callback fail and are logged.
        /// </summary>
        public virtual void connectAck()
        {

            cLogMessage.mLogMessage("connectAck(): Starting..", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "A");

            // If the first Open throws, the second is not attempted. ADO.NET also throws when Open
            // is called on a connection that is already open, and either failure lands in the
            // catch and is logged at level 1.
            try
            {
                cvEarsSqlConnection.Open();
                cvEarsSqlHistoricalConnection.Open();
            }
            catch (Exception Ex)
            {
                cLogMessage.mLogMessage("!!!! connectAck() !!!!: " +
                                                "Gone into Catch statement while opening the SQL connections: " + Ex.Message,
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

            cLogMessage.mLogMessage("connectAck(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

        }

        /// <summary>
        /// Runs when the broker connection drops. It closes the SQL side too, so any later SQL
        /// write fails until connectAck reopens the connections.
        /// </summary>
        public virtual void connectionClosed()
        {
            cLogMessage.mLogMessage("connectionClosed(): Starting..", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "A");

            string sState = "";

            try
            {
                // The state is compared as text. Only the exact name "Open" triggers the close, so
                // a connection that is broken or still connecting is left as it is.
                sState = cvEarsSqlConnection.State.ToString();

                if (sState == "Open")
                {
                    cLogMessage.mLogMessage("connectionClosed(): sEarsIsConnectedToSQL is OPEN. Closing connection..", sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
                    cvEarsSqlConnection.Close();
                    // The historical connection is closed only when the main one was open. Its own
                    // state is not checked.
                    cvEarsSqlHistoricalConnection.Close();
                    // Empties the ADO.NET connection pools, so the next Open starts new physical
                    // connections instead of reusing pooled ones.
                    SqlConnection.ClearAllPools();
                }
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! connectionClosed() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

            cLogMessage.mLogMessage("connectionClosed(): Ending", sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Only logs the server time the broker sends. The value is not stored anywhere.
        /// </summary>
        public virtual void currentTime(long time)
        {
            cLogMessage.mLogMessage("currentTime(): Broker sends time: " + time.ToString(), sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "A");
        }

        /// <summary>
        /// Logs the account list at level 3. Only a failure of the log call itself reaches the
        /// catch.
        /// </summary>
        public virtual void managedAccounts(string accountsList)
        {
            try
            {
                cLogMessage.mLogMessage("managedAccounts(): Broker sends accountsList: " + accountsList, sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! managedAccounts() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
        }

        /// <summary>
        /// Stores the broker's next usable order id through fEarsNextOrderId. Each new value
        /// overwrites the last one.
        /// </summary>
        public virtual void nextValidId(int orderId)
        {
            try
            {
                cLogMessage.mLogMessage("nextValidId(): Broker sends orderId: " + orderId.ToString(), sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "A");
                fEarsNextOrderId = orderId;
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! nextValidId() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
        }

        /// <summary>
        /// One of three error overloads. This one logs the exception's full ToString text, which
        /// includes the stack trace.
        /// </summary>
        public virtual void error(Exception e)
        {
            try
            {
                cLogMessage.mLogMessage("error_Exception(): Broker sends e: " + e.ToString(), sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "B");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! error_Exception() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
        }

        /// <summary>
        /// The error overload that receives plain text logs it as it arrives.
        /// </summary>
        public virtual void error(string str)
        {
            try
            {
                cLogMessage.mLogMessage("error_String(): Broker sends str :" + str, sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "B");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! error_String() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
        }

        /// <summary>
        /// The error overload that receives an id, a code and a message logs all three in one line.
        /// Nothing is written to SQL and no other action is taken.
        /// </summary>
        public virtual void error(int id, int errorCode, string errorMsg)
        {
            try
            {
                cLogMessage.mLogMessage("error_Mixed(): Broker sends id: " + id.ToString() + " and errorCode: " + errorCode.ToString() + " and errorMsg: " + errorMsg, sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "B");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! error_Mixed() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
        }

        public virtual void tickPrice(int tickerId, int field, double price, int canAutoExecute)
        {
            // Taken at entry, before any logging, so the stored @ctCsUtc is close to the tick's
            // arrival time.
            DateTime dtUtcNow = System.DateTime.UtcNow;
            String sReturnValue = "-1";

            try
            {
                cLogMessage.mLogMessage("tickPrice(): Broker sends" + sEarsCrLf +
                                                                        " tickerId: " + tickerId.ToString() + sEarsCrLf +
                                                                        " and field: " + field.ToString() + sEarsCrLf +
                                                                        " and price: " + price.ToString() + sEarsCrLf +
                                                                        " and canAutoExecute: " + canAutoExecute.ToString(),
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! tickPrice() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");

                // Leaves before the SQL block. A tick whose log call throws is never stored.
                return;
            }


            try
            {
                // Clears the parameters first because the command object is reused. If an earlier
                // call threw during ExecuteNonQuery, its trailing Clear was skipped and its
                // parameters would still be attached.
                cvEarsSqlPriceCommand.Parameters.Clear();
                cvEarsSqlPriceCommand.CommandType = CommandType.StoredProcedure;

                // For a stored procedure, SqlClient matches parameters by name, so the order in
                // which they are added does not matter.
                cvEarsSqlPriceCommand.Parameters.Add(new SqlParameter("@ctCsUtc", dtUtcNow));
                cvEarsSqlPriceCommand.Parameters.Add(new SqlParameter("@csMe", "PRI"));
                cvEarsSqlPriceCommand.Parameters.Add(new SqlParameter("@ciTi", tickerId));
                cvEarsSqlPriceCommand.Parameters.Add(new SqlParameter("@ciFi", field));
                cvEarsSqlPriceCommand.Parameters.Add(new SqlParameter("@cfPr", price));
                cvEarsSqlPriceCommand.Parameters.Add(new SqlParameter("@ciCa", canAutoExecute));

                // An NVarChar(510) output parameter that the procedure fills with its status text.
                cvEarsSqlPriceCommand.Parameters.Add("@sReturnValueToReturn", System.Data.SqlDbType.NVarChar, 510);
                cvEarsSqlPriceCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                // Runs on the static main connection. A closed connection or a procedure error
                // throws here, and the catch below handles it.
                cvEarsSqlPriceCommand.ExecuteNonQuery();


                // DBNull.Value.ToString() gives an empty string. If the procedure leaves the
                // output unset, the result is therefore "" and is treated as non-zero below.
                sReturnValue = cvEarsSqlPriceCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                // Removes the parameters after a successful run, so the next call starts from an
                // empty collection.
                cvEarsSqlPriceCommand.Parameters.Clear();



                // Any text other than exactly "0" counts as a problem. The tick has already been
                // sent, so it is only logged at level 3.
                if (sReturnValue != "0")
                {
                    cLogMessage.mLogMessage("tickPrice() : Non zero return value from SQL stored procedure: pEarsPriceArrivalsUpdate",
                                                    sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");

                }
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! tickPrice() !!!!: " +
                                                "Gone into Catch statement while running SQL command",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

        }

        /// <summary>
        /// At the end of a market-data snapshot, logs the ticker and then asks cMouthSqlRaccoon to
        /// run the price-arrivals turnstile with "TurnstileOperate".
        /// </summary>
        public virtual void tickSnapshotEnd(int tickerId)
        {
            cLogMessage.mLogMessage("tickSnapshotEnd(): Broker sends" + sEarsCrLf +
                                                                        " tickerId: " + tickerId.ToString() + "\n",
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            string sMessage = "tickSnapshotEnd(): Calling mMouthSqlTurnstilePriceArrivalsTurnstile() with: TurnstileOperate..";
            cLogMessage.mLogMessage(sMessage, sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");

            string sReturnValue = "";

            // The method both fills sReturnValue through out and returns a value. The assignment
            // runs after the call, so the returned value is the one kept. This call is not inside
            // a try, so an exception from it leaves the method.
            sReturnValue = cMouthSqlRaccoon.mMouthSqlTurnstilePriceArrivalsTurnstile(out sReturnValue, "TurnstileOperate");


            // A non-"0" result is only logged at level 4. The snapshot is not retried.
            if (sReturnValue != "0")
            {
                sMessage = "tickSnapshotEnd(): Value received from mMouthSqlTurnstilePriceArrivalsTurnstile() is not zero. Value is: " + sReturnValue;
                cLogMessage.mLogMessage(sMessage, sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
        }


        /// <summary>
        /// Size ticks are ignored: the body is empty, so they are neither logged nor stored.
        /// </summary>
        public virtual void tickSize(int tickerId, int field, int size)
        {
        }


        /// <summary>
        /// Generic ticks are only logged.
        /// </summary>
        public virtual void tickGeneric(int tickerId, int field, double value)
        {
            // Only the log call is guarded. No value reaches SQL.
            try
            {
                cLogMessage.mLogMessage("tickGeneric(): Broker sends" +
                                                                        " tickerId: " + tickerId.ToString() +
                                                                        " and field: " + field.ToString() +
                                                                        " and value: " + value.ToString(),
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! tickGeneric() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

        }


        /// <summary>
        /// Logs string ticks. A null value joins into the message as empty text, because string
        /// concatenation treats null as empty.
        /// </summary>
        public virtual void tickString(int tickerId, int tickType, string value)
        {
            try
            {
                cLogMessage.mLogMessage("tickString(): Broker sends" +
                                                                        " tickerId: " + tickerId.ToString() +
                                                                        " and tickType: " + tickType.ToString() +
                                                                        " and value: " + value,
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! tickString() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
        }

        /// <summary>
        /// Logs each EFP field without a try block. A null formattedBasisPoints or
        /// futureLastTradeDate throws at its ToString and leaves the method.
        /// </summary>
        public virtual void tickEFP(int tickerId, int tickType, double basisPoints, string formattedBasisPoints, double impliedFuture, int holdDays, string futureLastTradeDate, double dividendImpact, double dividendsToLastTradeDate)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("tickString(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");


            cLogMessage.mLogMessage("tickString(): Broker sends" +
                                                                    " tickerId: " + tickerId.ToString() +
                                                                    " and tickType: " + tickType.ToString() +
                                                                    " and basisPoints: " + basisPoints.ToString() +
                                                                    " and formattedBasisPoints: " + formattedBasisPoints.ToString() +
                                                                    " and impliedFuture: " + impliedFuture.ToString() +
                                                                    " and holdDays: " + holdDays.ToString() +
                                                                    " and futureLastTradeDate: " + futureLastTradeDate.ToString() +
                                                                    " and dividendImpact: " + dividendImpact.ToString() +
                                                                    " and dividendsToLastTradeDate: " + dividendsToLastTradeDate.ToString() + "\n",
                                                                    sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("tickString(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

        }

        /// <summary>
        /// Writes the validation both to the console and to the log. Both lines read underComp's
        /// members, so a null underComp throws at the console line before anything is logged.
        /// </summary>
        public virtual void deltaNeutralValidation(int reqId, UnderComp underComp)
        {
            Console.WriteLine("DeltaNeutralValidation. " + reqId + ", ConId: " + underComp.ConId + ", Delta: " + underComp.Delta + ", Price: " + underComp.Price);

            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("deltaNeutralValidation(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("deltaNeutralValidation(): Broker sends" +
                                                                                " reqId: " + reqId.ToString() +
                                                                                " ConId: " + underComp.ConId.ToString() +
                                                                                " Delta: " + underComp.Delta.ToString() +
                                                                                " Price: " + underComp.Price.ToString() + "\n",
                                                                                sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("deltaNeutralValidation(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }


        /// <summary>
        /// Logs option-computation values at level 3, between level-4 start and end lines. None of
        /// them are stored.
        /// </summary>
        public virtual void tickOptionComputation(int tickerId, int field, double impliedVolatility, double delta, double optPrice, double pvDividend, double gamma, double vega, double theta, double undPrice)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("tickOptionComputation(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("tickOptionComputation(): Broker sends" +
                                                                                " tickerId: " + tickerId.ToString() +
                                                                                " field: " + field.ToString() +
                                                                                " impliedVolatility: " + impliedVolatility.ToString() +
                                                                                " delta: " + delta.ToString() +
                                                                                " optPrice: " + optPrice.ToString() +
                                                                                " pvDividend: " + pvDividend.ToString() +
                                                                                " gamma: " + gamma.ToString() +
                                                                                " vega: " + vega.ToString() +
                                                                                " theta: " + theta.ToString() +
                                                                                " UnderlyingPrice: " + undPrice.ToString() + "\n",
                                                                                sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("tickOptionComputation(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }


        /// <summary>
        /// Logs one account-summary entry per call. Each string argument is read with ToString, so
        /// a null one throws out of the method, which has no try block.
        /// </summary>
        public virtual void accountSummary(int reqId, string account, string tag, string value, string currency)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("tickOptionComputation(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("tickOptionComputation(): Broker sends" +
                                                                                " reqId: " + reqId.ToString() +
                                                                                " account: " + account.ToString() +
                                                                                " tag: " + tag.ToString() +
                                                                                " value: " + value.ToString() +
                                                                                " currency: " + currency.ToString(),
                                                                                sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("tickOptionComputation(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the end of an account-summary request for the given reqId. Nothing is stored.
        /// </summary>
        public virtual void accountSummaryEnd(int reqId)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("accountSummaryEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("accountSummaryEnd(): Broker sends" + " reqId: " + reqId.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("accountSummaryEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }


        /// <summary>
        /// Logs one account value. There is no try block, so a null key, value, currency or
        /// accountName throws at its ToString.
        /// </summary>
        public virtual void updateAccountValue(string key, string value, string currency, string accountName)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updateAccountValue(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updateAccountValue(): Broker sends" +
                                                                            " key: " + key.ToString() +
                                                                            " value: " + value.ToString() +
                                                                            " currency: " + currency.ToString() +
                                                                            " accountName: " + accountName.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updateAccountValue(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }


        /// <summary>
        /// Logs the contract's symbol, type and exchange with the position figures. A null contract
        /// or a null text member throws, because nothing here is guarded.
        /// </summary>
        public virtual void updatePortfolio(Contract contract, double position, double marketPrice, double marketValue, double averageCost, double unrealisedPNL, double realisedPNL, string accountName)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updatePortfolio(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updatePortfolio(): Broker sends" +
                                                                            " contract.Symbol: " + contract.Symbol.ToString() +
                                                                            " contract.SecType: " + contract.SecType.ToString() +
                                                                            " contract.Exchange: " + contract.Exchange.ToString() +
                                                                            " position: " + position.ToString() +
                                                                            " marketPrice: " + marketPrice.ToString() +
                                                                            " marketValue: " + marketValue.ToString() +
                                                                            " averageCost: " + averageCost.ToString() +
                                                                            " unrealisedPNL: " + unrealisedPNL.ToString() +
                                                                            " realisedPNL: " + realisedPNL.ToString() +
                                                                            " accountName: " + accountName.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updatePortfolio(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

        }

        /// <summary>
        /// Logs the account time text exactly as the broker sends it. No parsing is done.
        /// </summary>
        public virtual void updateAccountTime(string timestamp)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updateAccountTime(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updateAccountTime(): Broker sends" + " timestamp: " + timestamp.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updateAccountTime(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the end of an account download for the named account. No state changes.
        /// </summary>
        public virtual void accountDownloadEnd(string account)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("accountDownloadEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("accountDownloadEnd(): Broker sends" + " account: " + account.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("accountDownloadEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        public virtual void orderStatus(int orderId, string status, double filled, double remaining, double avgFillPrice, int permId, int parentId, double lastFillPrice, int clientId, string whyHeld)
        {
            // The timestamp is captured on entry and passed as @ctCsUtc, so the logging time is
            // not counted in it.
            DateTime dtUtcNow = System.DateTime.UtcNow;

            string sME = "OrderStatus";

            String sReturnValue = "-1";

            // A null status makes status.ToString() throw. The catch logs that, and the method
            // still goes on to the SQL block.
            try
            {
                cLogMessage.mLogMessage("orderStatus(): Broker sends" + sEarsCrLf +
                                                                        " orderId: " + orderId.ToString() + sEarsCrLf +
                                                                        " status: " + status.ToString() + sEarsCrLf +
                                                                        " filled: " + filled.ToString() + sEarsCrLf +
                                                                        " remaining: " + remaining.ToString() + sEarsCrLf +
                                                                        " avgFillPrice: " + avgFillPrice.ToString() + sEarsCrLf +
                                                                        " permId: " + permId.ToString() + sEarsCrLf +
                                                                        " parentId: " + parentId.ToString() + sEarsCrLf +
                                                                        " lastFillPrice: " + lastFillPrice.ToString() + sEarsCrLf +
                                                                        " clientId: " + clientId.ToString(),
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! orderStatus() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }


            try
            {
                // The command is shared with three other callbacks, so the parameters left from
                // whichever ran last must be removed before this call adds its own.
                cvEarsSqlOrdersCommand.Parameters.Clear();
                cvEarsSqlOrdersCommand.CommandType = CommandType.StoredProcedure;

                // Here the output parameter is added first; in tickPrice it is added last. Because
                // binding is by name, either order reaches the procedure the same way.
                cvEarsSqlOrdersCommand.Parameters.Add("@sReturnValueToReturn", System.Data.SqlDbType.NVarChar, 510);
                cvEarsSqlOrdersCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ctCsUtc", dtUtcNow));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csMe", sME));
                // These are the order fields this callback sends. openOrder, execDetails and
                // commissionReport each send a different set to the same procedure, told apart by
                // @csMe.
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ciOrderId", orderId));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csStatus", status));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@cdFilled", filled));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@cdRemaining", remaining));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@cdAvgFillPrice", avgFillPrice));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ciPermOrderId", permId));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ciParentId", parentId));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@cdLastFillPrice", lastFillPrice));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ciClientId", clientId));


                // Runs on the shared main connection. If it throws, the trailing Clear is skipped,
                // and the next use of the command relies on its own leading Clear.
                cvEarsSqlOrdersCommand.ExecuteNonQuery();

                sReturnValue = cvEarsSqlOrdersCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                cvEarsSqlOrdersCommand.Parameters.Clear();

                // A non-"0" status text, including the empty text from a DBNull output, is logged
                // at level 1. The method does not retry.
                if (sReturnValue != "0")
                {
                    cLogMessage.mLogMessage("orderStatus(): Value returned from SQL Stored procedure pEarsOrders is non zero: " + sReturnValue,
                                                    sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
                }


            }
            catch
            {
                cLogMessage.mLogMessage("!!!! orderStatus() !!!!: " +
                                                "Gone into Catch statement while running SQL command",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

        }

        public virtual void openOrder(int orderId, Contract contract, Order order, OrderState orderState)
        {
            DateTime dtUtcNow = System.DateTime.UtcNow;

            string sME = "OpenOrder";

            String sReturnValue = "-1";

            try
            {
                // Reads members of three objects. A null among them throws here and is only
                // logged, and the SQL block still runs. That block reads the same members, so it
                // would throw again and log a second time.
                cLogMessage.mLogMessage("openOrder(): Broker sends" + sEarsCrLf +
                                                                        " orderId: " + orderId.ToString() + sEarsCrLf +
                                                                        " contract.Symbol: " + contract.Symbol.ToString() + sEarsCrLf +
                                                                        " contract.SecType: " + contract.SecType.ToString() + sEarsCrLf +
                                                                        " contract.Exchange: " + contract.Exchange.ToString() + sEarsCrLf +
                                                                        " order.Action: " + order.Action.ToString() + sEarsCrLf +
                                                                        " order.OrderType: " + order.OrderType.ToString() + sEarsCrLf +
                                                                        " order.TotalQuantity: " + order.TotalQuantity.ToString() + sEarsCrLf +
                                                                        " orderState.Status: " + orderState.Status.ToString(),

                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! openOrder() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }


            try
            {
                // Resets the shared orders command before adding the open-order parameter set.
                cvEarsSqlOrdersCommand.Parameters.Clear();
                cvEarsSqlOrdersCommand.CommandType = CommandType.StoredProcedure;

                cvEarsSqlOrdersCommand.Parameters.Add("@sReturnValueToReturn", System.Data.SqlDbType.NVarChar, 510);
                cvEarsSqlOrdersCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ctCsUtc", dtUtcNow));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csMe", sME));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ciOrderId", orderId));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csContractSymbol", contract.Symbol));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csContractSecurityType", contract.SecType));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csContractExchange", contract.Exchange));
                // Order.Action goes into the parameter named @csContractAction, and the next lines
                // take order type and quantity from Order too.
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csContractAction", order.Action));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csOrderOrderType", order.OrderType));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ciOrderTotalQuantity", order.TotalQuantity));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csStatus", orderState.Status));


                // Executes pEarsOrders on the main connection. Its status comes back through
                // @sReturnValueToReturn.
                cvEarsSqlOrdersCommand.ExecuteNonQuery();

                sReturnValue = cvEarsSqlOrdersCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                cvEarsSqlOrdersCommand.Parameters.Clear();

                // As in orderStatus, anything other than "0" is logged at level 1.
                if (sReturnValue != "0")
                {
                    cLogMessage.mLogMessage("openOrder(): Value returned from SQL Stored procedure pEarsOrders is non zero: " + sReturnValue,
                                                    sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
                }

            }
            catch
            {
                cLogMessage.mLogMessage("!!!! openOrder() !!!!: " +
                                                "Gone into Catch statement while running SQL command",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

        }


        /// <summary>
        /// Logs only start and end markers when the broker finishes sending open orders. Nothing is
        /// stored and no state changes.
        /// </summary>
        public virtual void openOrderEnd()
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("openOrderEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("openOrderEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

        }

        /// <summary>
        /// For every execution, the other unfilled and partly filled orders are cancelled first (the
        /// executed order is skipped), and only then is the fill logged and stored. Each fill
        /// triggers its own round of cancels.
        /// </summary>
        public virtual void execDetails(int reqId, Contract contract, Execution execution)
        {
            // Taken before the cancel request, so the stored timestamp marks the arrival of the
            // execution and not the end of the cancels.
            DateTime dtUtcNow = System.DateTime.UtcNow;

            string sME = "ExecDetails";

            String sReturnValue = "-1";

            String sCancelReturnValue = "-1";

            // These three values are the arguments for mMouthOrdersCancel: which orders to cancel,
            // the order id as text to leave alone, and the name of the module asking.
            string sWhichOrders = "UnFilledPartialFilled";
            // The "-1" is replaced on the next line before it is used. The skip value is always
            // the executed order's id, as text.
            string sOrderIdToSkip = "-1";
            string sCalledFromThread = "Ears";
            // For example, execution.OrderId 42 becomes "42", so the cancel request leaves order
            // 42 alone.
            sOrderIdToSkip = execution.OrderId.ToString();

            try
            {
                // Runs before anything about this fill is logged or stored. An exception is caught
                // and logged, and the method then goes on to log and store the fill anyway.
                sCancelReturnValue = cMouthRaccoon.mMouthOrdersCancel(sWhichOrders, sOrderIdToSkip, sCalledFromThread);
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! execDetails() !!!!: " +
                                                "Gone into Catch statement while calling mMouthOrdersCancel",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }


            // A failure to log the fill is caught. The SQL write below still runs.
            try
            {
                cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

                cLogMessage.mLogMessage("execDetails(): Broker sends" + sEarsCrLf +
                                                                        " reqId: " + reqId.ToString() + sEarsCrLf +
                                                                        " contract.Symbol: " + contract.Symbol.ToString() + sEarsCrLf +
                                                                        " contract.SecType: " + contract.SecType.ToString() + sEarsCrLf +
                                                                        " contract.Currency: " + contract.Currency.ToString() + sEarsCrLf +
                                                                        " execution.ExecId: " + execution.ExecId.ToString() + sEarsCrLf +
                                                                        " execution.OrderId: " + execution.OrderId.ToString() + sEarsCrLf +
                                                                        " execution.Shares: " + execution.Shares.ToString() + sEarsCrLf + "\n",
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! execDetails() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

            // Resets the shared orders command before the execution parameter set is added.
            try
            {
                cvEarsSqlOrdersCommand.Parameters.Clear();
                cvEarsSqlOrdersCommand.CommandType = CommandType.StoredProcedure;

                cvEarsSqlOrdersCommand.Parameters.Add("@sReturnValueToReturn", System.Data.SqlDbType.NVarChar, 510);
                cvEarsSqlOrdersCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ctCsUtc", dtUtcNow));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csMe", sME));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csContractSymbol", contract.Symbol));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csContractSecurityType", contract.SecType));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csContractCurrency", contract.Currency));
                // reqId is sent as text here, while the order id on the following lines is sent as
                // a number.
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csReqId", reqId.ToString()));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csExecutionExecId", execution.ExecId.ToString()));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ciOrderId", execution.OrderId));
                // Execution.Shares is passed with its own type as @ciExecutionSharesNumber; this
                // code does no conversion.
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ciExecutionSharesNumber", execution.Shares));

                // Stores the fill in pEarsOrders under "ExecDetails". The cancel request has
                // already been issued by then, whether this write succeeds or not.
                cvEarsSqlOrdersCommand.ExecuteNonQuery();

                sReturnValue = cvEarsSqlOrdersCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                cvEarsSqlOrdersCommand.Parameters.Clear();

                // A non-"0" status is logged at level 1 and nothing more. The cancels already
                // requested are not undone.
                if (sReturnValue != "0")
                {
                    cLogMessage.mLogMessage("execDetails(): Value returned from SQL Stored procedure pEarsOrders is non zero: " + sReturnValue,
                                                    sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
                }

            }
            catch
            {
                cLogMessage.mLogMessage("!!!! execDetails() !!!!: " +
                                                "Gone into Catch statement while running SQL command",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }


        }



        /// <summary>
        /// Logs the commission report, stores it through pEarsOrders under "CommissionReport", and
        /// then runs the price-arrivals turnstile, in that order.
        /// </summary>
        public virtual void commissionReport(CommissionReport commissionReport)
        {
            // One timestamp, taken on entry, covers the whole report.
            DateTime dtUtcNow = System.DateTime.UtcNow;

            string sME = "CommissionReport";

            String sReturnValue = "-1";

            try
            {
                // ExecId, Currency and the two numbers are read through ToString, so a null ExecId
                // or Currency throws here. The catch logs it and the method continues.
                cLogMessage.mLogMessage("commissionReport(): Broker sends" + sEarsCrLf +
                                                                         " commissionReport.ExecId: " + commissionReport.ExecId.ToString() + sEarsCrLf +
                                                                         " commissionReport.Commission: " + commissionReport.Commission.ToString() + sEarsCrLf +
                                                                         " commissionReport.Currency: " + commissionReport.Currency.ToString() + sEarsCrLf +
                                                                         " commissionReport.RealizedPNL: " + commissionReport.RealizedPNL.ToString() + sEarsCrLf + "\n",
                                                                         sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "B");
            }
            catch
            {
                cLogMessage.mLogMessage("!!!! commissionReport() !!!!: " +
                                                "Gone into Catch statement while writing values from broker",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }


            // Each step from the parameter reset onward is the same pattern as the other orders
            // callbacks, with the commission fields in place of order fields.
            try
            {
                cvEarsSqlOrdersCommand.Parameters.Clear();
                cvEarsSqlOrdersCommand.CommandType = CommandType.StoredProcedure;

                cvEarsSqlOrdersCommand.Parameters.Add("@sReturnValueToReturn", System.Data.SqlDbType.NVarChar, 510);
                cvEarsSqlOrdersCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@ctCsUtc", dtUtcNow));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csMe", sME));
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csContractCurrency", commissionReport.Currency));
                // ExecId is the only field this report shares with execDetails, which sends it
                // under the same parameter name.
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csExecutionExecId", commissionReport.ExecId.ToString()));
                // Commission is passed as a number, while RealizedPNL on the next line is turned
                // into text first.
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@cdCommission", commissionReport.Commission));
                // double.ToString uses the current culture, so the stored text depends on it. For
                // example, 12.5 becomes "12.5" under en-US but "12,5" under de-DE.
                cvEarsSqlOrdersCommand.Parameters.Add(new SqlParameter("@csRealizedPNL", commissionReport.RealizedPNL.ToString()));

                cvEarsSqlOrdersCommand.ExecuteNonQuery();

                sReturnValue = cvEarsSqlOrdersCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                cvEarsSqlOrdersCommand.Parameters.Clear();

                if (sReturnValue != "0")
                {
                    cLogMessage.mLogMessage("commissionReport(): Value returned from SQL Stored procedure pEarsOrders is non zero: " + sReturnValue,
                                                    sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
                }

            }
            catch
            {
                cLogMessage.mLogMessage("!!!! commissionReport() !!!!: " +
                                                "Gone into Catch statement while running SQL command",
                                                sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

            // Reached whether or not the SQL write above succeeded, because that failure was
            // caught.
            string sMessage = "commissionReport(): Calling mMouthSqlTurnstilePriceArrivalsTurnstile() with: TurnstileOperate..";
            cLogMessage.mLogMessage(sMessage, sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");

            string sTurnstileReturnValue = "";

            // Same pattern as in tickSnapshotEnd: the returned value overwrites the out value, and
            // an exception here is not caught in this method.
            sTurnstileReturnValue = cMouthSqlRaccoon.mMouthSqlTurnstilePriceArrivalsTurnstile(out sTurnstileReturnValue, "TurnstileOperate");


            if (sTurnstileReturnValue != "0")
            {
                sMessage = "commissionReport(): Value received from mMouthSqlTurnstilePriceArrivalsTurnstile() is not zero. Value is: " + sTurnstileReturnValue;
                cLogMessage.mLogMessage(sMessage, sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }


        }


        /// <summary>
        /// Logs the end of an execution-details request. No cancel or SQL step runs here.
        /// </summary>
        public virtual void execDetailsEnd(int reqId)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("execDetailsEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("execDetailsEnd(): Broker sends" + " reqId: " + reqId.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("execDetailsEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }


        /// <summary>
        /// Logs the contract's symbol, security type, contract id and exchange from Summary. A null
        /// Summary throws, since there is no try block.
        /// </summary>
        public virtual void contractDetails(int reqId, ContractDetails contractDetails)
        {
            cLogMessage.mLogMessage("contractDetails(): Broker sends" +
                                                                        " reqId: " + reqId.ToString() +
                                                                        " contractDetails.Summary.Symbol: " + contractDetails.Summary.Symbol.ToString() +
                                                                        " contractDetails.Summary.SecType: " + contractDetails.Summary.SecType.ToString() +
                                                                        " contractDetails.Summary.ConId: " + contractDetails.Summary.ConId.ToString() +
                                                                        " contractDetails.Summary.Exchange: " + contractDetails.Summary.Exchange.ToString(),
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }


        /// <summary>
        /// Logs that the contract details for reqId are complete. Nothing is stored.
        /// </summary>
        public virtual void contractDetailsEnd(int reqId)
        {
            cLogMessage.mLogMessage("contractDetailsEnd(): Broker sends" +
                                                                        " reqId: " + reqId.ToString(),
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the fundamental data text whole, at level 3. Large payloads go into the log
        /// unchanged.
        /// </summary>
        public virtual void fundamentalData(int reqId, string data)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("fundamentalData(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("fundamentalData(): Broker sends" +
                                                                            " reqId: " + reqId.ToString() +
                                                                            " data: " + data.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("fundamentalData(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs one historical bar and then sends it to pEarsGetHistoricalData on the historical
        /// connection. The "Ending" log line therefore comes before the SQL write, not after it.
        /// </summary>
        public virtual void historicalData(int reqId, string date, double open, double high, double low, double close, int volume, int count, double WAP, bool hasGaps)
        {
            // The capture time is sent as @ctCsUtc alongside the bar's own date text.
            DateTime dtUtcNow = System.DateTime.UtcNow;
            string sME = "historicalData";
            string sReturnValue = "-1";


            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("historicalData(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");


            // This log call is outside any try, so a null date throws here, before the SQL block
            // is reached.
            cLogMessage.mLogMessage("historicalData(): Broker sends" +
                                                                        " reqId: " + reqId.ToString() +
                                                                        " date: " + date.ToString() +
                                                                        " open: " + open.ToString() +
                                                                        " high: " + high.ToString() +
                                                                        " low: " + low.ToString() +
                                                                        " close: " + close.ToString() +
                                                                        " volume: " + volume.ToString() +
                                                                        " count: " + count.ToString() +
                                                                        " WAP: " + WAP.ToString() +
                                                                        " hasGaps: " + hasGaps.ToString() + "\n",

                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("historicalData(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");




            // A SQL failure is caught and logged at level 1. The bar is not kept for a later
            // retry.
            try
            {
                cvEarsSqlHistoricalCommand.Parameters.Clear();
                cvEarsSqlHistoricalCommand.CommandType = CommandType.StoredProcedure;

                cvEarsSqlHistoricalCommand.Parameters.Add("@sReturnValueToReturn", System.Data.SqlDbType.NVarChar, 510);
                cvEarsSqlHistoricalCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@ctCsUtc", dtUtcNow));
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csMe", sME));
                // Every bar value is sent as text, each formatted with ToString under the current
                // culture. For example, a close of 101.25 becomes "101.25" under en-US but
                // "101,25" under de-DE.
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csReqId", reqId.ToString()));
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csDate", date.ToString()));
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csOpen", open.ToString()));
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csHigh", high.ToString()));
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csLow", low.ToString()));
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csClose", close.ToString()));
                // volume and count are ints, so their text has no decimal separator whatever the
                // culture.
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csVolume", volume.ToString()));
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csCount", count.ToString()));
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csWap", WAP.ToString()));
                // bool.ToString gives "True" or "False", so @csHasGps receives one of those two
                // words.
                cvEarsSqlHistoricalCommand.Parameters.Add(new SqlParameter("@csHasGps", hasGaps.ToString()));

                // Runs on the historical connection that connectAck opened. If that Open failed,
                // this throws and the catch logs it.
                cvEarsSqlHistoricalCommand.ExecuteNonQuery();


                sReturnValue = cvEarsSqlHistoricalCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                cvEarsSqlHistoricalCommand.Parameters.Clear();


                // Any value other than "0" is logged at level 1. The SQL write is not repeated.
                if (sReturnValue != "0")
                {
                    cLogMessage.mLogMessage("historicalData(): Value returned from SQL Stored procedure pEarsOrders is non zero: " + sReturnValue,
                                                    sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");



                }

            }
            catch
            {


                cLogMessage.mLogMessage("!!!! historicalData() !!!!: " +
                                            "Gone into Catch statement while calling SQL command pEarsGetHistoricalData",
                                            sEarsWhatTypeOfLogging, 1, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "BA");
            }

        }

        /// <summary>
        /// Logs which market-data type applies to reqId. This class keeps no record of it.
        /// </summary>
        public virtual void marketDataType(int reqId, int marketDataType)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("marketDataType(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("marketDataType(): Broker sends" +
                                                                            " reqId: " + reqId.ToString() +
                                                                            " marketDataType: " + marketDataType.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("marketDataType(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs one market-depth update. None of the six fields is stored.
        /// </summary>
        public virtual void updateMktDepth(int tickerId, int position, int operation, int side, double price, int size)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updateMktDepth(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updateMktDepth(): Broker sends" +
                                                                            " tickerId: " + tickerId.ToString() +
                                                                            " position: " + position.ToString() +
                                                                            " operation: " + operation.ToString() +
                                                                            " side: " + side.ToString() +
                                                                            " price: " + price.ToString() +
                                                                            " size: " + size.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updateMktDepth(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs a level-2 depth update. A null marketMaker throws at its ToString, since there is
        /// no try block.
        /// </summary>
        public virtual void updateMktDepthL2(int tickerId, int position, string marketMaker, int operation, int side, double price, int size)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updateMktDepthL2(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updateMktDepthL2(): Broker sends" +
                                                                            " tickerId: " + tickerId.ToString() +
                                                                            " position: " + position.ToString() +
                                                                            " marketMaker: " + marketMaker.ToString() +
                                                                            " operation: " + operation.ToString() +
                                                                            " side: " + side.ToString() +
                                                                            " price: " + price.ToString() +
                                                                            " size: " + size.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updateMktDepthL2(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs a news bulletin with its id, type, text and originating exchange.
        /// </summary>
        public virtual void updateNewsBulletin(int msgId, int msgType, string message, string origExchange)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updateNewsBulletin(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("updateNewsBulletin(): Broker sends" +
                                                                            " msgId: " + msgId.ToString() +
                                                                            " msgType: " + msgType.ToString() +
                                                                            " message: " + message.ToString() +
                                                                            " origExchange: " + origExchange.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("updateNewsBulletin(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs a position with the account, the contract's symbol, type and currency, and the size
        /// and average cost.
        /// </summary>
        public virtual void position(string account, Contract contract, double pos, double avgCost)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("position(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("position(): Broker sends" +
                                                                            " account: " + account.ToString() +
                                                                            " contract.Symbol: " + contract.Symbol.ToString() +
                                                                            " contract.SecType: " + contract.SecType.ToString() +
                                                                            " contract.Currency: " + contract.Currency.ToString() +
                                                                            " pos: " + pos.ToString() +
                                                                            " avgCost: " + avgCost.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("position(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs start and end markers only, when the position list is complete.
        /// </summary>
        public virtual void positionEnd()
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("positionEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("positionEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

        }

        /// <summary>
        /// Logs a real-time bar. Unlike historicalData, nothing is written to SQL.
        /// </summary>
        public virtual void realtimeBar(int reqId, long time, double open, double high, double low, double close, long volume, double WAP, int count)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("realtimeBar(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("realtimeBar(): Broker sends" +
                                                                            " reqId: " + reqId.ToString() +
                                                                            " time: " + time.ToString() +
                                                                            " open: " + open.ToString() +
                                                                            " high: " + high.ToString() +
                                                                            " low: " + low.ToString() +
                                                                            " close: " + close.ToString() +
                                                                            " volume: " + volume.ToString() +
                                                                            " count: " + count.ToString() +
                                                                            " WAP: " + WAP.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("realtimeBar(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

        }

        /// <summary>
        /// Logs the scanner parameter XML as one message.
        /// </summary>
        public virtual void scannerParameters(string xml)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("scannerParameters(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("scannerParameters(): Broker sends" +
                                                                            " xml: " + xml.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("scannerParameters(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }
        /// <summary>
        /// Logs one scanner row with its rank and contract summary. Each string is read with
        /// ToString, so a null one throws.
        /// </summary>
        public virtual void scannerData(int reqId, int rank, ContractDetails contractDetails, string distance, string benchmark, string projection, string legsStr)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("scannerData(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("scannerData(): Broker sends" +
                                                                    " reqId: " + reqId.ToString() +
                                                                    " rank: " + rank.ToString() +
                                                                    " contractDetails.Summary.Symbol: " + contractDetails.Summary.Symbol.ToString() +
                                                                    " contractDetails.Summary.SecType: " + contractDetails.Summary.SecType.ToString() +
                                                                    " contractDetails.Summary.Currency: " + contractDetails.Summary.Currency.ToString() +
                                                                    " distance: " + distance.ToString() +
                                                                    " benchmark: " + benchmark.ToString() +
                                                                    " projection: " + projection.ToString() +
                                                                    " legsStr: " + legsStr.ToString() + "\n",
                                                                    sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("scannerData(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the end of the scanner results for reqId.
        /// </summary>
        public virtual void scannerDataEnd(int reqId)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("scannerDataEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("scannerDataEnd(): Broker sends" + " reqId: " + reqId.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("scannerDataEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the FA data type and its XML.
        /// </summary>
        public virtual void receiveFA(int faDataType, string faXmlData)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("receiveFA(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("receiveFA(): Broker sends" +
                                                                    " faDataType: " + faDataType.ToString() +
                                                                    " faXmlData: " + faXmlData.ToString() + "\n",
                                                                    sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("receiveFA(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the bond contract's symbol and then the whole Summary object's ToString text.
        /// </summary>
        public virtual void bondContractDetails(int requestId, ContractDetails contractDetails)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("bondContractDetails(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("bondContractDetails(): Broker sends" +
                                                                            " requestId: " + requestId.ToString() +
                                                                            " contractDetails.Summary.Symbol: " + contractDetails.Summary.Symbol.ToString() +
                                                                            " contractDetails.Summary: " + contractDetails.Summary.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("bondContractDetails(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the start and end dates of the finished historical request. This adds no row to the
        /// historical database.
        /// </summary>
        public virtual void historicalDataEnd(int reqId, string startDate, string endDate)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("historicalDataEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("historicalDataEnd(): Broker sends" +
                                                                            " reqId: " + reqId.ToString() +
                                                                            " startDate: " + startDate.ToString() +
                                                                            " endDate: " + endDate.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("historicalDataEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the verification API data.
        /// </summary>
        public virtual void verifyMessageAPI(string apiData)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("verifyMessageAPI(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("verifyMessageAPI(): Broker sends" +
                                                                            " apiData: " + apiData.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("verifyMessageAPI(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs whether verification succeeded. A null errorText throws at its ToString.
        /// </summary>
        public virtual void verifyCompleted(bool isSuccessful, string errorText)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("verifyCompleted(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("verifyCompleted(): Broker sends" +
                                                                            " isSuccessful: " + isSuccessful.ToString() +
                                                                            " errorText: " + errorText.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("verifyCompleted(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the API data and the challenge text, and sends no reply.
        /// </summary>
        public virtual void verifyAndAuthMessageAPI(string apiData, string xyzChallenge)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("verifyAndAuthMessageAPI(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("verifyAndAuthMessageAPI(): Broker sends" +
                                                                                    " apiData: " + apiData.ToString() +
                                                                                    " xyzChallenge: " + xyzChallenge.ToString() + "\n",
                                                                                    sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("verifyAndAuthMessageAPI(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the result of verify-and-auth, in the same form as verifyCompleted.
        /// </summary>
        public virtual void verifyAndAuthCompleted(bool isSuccessful, string errorText)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("verifyAndAuthCompleted(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("verifyAndAuthCompleted(): Broker sends" +
                                                                                    " isSuccessful: " + isSuccessful.ToString() +
                                                                                    " errorText: " + errorText.ToString() + "\n",
                                                                                    sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("verifyAndAuthCompleted(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the display-group list for reqId.
        /// </summary>
        public virtual void displayGroupList(int reqId, string groups)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("displayGroupList(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("displayGroupList(): Broker sends" +
                                                                            " reqId: " + reqId.ToString() +
                                                                            " groups: " + groups.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("displayGroupList(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the updated contract information of a display group.
        /// </summary>
        public virtual void displayGroupUpdated(int reqId, string contractInfo)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("displayGroupUpdated(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("displayGroupUpdated(): Broker sends" +
                                                                                " reqId: " + reqId.ToString() +
                                                                                " contractInfo: " + contractInfo.ToString() + "\n",
                                                                                sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("displayGroupUpdated(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs a position for one account and model code, with the contract's symbol, type and
        /// currency.
        /// </summary>
        public virtual void positionMulti(int reqId, string account, string modelCode, Contract contract, double pos, double avgCost)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("positionMulti(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("positionMulti(): Broker sends" +
                                                                        " reqId: " + reqId.ToString() +
                                                                        " account: " + account.ToString() +
                                                                        " modelCode: " + modelCode.ToString() +
                                                                        " contract.Symbol: " + contract.Symbol.ToString() +
                                                                        " contract.SecType: " + contract.SecType.ToString() +
                                                                        " contract.Currency: " + contract.Currency.ToString() +
                                                                        " pos: " + pos.ToString() +
                                                                        " avgCost: " + avgCost.ToString() + "\n",
                                                                        sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("positionMulti(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the end of a positionMulti stream.
        /// </summary>
        public virtual void positionMultiEnd(int reqId)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("positionMultiEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("positionMultiEnd(): Broker sends" + " reqId: " + reqId.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("positionMultiEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs one account value for an account and model code. A null key or value throws at its
        /// ToString.
        /// </summary>
        public virtual void accountUpdateMulti(int reqId, string account, string modelCode, string key, string value, string currency)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("accountUpdateMulti(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("accountUpdateMulti(): Broker sends" +
                                                                                " reqId: " + reqId.ToString() +
                                                                                " account: " + account.ToString() +
                                                                                " modelCode: " + modelCode.ToString() +
                                                                                " key: " + key.ToString() +
                                                                                " value: " + value.ToString() +
                                                                                " currency: " + currency.ToString() + "\n",
                                                                                sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("accountUpdateMulti(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the end of an accountUpdateMulti stream.
        /// </summary>
        public virtual void accountUpdateMultiEnd(int reqId)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("accountUpdateMultiEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("accountUpdateMultiEnd(): Broker sends" + " reqId: " + reqId.ToString() + "\n",
                                                                                sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("accountUpdateMultiEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Not virtual, unlike most callbacks here. string.Join lists each set in HashSet order,
        /// which is not defined. For example, strikes 100 and 105 may log as "100, 105" or as "105,
        /// 100".
        /// </summary>
        public void securityDefinitionOptionParameter(int reqId, string exchange, int underlyingConId, string tradingClass, string multiplier, HashSet<string> expirations, HashSet<double> strikes)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("securityDefinitionOptionParameter(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("securityDefinitionOptionParameter(): Broker sends" +
                                                                                            " reqId: " + reqId.ToString() +
                                                                                            " exchange: " + exchange.ToString() +
                                                                                            " underlyingConId: " + underlyingConId.ToString() +
                                                                                            " tradingClass: " + tradingClass.ToString() +
                                                                                            " multiplier: " + multiplier.ToString() +
                                                                                            " expirations: " + string.Join(", ", expirations) +
                                                                                            " strikes: " + string.Join(", ", strikes) + "\n",
                                                                                sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("securityDefinitionOptionParameter(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Logs the end of the option-parameter stream for reqId.
        /// </summary>
        public void securityDefinitionOptionParameterEnd(int reqId)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("securityDefinitionOptionParameterEnd(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            cLogMessage.mLogMessage("securityDefinitionOptionParameterEnd(): Broker sends" + " reqId: " + reqId.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("securityDefinitionOptionParameterEnd(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }

        /// <summary>
        /// Writes one log line per tier between the start and end lines. An empty array gives only
        /// those two lines, and a null array throws at the foreach.
        /// </summary>
        public void softDollarTiers(int reqId, SoftDollarTier[] tiers)
        {
            cLogMessage.mLogMessage("", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            cLogMessage.mLogMessage("softDollarTiers(): Starting", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");

            // Only DisplayName is logged from each tier, and a null DisplayName throws at its
            // ToString.
            foreach (SoftDollarTier tier in tiers)
            {
                cLogMessage.mLogMessage("softDollarTiers(): Broker sends" + " tier.DisplayName: " + tier.DisplayName.ToString() + "\n",
                                                                            sEarsWhatTypeOfLogging, 3, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
            }

            cLogMessage.mLogMessage("softDollarTiers(): Ending", sEarsWhatTypeOfLogging, 4, iEarsMessagePriorityToAction, "ears", sEarsLogFile, "N");
        }


    }

}
