/*
 * Deletes two per-user list files and then their settings folder under the user's home directory,
 * printing one line per step. Each step first checks existence, so a missing file or folder only
 * changes the printed message. It waits for Enter unless run with the argument "silent".
 */
namespace ZEROCleanup {
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System;
    using System.IO;
    
    [StandardModule()]
    internal sealed class ZEROConsole {
        [System.STAThreadAttribute()]
        public static void Main() {
            string homeDrive = Environment.ExpandEnvironmentVariables("%HOMEDRIVE%");
            // The folder has no drive letter, so the drive is prepended wherever it is used; an
            // undefined variable is left as literal %NAME% text.
            string settingsFolder = Environment.ExpandEnvironmentVariables("%HOMEPATH%") + "\\AppData\\Local\\Lena_Varga\\";
            
            string username = Environment.ExpandEnvironmentVariables("%USERNAME%");
            string bannedList = homeDrive + settingsFolder + username + "_Banned_List_Monitor.zero";
            string ignoredList = homeDrive + settingsFolder + username + "_Ignored_List_Monitor.zero";
            Console.WriteLine("Z.E.R.O. System Cleanup v0.3 by Lena Varga");
            Console.WriteLine("===========================================");
            Console.WriteLine("");
            
            if (File.Exists(bannedList)) {
                File.Delete(bannedList);
                Console.WriteLine("\"" + bannedList + "\" has been deleted!");
            }
            else {
                // This message is printed when the file was already absent.
                Console.WriteLine("The banned settings have been cleared!");
            }
            
            if (File.Exists(ignoredList)) {
                File.Delete(ignoredList);
                Console.WriteLine("\"" + ignoredList + "\" has been deleted!");
            }
            else {
                Console.WriteLine("The ignored settings have been cleared!");
            }
            
            if (Directory.Exists(homeDrive + settingsFolder)) {
                // The recursive flag also removes any remaining contents of the folder.
                Directory.Delete(homeDrive + settingsFolder, true);
                Console.WriteLine("The directory \"" + (homeDrive + settingsFolder) + "\" has been deleted!");
            }
            else {
                Console.WriteLine("The zero system directory has been removed!");
            }
            
            Console.WriteLine("");
            Console.WriteLine("ZERO Cleanup has finished! Press the Enter/Return key to exit.");
            string[] commands = Environment.GetCommandLineArgs();
            // Index 0 is the program path, so "silent" must be the first real argument and match
            // exactly, including case.
            if (commands.Length < 2 || commands[1] != "silent") {
                Console.Read();
            }
        }
    }
}
