/*
 * Runs SQL Server stored procedures for prices, orders, instruments, positions, episodes and
 * turnstile actions. They go over three shared static SqlConnection objects, one each for the
 * main, price-reader and turnstile servers, and the connection strings are built from appSettings
 * when the class is first used. A connect method must have opened a connection before any data
 * method uses it, and the matching disconnect method closes it. A data method builds a fresh
 * SqlCommand, declares NVarChar(510) output parameters plus its inputs, runs the procedure under a
 * lock on its connection and copies the outputs into out strings. Most return "0" on success or an
 * error text, and several pass text through static fields that hold whatever the last call wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;

namespace nsMouthSqlRaccoon
{
	/// <summary>
	/// Every member is static, so the settings, the three connections and the shared result and
	/// message strings exist once per process. Static initialisers run in text order, which is why
	/// each connection string is declared after the settings it concatenates.
	/// </summary>
	public class cMouthSqlRaccoon
	{
		//
		// SQLRaccoon is a c# class that connects to the SQL tables/rows/fields/procedures.
		//

		//	Variable declarations

		// Message transport

		public static string sMouthSqlRaccoonValueToReturn;
		public static string sMouthSqlRaccoonReturnValueReceived;
		/// <summary>
		/// Most methods build their log text here before calling the logger, and on failure many
		/// return this same text. Being static, it holds the text of whichever call set it last, on
		/// any thread.
		/// </summary>
		public static string sMouthSqlRaccoonMessageString;

		//	Environment

		public static string sMouthSqlEnvironmentProOrDev = ConfigurationManager.AppSettings["sEnvironmentProOrDev"];        //	<===  Needs amending for each environment install  <===

		//	Logs

		public static string sMouthSqlWhatTypeOfLogging = ConfigurationManager.AppSettings["sMouthSqlWhatTypeOfLogging"];
		/// <summary>
		/// Kept as the raw appSettings text. The integer passed to the logger as the action
		/// threshold is converted from it further down.
		/// </summary>
		public static string sMouthSqlMessagePriorityToAction = ConfigurationManager.AppSettings["sMouthSqlMessagePriorityToAction"];

		//	Customer connection configuration stage where master/slave servers are read

		public static string sMouthSqlMainServerIpAddress = ConfigurationManager.AppSettings["sMouthSqlMainServerIpAddress"];         //	Main SQL Server IP address
		/// <summary>
		/// Joined after a backslash to the address setting to form the Server entry. For example,
		/// address A and instance B give Server=A\B.
		/// </summary>
		public static string sMouthSqlMainServerInstanceName            = ConfigurationManager.AppSettings["sMouthSqlMainServerInstanceName"];
		/// <summary>
		/// The environment setting is appended with no separator. A prefix Shares and environment
		/// Dev would name the database SharesDev.
		/// </summary>
		public static string sMouthSqlMainServerDatabaseNamePrefix      = ConfigurationManager.AppSettings["sMouthSqlMainServerDatabaseNamePrefix"];
		/// <summary>
		/// Gets the same environment suffix as the database name to form the User id entry.
		/// </summary>
		public static string sMouthSqlMainServerLoginPrefix             = ConfigurationManager.AppSettings["sMouthSqlMainServerLoginPrefix"];
		/// <summary>
		/// Appended after a fixed text to form the Password entry of the main connection string.
		/// </summary>
		public static string sMouthSqlMainServerWidget                  = ConfigurationManager.AppSettings["sMouthSqlMainServerWidget"];
		public static string sMouthSqlHistoricalLoginPrefix             = ConfigurationManager.AppSettings["sMouthSqlHistoricalLoginPrefix"];
		public static string sMouthSqlHistoricalWidget                  = ConfigurationManager.AppSettings["sMouthSqlHistoricalWidget"];
		
		/// <summary>
		/// The price-reader settings follow the same five-part pattern as the main server's and
		/// feed the second connection string.
		/// </summary>
		public static string sMouthSqlPriceReaderServerIpAddress = ConfigurationManager.AppSettings["sMouthSqlPriceReaderServerIpAddress"];
		public static string sMouthSqlPriceReaderServerInstanceName            = ConfigurationManager.AppSettings["sMouthSqlPriceReaderServerInstanceName"];
		public static string sMouthSqlPriceReaderServerDatabaseNamePrefix      = ConfigurationManager.AppSettings["sMouthSqlPriceReaderServerDatabaseNamePrefix"];
		public static string sMouthSqlPriceReaderServerLoginPrefix             = ConfigurationManager.AppSettings["sMouthSqlPriceReaderServerLoginPrefix"];
		public static string sMouthSqlPriceReaderServerWidget                  = ConfigurationManager.AppSettings["sMouthSqlPriceReaderServerWidget"];

		/// <summary>
		/// The turnstile settings follow the same pattern again and feed the third connection
		/// string.
		/// </summary>
		public static string sMouthSqlTurnstileServerIpAddress = ConfigurationManager.AppSettings["sMouthSqlTurnstileServerIpAddress"];
		public static string sMouthSqlTurnstileServerInstanceName            = ConfigurationManager.AppSettings["sMouthSqlTurnstileServerInstanceName"];
		public static string sMouthSqlTurnstileServerDatabaseNamePrefix      = ConfigurationManager.AppSettings["sMouthSqlTurnstileServerDatabaseNamePrefix"];
		public static string sMouthSqlTurnstileServerLoginPrefix             = ConfigurationManager.AppSettings["sMouthSqlTurnstileServerLoginPrefix"];
		public static string sMouthSqlTurnstileServerWidget                  = ConfigurationManager.AppSettings["sMouthSqlTurnstileServerWidget"];

		/// <summary>
		/// Captured once when the type initialises and never refreshed by the code here. It records
		/// when the class was first used, not the time of any later call.
		/// </summary>
		public static DateTime dtMouthSqlUtcNow = System.DateTime.UtcNow;

		/// <summary>
		/// Convert.ToInt32 returns 0 when the setting is missing (null). A non-numeric value throws
		/// during type initialisation, after which every use of the class fails with a
		/// TypeInitializationException.
		/// </summary>
		public static Int32 iMouthSqlMessagePriorityToAction = System.Convert.ToInt32(sMouthSqlMessagePriorityToAction);

		/// <summary>
		/// A newline followed by a run of spaces. Messages insert it between parts so that each
		/// continuation line in the log is indented.
		/// </summary>
		public static string sMouthCrLf = "\n                                                 ";		// For the log file

		//	Logs + Archive
		public static string sMouthSqlLogFile = "-1";

		//	Master/Slave connection parameters

		private static string sMouthSqlMainConnectionString = "Server=" + sMouthSqlMainServerIpAddress + "\\" + sMouthSqlMainServerInstanceName + "; Database=" + sMouthSqlMainServerDatabaseNamePrefix + sMouthSqlEnvironmentProOrDev + "; User id=" + sMouthSqlMainServerLoginPrefix + sMouthSqlEnvironmentProOrDev + "; Password=" + "PASSWORD_PREFIX" + sMouthSqlMainServerWidget;
		/// <summary>
		/// Each connection string has the form "Server=address\instance;
		/// Database=prefix+environment; User id=loginprefix+environment; Password=...". The strings
		/// are fixed at type initialisation, so changing a setting later in the process does not
		/// change an existing connection.
		/// </summary>
		private static string sMouthSqlPriceReaderConnectionString = "Server=" + sMouthSqlPriceReaderServerIpAddress + "\\" + sMouthSqlPriceReaderServerInstanceName + "; Database=" + sMouthSqlPriceReaderServerDatabaseNamePrefix + sMouthSqlEnvironmentProOrDev + "; User id=" + sMouthSqlPriceReaderServerLoginPrefix + sMouthSqlEnvironmentProOrDev + "; Password=" + "PASSWORD_PREFIX" + sMouthSqlPriceReaderServerWidget;
		/// <summary>
		/// The same layout as the other two strings, built from the turnstile settings.
		/// </summary>
		private static string sMouthSqlTurnstileConnectionString = "Server="+ sMouthSqlTurnstileServerIpAddress + "\\" + sMouthSqlTurnstileServerInstanceName + "; Database=" + sMouthSqlTurnstileServerDatabaseNamePrefix + sMouthSqlEnvironmentProOrDev + "; User id=" + sMouthSqlTurnstileServerLoginPrefix + sMouthSqlEnvironmentProOrDev + "; Password=" + "PASSWORD_PREFIX" + sMouthSqlTurnstileServerWidget;

		// Use this to setup the connection

		public static SqlConnection cvMouthSqlMainConnection = new SqlConnection(sMouthSqlMainConnectionString);
		/// <summary>
		/// The three connections are single shared objects for the whole process. Every method
		/// below borrows one of them and never opens or closes it, so the matching connect method
		/// must run first. Otherwise ExecuteNonQuery throws and the method's catch returns its
		/// error text. The ears thread calls on them too, so each call locks its connection.
		/// </summary>
		public static SqlConnection cvMouthSqlPriceReaderConnection = new SqlConnection(sMouthSqlPriceReaderConnectionString);
		/// <summary>
		/// Created closed from its connection string at type initialisation.
		/// mMouthSqlTurnstileRaccoonConnect opens it, and among the data methods only the turnstile
		/// procedure call uses it.
		/// </summary>
		public static SqlConnection cvMouthSqlTurnstileConnection = new SqlConnection(sMouthSqlTurnstileConnectionString);

        //*************************************************************************************

        public static string mMouthSqlMainPriceArrivalsGet(out string sPriceValue, out string sPriceBidValue, out string sPriceAskValue, string sPriceFieldId, string sSharesInstrumentId)
        //	Reads API Value from SQL Server

        {
            //	*******************************************
            // Set this class return value at class start

            sMouthSqlRaccoonValueToReturn = "mMouthSqlMainPriceArrivalsGet: Error";

            //	Init price value

            //	SQL return values


            SqlCommand myCommand = new SqlCommand("pMouthPriceArrivalsGet", cvMouthSqlPriceReaderConnection);
            // The defaults become the out prices if the call throws before the outputs are read. A
            // caller can tell "PriceNotSetYet" apart from a real price.
            string sReturnValueToReturn = "NotYetReturnString";
            string sPriceValueToReturn = "PriceNotSetYet";
            string sPriceBidValueToReturn = "PriceNotSetYet";
            string sPriceAskValueToReturn = "PriceNotSetYet";
            // The price age is read only so it can be logged. No out parameter carries it back.
            string sPriceAgeToReturn = "PriceAgeNotReceivedYet";

            // This method reads from the price-reader connection, not the main one, so
            // mMouthSqlPriceReaderRaccoonConnect must have opened it first.
            try
            {
                myCommand.Parameters.Clear();
                // With CommandType.StoredProcedure, the command text is taken as a procedure name
                // and SqlClient sends the parameters by name, so the order in which they are added
                // does not matter.
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                // The 510 size caps how many characters an NVarChar output can bring back. The
                // same size is used for every output in this class.
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPriceValueToReturn", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sPriceValueToReturn"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPriceBidValueToReturn", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sPriceBidValueToReturn"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPriceAskValueToReturn", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sPriceAskValueToReturn"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPriceAgeToReturn", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sPriceAgeToReturn"].Direction = ParameterDirection.Output;

                // An input built as new SqlParameter(name, value) takes its SQL type from the .NET
                // value. A null string leaves Value null, and SqlClient then sends no value rather
                // than SQL NULL.
                myCommand.Parameters.Add(new SqlParameter("@sPriceFieldId", sPriceFieldId));
                myCommand.Parameters.Add(new SqlParameter("@sSharesInstrumentId", sSharesInstrumentId));

                // The lock is taken on the shared connection object, so it serialises this call
                // only against other calls that lock the same connection. Output parameter values
                // become available once ExecuteNonQuery returns.
                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                // When the procedure leaves an output unset, its Value is DBNull and ToString
                // gives an empty string. An empty return code therefore counts as "not 0" below.
                sReturnValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();
                sPriceValueToReturn = myCommand.Parameters["@sPriceValueToReturn"].Value.ToString();
                sPriceBidValueToReturn = myCommand.Parameters["@sPriceBidValueToReturn"].Value.ToString();
                sPriceAskValueToReturn = myCommand.Parameters["@sPriceAskValueToReturn"].Value.ToString();
                sPriceAgeToReturn = myCommand.Parameters["@sPriceAgeToReturn"].Value.ToString();

                // Logged at priority 4 on every completed call, before the return code is checked.
                sMouthSqlRaccoonMessageString = "mMouthSqlMainPriceArrivalsGet: PriceAge received is:" + sPriceAgeToReturn;
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 4, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

                // The success test is an exact string match. " 0" or "00" would count as a bad
                // price.
                if (sReturnValueToReturn == "0")
                {
                    sMouthSqlRaccoonValueToReturn = "0";
                }
                else
                {
                    // The prices read above are still handed to the caller on this path. Only the
                    // result text marks them as unusable.
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlMainPriceArrivalsGet: Bad price.";
                }

                // ********

            }
            catch
            {
                // The bare catch swallows every exception, including SQL errors and a closed
                // connection. It logs at priority 1 and returns its own text, so the caller cannot
                // see the original exception.
                sMouthSqlRaccoonMessageString = "mMouthSqlMainPriceArrivalsGet: !!!! Catch statement entered !!!!";
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
            }
            //	*************************************
            // Tidy oddments before class return
            // Set the output variables

            sPriceValue = sPriceValueToReturn;
            // The out values are assigned after the try, on both the success and the catch path.
            // If a read in the middle of the try throws, earlier outputs keep their database
            // values and later ones keep "PriceNotSetYet".
            sPriceBidValue = sPriceBidValueToReturn;
            sPriceAskValue = sPriceAskValueToReturn;

            //	Return value

            return sMouthSqlRaccoonValueToReturn;
        }

        //*************************************************************************************

        public static string mMouthSqlInstrumentPriceUpdate(string sSharesInstrumentId, string sPriceFieldId, string sPriceValue, string sPriceBidValue, string sPriceAskValue, string sRejectPriceFractionGreaterThan)
        // Writes price value into database

        {

            //	*******************************************
            // Set this class return value at class start

            sMouthSqlRaccoonValueToReturn = "-1";

            //	Database

            SqlCommand myCommand = new SqlCommand("pSharesInstrumentPriceUpdate", cvMouthSqlMainConnection);

            // This runs on the main connection. Unlike most methods here, it returns the
            // procedure's own return code as its result instead of mapping it to "0" or a message.
            try
            {
                myCommand.Parameters.Clear();
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                // The only output is the return code. The procedure reports the update's outcome
                // through it alone.
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                //	Load Input variables

                myCommand.Parameters.Add(new SqlParameter("@sInstrumentId", sSharesInstrumentId));
                // Every input is passed as text. This method does no parsing or range checking, so
                // the prices and the rejection fraction are handed to the procedure as the caller
                // supplied them.
                myCommand.Parameters.Add(new SqlParameter("@sPriceFieldId", sPriceFieldId));
                myCommand.Parameters.Add(new SqlParameter("@sPriceValue", sPriceValue));
                myCommand.Parameters.Add(new SqlParameter("@sPriceBidValue", sPriceBidValue));
                myCommand.Parameters.Add(new SqlParameter("@sPriceAskValue", sPriceAskValue));
                // How this threshold is applied is left to the procedure. It arrives as a string
                // like the prices.
                myCommand.Parameters.Add(new SqlParameter("@sRejectPriceFractionGreaterThan", sRejectPriceFractionGreaterThan));

                // This lock covers only the execution. Building the parameters needs no lock
                // because each call has its own SqlCommand.
                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                // The raw code is returned as it stands. A caller gets "0" for success, a non-zero
                // code from the procedure, or an empty string if the procedure left the output
                // unset.
                sMouthSqlRaccoonValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                //	**** Final command is to clear the parameters ******

                myCommand.Parameters.Clear();
            }
            catch
            {

                //	*******************************************
                // Set this class return value at next

                sMouthSqlRaccoonMessageString = "mMouthSqlInstrumentPriceUpdate: !!!! Catch statement entered !!!!";
                // Logged at priority 1, the level that every catch in this class uses.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                // The catch text replaces the "-1" preset, so a thrown call and a procedure code
                // can be told apart by the caller.
                sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
            }
            //	Return value

            return sMouthSqlRaccoonValueToReturn;
        }

        //*************************************************************************************

        public static string mMouthSqlTurnstilePriceArrivalsTurnstile(out string sMouthSqlRaccoonValueToReturn, string sTurnstileAction)
        //	Read Turnstile heartbeats and job set pauses from SQL Server

        {
            //	*******************************************
            // Set this class return value at class start

            sMouthSqlRaccoonValueToReturn = "mMouthSqlTurnstilePriceArrivalsTurnstile: Error";

            //	Key return values & variables

            SqlCommand myCommand = new SqlCommand("pEarsPriceArrivalsTurnstile", cvMouthSqlTurnstileConnection);
            // The out parameter has the same name as the static field, so every assignment in this
            // method goes to the caller's variable and leaves the static field untouched.
            string sReturnValueToReturn = "-1";

            try
            {
                // No Parameters.Clear is needed first because the SqlCommand is new on each call.
                // The clear after the try has no effect on later calls.
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                // No size is given here, so SqlClient sizes the NVarChar from the string value
                // passed in.
                myCommand.Parameters.Add("@sTurnstileAction", SqlDbType.NVarChar).Value = sTurnstileAction;

                // This uses the turnstile connection, which mMouthSqlTurnstileRaccoonConnect must
                // have opened first.
                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                sReturnValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                // This is overwritten on both branches below. It matters only if a later step
                // throws before either branch runs.
                sMouthSqlRaccoonValueToReturn = sReturnValueToReturn;

                // Any code other than exactly "0", including an empty string from an unset output,
                // is logged at priority 3 and returned as message text.
                if (sReturnValueToReturn != "0")
                {
                    // The return code is placed on its own indented log line after the method
                    // name.
                    sMouthSqlRaccoonMessageString = "mMouthSqlTurnstilePriceArrivalsTurnstile:" + sMouthCrLf + "Stored procedure returned: " + sReturnValueToReturn;
                    nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 3, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                    sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
                }
                else
                {
                    // A bare "0" result lets the caller tell success apart from every other
                    // outcome, since every failure returns a longer message.
                    sMouthSqlRaccoonValueToReturn = "0";
                }
            }
            catch
            {
                // This catch does not log, unlike the others in this class. The returned text
                // names the action that was requested, so a caller that ignores non-"0" results
                // just proceeds.
                sMouthSqlRaccoonMessageString = "mMouthSqlTurnstilePriceArrivalsTurnstile:" + sMouthCrLf + "Continuing with: " + sTurnstileAction;
                sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
            }

            //	**** Final clear the parameters ******

            myCommand.Parameters.Clear();

            // Returns the out variable, which holds "0", the logged message or the catch text.
            return sMouthSqlRaccoonValueToReturn;
        }

        //*************************************************************************************

        public static string mMouthSqlEpisodeDatabaseStart(

                                                string sProgrammeName,
		                                        string sProgrammeArgumentAlpha,
		                                        string sProgrammeSection,

                                                out	string sHoldTimeBeforeGettingPricesSeconds,
                                                out	string sHoldTimeBeforeClosingOrdersSeconds,
                                                out	string sHoldTimeBeforeClosingTradesSeconds,
                                                out	string sOrdersPlaceYesOrNo,
                                                out	string sProgrammeEnabledYesOrNo,
                                                out	string sEpisodeId,
                                                out	string sPriceFieldId,
                                                out	string sOrdersAction,
                                                out string sSequenceNumberMax,
                                               	out	string sLotValueDollarsTarget,
                                                out	string sOrderPriceChangeIntervalSeconds
                                            )

        //	Programme initialation at start

        {
            //	*******************************************
            // Set this class return value at next

            SqlCommand myCommand = new SqlCommand("pSharesEpisodeDatabaseStart", cvMouthSqlMainConnection);
            // An exception, or a non-zero return code from the procedure, changes this from "0" to
            // an error.
            string sMouthSqlRaccoonReturnValue = "-1";

            // Holds the procedure's code until all outputs have been read. It stays at this
            // placeholder if execution throws.
            string sReturnValueToReturn = "NotYetReturnString";

            // All eleven outputs start at "-1.0", so a caller can tell unread values apart from
            // database values.
            sHoldTimeBeforeGettingPricesSeconds = "-1.0";
            sHoldTimeBeforeClosingOrdersSeconds = "-1.0";
            sHoldTimeBeforeClosingTradesSeconds = "-1.0";
            sOrdersPlaceYesOrNo = "-1.0";
            sProgrammeEnabledYesOrNo = "-1.0";
            sEpisodeId = "-1.0";
            sPriceFieldId = "-1.0";
            sOrdersAction = "-1.0";
            sSequenceNumberMax = "-1.0";
            sLotValueDollarsTarget = "-1.0";
            sOrderPriceChangeIntervalSeconds = "-1.0";

            // This runs on the main connection, which mMouthSqlMainRaccoonConnect must have opened
            // first.
            try
            {
                myCommand.Parameters.Clear();
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                // The return code output is declared first, but SqlClient matches parameters by
                // name, so its position is not significant.
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                // Each setting comes back as NVarChar text of up to 510 characters. Seconds,
                // yes/no flags, ids and the dollar target are all strings, and callers must parse
                // them.
                myCommand.Parameters.Add("@sHoldTimeBeforeGettingPricesSeconds", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sHoldTimeBeforeGettingPricesSeconds"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sHoldTimeBeforeClosingOrdersSeconds", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sHoldTimeBeforeClosingOrdersSeconds"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sHoldTimeBeforeClosingTradesSeconds", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sHoldTimeBeforeClosingTradesSeconds"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sOrdersPlaceYesOrNo", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sOrdersPlaceYesOrNo"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sProgrammeEnabledYesOrNo", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sProgrammeEnabledYesOrNo"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sEpisodeId", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sEpisodeId"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPriceFieldId", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sPriceFieldId"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sOrdersAction", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sOrdersAction"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sSequenceNumberMax", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sSequenceNumberMax"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sLotValueDollarsTarget", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sLotValueDollarsTarget"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sOrderPriceChangeIntervalSeconds", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sOrderPriceChangeIntervalSeconds"].Direction = ParameterDirection.Output;

                // Program arguments passed in

                myCommand.Parameters.Add(new SqlParameter("@sProgrammeName", sProgrammeName));
                // These three inputs identify the running programme and section. The procedure
                // chooses the episode settings from them.
                myCommand.Parameters.Add(new SqlParameter("@sProgrammeArgumentAlpha", sProgrammeArgumentAlpha));
                myCommand.Parameters.Add(new SqlParameter("@sProgrammeSection", sProgrammeSection));

                // Run it

                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                // Compared with "0" below, once every output has been read.
                sReturnValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                // These reads run before the return code is checked. A non-zero code still leaves
                // the procedure's values in the out parameters.
                sHoldTimeBeforeGettingPricesSeconds = myCommand.Parameters["@sHoldTimeBeforeGettingPricesSeconds"].Value.ToString();
                sHoldTimeBeforeClosingOrdersSeconds = myCommand.Parameters["@sHoldTimeBeforeClosingOrdersSeconds"].Value.ToString();
                sHoldTimeBeforeClosingTradesSeconds = myCommand.Parameters["@sHoldTimeBeforeClosingTradesSeconds"].Value.ToString();
                sOrdersPlaceYesOrNo = myCommand.Parameters["@sOrdersPlaceYesOrNo"].Value.ToString();
                sProgrammeEnabledYesOrNo = myCommand.Parameters["@sProgrammeEnabledYesOrNo"].Value.ToString();
                sEpisodeId = myCommand.Parameters["@sEpisodeId"].Value.ToString();
                sPriceFieldId = myCommand.Parameters["@sPriceFieldId"].Value.ToString();
                sOrdersAction = myCommand.Parameters["@sOrdersAction"].Value.ToString();
                sSequenceNumberMax = myCommand.Parameters["@sSequenceNumberMax"].Value.ToString();
                sLotValueDollarsTarget = myCommand.Parameters["@sLotValueDollarsTarget"].Value.ToString();
                sOrderPriceChangeIntervalSeconds = myCommand.Parameters["@sOrderPriceChangeIntervalSeconds"].Value.ToString();

                // Reached only when every output read above succeeded; a refusal by the procedure
                // comes back as its return code.
                sMouthSqlRaccoonReturnValue = "0";
                // Any code other than "0", including an empty string from an unset output,
                // replaces the "0" set just above with a priority-3 message.
                if (sReturnValueToReturn != "0")
                {
                    // The message puts the return code on a second indented log line.
                    sMouthSqlRaccoonMessageString = "mMouthSqlEpisodeDatabaseStart: pSharesEpisodeDatabaseStart: returns non zero return code." + sMouthCrLf + "Return code is: " + sReturnValueToReturn;
                    nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 3, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                    sMouthSqlRaccoonReturnValue = sMouthSqlRaccoonMessageString;
                }
            }
			catch (Exception Ex)
            {
                //	*******************************************
                // Set this class return value at next

                sMouthSqlRaccoonMessageString = "mMouthSqlEpisodeDatabaseStart: !!!! Catch statement entered !!!! with error: "+Ex.ToString();
                // Ex.ToString() puts the exception type, message and stack trace into the log and
                // into the returned text.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

                // Only these four outputs are reset, and to "-1", not "-1.0". The others keep
                // either their "-1.0" defaults or whatever was read before the exception. For
                // example, a throw while reading sOrdersAction leaves the hold times, flags and
                // episode id holding database values.
                sHoldTimeBeforeClosingOrdersSeconds = "-1";
                sPriceFieldId = "-1";
                sOrdersAction = "-1";
                sSequenceNumberMax = "-1";

                // The caller receives the full exception text as its result, so any result other
                // than "0" means the settings may be partial.
                sMouthSqlRaccoonReturnValue = sMouthSqlRaccoonMessageString;
			}
            //	Return value

            return sMouthSqlRaccoonReturnValue;
        }

        //*************************************************************************************

        public static string mMouthSqlEpisodeDatabaseEnd(string sEpisodeId, string sEpisodeRunStatus)
                                           
        //	Programme end 

        {
            //	*******************************************
            // Set this class return value at next

            SqlCommand myCommand = new SqlCommand("pSharesEpisodeDatabaseEnd", cvMouthSqlMainConnection);
            // Starts as "-1" and becomes "0" once the call completes, or becomes the exception
            // text if it throws.
            string sMouthSqlRaccoonReturnValue = "-1";

            string sReturnValueToReturn = "NotYetReturnString";
           
            // This runs on the main connection, which mMouthSqlMainRaccoonConnect must have opened
            // first.
            try
            {
                myCommand.Parameters.Clear();
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                // The return code output is declared, but its value is not used for the result.
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                // The episode id and run status are passed through as text with no check here. A
                // null argument sends no value, as described for the other inputs.
                myCommand.Parameters.Add(new SqlParameter("@sEpisodeId", sEpisodeId));
                myCommand.Parameters.Add(new SqlParameter("@sEpisodeRunStatus", sEpisodeRunStatus));

                // Run it

                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                // The code is read but not compared. Any completed call returns "0" whatever the
                // procedure reported.
                sReturnValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                // "0" here means only that the procedure ran without throwing.
                sMouthSqlRaccoonReturnValue = "0";
            }
            catch(Exception Ex)
            {
                //	*******************************************
                // Set this class return value at next

                sMouthSqlRaccoonMessageString = "mMouthSqlEpisodeDatabaseEnd: !!!! Catch statement entered !!!! with error: " + Ex.ToString();
                // Logged at priority 1 with the full exception text, including the stack trace.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

                // The caller receives the logged text, so a non-"0" result means the call threw.
                sMouthSqlRaccoonReturnValue = sMouthSqlRaccoonMessageString;
            }
            //	Return value

            return sMouthSqlRaccoonReturnValue;
        }

        //*************************************************************************************

        public static string mMouthSqlOrdersGet(out string sOrdersCsv, string sWhichOrders)
        //	Reads orders open records from database

        {

            //	*******************************************
            // Set this class return value at class start

            string sMouthSqlRaccoonValueToReturn = "-1";

            //	Return values...

            string sReturnValueToReturn = "-1";

            //	Output values...

            sOrdersCsv = "-1";

            // A local variable above hides the static result field, so this method's result never
            // touches the shared field. The method still writes the static message string.
            SqlCommand myCommand = new SqlCommand("pSharesOrdersGet", cvMouthSqlMainConnection);

            // This runs on the main connection, which mMouthSqlMainRaccoonConnect must have opened
            // first.
            try
            {
                myCommand.Parameters.Clear();
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                // The return code is compared with "0" once the outputs have been read.
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                //	Load output variables

                myCommand.Parameters.Add("@sOrdersCsv", SqlDbType.NVarChar, 510);
                // All requested orders come back as one NVarChar output of at most 510 characters,
                // not as a result set. Longer text from the procedure is cut to that size.
                myCommand.Parameters["@sOrdersCsv"].Direction = ParameterDirection.Output;

                //	Load Input variables

                myCommand.Parameters.Add(new SqlParameter("@sWhichOrders", sWhichOrders));

                // Run it

                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                // Collect the output from the query...

                sReturnValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                // This is read before the return code is checked, so the CSV text reaches the
                // caller even on a non-zero code.
                sOrdersCsv = myCommand.Parameters["@sOrdersCsv"].Value.ToString();

                //	Hard error on get count being non zero

                if (sReturnValueToReturn != "0")
                {
                    // The message names mMouthSqlOrdersOpenGet, so log searches should use that
                    // text for this method.
                    sMouthSqlRaccoonMessageString = "mMouthSqlOrdersOpenGet: Error: " + sReturnValueToReturn;
                    sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
                    // The failure is logged at priority 4, the same level as the completion
                    // message, not at the error levels used elsewhere.
                    nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 4, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                    // The early return skips the completion log below.
                    return sMouthSqlRaccoonValueToReturn;
                }

                // This is set again after the try. Both assignments must stay "0" for the success
                // path to report success.
                sMouthSqlRaccoonValueToReturn = "0";
            }
            catch
            {
                //	*******************************************
                // Set this class return value at next

                sMouthSqlRaccoonMessageString = "mMouthSqlOrdersOpenGet: !!!! Catch statement entered !!!!";
                // The catch returns straight away, so only the success path reaches the completion
                // message.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
                // sOrdersCsv keeps "-1" if execution threw, or the database text if only a later
                // step failed.
                return sMouthSqlRaccoonValueToReturn;
            }
            // Reached only when the procedure returned exactly "0" and nothing threw.
            sMouthSqlRaccoonMessageString = "mMouthSqlOrdersOpenGet: Completed";
            nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 4, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            // This repeats the value already set inside the try. It is the value that the success
            // path actually returns.
            sMouthSqlRaccoonValueToReturn = "0";

            // The possible results are "0", "mMouthSqlOrdersOpenGet: Error: " plus the code, or
            // the catch text.
            return sMouthSqlRaccoonValueToReturn;
        }




        //*************************************************************************************

        public static string mMouthSqlInstrumentDetailsGet(

                                                            out	string sInstrumentId,
                                                            out	string sSymbolName,
                                                            out	string sSecTypeName,
                                                            out	string sExchangeName,
                                                            out	string sCurrencyBaseName,

                                                            out	string sOrderPriceOpenOffsetFraction,
                                                            out	string sOrderPriceCloseOffsetFraction,
                                                            out	string sTradableYesOrNo,
                                                            out string sInstrumentPrice,

                                                            string sProgrammeName,
		                                                    string sProgrammeArgumentAlpha,
		                                                    string sProgrammeSection,
                                                            string sSequenceNumberNow,
                                                            string sOrderId
                                                          )
        // Read database to get one random instrument that is enabled, active and tradeable

        {
            //	*******************************************
            // Set this class return value at class start

            SqlCommand myCommand = new SqlCommand("pSharesInstrumentDetailsGet", cvMouthSqlMainConnection);
            // A local variable hides the static result field, so concurrent calls do not share
            // this result.
            string sMouthSqlRaccoonValueToReturn = "-1";
            // It stays "-1" if execution throws. Otherwise it holds the procedure's code.
            string sReturnValueToReturn = "-1";

            // All nine outputs start at "-1.0" and keep it if execution throws before they are
            // read.
            sInstrumentId = "-1.0";
            sSymbolName = "-1.0";
            sSecTypeName = "-1.0";
            sExchangeName = "-1.0";
            sCurrencyBaseName = "-1.0";
            sOrderPriceOpenOffsetFraction = "-1.0";
            sOrderPriceCloseOffsetFraction = "-1.0";
            sInstrumentPrice = "-1.0";
            sTradableYesOrNo = "-1.0";

            // This runs on the main connection, which mMouthSqlMainRaccoonConnect must have opened
            // first.
            try
            {
                myCommand.Parameters.Clear();
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                // The result hinges on this code, which is checked after the instrument fields
                // have been read.
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                //	Load expected return variables;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sInstrumentId", SqlDbType.NVarChar, 510);
                // The instrument fields come back as NVarChar outputs of up to 510 characters
                // each, not as a row.
                myCommand.Parameters["@sInstrumentId"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sSymbolName", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sSymbolName"].Direction = ParameterDirection.Output;
                
                myCommand.Parameters.Add("@sSecTypeName", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sSecTypeName"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sExchangeName", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sExchangeName"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sCurrencyBaseName", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sCurrencyBaseName"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sOrderPriceOpenOffsetFraction", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sOrderPriceOpenOffsetFraction"].Direction = ParameterDirection.Output;
                
                myCommand.Parameters.Add("@sOrderPriceCloseOffsetFraction", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sOrderPriceCloseOffsetFraction"].Direction = ParameterDirection.Output;
                
                myCommand.Parameters.Add("@sTradableYesOrNo", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sTradableYesOrNo"].Direction = ParameterDirection.Output;
                
                myCommand.Parameters.Add("@sInstrumentPrice", SqlDbType.NVarChar, 510);
                // The price also comes back as text. Callers must parse it themselves.
                myCommand.Parameters["@sInstrumentPrice"].Direction = ParameterDirection.Output;

                // Load the IN variables for the stored procedure

                myCommand.Parameters.Add(new SqlParameter("@sProgrammeName", sProgrammeName));
                // The programme identity, sequence number and order id are the procedure's only
                // inputs. They decide which instrument it returns.
                myCommand.Parameters.Add(new SqlParameter("@sProgrammeArgumentAlpha", sProgrammeArgumentAlpha));
                myCommand.Parameters.Add(new SqlParameter("@sProgrammeSection", sProgrammeSection));
                myCommand.Parameters.Add(new SqlParameter("@sSequenceNumberNow", sSequenceNumberNow));
                // sOrderId goes in as given. A null value sends no value for this parameter.
                myCommand.Parameters.Add(new SqlParameter("@sOrderId", sOrderId));

                // Run it

                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                // Read first but checked only after every instrument field below has been copied.
                sReturnValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                // Instrument details returned

                sInstrumentId = myCommand.Parameters["@sInstrumentId"].Value.ToString();
                // These copies happen whether or not the code is "0", so the caller sees the
                // procedure's values even when the method reports a bad read.
                sSymbolName = myCommand.Parameters["@sSymbolName"].Value.ToString();
                sSecTypeName = myCommand.Parameters["@sSecTypeName"].Value.ToString();
                sExchangeName = myCommand.Parameters["@sExchangeName"].Value.ToString();
                sCurrencyBaseName = myCommand.Parameters["@sCurrencyBaseName"].Value.ToString();
                sOrderPriceOpenOffsetFraction = myCommand.Parameters["@sOrderPriceOpenOffsetFraction"].Value.ToString();
                sOrderPriceCloseOffsetFraction = myCommand.Parameters["@sOrderPriceCloseOffsetFraction"].Value.ToString();
                sTradableYesOrNo = myCommand.Parameters["@sTradableYesOrNo"].Value.ToString();
                sInstrumentPrice = myCommand.Parameters["@sInstrumentPrice"].Value.ToString();
                
                // Bad return code from the database

                if (sReturnValueToReturn != "0")
                {
                    // This path returns without logging, unlike the non-zero branches in the other
                    // methods. Only the returned text records it.
                    sMouthSqlRaccoonMessageString = "mMouthSqlInstrumentDetailsGet: Bad Instrument Details read from database. Skip this instrument for this episode. Return message is: " + sReturnValueToReturn;
                    sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
                    // The early return skips the "0" assignment that follows.
                    return sMouthSqlRaccoonValueToReturn;
                }

                // Reached only on an exact "0" code.
                sMouthSqlRaccoonValueToReturn = "0";
            }
            catch
            {
                //	*******************************************
                // Set this class return value at next

                sMouthSqlRaccoonMessageString = "mMouthSqlInstrumentDetailsGet: !!!! Catch statement entered !!!!";
                // Logged at priority 1. The exception itself is not included in the text.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                // Only the instrument id is reset to "-1". The other outputs keep either "-1.0" or
                // values read before the exception.
                sInstrumentId = "-1";
                // The caller receives the catch text. A result other than "0" marks the outputs as
                // possibly partial.
                sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
            }
            // The single exit after the try covers the success and catch paths. The bad-code path
            // has already returned.
            return sMouthSqlRaccoonValueToReturn;
        }

        //*************************************************************************************

        // Place order...

        public static string mMouthSqlOrderPlaceDatabase(
                                                                        string sProgrammeName,
		                                                                string sProgrammeArgumentAlpha,
		                                                                string sProgrammeSection,

                                                                        string sEpisodeId,
                                                                        string sSequenceNumberNow,
                                                                        string sSequenceNumberMax,
                                                                        string sInstrumentId,

                                                                        string sSymbolName,
                                                                        string sSecTypeName,
                                                                        string sExchangeName,
                                                                        string sCurrencyBaseName,

                                                                        string sOrderPriceOffsetFraction,
                                                                        string sOrderType,
                                                                        string sOrdersActionInput,
                                                                        out string sOrdersActionOutput,

                                                                        string sPriceFieldId,
                                                                        string sInstrumentPrice,
                                                                        string sLotValueDollarsTarget,

                                                                        out string sNextValidOrderIdentifier,
                                                                        out string sOrderQuantity,                                                                                           
                                                                        out string sOrderLimitPrice,
                                                                        out string sPermissionToPlaceOrder,

                                                                        string sPositionSize,
                                                                        string sTradingPhase,
                                                                        string sOrderId
                                                                   )
        //	Place an order

        {
            //	*******************************************
            // Set this class return value at class start

            SqlCommand myCommand = new SqlCommand("pSharesOrderPlaceDatabase", cvMouthSqlMainConnection);
            // A local variable hides the static result field for this method.
            string sMouthSqlRaccoonValueToReturn = "-1";
            // It stays "-1" if execution throws. Otherwise it holds the procedure's code.
            string sReturnValueToReturn = "-1";

            // Starts as "no" so that a caller checking permission sees a refusal unless the
            // procedure explicitly returns something else.
            sPermissionToPlaceOrder = "no";                     // Set this to no at start

            // Set default for output...

            sOrdersActionOutput = "-1";

            // This runs on the main connection, which mMouthSqlMainRaccoonConnect must have opened
            // first.
            try
            {
                myCommand.Parameters.Clear();
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                // The outcome test below uses this code, while the permission output carries the
                // procedure's decision separately.
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                // Load the IN variables for the stored procedure

                myCommand.Parameters.Add(new SqlParameter("@sProgrammeName", sProgrammeName));
                myCommand.Parameters.Add(new SqlParameter("@sProgrammeArgumentAlpha", sProgrammeArgumentAlpha));
                myCommand.Parameters.Add(new SqlParameter("@sProgrammeSection", sProgrammeSection));
                myCommand.Parameters.Add(new SqlParameter("@sSequenceNumberNow", sSequenceNumberNow));
                myCommand.Parameters.Add(new SqlParameter("@sSequenceNumberMax", sSequenceNumberMax));
                myCommand.Parameters.Add(new SqlParameter("@sInstrumentId", sInstrumentId));

                myCommand.Parameters.Add(new SqlParameter("@sSymbolName", sSymbolName));
                myCommand.Parameters.Add(new SqlParameter("@sSecTypeName", sSecTypeName));
                myCommand.Parameters.Add(new SqlParameter("@sExchangeName", sExchangeName));
                myCommand.Parameters.Add(new SqlParameter("@sCurrencyBaseName", sCurrencyBaseName));

                myCommand.Parameters.Add(new SqlParameter("@sOrderPriceOffsetFraction", sOrderPriceOffsetFraction));
                myCommand.Parameters.Add(new SqlParameter("@sOrderType", sOrderType));
                // The requested action goes in here, and the procedure can return a different one
                // through sOrdersActionOutput.
                myCommand.Parameters.Add(new SqlParameter("@sOrdersActionInput", sOrdersActionInput));

                myCommand.Parameters.Add(new SqlParameter("@sPriceFieldId", sPriceFieldId));
                myCommand.Parameters.Add(new SqlParameter("@sInstrumentPrice", sInstrumentPrice));
                myCommand.Parameters.Add(new SqlParameter("@sLotValueDollarsTarget", sLotValueDollarsTarget));
                
                myCommand.Parameters.Add(new SqlParameter("@sEpisodeId", sEpisodeId));
                myCommand.Parameters.Add(new SqlParameter("@sPositionSize", sPositionSize));
                myCommand.Parameters.Add(new SqlParameter("@sTradingPhase", sTradingPhase));
                // sOrderId is optional in the log text that follows. A null value sends no value
                // for this parameter.
                myCommand.Parameters.Add(new SqlParameter("@sOrderId", sOrderId));

                //	Load output variables

                myCommand.Parameters.Add("@sNextValidOrderIdentifier", SqlDbType.NVarChar, 510);
                // The outputs are declared after the inputs. That is harmless because stored
                // procedure parameters are matched by name.
                myCommand.Parameters["@sNextValidOrderIdentifier"].Direction = ParameterDirection.Output;

                //	Added 28Mar16

                myCommand.Parameters.Add("@sOrdersActionOutput", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sOrdersActionOutput"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sOrderQuantity", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sOrderQuantity"].Direction = ParameterDirection.Output;
                
                myCommand.Parameters.Add("@sOrderLimitPrice", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sOrderLimitPrice"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPermissionToPlaceOrder", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sPermissionToPlaceOrder"].Direction = ParameterDirection.Output;

                // Now run it

                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                // Collect the output from the query...

                sReturnValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                // The identifier, quantity, limit price and permission are read before the return
                // code is checked. The caller gets them even when the method reports an error.
                sNextValidOrderIdentifier = myCommand.Parameters["@sNextValidOrderIdentifier"].Value.ToString();

                sOrdersActionOutput = myCommand.Parameters["@sOrdersActionOutput"].Value.ToString();

                sOrderQuantity = myCommand.Parameters["@sOrderQuantity"].Value.ToString();
                
                sOrderLimitPrice = myCommand.Parameters["@sOrderLimitPrice"].Value.ToString();

                // This replaces the "no" default with whatever the procedure set. An unset output
                // becomes an empty string, which is not "no".
                sPermissionToPlaceOrder = myCommand.Parameters["@sPermissionToPlaceOrder"].Value.ToString();
 
                // The full inputs and outputs are assembled into one multi-line message, with each
                // field on its own indented line.
                sMouthSqlRaccoonMessageString =

                      "mMouthSqlOrderPlaceDatabase: " + sMouthCrLf

                    + "sSymbolName is: "                + sSymbolName + sMouthCrLf
                    + "sSecTypeName is: "               + sSecTypeName + sMouthCrLf
                    + "sExchangeName is: "              + sExchangeName + sMouthCrLf
                    + "sCurrencyBaseName is: "          + sCurrencyBaseName + sMouthCrLf
                  
                    + "sEpisodeId is: "                 + sEpisodeId + sMouthCrLf
                    + "sOrderPriceOpenOffsetFraction is: " + sOrderPriceOffsetFraction + sMouthCrLf
                    + "sInstrumentPrice is: "           + sInstrumentPrice + sMouthCrLf
                    + "sLotValueDollarsTarget is: "     + sLotValueDollarsTarget + sMouthCrLf
                    + "sOrdersActionInput is: "         + sOrdersActionInput + sMouthCrLf

                    + "Output variables: " + sMouthCrLf

                    + "sNextValidOrderIdentifier (output) is: " + sNextValidOrderIdentifier + sMouthCrLf
                    + "sOrderType is: " + sOrderType + sMouthCrLf
                    + "sOrdersActionOutput is: " + sOrdersActionOutput + sMouthCrLf
                    + "sOrderQuantity (output) is: " + sOrderQuantity + sMouthCrLf
                    + "sOrderLimitPrice (output) is: " + sOrderLimitPrice + sMouthCrLf
                    + "sPermissionToPlaceOrder (output) is: " + sPermissionToPlaceOrder + sMouthCrLf
                    + "sPositionSize is: " + sPositionSize + sMouthCrLf
                    + "sOrderId (optional input) is: " + sOrderId;

                // Logged at priority 4 before the return code is checked, so refused orders also
                // leave a full record.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 4, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

                // Database failed edit...

                if (sReturnValueToReturn != "0")
                {
                    sMouthSqlRaccoonMessageString = "mMouthSqlOrderPlaceDatabase: pSharesOrderLimitPlaceDatabase: returns non zero return code." + sMouthCrLf + "Return code is: " + sReturnValueToReturn;
                    // The non-zero code is logged again at priority 3 and returned as the message
                    // text.
                    nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 3, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                    sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
                    // The early return skips the "0" assignment below.
                    return sMouthSqlRaccoonValueToReturn;
                }

                // Reached only on an exact "0" code.
                sMouthSqlRaccoonValueToReturn = "0";
            }
            catch 
            {
                //	*******************************************
                // Set this class return value at next

                sMouthSqlRaccoonMessageString = "mMouthSqlOrderPlaceDatabase: !!!! Catch statement entered !!!!";
                // Logged at priority 1. The exception text is not included.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                sInstrumentId = "-1";
                // These three outputs are reset to "-1". sOrdersActionOutput and
                // sPermissionToPlaceOrder keep their starting values, or database values if the
                // throw came after they were read.
                sNextValidOrderIdentifier = "-1";
                sOrderQuantity = "-1";
                sOrderLimitPrice = "-1";
                // The caller receives the catch text, so any result other than "0" means the order
                // details must not be trusted.
                sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
            }
            // The success path returns "0" and the catch path returns the message.
            return sMouthSqlRaccoonValueToReturn;
        }



        //*************************************************************************************

        public static string mMouthSqlPositionOpenDetailsGet(
                                                                string sOrderId,
    
                                                                out string sInstrumentId,
                                                                out string sEpisodeId,
                                                                out string sLongOrShort,
                                                                out string sPriceFieldId,
                                                                out string sPositionSize,
                                                                out string sPositionsOpenNumber
                                                            )

        // Get details of the position just opened at remote broker

        {
            // Set default output values...

            sInstrumentId = "-1";
            // All six outputs start at "-1" and keep it if execution throws first.
            sEpisodeId = "-1";
            sLongOrShort = "-1";
            sPriceFieldId = "-1";
            sPositionSize = "-1";
            sPositionsOpenNumber = "-1";

            // Set this class return value at class start

            SqlCommand myCommand = new SqlCommand("pSharesPositionOpenDetailsGet", cvMouthSqlMainConnection);
            // A local variable hides the static result field for this method.
            string sMouthSqlRaccoonValueToReturn = "-1";
            // The procedure's code is read into this variable but never compared with "0".
            string sReturnValueToReturn = "-1";

            // The order id is logged at priority 4 before the call, so the log records the request
            // even if the call then fails.
            sMouthSqlRaccoonMessageString = "mMouthSqlPositionOpenDetailsGet: Input strings: " + sMouthCrLf
                                            + "sSymbolName: " + sOrderId;
            nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 4, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

            // This runs on the main connection, which mMouthSqlMainRaccoonConnect must have opened
            // first.
            try
            {            
                myCommand.Parameters.Clear();
                myCommand.CommandType = CommandType.StoredProcedure;

                //	Load expected Return variable;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sReturnValueToReturn", SqlDbType.NVarChar, 510);
                // The return code output is declared so that the procedure can set it, but it does
                // not affect this method's result.
                myCommand.Parameters["@sReturnValueToReturn"].Direction = ParameterDirection.Output;

                //	Load expected return variables;  Value will be loaded after excecution of stored procedure

                myCommand.Parameters.Add("@sInstrumentId", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sInstrumentId"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sEpisodeId", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sEpisodeId"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sLongOrShort", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sLongOrShort"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPriceFieldId", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sPriceFieldId"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPositionSize", SqlDbType.NVarChar, 510);
                myCommand.Parameters["@sPositionSize"].Direction = ParameterDirection.Output;

                myCommand.Parameters.Add("@sPositionsOpenNumber", SqlDbType.NVarChar, 510);
                // The count of open positions is an output like the others and is copied to the
                // caller.
                myCommand.Parameters["@sPositionsOpenNumber"].Direction = ParameterDirection.Output;

                // Load the IN variables for the stored procedure

                myCommand.Parameters.Add(new SqlParameter("@sOrderId", sOrderId));

                // Run it

                lock (myCommand.Connection) myCommand.ExecuteNonQuery();

                // The code is stored but not checked. Any completed call reports success.
                sReturnValueToReturn = myCommand.Parameters["@sReturnValueToReturn"].Value.ToString();

                // List returned

                sInstrumentId = myCommand.Parameters["@sInstrumentId"].Value.ToString();
                sEpisodeId = myCommand.Parameters["@sEpisodeId"].Value.ToString();
                sLongOrShort = myCommand.Parameters["@sLongOrShort"].Value.ToString();
                sPriceFieldId = myCommand.Parameters["@sPriceFieldId"].Value.ToString();
                sPositionSize = myCommand.Parameters["@sPositionSize"].Value.ToString();
                sPositionsOpenNumber = myCommand.Parameters["@sPositionsOpenNumber"].Value.ToString();
           

                // The log lists the order id and five of the six outputs on indented lines.
                sMouthSqlRaccoonMessageString = "mMouthSqlPositionOpenDetailsGet: " + sMouthCrLf
                    + "sOrderId is: " + sOrderId + sMouthCrLf
                    + "sInstrumentId is: " + sInstrumentId + sMouthCrLf
                    + "sEpisodeId is: " + sEpisodeId + sMouthCrLf
                    + "sLongOrShort is: " + sLongOrShort + sMouthCrLf
                    + "sPriceFieldId is: " + sPriceFieldId + sMouthCrLf
                    + "sPositionSize is: " + sPositionSize;
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 4, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

                // "0" here means only that the procedure ran without throwing.
                sMouthSqlRaccoonValueToReturn = "0";
            }
            catch
            {
                //	*******************************************
                // Set this class return value at next

                sMouthSqlRaccoonMessageString = "mMouthSqlPositionOpenDetailsGet: !!!! Catch statement entered !!!!";
                // Logged at priority 1. The exception text is not included.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                // The outputs keep "-1" or whatever was read before the throw, and the caller
                // receives the catch text.
                sMouthSqlRaccoonValueToReturn = sMouthSqlRaccoonMessageString;
            }
            // The method has a single return point for both outcomes.
            return sMouthSqlRaccoonValueToReturn;
        }


        //*************************************************************************************

        public static string mMouthSqlMainRaccoonConnect()

        {

            // The static result field is preset to a failure text. It stays there if Open throws,
            // because the catch below does not change it.
            sMouthSqlRaccoonValueToReturn = "mMouthSqlMainRaccoonConnectFailed";

            // Log starting point

            sMouthSqlRaccoonMessageString = "mMouthSqlMainRaccoonConnect: Connecting MouthRaccoon to SQL Server..";
            // Logged at priority 3 before any state check, so every connect attempt appears in the
            // log.
            nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 3, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

            // Check not already connected

            try
            {
                // The ConnectionState enum name is compared as text. Any state other than Open
                // goes on to the Open call.
                if (cvMouthSqlMainConnection.State.ToString() == "Open")
                {
                    // An already-open connection returns this message, not "0". A caller that
                    // tests for "0" treats it as not connected.
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlMainRaccoonDisConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf + "is already in state: Open. So Connection has not been attempted.";
                    return sMouthSqlRaccoonValueToReturn;
                }

            }
            catch
            {
                // A failed state check is logged and the method carries on to try Open anyway.
                sMouthSqlRaccoonMessageString = "mMouthSqlMainRaccoonConnect: !!!! Catch statement entered on checking SQL connection state";
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");


            }

            // Do connect if state not open

            try
            {
                // SqlConnection.Open throws if the connection is not closed, for example while
                // connecting. Server or login failures also throw, and the catch below handles
                // them.
                cvMouthSqlMainConnection.Open();


                // Rechecking the state after Open decides between "0" and a failure message.
                if (cvMouthSqlMainConnection.State.ToString() == "Open")
                {
                    sMouthSqlRaccoonValueToReturn = "0";
                }
                else
                {
                    // This branch covers an Open that returned without throwing but left a state
                    // other than Open.
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlMainRaccoonConnect: Connection to SQL Server failed";
                }
            }
            catch
            {
                // Only the fixed text is logged. The caller gets the "ConnectFailed" preset and
                // not this message.
                sMouthSqlRaccoonMessageString = "mMouthSqlMainRaccoonConnect: !!!! Catch statement entered on connecting to SQL Server ";
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            }
            //	Return value

            return sMouthSqlRaccoonValueToReturn;
        }

        //*************************************************************************************





        public static string mMouthSqlMainRaccoonDisConnect()

        {

            // The preset stays as the result if Close throws, because the catch below does not
            // change it.
            sMouthSqlRaccoonValueToReturn = "MouthRaccoonReportsmMouthSqlMainRaccoonDisConnectFailed";

            // Check already disconnected

            try
            {
                // Only the exact state Closed skips the Close call. States such as Broken still go
                // on to Close.
                if (cvMouthSqlMainConnection.State.ToString() == "Closed")
                {
                    // An already-closed connection is logged at priority 2 and returned as a
                    // message, not "0".
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlMainRaccoonDisConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf + "is already in state: Closed. So disconnection has not been attempted.";
                    nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonValueToReturn, sMouthSqlWhatTypeOfLogging, 2, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                    return sMouthSqlRaccoonValueToReturn;
                }
            }
            catch
            {
                // A failed state check is logged and the method still attempts Close.
                nsLog.cLogMessage.mLogMessage("mMouthSqlMainRaccoonDisConnect: !!!! Catch statement entered on checking SQL connection state", sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

            }

            // Do disconnect if state not closed

            try
            {
                // SqlConnection.Close does not throw when called on a connection that is not open.
                cvMouthSqlMainConnection.Close();


                // Only a state still reading Open counts as failure. Closed or any other state
                // gives "0".
                if (cvMouthSqlMainConnection.State.ToString() == "Open")
                {
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlMainRaccoonDisConnect: DisConnection from SQL Server failed";
                }
                else
                {
                    // After this, the main connection can be reopened by
                    // mMouthSqlMainRaccoonConnect.
                    sMouthSqlRaccoonValueToReturn = "0";
                }
            }
            catch
            {
                // The caller gets the "DisConnectFailed" preset, not this logged text.
                nsLog.cLogMessage.mLogMessage("mMouthSqlMainRaccoonDisConnect: !!!! Catch statement entered on disconnecting from SQL Server ", sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            }
            //	Return value

            return sMouthSqlRaccoonValueToReturn;

        }



        //*************************************************************************************

        public static string mMouthSqlPriceReaderRaccoonConnect()

        {

            // The same pattern as the main connect method, applied to the price-reader connection.
            // The preset remains the result if Open throws.
            sMouthSqlRaccoonValueToReturn = "mMouthSqlPriceReaderRaccoonConnectFailed";

            // Log starting point

            sMouthSqlRaccoonMessageString = "mMouthSqlPriceReaderRaccoonConnect: Connecting MouthRaccoon to SQL Server..";
            // Logged at priority 3 before any check.
            nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 3, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

            // Check not already connected

            try
            {
                // The enum name is compared as text. Any state other than Open continues to the
                // Open call.
                if (cvMouthSqlPriceReaderConnection.State.ToString() == "Open")
                {
                    // The already-open case returns this message instead of "0", so callers that
                    // test for "0" treat it as a failure.
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlPriceReaderRaccoonDisConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf + "is already in state: Open. So Connection has not been attempted.";
                    return sMouthSqlRaccoonValueToReturn;
                }

            }
            catch
            {
                // A failed state check is logged and Open is still attempted.
                sMouthSqlRaccoonMessageString = "mMouthSqlPriceReaderRaccoonConnect: !!!! Catch statement entered on checking SQL connection state";
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");


            }

            // Do connect if state not open

            try
            {
                // mMouthSqlMainPriceArrivalsGet depends on this connection being open.
                cvMouthSqlPriceReaderConnection.Open();


                // The state after Open decides between "0" and the failure text.
                if (cvMouthSqlPriceReaderConnection.State.ToString() == "Open")
                {
                    sMouthSqlRaccoonValueToReturn = "0";
                }
                else
                {
                    // This covers an Open that returned without an exception but did not reach
                    // Open.
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlPriceReaderRaccoonConnect: Connection to SQL Server failed";
                }
            }
            catch
            {
                // Logged at priority 1, while the caller receives the preset failure text.
                sMouthSqlRaccoonMessageString = "mMouthSqlPriceReaderRaccoonConnect: !!!! Catch statement entered on connecting to SQL Server ";
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            }
            //	Return value

            return sMouthSqlRaccoonValueToReturn;
        }

        //*************************************************************************************

        public static string mMouthSqlPriceReaderRaccoonDisConnect()

        {

            // Remains the result if Close throws.
            sMouthSqlRaccoonValueToReturn = "MouthRaccoonReportsmMouthSqlPriceReaderRaccoonDisConnectFailed";

            // Check already disconnected

            try
            {
                // Only the exact Closed state returns early. Broken or other states proceed to
                // Close.
                if (cvMouthSqlPriceReaderConnection.State.ToString() == "Closed")
                {
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlPriceReaderRaccoonDisConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf + "is already in state: Closed. So disconnection has not been attempted.";
                    // The already-closed case is logged at priority 2 and does not return "0".
                    nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonValueToReturn, sMouthSqlWhatTypeOfLogging, 2, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                    return sMouthSqlRaccoonValueToReturn;
                }
            }
            catch
            {
                // Logged at priority 1, and the method carries on to Close.
                nsLog.cLogMessage.mLogMessage("mMouthSqlPriceReaderRaccoonDisConnect: !!!! Catch statement entered on checking SQL connection state", sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            }

            // Do disconnect if state not closed

            try
            {
                // Close on a connection that is not open does not throw.
                cvMouthSqlPriceReaderConnection.Close();


                // Any state other than Open after Close counts as success.
                if (cvMouthSqlPriceReaderConnection.State.ToString() == "Open")
                {
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlPriceReaderRaccoonDisConnect: DisConnection from SQL Server failed";
                }
                else
                {
                    // After this, mMouthSqlMainPriceArrivalsGet fails until the connection is
                    // reopened.
                    sMouthSqlRaccoonValueToReturn = "0";
                }
            }
            catch
            {
                // The caller receives the preset text, not this message.
                nsLog.cLogMessage.mLogMessage("mMouthSqlPriceReaderRaccoonDisConnect: !!!! Catch statement entered on disconnecting from SQL Server ", sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            }
            //	Return value

            return sMouthSqlRaccoonValueToReturn;

        }



        //*************************************************************************************

        public static string mMouthSqlTurnstileRaccoonConnect()

        {

            // The same connect pattern, applied to the turnstile connection. This preset remains
            // the result if Open throws.
            sMouthSqlRaccoonValueToReturn = "mMouthSqlTurnstileRaccoonConnectFailed";

            // Log starting point

            sMouthSqlRaccoonMessageString = "mMouthSqlTurnstileRaccoonConnect: Connecting MouthRaccoon to SQL Server..";
            // Logged at priority 3 before any check.
            nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 3, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");

            // Check not already connected

            try
            {
                // The enum name is compared as text. Any state other than Open continues to the
                // Open call.
                if (cvMouthSqlTurnstileConnection.State.ToString() == "Open")
                {
                    // The already-open case returns a message rather than "0".
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlTurnstileRaccoonConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf + "is already in state: Open. So Connection has not been attempted.";
                    return sMouthSqlRaccoonValueToReturn;
                }

            }
            catch
            {
                // A failed state check is logged and Open is still attempted.
                sMouthSqlRaccoonMessageString = "mMouthSqlTurnstileRaccoonConnect: !!!! Catch statement entered on checking SQL connection state";
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");


            }

            // Do connect if state not open

            try
            {
                // The turnstile procedure method depends on this connection being open.
                cvMouthSqlTurnstileConnection.Open();


                // The state after Open decides between "0" and the failure text.
                if (cvMouthSqlTurnstileConnection.State.ToString() == "Open")
                {
                    sMouthSqlRaccoonValueToReturn = "0";
                }
                else
                {
                    // This covers an Open that returned without an exception but did not reach
                    // Open.
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlTurnstileRaccoonConnect: Connection to SQL Server failed";
                }
            }
            catch
            {
                sMouthSqlRaccoonMessageString = "mMouthEpisode: !!!! Catch statement entered on connecting to SQL Server ";
                // Logged at priority 1. The caller receives the preset failure text.
                nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonMessageString, sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            }
            //	Return value

            return sMouthSqlRaccoonValueToReturn;
        }

        //*************************************************************************************

        public static string mMouthSqlTurnstileRaccoonDisConnect()

        {

            // Remains the result if Close throws.
            sMouthSqlRaccoonValueToReturn = "MouthRaccoonReportsmMouthSqlTurnstileRaccoonDisConnectFailed";

            // Check already disconnected

            try
            {
                // Only the exact Closed state returns early. Other states proceed to Close.
                if (cvMouthSqlTurnstileConnection.State.ToString() == "Closed")
                {
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlTurnstileRaccoonDisConnect: MouthRaccoon connection to SQL Server" + sMouthCrLf + "is already in state: Closed. So disconnection has not been attempted.";
                    // The already-closed case is logged at priority 2 and does not return "0".
                    nsLog.cLogMessage.mLogMessage(sMouthSqlRaccoonValueToReturn, sMouthSqlWhatTypeOfLogging, 2, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
                    return sMouthSqlRaccoonValueToReturn;
                }
            }
            catch
            {
                // Logged at priority 1, and Close is still attempted.
                nsLog.cLogMessage.mLogMessage("mMouthSqlTurnstileRaccoonDisConnect: !!!! Catch statement entered on checking SQL connection state", sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            }

            // Do disconnect if state not closed

            try
            {
                // Close on a connection that is not open does not throw.
                cvMouthSqlTurnstileConnection.Close();


                // Any state other than Open after Close counts as success.
                if (cvMouthSqlTurnstileConnection.State.ToString() == "Open")
                {
                    sMouthSqlRaccoonValueToReturn = "mMouthSqlTurnstileRaccoonDisConnect: DisConnection from SQL Server failed";
                }
                else
                {
                    // The turnstile procedure call fails from here on until the connect method
                    // opens the connection again.
                    sMouthSqlRaccoonValueToReturn = "0";
                }
            }
            catch
            {
                // The caller receives the preset text, not this message.
                nsLog.cLogMessage.mLogMessage("mMouthSqlTurnstileRaccoonDisConnect: !!!! Catch statement entered on disconnecting from SQL Server ", sMouthSqlWhatTypeOfLogging, 1, iMouthSqlMessagePriorityToAction, "mouth", sMouthSqlLogFile, "BA");
            }
            //	Return value

            return sMouthSqlRaccoonValueToReturn;

        }
	}
}
