using System;

namespace nsAlphaRaccoon
{
    /// <summary>
    /// The program's entry point: runs Raccoon, and runs it again each time the user answers the
    /// closing hint with r and Enter; any other answer ends the program.
    /// </summary>
    public class cRaccoonMain
    {
        public static void Main()
        {
            do
            {
                cAlphaRaccoon.mAlphaRaccoonMain();
            }
            while (Console.ReadLine() == "r");
        }
    }
}
