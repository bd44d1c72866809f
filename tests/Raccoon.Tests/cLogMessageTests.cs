/*
 * Checks the "lf" mode of cLogMessage.mLogMessage: a message at level 3 with cut-off 3 is written,
 * a message at level 4 is dropped, and the output goes to sPeckLogFile.
 */
using System.IO;
using nsLog;
using Xunit;

namespace nsRaccoonTests
{
    [Collection("Raccoon")]
    public class cLogMessageTests
    {
        [Fact]
        public void LfWritesTheMessageToTheComponentFileAndDropsOneAboveTheCutOff()
        {
            // The file named "-1" is deleted first, so the last assert proves that passing "-1"
            // created no file of that name.
            File.Delete("-1");
            cLogMessage.mLogMessage("kept by the cut-off", "lf", 3, 3, "peck", "-1", "BA");
            cLogMessage.mLogMessage("dropped by the cut-off", "lf", 4, 3, "peck", "-1", "BA");

            string[] sarLines = File.ReadAllLines(cLogMessage.sPeckLogFile);
            Assert.Equal(3, sarLines.Length);
            // The kept message is written as three lines, with blank lines before and after it.
            Assert.Equal("", sarLines[0] + sarLines[2]);
            Assert.EndsWith("PeckWoodPecker(3): kept by the cut-off", sarLines[1]);
            Assert.False(File.Exists("-1"));
        }
    }
}
