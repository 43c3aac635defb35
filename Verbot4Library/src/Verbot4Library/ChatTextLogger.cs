/*
 * Appends timestamped lines to a log file named from the current date, creating the folder on
 * every write. A separate helper appends timestamped error text to a given file and ignores any
 * failure.
 */
using System;
using System.Collections;
using System.IO;

namespace Verbot4Library
{
	/// <summary>
	/// Appends the conversation to one log file a day in its folder.
	/// </summary>
	public class ChatTextLogger
	{
		private string folder;

		public ChatTextLogger(string folder)
		{
			this.folder = folder;
		}

		public void Log(string input, string reply)
		{
			write("User: " + input + Environment.NewLine + "Bot: " + reply);
		}

		public void SetKnowledgeBases(ArrayList knowledgeBases)
		{
			// Every element must be a string, or the array conversion throws.
			write("KnowledgeBases loaded: " + String.Join(", ", (string[])knowledgeBases.ToArray(typeof(string))));
		}

		private void write(string text)
		{
			Directory.CreateDirectory(folder);
			File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), "[" + DateTime.Now.ToString("HH:mm:ss") + "] " + text + Environment.NewLine);
		}
	}

	public class ErrorLogger
	{
		public static void SendToLogFile(string path, string text)
		{
			// Any failure is swallowed, so error logging never throws to its caller.
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.AppendAllText(path, DateTime.Now + Environment.NewLine + text + Environment.NewLine + Environment.NewLine);
			}
			catch
			{
			}
		}
	}
}
