using System;
using System.Collections;
using System.IO;

namespace Verbot4Library
{
	/// <summary>
	/// What a conversation remembers: the variables (names in lower case), the knowledge bases
	/// to answer from (their full paths) and the id of the rule that fired last.
	/// </summary>
	public class State
	{
		public Hashtable Vars = new Hashtable();
		public ArrayList CurrentKBs = new ArrayList();
		public string Lastfired = "";

		/// <summary>
		/// Replaces the variables with those kept in the file; a missing file gives none.
		/// </summary>
		public void LoadVars(string path)
		{
			Vars = new Hashtable();
			if (!File.Exists(path))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(path))
			{
				int split = line.IndexOf('=');
				if (split > 0)
				{
					Vars[Uri.UnescapeDataString(line.Substring(0, split))] = Uri.UnescapeDataString(line.Substring(split + 1));
				}
			}
		}

		public void SaveVars(string path)
		{
			ArrayList lines = new ArrayList();
			foreach (DictionaryEntry entry in Vars)
			{
				lines.Add(Uri.EscapeDataString(entry.Key.ToString()) + "=" + Uri.EscapeDataString(entry.Value.ToString()));
			}
			File.WriteAllLines(path, (string[])lines.ToArray(typeof(string)));
		}
	}

	public class Reply
	{
		public string Text = "";
		public string AgentText = "";
		public string Cmd = "";
		public string RuleId = "";
		public KnowledgeBaseItem KBItem;
	}
}
