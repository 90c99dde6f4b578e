/*
 * Appends lines stamped with local time to an optional log file.
 */
using System;
using System.IO;

namespace Paessler.Logging
{
    public class Logger
    {
        private readonly string _file;

        public Logger(string file)
        {
            _file = file;
        }

        public void Log(string message)
        {
            // A null path, as when no log option was given, makes logging a no-op.
            if (_file != null)
            {
                File.AppendAllText(_file, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
            }
        }
    }
}
