/*
 * Exposes a WCF service whose episode call hands four strings to
 * nsMouthRaccoon.cMouthRaccoon.mMouthEpisode and whose exit call asks
 * nsAlphaRaccoon.cAlphaRaccoon.mAlphaShutDownApplication to stop the application. Both calls log a
 * start or outcome line through nsLog.cLogMessage.mLogMessage, using logging settings read once
 * from AppSettings. Each call returns a string code, which is preset to "-1" so that a swallowed
 * exception still yields a value.
 */
using System;
using System.Configuration;

using System.ServiceModel;
//  DataContractAttribute is a public System.Attribute derived class.
//  Allows a class to be serialized by the DataContractSerializer.
using System.Runtime.Serialization;

namespace nsEyesRaccoon
{
    /// <summary>
    /// Both members start with defaults of true and "Hello " when built in code.
    /// DataContractSerializer does not run field initializers during deserialization, so a member
    /// missing from incoming data stays false or null.
    /// </summary>
    [DataContract]
    public class CompositeType
    {
        bool boolValue = true;
        string stringValue = "Hello ";

        [DataMember]
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        [DataMember]
        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }
    }

    /// <summary>
    /// With InstanceContextMode.Single, one object serves every client, so the instance fields
    /// below are shared across all calls and callers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class cEyesRaccoon : intEyesRaccoon, IDisposable
    {
        //  Public members of the class
        public static string sEyesEnvironmentProOrDev = ConfigurationManager.AppSettings["sEnvironmentProOrDev"];
        /// <summary>
        /// These static settings are read once, when the type is first used, so changes to
        /// AppSettings after that do not take effect.
        /// </summary>
        public static string sEyesWhatTypeOfLogging = ConfigurationManager.AppSettings["sEyesWhatTypeOfLogging"];
        public static string sEyesLogFileDirectory = ConfigurationManager.AppSettings["sEyesLogFileDirectory"];
        public static string sEyesMessagePriorityToAction = ConfigurationManager.AppSettings["sEyesMessagePriorityToAction"];
        /// <summary>
        /// This time is captured once at type load and never refreshed.
        /// </summary>
        public static DateTime dtEyesUtcNow = DateTime.UtcNow;
        /// <summary>
        /// A missing setting converts to 0, but a non-numeric one throws, and that fails type
        /// initialization.
        /// </summary>
        public static int iEyesMessagePriorityToAction = Convert.ToInt32(sEyesMessagePriorityToAction);
        public static string sEyesLogFile = "-1";

        public string sEyesRaccoonValueToReturn;
        public string sEyesRaccoonMessageString;

        public string mEyesTest(string sEyesTestParameter1,
                                string sEyesTestParameter2,
                                string sEyesTestParameter3,
                                string sEyesTestParameter4)
        {
            sEyesRaccoonValueToReturn = "0";
            // Blocks the calling thread for 90000 ms, which is 90 seconds, before returning "0".
            System.Threading.Thread.Sleep(90000);
            return sEyesRaccoonValueToReturn;
        }

        public string mEyesEpisode(string sEyesEpisodeParameter1,
                                   string sEyesEpisodeParameter2,
                                   string sEyesEpisodeParameter3,
                                   string sEyesEpisodeParameter4)
        {
            // If mMouthEpisode throws, this assignment is never replaced, so the caller receives
            // "-1".
            sEyesRaccoonValueToReturn = "-1";
            sEyesRaccoonMessageString = "mEyesEpisode: Starting..";
            // The third argument is 4 on the start and success paths and 1 in the catch paths, and
            // the same iEyesMessagePriorityToAction is passed on every path.
            nsLog.cLogMessage.mLogMessage
               (sEyesRaccoonMessageString, sEyesWhatTypeOfLogging,
                4, iEyesMessagePriorityToAction, "eyes", sEyesLogFile, "BA");

            try
            {
                sEyesRaccoonValueToReturn = nsMouthRaccoon.cMouthRaccoon.mMouthEpisode
                   (sEyesEpisodeParameter1,
                    sEyesEpisodeParameter2,
                    sEyesEpisodeParameter3,
                    sEyesEpisodeParameter4);
                sEyesRaccoonMessageString = "mEyesEpisode: Completed Successfully..";
                nsLog.cLogMessage.mLogMessage
                   (sEyesRaccoonMessageString, sEyesWhatTypeOfLogging,
                    4, iEyesMessagePriorityToAction, "eyes", sEyesLogFile, "BA");
            }
            catch
            {
                // The catch records only that it was entered and does not rethrow, so callers see
                // just the preset return code.
                sEyesRaccoonMessageString = "mEyesEpisode: !!!! CATCH statement entered..";
                nsLog.cLogMessage.mLogMessage
                   (sEyesRaccoonMessageString, sEyesWhatTypeOfLogging,
                    1, iEyesMessagePriorityToAction, "eyes", sEyesLogFile, "BA");
            }

            return sEyesRaccoonValueToReturn;
        }


        public string mEyesRaccoonExit(string sBrokerIPAddress,
                                         string sBrokerIPPort)
        {
            // On exception, "-1" is returned; otherwise the method returns whatever the shutdown
            // call returned.
            sEyesRaccoonValueToReturn = "-1";

            try
            {
                // https://msdn.microsoft.com/en-us/library/ms345101(v=vs.110).aspx
                // https://msdn.microsoft.com/en-us/library/system.threading.thread.abort(v=vs.110).aspx
                // Based on above links, you cant abort calling thread from same thread..
                // and if you cant do that then you cant shut down an entire
                // raccoon application from its exit function..
                sEyesRaccoonValueToReturn = nsAlphaRaccoon.cAlphaRaccoon.mAlphaShutDownApplication();

                sEyesRaccoonMessageString = "mEyesExitApplication: RaccoonReportsEyesTestSuccessful..";
                nsLog.cLogMessage.mLogMessage
                   (sEyesRaccoonMessageString, sEyesWhatTypeOfLogging,
                    4, iEyesMessagePriorityToAction, "eyes", sEyesLogFile, "BA");
            }
            catch
            {
                sEyesRaccoonMessageString = "mEyesExitApplication: !!!! CATCH statement entered..";
                nsLog.cLogMessage.mLogMessage
                   (sEyesRaccoonMessageString, sEyesWhatTypeOfLogging,
                    1, iEyesMessagePriorityToAction, "eyes", sEyesLogFile, "BA");
            }

            return sEyesRaccoonValueToReturn;
        }

        /// <summary>
        /// Only writes a log entry, passing "N" where the other methods pass "BA", and releases
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            sEyesRaccoonMessageString = "mDispose: Raccoon method named: -Dispose- called";
            nsLog.cLogMessage.mLogMessage
               (sEyesRaccoonMessageString, sEyesWhatTypeOfLogging,
                1, iEyesMessagePriorityToAction, "eyes", sEyesLogFile, "N");
        }

    }
}
