/*
 * Appends leveled, time-stamped lines to a single DeployLanguagePack.log in the temp folder and
 * echoes each line to Trace. A shared lock serializes writes with Clean, and a failure while
 * writing is silently dropped.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace DeployLanguagePack.Tool
{
	static class Logging
	{
        /// <summary>
        /// All writers share this one fixed path, so successive runs append to the same file until
        /// Clean deletes it.
        /// </summary>
        private static readonly string LogFileName = Path.Combine(Path.GetTempPath(), String.Format("{0}.log", "DeployLanguagePack"));
		private static readonly object _loglocker = new object();		

		private enum LOGLEVEL
		{
			INFO,
			WARNING,
			ERROR
		}

        private static string LogLevel(LOGLEVEL level)
		{
            if (level == LOGLEVEL.ERROR)
            {
                return "-E-";
            }
            if (level == LOGLEVEL.WARNING)
            {
                return "-W-";
            }
            return "-I-";
        }

		public static void WriteInfo(string format, params object[] args)
		{
            WriteLine(LOGLEVEL.INFO, String.Format(format, args));
		}

        public static void WriteError(Exception ex)
        {
            WriteError( "Exception source: '{0}'. Exception message: '{1}'. Inner Exception: '{2}'", ex.Source, ex.Message, ex.InnerException);
        }

        public static void WriteError(string format, params object[] args)
        {
            WriteLine(LOGLEVEL.ERROR, String.Format(format, args));
        }

        public static void WriteWarning(string format, params object[] args)
        {
            WriteLine(LOGLEVEL.WARNING, String.Format(format, args));
        }

		private static void WriteLine(LOGLEVEL level, string message)
		{
			lock (_loglocker)
			{
				try
				{
					int threadId = Thread.CurrentThread.ManagedThreadId;
					using (StreamWriter sw = File.AppendText(LogFileName))
					{
                        // Produces a line such as "7         > <short date> 14:02:07.123 -I-:
                        // message", with the thread id padded to ten characters.
                        string lines = string.Format("{0}> {1} {2}: {3} {4}", String.Format("{0}",threadId).PadRight(10), DateTime.Now.ToShortDateString(), DateTime.Now.ToString("HH:mm:ss.fff"), LogLevel(level), message);
						sw.WriteLine(lines);
						sw.Flush();
						Trace.WriteLine(lines);
					}
				}
				catch 
				{					
				}
			}
        }

		/// <summary>
		/// Clean takes the same lock, so it cannot delete the file in the middle of a write. Unlike
		/// WriteLine, it lets a delete failure propagate.
		/// </summary>
		public static void Clean()
		{
			lock (_loglocker)
			{
				if (File.Exists(LogFileName))
				{
					File.Delete(LogFileName);
				}
			}
		}		
	}
}
