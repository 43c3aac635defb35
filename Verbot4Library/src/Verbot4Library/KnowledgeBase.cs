using System;
using System.Collections;
using System.Xml.Serialization;

namespace Verbot4Library
{
	/// <summary>
	/// A knowledge base (.vkb): its rules, with their child rules, and the replacement profiles
	/// (.vrp) and code modules (.vcm) it uses, named relative to the .vkb.
	/// </summary>
	public class KnowledgeBase
	{
		[XmlArrayItem(typeof(Rule))]
		public ArrayList Rules = new ArrayList();
		[XmlArrayItem(typeof(string))]
		public ArrayList ResourceFiles = new ArrayList();
		public int Build;

		public Rule GetRule(string id)
		{
			return find(Rules, id, false);
		}

		public Rule GetRuleByNameOrId(string nameOrId)
		{
			return find(Rules, nameOrId, true);
		}

		public string GetNewRuleId()
		{
			return Guid.NewGuid().ToString();
		}

		public void DeleteRule(string id)
		{
			delete(Rules, id);
		}

		private static Rule find(ArrayList rules, string key, bool byName)
		{
			foreach (Rule rule in rules)
			{
				Rule found = (rule.Id == key || (byName && rule.Name == key)) ? rule : find(rule.Children, key, byName);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static bool delete(ArrayList rules, string id)
		{
			foreach (Rule rule in rules)
			{
				if (rule.Id == id)
				{
					rules.Remove(rule);
					return true;
				}
				if (delete(rule.Children, id))
				{
					return true;
				}
			}
			return false;
		}
	}

	public class Rule
	{
		public string Id = "";
		public string Name = "";
		[XmlArrayItem(typeof(Input))]
		public ArrayList Inputs = new ArrayList();
		[XmlArrayItem(typeof(Output))]
		public ArrayList Outputs = new ArrayList();
		[XmlArrayItem(typeof(Rule))]
		public ArrayList Children = new ArrayList();
		[XmlArrayItem(typeof(string))]
		public ArrayList VirtualParents = new ArrayList();

		public string GetNewInputId()
		{
			return Guid.NewGuid().ToString();
		}

		public string GetNewOutputId()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// An RTF fragment (no enclosing group) listing the name, inputs and outputs.
		/// </summary>
		public string ToRTF()
		{
			string rtf = "\\par\\b Name: \\b0 " + escape(Name) + "\\par\\b Inputs:\\b0\\par ";
			foreach (Input input in Inputs)
			{
				rtf += "  " + escape(input.Text) + (input.Condition != "" ? "  [if " + escape(input.Condition) + "]" : "") + "\\par ";
			}
			rtf += "\\b Outputs:\\b0\\par ";
			foreach (Output output in Outputs)
			{
				rtf += "  " + escape(output.Text) + (output.Cmd != "" ? "  [run " + escape(output.Cmd) + "]" : "") + "\\par ";
			}
			return rtf;
		}

		private static string escape(string text)
		{
			return (text ?? "").Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}").Replace("\r\n", "\\par ").Replace("\n", "\\par ");
		}
	}

	/// <summary>
	/// Inputs are equal when their texts are, ignoring case.
	/// </summary>
	public class Input
	{
		public string Id = "";
		public string Text = "";
		public string Condition = "";

		public override bool Equals(object obj)
		{
			Input other = obj as Input;
			return other != null && String.Compare(Text, other.Text, true) == 0;
		}

		public override int GetHashCode()
		{
			return (Text ?? "").ToLower().GetHashCode();
		}
	}

	/// <summary>
	/// Outputs are equal when their texts are, ignoring case.
	/// </summary>
	public class Output
	{
		public string Id = "";
		public string Text = "";
		public string Cmd = "";
		public string Condition = "";

		public override bool Equals(object obj)
		{
			Output other = obj as Output;
			return other != null && String.Compare(Text, other.Text, true) == 0;
		}

		public override int GetHashCode()
		{
			return (Text ?? "").ToLower().GetHashCode();
		}
	}

	/// <summary>
	/// A knowledge base as the Player's preferences list it. Fullpath is the folder, ending in a
	/// separator.
	/// </summary>
	public class KnowledgeBaseItem
	{
		public string Filename = "";
		public string Fullpath = "";
		public bool Used;
		public bool Trusted;
		public bool Untrusted;
		public int Build;
	}
}
