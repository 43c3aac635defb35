/*
 * Turns knowledge bases into compiled form and answers user input from them. AddKnowledgeBase
 * gathers replacements and code modules from the files a knowledge base names, then writes every
 * distinct condition as a generated static method and compiles them. AddCompiledKnowledgeBase
 * recompiles stored code instead. GetReply normalizes the input for each knowledge base and tries
 * rules in order through tryRule. tryRule matches patterns with the recursive match, checks
 * conditions by calling the generated methods through reflection, and fills variables into the
 * chosen output. The State passed in carries variables and the last fired rule between calls.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Ixlerex.Verbot4;

namespace Verbot4Library
{
	/// <summary>
	/// Compiles knowledge bases and answers inputs from them.
	/// </summary>
	public class Verbot4Engine
	{
		/// <summary>
		/// Raised once per rule, nested rules included, with the count done so far and the total.
		/// </summary>
		public delegate void RuleCompiled(int completed, int total);
		public event RuleCompiled OnRuleCompiled;

		private ArrayList compiledKnowledgeBases = new ArrayList();
		private Random random = new Random();
		/// <summary>
		/// A token is a bracketed variable name, an asterisk, or a run of word characters and
		/// apostrophes; everything else separates tokens.
		/// </summary>
		private static readonly Regex wordPattern = new Regex(@"\[\w+\]|\*|[\w']+");
		private static readonly Regex variablePattern = new Regex(@"\[(\w+)\]");

		/// <summary>
		/// Compiles the knowledge base, with the replacement profiles and code modules it names,
		/// and answers from it from now on.
		/// </summary>
		public CompiledKnowledgeBase AddKnowledgeBase(KnowledgeBase kb, KnowledgeBaseItem knowledgeBaseItem)
		{
			CompiledKnowledgeBase ckb = new CompiledKnowledgeBase();
			ckb.KnowledgeBaseItem = knowledgeBaseItem;
			ckb.Build = kb.Build;
			ckb.Rules = kb.Rules;

			CSharpToolbox csToolbox = new CSharpToolbox();
			foreach (string resourceFile in kb.ResourceFiles)
			{
				// Resource files are named relative to the knowledge base's folder; files with
				// other extensions are skipped.
				string path = knowledgeBaseItem.Fullpath + resourceFile;
				if (TextToolbox.GetFileExtension(path) == ".vrp")
				{
					ReplacementProfile profile = (ReplacementProfile)new XMLToolbox(typeof(ReplacementProfile)).LoadXML(path);
					if (profile != null)
					{
						ckb.Replacements.AddRange(profile.Replacements);
						ckb.InputReplacements.AddRange(profile.InputReplacements);
					}
				}
				else if (TextToolbox.GetFileExtension(path) == ".vcm")
				{
					CodeModule codeModule = (CodeModule)new XMLToolbox(typeof(CodeModule)).LoadXML(path);
					if (codeModule != null)
					{
						csToolbox.CodeModules.Add(codeModule);
						// A code module counts as code only when it has functions.
						ckb.ContainsCode |= codeModule.Functions.Count > 0;
					}
				}
			}

			ArrayList rules = new ArrayList();
			// Flattens the tree depth first, so each rule's children are compiled right after it.
			collectRules(kb.Rules, rules);
			ArrayList variableNames = new ArrayList();
			for (int i = 0; i < rules.Count; i++)
			{
				Rule rule = (Rule)rules[i];
				foreach (Input input in rule.Inputs)
				{
					addCondition(ckb, input.Condition);
					foreach (Match match in variablePattern.Matches(input.Text))
					{
						if (!variableNames.Contains(match.Groups[1].Value.ToLower()))
						{
							// Variable names are stored lowercased and once each; they become
							// string locals in every condition method.
							variableNames.Add(match.Groups[1].Value.ToLower());
						}
					}
				}
				foreach (Output output in rule.Outputs)
				{
					addCondition(ckb, output.Condition);
				}
				if (OnRuleCompiled != null)
				{
					OnRuleCompiled(i + 1, rules.Count);
				}
			}

			string declarations = "";
			foreach (string name in variableNames)
			{
				// The @ prefix lets a variable named like a C# keyword compile; each local reads
				// its value from vars, or an empty string.
				declarations += "\t\tstring @" + name + " = Verbot4Variable(vars, \"" + name + "\");\r\n";
			}
			csToolbox.ExtraCode = "\tstatic string Verbot4Variable(Hashtable vars, string name)\r\n\t{\r\n\t\tobject value = vars[name];\r\n\t\treturn value == null ? \"\" : value.ToString();\r\n\t}\r\n";
			for (int i = 0; i < ckb.Conditions.Count; i++)
			{
				// Condition i's method is named after its index in ckb.Conditions, the same index
				// conditionHolds looks up, e.g. the first distinct condition becomes Condition0.
				csToolbox.ExtraCode += "\tpublic static bool Condition" + i + "(Hashtable vars)\r\n\t{\r\n" + declarations + "\t\treturn (" + ckb.Conditions[i] + ");\r\n\t}\r\n";
			}
			ckb.ContainsCode |= ckb.Conditions.Count > 0;
			if (ckb.ContainsCode)
			{
				// Compiles only when there are functions or conditions; without them, no condition
				// check reaches the assembly.
				csToolbox.Compile();
				ckb.Code = csToolbox.Code;
				ckb.CompiledAssembly = csToolbox.CompiledAssembly;
			}

			// Added even when it repeats a loaded path; ReloadKnowledgeBase removes the earlier
			// one first.
			compiledKnowledgeBases.Add(ckb);
			return ckb;
		}

		/// <summary>
		/// Loads a .ckb file, compiles its code and answers from it from now on.
		/// </summary>
		public CompiledKnowledgeBase AddCompiledKnowledgeBase(string path)
		{
			CompiledKnowledgeBase ckb = (CompiledKnowledgeBase)new XMLToolbox(typeof(CompiledKnowledgeBase)).LoadXML(path);
			if (ckb == null)
			{
				return null;
			}
			if (ckb.ContainsCode)
			{
				CSharpToolbox csToolbox = new CSharpToolbox();
				csToolbox.Code = ckb.Code;
				csToolbox.CompileCode();
				ckb.CompiledAssembly = csToolbox.CompiledAssembly;
			}
			compiledKnowledgeBases.Add(ckb);
			return ckb;
		}

		public CompiledKnowledgeBase ReloadKnowledgeBase(KnowledgeBase kb, KnowledgeBaseItem knowledgeBaseItem)
		{
			foreach (CompiledKnowledgeBase ckb in compiledKnowledgeBases)
			{
				if (ckb.KnowledgeBaseItem.Fullpath + ckb.KnowledgeBaseItem.Filename == knowledgeBaseItem.Fullpath + knowledgeBaseItem.Filename)
				{
					// Breaking right after the removal keeps the ArrayList enumerator from
					// advancing over a modified list, which would throw.
					compiledKnowledgeBases.Remove(ckb);
					break;
				}
			}
			return AddKnowledgeBase(kb, knowledgeBaseItem);
		}

		/// <summary>
		/// The reply of the first rule, in the knowledge bases of state.CurrentKBs, with an input
		/// that matches and an output whose condition holds; null when none does. The children
		/// (and virtual children) of the rule that fired last are tried first.
		/// </summary>
		public Reply GetReply(string input, State state)
		{
			foreach (string kbPath in state.CurrentKBs)
			{
				foreach (CompiledKnowledgeBase ckb in compiledKnowledgeBases)
				{
					if (ckb.KnowledgeBaseItem.Fullpath + ckb.KnowledgeBaseItem.Filename != kbPath)
					{
						continue;
					}
					// Input replacements differ per knowledge base, so the input is normalized
					// again for each one, its own replacements before the default ones.
					ArrayList inputReplacements = new ArrayList(ckb.InputReplacements);
					inputReplacements.AddRange(TextToolbox.GetDefaultInputReplacements());
					ArrayList words = normalize(input, inputReplacements);

					ArrayList candidates = new ArrayList();
					// The last fired id is looked up anywhere in the tree; nested rules become
					// candidates only as children of that rule, since the list added below holds
					// top-level rules alone.
					Rule lastRule = (state.Lastfired ?? "") == "" ? null : findRule(ckb.Rules, state.Lastfired);
					if (lastRule != null)
					{
						candidates.AddRange(lastRule.Children);
						collectVirtualChildren(ckb.Rules, state.Lastfired, candidates);
					}
					// Top-level rules come last, so a matching child or virtual child wins over
					// them; a rule can be tried twice.
					candidates.AddRange(ckb.Rules);

					foreach (Rule rule in candidates)
					{
						Reply reply = tryRule(ckb, rule, words, inputReplacements, state);
						if (reply != null)
						{
							return reply;
						}
					}
				}
			}
			return null;
		}

		private Reply tryRule(CompiledKnowledgeBase ckb, Rule rule, ArrayList words, ArrayList inputReplacements, State state)
		{
			foreach (Input ruleInput in rule.Inputs)
			{
				// Each input works on a copy of the variables, so bindings from a failed match
				// never reach the state.
				Hashtable vars = (Hashtable)state.Vars.Clone();
				ArrayList pattern = normalize(ruleInput.Text, inputReplacements);
				if (!match(pattern, 0, words, 0, vars) || !conditionHolds(ckb, ruleInput.Condition, vars))
				{
					continue;
				}
				ArrayList outputs = new ArrayList();
				foreach (Output output in rule.Outputs)
				{
					if (conditionHolds(ckb, output.Condition, vars))
					{
						outputs.Add(output);
					}
				}
				if (outputs.Count == 0)
				{
					continue;
				}
				// One output whose condition holds is picked at random; only then are the new
				// variables and the fired rule written back to state.
				Output chosen = (Output)outputs[random.Next(outputs.Count)];
				state.Vars = vars;
				state.Lastfired = rule.Id;

				string text = fillVariables(chosen.Text, vars);
				Reply reply = new Reply();
				reply.Text = text;
				reply.AgentText = text;
				foreach (Replacement replacement in ckb.Replacements)
				{
					// The lookarounds make a replacement match whole words only, and doubling $
					// keeps the replacement text literal in Regex.Replace.
					string find = "(?<!\\w)" + Regex.Escape(replacement.TextToFind) + "(?!\\w)";
					reply.Text = Regex.Replace(reply.Text, find, replacement.TextForOutput.Replace("$", "$$"), RegexOptions.IgnoreCase);
					reply.AgentText = Regex.Replace(reply.AgentText, find, replacement.TextForAgent.Replace("$", "$$"), RegexOptions.IgnoreCase);
				}
				reply.Cmd = fillVariables(chosen.Cmd, vars);
				reply.RuleId = rule.Id;
				reply.KBItem = ckb.KnowledgeBaseItem;
				return reply;
			}
			return null;
		}

		/// <summary>
		/// The words of the text, punctuation dropped, after the input replacements; "*" and
		/// "[name]" stay as they are.
		/// </summary>
		private static ArrayList normalize(string text, ArrayList inputReplacements)
		{
			ArrayList words = new ArrayList();
			foreach (Match match in wordPattern.Matches(text ?? ""))
			{
				words.Add(match.Value);
			}
			foreach (InputReplacement replacement in inputReplacements)
			{
				// Apostrophes are still in the words here, so replacement patterns are compared
				// with them, ignoring case.
				ArrayList find = new ArrayList(wordPattern.Matches(replacement.TextToFind));
				if (find.Count == 0)
				{
					continue;
				}
				for (int i = 0; i + find.Count <= words.Count; i++)
				{
					bool same = true;
					for (int j = 0; j < find.Count && same; j++)
					{
						same = String.Compare((string)words[i + j], ((Match)find[j]).Value, true) == 0;
					}
					if (same)
					{
						words.RemoveRange(i, find.Count);
						ArrayList with = new ArrayList(wordPattern.Matches(replacement.TextToInput));
						for (int j = 0; j < with.Count; j++)
						{
							words.Insert(i + j, ((Match)with[j]).Value);
						}
						// Skips the inserted words so the same replacement does not match its own
						// output; an empty replacement steps back one so the shifted word is
						// checked.
						i += with.Count - 1;
					}
				}
			}
			for (int i = 0; i < words.Count; i++)
			{
				words[i] = ((string)words[i]).Replace("'", "");
			}
			return words;
		}

		/// <summary>
		/// Matches the pattern's words against the input's: "*" takes any words, as many as it can,
		/// "[name]" one or more words, which go into the variable name.
		/// </summary>
		private static bool match(ArrayList pattern, int p, ArrayList words, int w, Hashtable vars)
		{
			if (p == pattern.Count)
			{
				// The pattern matches only when it and the input run out together.
				return w == words.Count;
			}
			string token = (string)pattern[p];
			if (token == "*")
			{
				// Tries the longest span first: "hello *" against "hello there bot" lets the
				// asterisk take "there bot" at once.
				for (int end = words.Count; end >= w; end--)
				{
					if (match(pattern, p + 1, words, end, vars))
					{
						return true;
					}
				}
				return false;
			}
			if (token.StartsWith("["))
			{
				string name = token.Substring(1, token.Length - 2).ToLower();
				object before = vars[name];
				// Tries the shortest span first and restores the earlier value on failure: "my
				// name is [name]" against "my name is ann lee" binds "ann", fails at the end, then
				// binds "ann lee".
				for (int end = w + 1; end <= words.Count; end++)
				{
					vars[name] = String.Join(" ", (string[])words.GetRange(w, end - w).ToArray(typeof(string)));
					if (match(pattern, p + 1, words, end, vars))
					{
						return true;
					}
				}
				vars[name] = before;
				return false;
			}
			// A plain word matches one input word, ignoring case.
			return w < words.Count && String.Compare(token, (string)words[w], true) == 0 && match(pattern, p + 1, words, w + 1, vars);
		}

		private static string fillVariables(string text, Hashtable vars)
		{
			// Names are looked up lowercased, and unknown variables become empty strings.
			return variablePattern.Replace(text ?? "", delegate(Match m) {
				object value = vars[m.Groups[1].Value.ToLower()];
				return value == null ? "" : value.ToString();
			});
		}

		private static void addCondition(CompiledKnowledgeBase ckb, string condition)
		{
			// Empty and duplicate conditions are skipped, so each distinct text gets one method.
			if (condition != null && condition.Trim() != "" && !ckb.Conditions.Contains(condition))
			{
				ckb.Conditions.Add(condition);
			}
		}

		private static bool conditionHolds(CompiledKnowledgeBase ckb, string condition, Hashtable vars)
		{
			if (condition == null || condition.Trim() == "")
			{
				return true;
			}
			try
			{
				// Finds the generated method by the condition's index; any exception, including
				// for a condition that was never collected, counts as false.
				MethodInfo method = ckb.CompiledAssembly.GetType(CSharpToolbox.ClassName).GetMethod("Condition" + ckb.Conditions.IndexOf(condition));
				return (bool)method.Invoke(null, new object[] { vars });
			}
			catch
			{
				return false;
			}
		}

		private static void collectRules(ArrayList rules, ArrayList all)
		{
			foreach (Rule rule in rules)
			{
				all.Add(rule);
				collectRules(rule.Children, all);
			}
		}

		private static Rule findRule(ArrayList rules, string id)
		{
			foreach (Rule rule in rules)
			{
				// Searches depth first and returns the first rule with the id.
				Rule found = rule.Id == id ? rule : findRule(rule.Children, id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static void collectVirtualChildren(ArrayList rules, string parentId, ArrayList children)
		{
			foreach (Rule rule in rules)
			{
				// Virtual children are gathered from the whole tree, at any depth.
				if (rule.VirtualParents.Contains(parentId))
				{
					children.Add(rule);
				}
				collectVirtualChildren(rule.Children, parentId, children);
			}
		}
	}
}
