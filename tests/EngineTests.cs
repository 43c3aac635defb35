/*
 * Tests the reply engine end to end. Rules are built in memory with MakeRule and added to a
 * Verbot4Engine, or saved as a compiled file and loaded again. Questions then go through a State
 * whose CurrentKBs names the knowledge base by full path. Resource files such as code modules and
 * replacement profiles are written beside the knowledge base in the shared temp folder, where the
 * engine is expected to find them by name. Also covered are child and virtual-parent rules, saved
 * variables, compile progress and schedules.
 */
using System;
using System.Collections;
using System.IO;
using Ixlerex.Verbot4;
using Verbot4Library;
using Xunit;

namespace Verbot4Tests
{
	public class EngineTests
	{
		/// <summary>
		/// The id doubles as the rule's name. The rule gets one input, and passing no outputs gives
		/// a rule without any.
		/// </summary>
		public static Rule MakeRule(string id, string input, params string[] outputs)
		{
			Rule rule = new Rule { Id = id, Name = id };
			rule.Inputs.Add(new Input { Text = input });
			foreach (string output in outputs)
			{
				rule.Outputs.Add(new Output { Text = output });
			}
			return rule;
		}

		private static KnowledgeBaseItem item(string name)
		{
			// Fullpath ends with a separator because ask joins it directly onto Filename.
			return new KnowledgeBaseItem { Filename = name, Fullpath = Path.GetDirectoryName(LibraryTests.TempFile(name)) + Path.DirectorySeparatorChar, Used = true };
		}

		private static Reply ask(Verbot4Engine engine, State state, KnowledgeBaseItem kbItem, string input)
		{
			// Only this knowledge base is named as current, and its path must equal the one the
			// engine was given.
			state.CurrentKBs = new ArrayList { kbItem.Fullpath + kbItem.Filename };
			return engine.GetReply(input, state);
		}

		[Fact]
		public void CompiledKnowledgeBaseAnswersWithCapturedWords()
		{
			KnowledgeBase kb = new KnowledgeBase();
			kb.Rules.Add(MakeRule("1", "* my name is [name]", "Hello [name]!"));
			KnowledgeBaseItem kbItem = item("names.ckb");
			CompiledKnowledgeBase made = new Verbot4Engine().AddKnowledgeBase(kb, kbItem);
			new XMLToolbox(typeof(CompiledKnowledgeBase)).SaveXML(made, kbItem.Fullpath + kbItem.Filename);

			Verbot4Engine engine = new Verbot4Engine();
			// The loaded compiled base gets the item again, which reply.KBItem is expected to
			// return.
			engine.AddCompiledKnowledgeBase(kbItem.Fullpath + kbItem.Filename).KnowledgeBaseItem = kbItem;
			State state = new State();
			// The leading * takes "Well,", and case is ignored. [name] captures "Bob Smith"
			// without the full stop, fills the output and is stored in state.Vars.
			Reply reply = ask(engine, state, kbItem, "Well, MY name is Bob Smith.");
			Assert.Equal("Hello Bob Smith!", reply.Text);
			Assert.Equal("1", reply.RuleId);
			Assert.Same(kbItem, reply.KBItem);
			Assert.Equal("Bob Smith", state.Vars["name"]);
			// Input that matches no rule gives null, not an empty reply.
			Assert.Null(ask(engine, state, kbItem, "something else"));
		}

		[Fact]
		public void ChildRuleAnswersOnlyAfterItsParent()
		{
			KnowledgeBase kb = new KnowledgeBase();
			Rule joke = MakeRule("joke", "tell me a joke", "Knock knock.");
			joke.Children.Add(MakeRule("who", "who's there", "Boo."));
			Rule virtualChild = MakeRule("why", "why", "Because.");
			virtualChild.VirtualParents.Add("joke");
			kb.Rules.Add(joke);
			kb.Rules.Add(MakeRule("other", "*", "Pardon?"));
			kb.Rules.Add(virtualChild);
			KnowledgeBaseItem kbItem = item("jokes.vkb");
			Verbot4Engine engine = new Verbot4Engine();
			engine.AddKnowledgeBase(kb, kbItem);
			State state = new State();

			// Before the joke, the child cannot fire, so the catch-all * answers. "Who is there?"
			// is expected to match "who's there" once joke has fired.
			Assert.Equal("Pardon?", ask(engine, state, kbItem, "Who is there?").Text);
			Assert.Equal("Knock knock.", ask(engine, state, kbItem, "Tell me a joke").Text);
			Assert.Equal("Boo.", ask(engine, state, kbItem, "Who is there?").Text);
			// Naming joke as last fired lets "why" answer, even though it is listed at top level
			// with joke only as a virtual parent.
			state.Lastfired = "joke";
			Assert.Equal("Because.", ask(engine, state, kbItem, "Why?").Text);
		}

		[Fact]
		public void ConditionsCallCodeModulesAndSkipOutputs()
		{
			CodeModule module = new CodeModule { Name = "names" };
			module.Functions.Add(new Function { Name = "IsShort", Parameters = "string text", ReturnType = "bool", Code = "return text.Length < 4;" });
			new XMLToolbox(typeof(CodeModule)).SaveXML(module, LibraryTests.TempFile("names.vcm"));
			KnowledgeBase kb = new KnowledgeBase();
			kb.ResourceFiles.Add("names.vcm");
			Rule rule = MakeRule("1", "i am [name]");
			// Each condition calls the module's function on the captured name. "Al" (2 letters,
			// under 4) picks Short, and "Alexander" picks Long.
			rule.Outputs.Add(new Output { Text = "Short name.", Condition = "IsShort(name)" });
			rule.Outputs.Add(new Output { Text = "Long name.", Condition = "!IsShort(name)" });
			kb.Rules.Add(rule);
			KnowledgeBaseItem kbItem = item("code.vkb");
			Verbot4Engine engine = new Verbot4Engine();
			CompiledKnowledgeBase ckb = engine.AddKnowledgeBase(kb, kbItem);
			State state = new State();

			Assert.True(ckb.ContainsCode);
			Assert.Contains("public static bool IsShort(string text)", ckb.Code);
			Assert.Equal("Short name.", ask(engine, state, kbItem, "I am Al").Text);
			Assert.Equal("Long name.", ask(engine, state, kbItem, "I am Alexander").Text);
		}

		[Fact]
		public void ReplacementProfileChangesShownAndSpokenTextApart()
		{
			ReplacementProfile profile = new ReplacementProfile();
			profile.Replacements.Add(new Replacement { TextToFind = "lol", TextForAgent = "ha ha", TextForOutput = "LOL" });
			// "Hiya" becomes "hello" before matching. The output replacement then gives LOL for
			// display and "ha ha" for the agent.
			profile.InputReplacements.Add(new InputReplacement("hiya", "hello"));
			new XMLToolbox(typeof(ReplacementProfile)).SaveXML(profile, LibraryTests.TempFile("laugh.vrp"));
			KnowledgeBase kb = new KnowledgeBase();
			kb.ResourceFiles.Add("laugh.vrp");
			kb.Rules.Add(MakeRule("1", "hello", "That is funny, lol."));
			KnowledgeBaseItem kbItem = item("laugh.vkb");
			Verbot4Engine engine = new Verbot4Engine();
			engine.AddKnowledgeBase(kb, kbItem);

			Reply reply = ask(engine, new State(), kbItem, "Hiya!");
			Assert.Equal("That is funny, LOL.", reply.Text);
			Assert.Equal("That is funny, ha ha.", reply.AgentText);
		}

		[Fact]
		public void VariablesSurviveSaveAndLoad()
		{
			string path = LibraryTests.TempFile("v4vars.dat");
			State state = new State();
			// This value, with =, quotes and a line break, must survive the saved format
			// unchanged.
			state.Vars["name"] = "Bob = \"the builder\"\r\nSmith";
			state.SaveVars(path);
			State restarted = new State();
			restarted.LoadVars(path);
			Assert.Equal(state.Vars["name"], restarted.Vars["name"]);
			// A missing file leaves no variables, even ones loaded before, rather than failing.
			restarted.LoadVars(LibraryTests.TempFile("missing.dat"));
			Assert.Empty(restarted.Vars);
		}

		[Fact]
		public void RuleCompiledCountsToTheTotal()
		{
			KnowledgeBase kb = new KnowledgeBase();
			Rule parent = MakeRule("1", "a", "b");
			parent.Children.Add(MakeRule("2", "c", "d"));
			kb.Rules.Add(parent);
			kb.Rules.Add(MakeRule("3", "e", "f"));
			Verbot4Engine engine = new Verbot4Engine();
			ArrayList counts = new ArrayList();
			engine.OnRuleCompiled += (completed, total) => counts.Add(completed + "/" + total);
			engine.AddKnowledgeBase(kb, item("count.vkb"));
			// Child rules count too: parent, child and the second rule give a total of 3, reported
			// once per rule.
			Assert.Equal(new ArrayList { "1/3", "2/3", "3/3" }, counts);
		}

		[Fact]
		public void ScheduleGivesOnlyTheEventsDueNow()
		{
			Schedule schedule = new Schedule();
			// Times are compared as HH:mm, so the event at the current minute is due and the one
			// two hours on is not.
			schedule.Events.Add(new ScheduleEvent { Time = DateTime.Now.ToString("HH:mm"), Input = "_now" });
			schedule.Events.Add(new ScheduleEvent { Time = DateTime.Now.AddHours(2).ToString("HH:mm"), Input = "_later" });
			string path = LibraryTests.TempFile("schedule.xml");
			new XMLToolbox(typeof(Schedule)).SaveXML(schedule, path);
			Assert.Equal(new ArrayList { "_now" }, new Schedule(path).GetCurrentEvents());
		}
	}
}
