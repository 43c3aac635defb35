/*
 * Parses a learn argument into the parts of a rule to add. Each value runs from the end of its
 * "#key:" marker to the next marker, or to the end, and is trimmed. Keys it doesn't know are
 * skipped.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace Verbot4Library
{
	/// <summary>
	/// The argument of a &lt;learn ...&gt; command, in the "#key: value" form of &lt;unlearn ...&gt;:
	/// #file, #name, #childof, #input, #output, #virtualparent and #virtualchild, the last four
	/// as often as wanted.
	/// </summary>
	public class LearnCommand
	{
		public string FileName = "";
		public string RuleName = "";
		public bool RuleNameEntered;
		public string ChildOf = "";
		public ArrayList InputsToAdd = new ArrayList();
		public ArrayList OutputsToAdd = new ArrayList();
		public ArrayList VirtualParentsToAdd = new ArrayList();
		public ArrayList VirtualChildrenToAdd = new ArrayList();

		public LearnCommand(string args)
		{
			MatchCollection keys = Regex.Matches(args, @"#(\w+):");
			for (int i = 0; i < keys.Count; i++)
			{
				// For "#name: hi #input: hello", the first value spans " hi " and trims to "hi".
				// Any text before the first marker belongs to no key.
				int start = keys[i].Index + keys[i].Length;
				int end = (i + 1 < keys.Count) ? keys[i + 1].Index : args.Length;
				string value = args.Substring(start, end - start).Trim();
				// Keys match whatever their case. A repeated file, name or childof key keeps only
				// its last value.
				switch (keys[i].Groups[1].Value.ToLower())
				{
					case "file":
						FileName = value;
						break;
					case "name":
						RuleName = value;
						// An empty "#name:" leaves this false.
						RuleNameEntered = value != "";
						break;
					case "childof":
						ChildOf = value;
						break;
					case "input":
						Input input = new Input();
						// Each learned input and output gets its own new GUID id.
						input.Id = Guid.NewGuid().ToString();
						input.Text = value;
						InputsToAdd.Add(input);
						break;
					case "output":
						Output output = new Output();
						output.Id = Guid.NewGuid().ToString();
						output.Text = value;
						OutputsToAdd.Add(output);
						break;
					case "virtualparent":
						VirtualParentsToAdd.Add(value);
						break;
					case "virtualchild":
						VirtualChildrenToAdd.Add(value);
						break;
				}
			}
		}
	}
}
