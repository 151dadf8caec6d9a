using System;
using System.Diagnostics;
using System.IO;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Sends debug text either to the console, only while a debugger is attached, or to a
    /// timestamped file in the temp folder.
    /// </summary>
    internal static class Debugging
    {
        private static bool _redirectToFile = false;
        private static TextWriter _fileRef = null;

        /// <summary>
        /// The previous run's log keeps the "_curr" name until Initialize renames it to this file,
        /// so the last two logs survive.
        /// </summary>
        private static readonly string _oldFile = string.Format("{0}\\VeriStand_Debug_{1}.txt", Path.GetTempPath(), VersionInformation.MajorString);        
        private static readonly string _newFile = string.Format("{0}\\VeriStand_Debug_{1}_curr.txt", Path.GetTempPath(), VersionInformation.MajorString);

        /// <summary>
        /// The boolean determines if the debug statements will write to a file instead of into the visual studio standard output.
        /// If it is true,then it will write to a file.
        /// By default our dll does not write to a debug file.
        /// </summary>
        public static bool RedirectToFile
        {
            get { return _redirectToFile; }
            set
            {
                // Any open writer is closed before a new one is opened, so toggling true twice
                // starts a fresh file each time. The flag is set only once the file is open, so a
                // log that cannot be opened leaves printing on the console.
                _redirectToFile = false;
                UnInitialize();                
                if (value)
                    Initialize();
                _redirectToFile = value;
            }
        }

        private static void Initialize()
        {
            // The deletion must run before the rename, because File.Move throws if the target
            // already exists.
            UnInitialize();
            if (File.Exists(_oldFile))
                File.Delete(_oldFile);
            if (File.Exists(_newFile))
                File.Move(_newFile, _oldFile);
            // StreamWriter creates or truncates the current file, and it stays open until
            // RedirectToFile is set again.
            _fileRef = new StreamWriter(_newFile);
        }

        private static void UnInitialize()
        {
            if (_fileRef != null)
                _fileRef.Close();
        }

        /// <summary>
        /// This method will print a message, unless the user sets RedirectoToFile to true.
        /// </summary>
        /// <param name="message">The Message to Print.</param>
        public static void Print2Screen(string message)
        {
            // If not redirecting to the file, only write to the output window if a debugger is actually 
            // attached.
            if (!_redirectToFile)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    Console.WriteLine(message);
                return;
            }

            if (_redirectToFile)
            {
                // Flushing after every line keeps the file complete even if the process ends
                // without closing the writer.
                _fileRef.WriteLine(string.Format("{0}\t{1}", DateTime.Now, message));
                _fileRef.Flush();
            }
        }
    }
}
