/*
 * Sends level-prefixed log lines over a named pipe to a ConsoleDebugger process, and does nothing
 * unless DEBUG_MODE is set. The single logger is created on first use, and each later use restarts
 * the process if it has exited.
 */
using System;
using System.Reflection;

namespace PluginRevit
{
    internal class Logger
    {
		public static bool DEBUG_MODE = false;
		private static volatile Logger instance = null;
		private static object syncThread = new object();
		private ProcessHost process;

		private Logger()
		{
			start();
		}

		private void start()
		{
			if(process == null || process.childProcess.HasExited)
			{
				if (process != null)
				{
					process.DestroyPipe();
				}

				string dll_dirPath = Assembly.GetExecutingAssembly().Location;
				// Cuts off the file name, leaving the assembly's folder, where ConsoleDebugger is
				// expected to be.
				dll_dirPath = dll_dirPath.Substring(0, dll_dirPath.LastIndexOf('\\'));
				process = new ProcessHost();
				process.Start("DebugLogger.pipe", dll_dirPath + "\\ConsoleDebugger", "");
			}
		}

		public static void Info(string message)
		{
			if(!DEBUG_MODE)
			{
				return;
			}
			// The one-letter prefix (I, E or W) marks the level for the receiving process.
			var dataSend = "I " + message;
			Instance.process.SendMessageToPipe(dataSend);
		}

		public static void Error(string message)
		{
			if (!DEBUG_MODE)
			{
				return;
			}
			var dataSend = "E " + message;
			Instance.process.SendMessageToPipe(dataSend);
		}

		public static void Warning(string message)
		{
			if (!DEBUG_MODE)
			{
				return;
			}
			var dataSend = "W " + message;
			Instance.process.SendMessageToPipe(dataSend);
		}

		private static Logger Instance
		{
			get
			{
				if (instance == null && DEBUG_MODE)
				{
					lock (syncThread)
					{
						// Checked again inside the lock so that two threads cannot both create a
						// logger.
						if (instance == null)
						{
							instance = new Logger();
						}
					}
				}
				else if (DEBUG_MODE)
				{
					instance.start();
				}

				return instance;
			}
		}
	}
}
