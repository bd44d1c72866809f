/*
 * Starts the application, hosts the in-process EyesRaccoon WCF service until Enter is pressed,
 * then shuts that service and the other sub-systems down in a fixed order. Settings are read from
 * AppSettings into static fields when the class is first used. mAlphaVariablesLoadAndSet turns the
 * priority threshold and the Dev/Pro port into integers and builds the listening URI, and
 * mAlphaRaccoonMain needs that URI before it can create the ServiceHost. mAlphaShutDownApplication
 * calls the turnstile-disable routine, the broker disconnect and three SQL disconnect calls, then
 * closes the host. Each step and each failure is logged through nsLog.cLogMessage. All state lives
 * in public static fields, including the host, which shutdown closes at once or, when running
 * inside a WCF call, a second later.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using nsEyesRaccoon;

namespace nsAlphaRaccoon {

    /// <summary>
    /// Static-only class: every field and method is static, so one set of settings and one service
    /// host is shared by the whole process.
    /// </summary>
    public class cAlphaRaccoon
    {
        // Alpha level global variables
        public static string sAlphaEnvironmentProOrDev = ConfigurationManager.AppSettings["sEnvironmentProOrDev"];
        /// <summary>
        /// AppSettings returns null for a missing key, and string concatenation treats null as
        /// empty, so a missing setting shows as a bare label in the configuration dump below. The
        /// same value also becomes the host part of the service URI.
        /// </summary>
        public static string sAlphaSqlServerIpAddress = ConfigurationManager.AppSettings["sAlphaSqlServerIpAddress"];
        public static string sAlphaSqlServerInstanceName = ConfigurationManager.AppSettings["sAlphaSqlServerInstanceName"];
        public static string sAlphaSqlServerDatabaseNamePrefix = ConfigurationManager.AppSettings["sAlphaSqlServerDatabaseNamePrefix"];
        public static string sAlphaSqlServerLoginPrefix = ConfigurationManager.AppSettings["sAlphaSqlServerLoginPrefix"];
        public static string sAlphaSqlServerWidget = ConfigurationManager.AppSettings["sAlphaSqlServerWidget"];

        /// <summary>
        /// Only one of these two ports is used, copied into sEyesRaccoonCommandPort by the "Dev" or
        /// "Pro" branch of mAlphaVariablesLoadAndSet.
        /// </summary>
        public static string sEyesRaccoonCommandPortDev = ConfigurationManager.AppSettings["sEyesRaccoonCommandPortDev"];
        public static string sEyesRaccoonCommandPortPro = ConfigurationManager.AppSettings["sEyesRaccoonCommandPortPro"];
        /// <summary>
        /// Passed as the output mode to every log call in this class. cLogMessage acts on "wl"
        /// (console), "lf" (file), "wllf" (both), and outputs nothing for "oo" and "el".
        /// </summary>
        public static string sAlphaWhatTypeOfLogging = ConfigurationManager.AppSettings["sAlphaWhatTypeOfLogging"];
        /// <summary>
        /// Parsed into iAlphaMessagePriorityToAction at load time. A message is dropped when its
        /// priority number is greater than this value, so "3" passes priorities 1 to 3 and drops 4.
        /// </summary>
        public static string sAlphaMessagePriorityToAction = ConfigurationManager.AppSettings["sAlphaMessagePriorityToAction"];
        /// <summary>
        /// In this class the Eyes, Mouth and Ears thresholds are only written out in the load-time
        /// configuration dump.
        /// </summary>
        public static string sEyesMessagePriorityToAction = ConfigurationManager.AppSettings["sEyesMessagePriorityToAction"];
        public static string sMouthMessagePriorityToAction = ConfigurationManager.AppSettings["sMouthMessagePriorityToAction"];
        public static string sEarsMessagePriorityToAction = ConfigurationManager.AppSettings["sEarsMessagePriorityToAction"];
        /// <summary>
        /// sAlphaLogFile stays "-1" in all the code here, so "lf" logging from this class appends
        /// to the default file for its prefix code.
        /// </summary>
        public static string sAlphaLogFile = "-1";
        /// <summary>
        /// Shared result slot: both methods below set it to "0" on completion, and
        /// mAlphaRaccoonMain stores their return value back into it.
        /// </summary>
        public static string sAlphaRaccoonValueToReturn = "-1";

        /// <summary>
        /// Stays "-1" unless the environment setting is exactly "Dev" or "Pro".
        /// </summary>
        public static string sEyesRaccoonCommandPort = "-1"; 
        public static int iEyesRaccoonCommandPort = -1;

        /// <summary>
        /// Until mAlphaVariablesLoadAndSet runs, this -1 drops every message: for example, priority
        /// 2 &gt; -1, so the message is discarded.
        /// </summary>
        public static int iAlphaMessagePriorityToAction = -1; 
        /// <summary>
        /// Newline followed by padding, inserted into multi-line messages so the continuation text
        /// appears indented on the console and in the log.
        /// </summary>
        public static string sAlphaCrLf = "\n" +
            "                                                 "; 

        /// <summary>
        /// One shared buffer, overwritten just before each log call in this class.
        /// </summary>
        public static string sAlphaRaccoonMessageString;
        public static DateTime dtAlphaUtcNow;


        // other global variables
        public static string sEyesRaccoonIPAddress;
        /// <summary>
        /// Built by mAlphaVariablesLoadAndSet; mAlphaRaccoonMain passes it to new Uri, so it must
        /// be set first.
        /// </summary>
        public static string sEyesRaccoonUri;
        /// <summary>
        /// Kept static so mAlphaShutDownApplication can close the same host that mAlphaRaccoonMain
        /// opened.
        /// </summary>
        public static ServiceHost cvEyesServiceHost;


        // ------------------------------------------------------------
        // Main Raccoon Method
        // ------------------------------------------------------------
        public static void mAlphaRaccoonMain()
        {
 
            // -------------------------------------------------------------
            // initialise the system into a synchronised known stable state
            // -------------------------------------------------------------
            sAlphaRaccoonValueToReturn = mAlphaVariablesLoadAndSet();

            // -------------------------------------------------------------
            // Set up the EyesRaccoon in-process service from the in-code address string
            // -------------------------------------------------------------
            // instantiate the Service class with the URI specified above
            Uri cvEyesBaseAddress = new Uri(sEyesRaccoonUri);
            // The host gets a type, not an object, so WCF creates the cEyesRaccoon instances
            // itself when calls arrive.
            Type cvClassEyesRaccoonType = typeof(cEyesRaccoon);

            // The constructor only builds the host; nothing listens until Open below.
            cvEyesServiceHost = new ServiceHost(cvClassEyesRaccoonType, cvEyesBaseAddress);

            // now start the in-process service...

            try
            {
                // Introduce the service endpoint... (piping)
                cvEyesServiceHost.AddServiceEndpoint(typeof(intEyesRaccoon), // Add the service interface type
                    new WSHttpBinding(SecurityMode.None), "cvServiceEndPoint"); // with a WSHttpBinding

                // Provide the WSDL
                ServiceMetadataBehavior cvServiceBehavior = new ServiceMetadataBehavior();
                cvServiceBehavior.HttpGetEnabled = true; // ensure it is available via http

                // now add the Service Behaviour to the Service Host
                cvEyesServiceHost.Description.Behaviors.Add(cvServiceBehavior);

                // Start listening: non-blocking - see further below for the blocking wait on the console..
                cvEyesServiceHost.Open();
            }


            catch
            {
                // After a failed start the host is aborted, and start-up stops here: with no
                // listening service there is nothing to wait for, so only the closing hint follows.
                sAlphaRaccoonMessageString = "!!!! connectionClosed() !!!!: Gone into Catch statement while starting ServiceHost (WCF)";
                // Priority 1 passes any threshold of 1 or more, and on the console it draws the
                // red ERROR banner before the line. "BA" adds blank lines before and after.
                nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 1, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
                cvEyesServiceHost.Abort();
                sAlphaRaccoonMessageString = "Press the r key, and press enter to run Raccoon again from the command line.";
                nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");
                return;
            }

            // to tell the user that the EyesRaccoon WCF service is now running..
            sAlphaRaccoonMessageString = "The EyesRaccoon WCF in-application service has been started";
            // Logged only once Open has succeeded.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "B");

            // -------------------------------
            sAlphaRaccoonMessageString = "Press <ENTER> to exit from Raccoon";
            // This prompt comes just before the blocking read. Console.ReadLine returns on the
            // first Enter, with or without typed text. If standard input is at end of stream, it
            // returns null at once and shutdown begins immediately.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");
            // stop the EyesService if return key is pressed
            Console.ReadLine();
            // Reached only after input arrives. Until then the service has been answering calls on
            // WCF's own threads while this thread waited.
            sAlphaRaccoonMessageString = "Return key pressed - Exiting Raccoon...";
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "B");


            // -------------------------------------------------------------
            // Shut down the entire sub-system
            // -------------------------------------------------------------
            sAlphaRaccoonValueToReturn = mAlphaShutDownApplication();

            // let the console see that the Service has stopped

            sAlphaRaccoonMessageString = "EyesRaccoon WCF service stopped. Continuing exit of Raccoon..";
            // On this path the host has already closed synchronously: the console thread is
            // outside any WCF call, so OperationContext.Current is null in the shutdown step.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");



            // -------------------------------------------------------------
            // final message to the console and exit
            // -------------------------------------------------------------

            sAlphaRaccoonMessageString = "Press the r key, and press enter to run Raccoon again from the command line.";
            // The same closing hint the start-up failure path logs before it returns.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");

                // ------------------------------

        } // end of Raccoon Main


        // -------------------------------------------------------------------- 
        // Method to load and set the Raccoon variables for the environment..
        // -------------------------------------------------------------------- 
        // mAlphaVariablesLoadAndSet
        //
        public static string mAlphaVariablesLoadAndSet()
        {

            // ------------------------------------------
            
            iAlphaMessagePriorityToAction = Convert.ToInt32(sAlphaMessagePriorityToAction);

            // environment set, output the banner messages for pro or dev
            if (sAlphaEnvironmentProOrDev == "Dev")
            {
                // Comparisons are exact and case-sensitive, so "dev", "prod" or a missing setting
                // matches neither branch, and the port stays "-1".
                sEyesRaccoonCommandPort = sEyesRaccoonCommandPortDev;
                // The logger's colour writer calls Console.ResetColor, which also resets the
                // background, so this blue lasts only through the banner that follows when logging
                // goes to the console.
                Console.BackgroundColor = ConsoleColor.Blue;
                // The threshold was parsed just before this branch; with the initial -1 this
                // priority-2 banner would be dropped.
                nsLog.cLogMessage.mLogMessage("!!!! DEV DEV DEV DEV !!!! DEV DEV DEV DEV !!!!", sAlphaWhatTypeOfLogging, 2, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
            }

            // ------------------------------------------

            if (sAlphaEnvironmentProOrDev == "Pro")
            {
                // Same as the Dev branch, with the Pro port and a red background.
                sEyesRaccoonCommandPort = sEyesRaccoonCommandPortPro;
                Console.BackgroundColor = ConsoleColor.Red;
                // If both settings were "Pro" and "Dev" at once this could not run twice: the
                // value can equal only one of them.
                nsLog.cLogMessage.mLogMessage("!!!! PROD PROD PROD PROD !!!! PROD PROD PROD PROD !!!!", sAlphaWhatTypeOfLogging, 2, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
            }


            // ------------------------------------------
            // ------------------------------------------

            // Convert just set variables to be usable by other WCF instances
            iEyesRaccoonCommandPort = Convert.ToInt32(sEyesRaccoonCommandPort);
            // UTC start time, taken after the port conversion. A non-numeric port or priority
            // setting would already have thrown out of Convert.ToInt32, since nothing here catches
            // it.
            dtAlphaUtcNow = DateTime.UtcNow;


            // ------------------------------------------
            // Set up bits for EyesRaccoon WCF in-process service
            // ------------------------------------------
            // Determine the right IP Address and Port for EyesRaccoon to listen on
            sEyesRaccoonIPAddress = sAlphaSqlServerIpAddress;
            sEyesRaccoonUri = "http://" + sEyesRaccoonIPAddress + ":" + sEyesRaccoonCommandPort + "/R";

            // ------------------------------------------

            nsLog.cLogMessage.mLogMessage("Starting Application Raccoon in the: " + sAlphaEnvironmentProOrDev + " Environment", sAlphaWhatTypeOfLogging, 2, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
            // The configuration dump is logged at priority 3 with "N" (no blank lines), so it is
            // hidden when the threshold is 2 or lower.
            nsLog.cLogMessage.mLogMessage("Starting Application Raccoon, with the following parameters from config file: Raccoon.exe.config",
                sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");
            nsLog.cLogMessage.mLogMessage("Note not all of these parameters are used, and values might now be over-ridden with hard-coded values",
                sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");

            // Raccoon infrastructure variables

            nsLog.cLogMessage.mLogMessage("sAlphaSqlServerIpAddress: " + sAlphaSqlServerIpAddress, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");
            nsLog.cLogMessage.mLogMessage("sAlphaSqlServerInstanceName: " + sAlphaSqlServerInstanceName, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");
            nsLog.cLogMessage.mLogMessage("sAlphaSqlServerDatabaseNamePrefix: " + sAlphaSqlServerDatabaseNamePrefix, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");
            nsLog.cLogMessage.mLogMessage("sAlphaSqlServerLoginPrefix: " + sAlphaSqlServerLoginPrefix, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");

            nsLog.cLogMessage.mLogMessage("sAlphaSqlServerWidget: ", sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");

            // This is the chosen port string, not the Dev/Pro settings themselves, so it shows
            // "-1" when no environment matched.
            nsLog.cLogMessage.mLogMessage("sEyesRaccoonCommandPort: "  + sEyesRaccoonCommandPort, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");

            nsLog.cLogMessage.mLogMessage("sAlphaWhatTypeOfLogging: "  + sAlphaWhatTypeOfLogging, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");
            nsLog.cLogMessage.mLogMessage("sAlphaMessagePriorityToAction: "  + sAlphaMessagePriorityToAction, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");
            nsLog.cLogMessage.mLogMessage("sEyesMessagePriorityToAction: "  + sEyesMessagePriorityToAction, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");
            nsLog.cLogMessage.mLogMessage("sMouthMessagePriorityToAction: "  + sMouthMessagePriorityToAction, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");
            nsLog.cLogMessage.mLogMessage("sEarsMessagePriorityToAction: " + sEarsMessagePriorityToAction, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "N");

            // ------------------------------------------

            sAlphaRaccoonValueToReturn = "0";
            // The only return path; failures surface as exceptions, not as a different code.
            return sAlphaRaccoonValueToReturn;

        } // ---------  end of mAlphaVariablesLoadAndSet -------------





        // -------------------------------------------------------------------- 
        // Newly extracted method to close down the Raccoon system in a defined way..
        // -------------------------------------------------------------------- 
        // mAlphaShutDownApplication
        //
        public static string mAlphaShutDownApplication()
        {

            // -------------------------------------------------------------
            // Disable turnstile
            // -------------------------------------------------------------
            sAlphaRaccoonMessageString = "mAlphaShutDownApplication: Calling mMouthSqlTurnstilePriceArrivalsTurnstile() to Disable..";
            // Logged at priority 4 under the "mouth" prefix, so it goes to the Mouth log file and
            // yellow console text, and is shown only when the threshold is 4 or more.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 4, iAlphaMessagePriorityToAction, "mouth", sAlphaLogFile, "BA");


            // The call writes its out argument first, and then the assignment stores its return
            // value in the same variable, so the text logged below is the returned string.
            string sOutputFromMouthSqlTurnstileStatus = "";
            sOutputFromMouthSqlTurnstileStatus = nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlTurnstilePriceArrivalsTurnstile(out sOutputFromMouthSqlTurnstileStatus, "TurnstileDisable");

            // sAlphaCrLf puts the returned status on its own indented line.
            sAlphaRaccoonMessageString = "mAlphaShutDownApplication: mMouthSqlTurnstilePriceArrivalsTurnstile() output is:" + sAlphaCrLf + sOutputFromMouthSqlTurnstileStatus;
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 4, iAlphaMessagePriorityToAction, "mouth", sAlphaLogFile, "BA");


            // -------------------------------------------------------------
            // MouthRaccoon - disconnect from the AMS(mqtt) broker, and therefore.. shutdown EarsRaccoon reading thread
            // -------------------------------------------------------------
            sAlphaRaccoonMessageString = "mAlphaShutDownApplication: Disconnecting RaccoonMouth from broker" + sAlphaCrLf + ", and exiting EarsRaccoon listening thread..";
            // The broker is disconnected before the SQL connections are closed.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");

            // Each shutdown step has its own try, so one failing step is logged and the later
            // steps still run.
            try
            {
                nsMouthRaccoon.cMouthRaccoon.mMouthBrokerRaccoonDisConnect();
            }

            catch
            {
                sAlphaRaccoonMessageString = "!!!! mAlphaShutDownApplication() !!!!. Gone into Catch statement on Broker disconnect:";
                // Priority 1, so the failure is logged under any threshold of 1 or more.
                nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 1, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
            }

            // -------------------------------------------------------------
            // MouthSqlRaccoon -- close the connection to the sql database 
            // -------------------------------------------------------------

            sAlphaRaccoonMessageString = "mAlphaShutDownApplication: Calling mMouthSqlMainRaccoonDisConnect..";
            // The three SQL disconnect calls that follow run in this fixed order, each guarded
            // separately.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");


            try  {
                // An exception here is caught below, and the next disconnect still runs.
                nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlMainRaccoonDisConnect();
            }


                catch
                {
                    sAlphaRaccoonMessageString = "mAlphaShutDownApplication: !!!!: " + sAlphaCrLf +
                          "Gone into Catch statement on: " +
                          "mMouthSqlMainRaccoonDisConnect";
                    nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 1, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
                }

            // -------------------------------------------------------------

            sAlphaRaccoonMessageString = "mAlphaShutDownApplication: Calling mMouthSqlPriceReaderRaccoonDisConnect..";
            // Second of the three SQL disconnect calls.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");


            try
            {
                // Failure is logged below, and shutdown continues with the turnstile connection.
                nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlPriceReaderRaccoonDisConnect();
            }


            catch
            {
                sAlphaRaccoonMessageString = "mAlphaShutDownApplication: !!!!: " + sAlphaCrLf + 
                      "Gone into Catch statement on: " +
                      "mMouthSqlPriceReaderRaccoonDisConnect";
                nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 1, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
            }

                // -------------------------------------------------------------

            sAlphaRaccoonMessageString = "mAlphaShutDownApplication: Calling mMouthSqlTurnstileRaccoonDisConnect..";
            // Last of the three SQL disconnect calls.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");

            try
            {
                // Any exception is caught and logged below; stopping the host still follows.
                nsMouthSqlRaccoon.cMouthSqlRaccoon.mMouthSqlTurnstileRaccoonDisConnect();
            }

            catch
            {
                sAlphaRaccoonMessageString = "!!!! mAlphaShutDownApplication !!!!: Gone into Catch statement" +                               sAlphaCrLf + 
                              "on mMouthSqlTurnstileRaccoonDisConnect().";
                nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 1, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
            }




            // -------------------------------------------------------------
            // Shutdown the EyesRaccoon WCF in-application process
            // -------------------------------------------------------------
            sAlphaRaccoonMessageString = "mAlphaShutDownApplication: Stopping the EyesRaccoon WCF service..";
            // Stopping the host comes after all other disconnects. On the delayed branch below,
            // this method returns before the host has actually closed.
            nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 3, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "A");

            try
            {
                // This is the last shut-down step. Close drops the answer of a call still in
                // progress, so from inside a remote call (mEyesRaccoonExit) it runs a second later.
                if (OperationContext.Current == null) cvEyesServiceHost.Close();
                else System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => cvEyesServiceHost.Close());
            }

            catch
            {
                sAlphaRaccoonMessageString = "!!!! cvEyesServiceHost.Close() !!!!: Gone into Catch statement.";
                nsLog.cLogMessage.mLogMessage(sAlphaRaccoonMessageString, sAlphaWhatTypeOfLogging, 1, iAlphaMessagePriorityToAction, "alpha", sAlphaLogFile, "BA");
            }





            // -------------------------------------------------------------
            sAlphaRaccoonValueToReturn = "0";
            // "0" is returned whether or not any step above failed; failures show only in the log.
            return sAlphaRaccoonValueToReturn;

        } // ---------  end of mAlphaShutDownApplication -------------




    // -------------------------------------------------------------------- 

        } // end of class declaration

    } // end of namespace declaration
