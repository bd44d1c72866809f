using System;
using System.IO;
using System.Configuration;
using nsAlphaRaccoon;

// Create a logging functionality for the Project (console and log files)

namespace nsLog
{

/// <summary>
/// Static logger shared by every part of the program; it holds no per-call state, so calls from
/// different threads only share the console colour and the files.
/// </summary>
public class cLogMessage
	{

	/// <summary>
	/// Every log file path below is built once from these settings when the class is first touched,
	/// so changing the config needs a restart to affect file names.
	/// </summary>
	public static string sLogLogFileDirectoryPrefix = ConfigurationManager.AppSettings["sLogFileDirectoryPrefix"];
	public static string sLogLogFileDirectorySuffix = ConfigurationManager.AppSettings["sLogFileDirectorySuffix"];
	public static string sLogEnvironmentProOrDev = ConfigurationManager.AppSettings["sEnvironmentProOrDev"];
	// I.E. Dev or Pro

        // now use the just set sEnvironmentProOrDev to set some parameters

        public static DateTime dtLogUtcNow = DateTime.UtcNow;
        // now use the just set variables to create a log file name

        public static string sAlphaLogFile = sLogLogFileDirectoryPrefix + sLogEnvironmentProOrDev + sLogLogFileDirectorySuffix + "\\" + "AlphaRaccoon" + "__" + dtLogUtcNow.ToLongDateString().Replace(" ", "_") + "__" + dtLogUtcNow.ToLongTimeString().Replace(":", "_") + ".log";
        /// <summary>
        /// All five file names share the one timestamp, e.g. "MouthRaccoon__" + long date with
        /// spaces as underscores + "__" + long time with colons as underscores + ".log", so one run
        /// writes one set of files.
        /// </summary>
        public static string sMouthLogFile = sLogLogFileDirectoryPrefix + sLogEnvironmentProOrDev + sLogLogFileDirectorySuffix + "\\" + "MouthRaccoon" + "__" + dtLogUtcNow.ToLongDateString().Replace(" ", "_") + "__" + dtLogUtcNow.ToLongTimeString().Replace(":", "_") + ".log";
        public static string sEyesLogFile = sLogLogFileDirectoryPrefix + sLogEnvironmentProOrDev + sLogLogFileDirectorySuffix + "\\" + "EyesRaccoon" + "__" + dtLogUtcNow.ToLongDateString().Replace(" ", "_") + "__" + dtLogUtcNow.ToLongTimeString().Replace(":", "_") + ".log";
        public static string sEarsLogFile = sLogLogFileDirectoryPrefix + sLogEnvironmentProOrDev + sLogLogFileDirectorySuffix + "\\" + "EarsRaccoon" + "__" + dtLogUtcNow.ToLongDateString().Replace(" ", "_") + "__" + dtLogUtcNow.ToLongTimeString().Replace(":", "_") + ".log";
        public static string sPeckLogFile = sLogLogFileDirectoryPrefix + sLogEnvironmentProOrDev + sLogLogFileDirectorySuffix + "\\" + "PeckWoodPecker" + "__" + dtLogUtcNow.ToLongDateString().Replace(" ", "_") + "__" + dtLogUtcNow.ToLongTimeString().Replace(":", "_") + ".log";
        // ------------------------------------------

        public static void mLogMessage (string sLogMessageBody, string sWhatTypeOfLogging, int iLogMessageMessagePriority, int iLogMessagePriorityToAction, string sLogMessagePrefixCode, string sLogFile, string sAnyBlankLines = "N")
		{
		
        

        // ------------------------------------------

	        DateTime dtLogUtcNow = DateTime.UtcNow;
     
        // prepare the variables to be handled from arguments
	        string sLogMessageMessagePriority = iLogMessageMessagePriority.ToString();

	        // The environment prefix comes from cAlphaRaccoon rather than this class's own
	        // setting; both read the same config key.
	        string sLogMessagePrefix = nsAlphaRaccoon.cAlphaRaccoon.sAlphaEnvironmentProOrDev + " ";
	        string sLogFileToAppendTo = "";
	        // Prefix codes are matched exactly and case-sensitively; an unknown code leaves only
	        // the environment prefix and no file to append to.
	        if (sLogMessagePrefixCode == "alpha") sLogMessagePrefix = sLogMessagePrefix + " AlphaRaccoon("     + sLogMessageMessagePriority + "):    ";
	        if (sLogMessagePrefixCode == "eyes") sLogMessagePrefix = sLogMessagePrefix + "  EyesRaccoon("     + sLogMessageMessagePriority + "): ";
	        if (sLogMessagePrefixCode == "mouth") sLogMessagePrefix = sLogMessagePrefix + " MouthRaccoon("    + sLogMessageMessagePriority + "):  ";
	        if (sLogMessagePrefixCode == "ears") sLogMessagePrefix = sLogMessagePrefix + "  EarsRaccoon("     + sLogMessageMessagePriority + "):   ";
	        if (sLogMessagePrefixCode == "peck") sLogMessagePrefix = sLogMessagePrefix + " PeckWoodPecker(" + sLogMessageMessagePriority + "):";
 
	        // sLogFileToAppendTo stays "" for any code other than these five, so blank-line writes
	        // for such codes go to an empty path and end in the catch in mAppendAllText.
	        if (sLogMessagePrefixCode == "alpha") sLogFileToAppendTo = nsLog.cLogMessage.sAlphaLogFile;
	        if (sLogMessagePrefixCode == "eyes") sLogFileToAppendTo = nsLog.cLogMessage.sEyesLogFile;
	        if (sLogMessagePrefixCode == "mouth") sLogFileToAppendTo = nsLog.cLogMessage.sMouthLogFile;
	        if (sLogMessagePrefixCode == "ears") sLogFileToAppendTo = nsLog.cLogMessage.sEarsLogFile;
	        if (sLogMessagePrefixCode == "peck") sLogFileToAppendTo = nsLog.cLogMessage.sPeckLogFile;
        // if "" has been passed for the sLogMessagePrefix (i.e. prefix), then adding a prefix is not required (e.g. for blank lines)

	        if (sLogMessageBody == "" && sLogMessagePrefixCode == "") sLogMessagePrefix = "";

	        // The full line is built before the priority test, so it costs the same even when the
	        // message is later dropped.
	        String sLogFinalString = "UTC " + dtLogUtcNow.ToLongDateString() + " " + dtLogUtcNow.ToLongTimeString() + "  " + sLogMessagePrefix  + " " + sLogMessageBody;

        // ------------------------------------------
        // test the message level, and see if any action needed at all..

        // message priority is in order of error level , with 0 being highest	
            if (iLogMessageMessagePriority > iLogMessagePriorityToAction) {

            // then dont need to do anything: return nothing..
                return;

                }
        // using 'oo', output nothing... (i.e. nulling all output)
	        if (sWhatTypeOfLogging == "oo") { }
	
        // using 'wl',  export to Console (i.e. Writeline needed)
	        if (sWhatTypeOfLogging == "wl") { // write line required


                // "B" adds a blank line before, "A" after, "BA" both; any other value, including
                // the default "N", adds none.
                if (sAnyBlankLines == "B"  || sAnyBlankLines == "BA") { 
                    Console.WriteLine();
                }           	
		
                    // write out the line with the specific colour if set
			    mLogMessageToConsoleWithColour ( sLogFinalString, iLogMessageMessagePriority, sLogMessagePrefixCode);

                // Same blank-line rule as above, applied after the message.
                if (sAnyBlankLines == "A" || sAnyBlankLines == "BA") { 
                        Console.WriteLine();
                }            
            }

        // using 'el', export to Event Log (not yet supported.)
	        if (sWhatTypeOfLogging == "el") { }
	
        // using lf ,export to log file (i.e. File.AppendAllText) needed
            if (sWhatTypeOfLogging == "lf") { // write to log file
	 	    
		        // Blank lines go to the file picked by prefix code, and so does the message unless
		        // the caller names another file in sLogFile; "-1" names the default.
		        if (sAnyBlankLines == "B"  || sAnyBlankLines == "BA") { 
                    mAppendAllText( sLogFileToAppendTo , "",             sLogMessagePrefixCode);
                }            
                
                // Uses the caller's sLogFile, or the file picked by prefix code for "-1".
                mAppendAllText( sLogFile == "-1" ? sLogFileToAppendTo : sLogFile, sLogFinalString , sLogMessagePrefixCode);
 
                if (sAnyBlankLines == "A" || sAnyBlankLines == "BA") { 
                    mAppendAllText( sLogFileToAppendTo , "",             sLogMessagePrefixCode);
                }            		

            }                    
        
        // using 'wllf', not only write to Console, but also export to log file
	        if (sWhatTypeOfLogging == "wllf") { // write to log file and to console
	 
		        // Console and file blank lines are written together so both outputs keep the same
		        // spacing.
		        if (sAnyBlankLines == "B"  || sAnyBlankLines == "BA") { 
                        Console.WriteLine("");
                        mAppendAllText( sLogFileToAppendTo , "",             sLogMessagePrefixCode);
                }           	
		
                    // write out the line with the specific colour if set
			        mLogMessageToConsoleWithColour ( sLogFinalString, iLogMessageMessagePriority, sLogMessagePrefixCode);
    
                // Unlike "lf", this mode ignores the sLogFile argument and writes only to the file
                // picked by prefix code.
                mAppendAllText( sLogFileToAppendTo, sLogFinalString ,    sLogMessagePrefixCode);
                
                if (sAnyBlankLines == "A" || sAnyBlankLines == "BA") { 
                        Console.WriteLine("");
                        mAppendAllText( sLogFileToAppendTo , "",             sLogMessagePrefixCode);
                }            			
            }                    
    

	} // end of log message
	


    // --------------------------------------------------------------------
    // mLogMessageToConsoleWithColour

    public static void mLogMessageToConsoleWithColour ( string sMessage, int iLogMessageMessagePriority, string sLogMessagePrefixCode)
	{

	    // "peck" has no colour here, so it prints in whatever colour is current.
	    if (sLogMessagePrefixCode == "alpha") Console.ForegroundColor = ConsoleColor.White;
	    if (sLogMessagePrefixCode == "eyes")  Console.ForegroundColor = ConsoleColor.Cyan;
	    if (sLogMessagePrefixCode == "mouth") Console.ForegroundColor = ConsoleColor.Yellow;
	    if (sLogMessagePrefixCode == "ears")  Console.ForegroundColor = ConsoleColor.Green;
	    if (sLogMessagePrefixCode == "miscerror")  Console.ForegroundColor = ConsoleColor.Red;

        // test for presence of an error message.. with priority = 1
        // Do this before printing out the normal message

	    if (iLogMessageMessagePriority == 1) {
	        // Priority 1 always prints in red and overrides the colour chosen by prefix code.
	        Console.ForegroundColor = ConsoleColor.Red;

           Console.WriteLine("");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR");
           Console.WriteLine("");

            }


        // variables set ( with prefix colour), now write the line out..

            Console.WriteLine(sMessage);

            // Resetting after every line keeps one message's colour from leaking into the next; it
            // also clears any background colour set elsewhere.
            Console.ResetColor();

	} // end of  mLogMessageToConsoleWithColour



    // --------------------------------------------------------------------
    // mAppendAllText


    public static void mAppendAllText (string sLogFileFullPath, string sLogMessage, string sLogMessagePrefixCode)
	{
		
    // Let us attempt a write to the log file, but if it is locked,
	// then write the message out to the console instead..

	    try
	    {
            // Each call opens, appends and closes the file, so the file is never held open between
            // messages.
            File.AppendAllText(sLogFileFullPath, sLogMessage + Environment.NewLine);


	    }

        catch(Exception ex)
        {
            // A failure here is never thrown to the caller; the message goes to the console
            // instead at priority 2.
            Console.WriteLine("msg is: " + ex.Message);
        // Write out to console and note that we could not write to the log file..

            mLogMessageToConsoleWithColour ("Unable to write to log file (possibly due to locking): " + sLogFileFullPath + " the following message: " + sLogMessage ,2, sLogMessagePrefixCode);

        	}

	} // end of mAppendAllText

	} // end of class declaration


} // end of namespace declaration
