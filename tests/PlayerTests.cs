/*
 * Runs the Verbot Player's MainForm end to end. Each test lays out a fresh data folder, starts the
 * form, and reaches its private handlers and fields through reflection to type input, press keys,
 * click menus and read the output box. StartPlayer must run before any helper that reads the form.
 * Say fills the input box, raises Enter through the KeyDown handler and returns the output text.
 * MakeCkb and saveCkb write compiled knowledge bases into the same data folder, which all tests
 * share through the static paths. Dialogs.RunAnswering wraps calls that open a modal form and lets
 * the test fill that form in.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Ixlerex.Verbot4;
using Verbot4GUILibrary;
using Verbot4Library;
using Xunit;

namespace Verbot4Tests
{
	public class PlayerTests
	{
		/// <summary>
		/// The data folder sits under the user's Personal folder and is shared by every test;
		/// nothing here removes it, so files from earlier tests stay.
		/// </summary>
		private static string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Verbot4/";
		private static string prefsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Verbot4/v4prefs.xml";

		/// <summary>
		/// Lays out the data folder as an installed Player copies it, with no preferences or
		/// variables yet, and starts the Player as Main does.
		/// </summary>
		public static MainForm StartPlayer(params string[] args)
		{
			// The copy overwrites only files of the same name, so files a test wrote beforehand,
			// such as Plain.vkb or story.txt, survive the start.
			copy(LibraryTests.RepoPath("Verbot4/Verbot4"), dataPath);
			// Deleting preferences and saved variables makes each start begin without earlier
			// settings; File.Delete does nothing when the file is absent.
			File.Delete(prefsPath);
			File.Delete(dataPath + "v4vars.dat");
			// The null second argument means no listener for input from a second start;
			// InputFromASecondStartIsAnswered passes one.
			MainForm player = new MainForm(args, null);
			player.Show();
			return player;
		}

		/// <summary>
		/// Recursive copy that creates each target folder before filling it, overwriting existing
		/// files.
		/// </summary>
		private static void copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
			{
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			}
			foreach (string folder in Directory.GetDirectories(from))
			{
				copy(folder, Path.Combine(to, Path.GetFileName(folder)));
			}
		}

		public static object Call(object owner, string method, params object[] args)
		{
			// Only non-public methods are searched, matched by name and by the runtime type of
			// each argument, so a null argument throws before the call.
			return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(owner, args);
		}

		private static RichTextBoxLinks.RichTextBoxEx output(MainForm player)
		{
			return (RichTextBoxLinks.RichTextBoxEx)LibraryTests.Field(player, "outputTextBox");
		}

		private static TextBox input(MainForm player)
		{
			return (TextBox)LibraryTests.Field(player, "inputTextBox");
		}

		private static void press(MainForm player, Keys key)
		{
			// Calls the handler directly instead of sending a window message, so focus does not
			// matter.
			Call(player, "inputTextBox_KeyDown", input(player), new KeyEventArgs(key));
		}

		public static string Say(MainForm player, string text)
		{
			input(player).Text = text;
			press(player, Keys.Enter);
			// The tests compare this whole text with a single reply, so a reply replaces the
			// earlier output.
			return output(player).Text;
		}

		private static PreferencesPopup preferences(MainForm player)
		{
			return (PreferencesPopup)LibraryTests.Field(player, "preferencesPopup");
		}

		/// <summary>
		/// A compiled knowledge base in the data folder with one rule for each input and output pair.
		/// </summary>
		public static string MakeCkb(string name, params string[] inputsAndOutputs)
		{
			KnowledgeBase kb = new KnowledgeBase();
			// Arguments come in input and output pairs, giving rules r0, r2, r4 and so on; an odd
			// count makes inputsAndOutputs[i + 1] run past the end and throw.
			for (int i = 0; i < inputsAndOutputs.Length; i += 2)
			{
				kb.Rules.Add(EngineTests.MakeRule("r" + i, inputsAndOutputs[i], inputsAndOutputs[i + 1]));
			}
			return saveCkb(name, kb);
		}

		private static string saveCkb(string name, KnowledgeBase kb)
		{
			KnowledgeBaseItem kbItem = new KnowledgeBaseItem { Fullpath = dataPath, Filename = name };
			// The engine compiles the knowledge base against its item, and the compiled result is
			// written as XML to the path that is returned.
			new XMLToolbox(typeof(CompiledKnowledgeBase)).SaveXML(new Verbot4Engine().AddKnowledgeBase(kb, kbItem), dataPath + name);
			return dataPath + name;
		}

		[Fact]
		public void StartGreetsWithTheSampleAndTheCharacter()
		{
			MainForm player = StartPlayer();
			Assert.Equal("Hello! I am a Verbot. What is your name?", output(player).Text);
			Assert.Equal(120, ((JalriRex.IxlerexCharacterControl)LibraryTests.Field(player, "characterControl")).CharacterBounds.Width);
			// printUsageHelp is static and reports true for a help flag and false for a file
			// argument.
			Assert.True((bool)typeof(MainForm).GetMethod("printUsageHelp", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "--help" } }));
			Assert.False((bool)typeof(MainForm).GetMethod("printUsageHelp", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "x.ckb" } }));
			player.Close();
		}

		[Fact]
		public void ChatAnswersAndKeepsABoundedHistory()
		{
			MainForm player = StartPlayer();
			// Trim drops surrounding whitespace around the reply before comparing.
			Assert.Equal("Nice to meet you, Ann.", Say(player, "My name is Ann.").Trim());
			Assert.Equal("", Say(player, ""));
			// Two presses of Up reach the first line sent, and Down from there leaves the input
			// empty.
			press(player, Keys.Up);
			press(player, Keys.Up);
			Assert.Equal("My name is Ann.", input(player).Text);
			press(player, Keys.Down);
			Assert.Equal("", input(player).Text);
			for (int i = 0; i < 70; i++)
			{
				Say(player, "hello " + i);
			}
			// After 72 lines are sent, the history count stays at 63.
			Assert.Equal(63, ((ArrayList)LibraryTests.Field(player, "history")).Count);
			// Calling the tick directly gives the boredom reply without waiting for the timer.
			Call(player, "boredTimer_Tick", player, EventArgs.Empty);
			Assert.Equal("Are you still there?", output(player).Text);
			player.Close();
		}

		[Fact]
		public void OptionsKeepTypedNumbers()
		{
			MainForm player = StartPlayer();
			Dialogs.RunAnswering(() => Call(player, "optionsMenuItem_Click", player, EventArgs.Empty), form => {
				((NumericUpDown)LibraryTests.Field(form, "autoenterUpDown")).Text = "2";
				((NumericUpDown)LibraryTests.Field(form, "boredomUpDown")).Text = "5000";
				((Button)LibraryTests.Field(form, "okButton")).PerformClick();
			});
			Verbot4Preferences saved = (Verbot4Preferences)new XMLToolbox(typeof(Verbot4Preferences)).LoadXML(prefsPath);
			// The typed autoenter value 2 is kept, while the typed boredom value 5000 is saved as
			// 1440.
			Assert.Equal(new[] { 2, 1440 }, new[] { saved.AutoenterTime, saved.BoredomResponseTime });
			// The 2 second autoenter value becomes a 2000 ms timer interval.
			Assert.Equal(2000, ((Timer)LibraryTests.Field(player, "autoenterTimer")).Interval);
			player.Close();
		}

		[Fact]
		public void UnregisteredPlayerRefusesVkbAndLogsNothing()
		{
			File.WriteAllText(dataPath + "Plain.vkb", "<KnowledgeBase />");
			// The first argument is a plain .vkb and the second the sample compiled base, so the
			// greeting still comes from the sample.
			MainForm player = StartPlayer(dataPath + "Plain.vkb", LibraryTests.RepoPath("Verbot4/Verbot4/Sample.ckb"));
			foreach (KnowledgeBaseItem item in preferences(player).V4Prefs.KnowledgeBases)
			{
				Assert.NotEqual("Plain.vkb", item.Filename);
			}
			Assert.Equal("Hello! I am a Verbot. What is your name?", output(player).Text);
			Assert.False(Directory.Exists(dataPath + "logs"));
			player.Close();
		}

		[Fact]
		public void TextFileArgumentIsShownAndPrintCommandsInsertFiles()
		{
			File.WriteAllText(dataPath + "story.txt", "Once upon a time.\nThe end.");
			MakeCkb("Print.ckb", "print it", "Story: <print story.txt>", "help", "Try <link a joke#tell me a joke> or <link this#print it>.");
			MainForm player = StartPlayer(dataPath + "story.txt", dataPath + "Print.ckb");
			Assert.StartsWith("Once upon a time.", output(player).Text);
			// Replacing \n with \r\n and then \r\r with \r makes both line ending styles compare
			// alike: "\r\n" becomes "\r\r\n", then "\r\n" again.
			Assert.Equal("Story: Once upon a time.\r\nThe end.", Say(player, "print it").Replace("\n", "\r\n").Replace("\r\r", "\r"));

			string text = Say(player, "help");
			// A link tag shows only its label, the part before #.
			Assert.Equal("Try a joke or this.", text);
			// LinkAt takes a character index into the shown text and returns the whole label#input
			// pair, or null where no link lies.
			Assert.Equal("a joke#tell me a joke", output(player).LinkAt(text.IndexOf("joke")));
			Assert.Equal("this#print it", output(player).LinkAt(text.IndexOf("this")));
			Assert.Null(output(player).LinkAt(0));
			// Clicking the "this" link gives the reply to "print it".
			Call(player, "handleLinkClicked", output(player).LinkAt(text.IndexOf("this")));
			Assert.StartsWith("Story:", output(player).Text);
			player.Close();
		}
	
		[Fact]
		public void SecurityAnswersAreRememberedPerKnowledgeBase()
		{
			KnowledgeBase kb = new KnowledgeBase();
			Rule rule = EngineTests.MakeRule("1", "start it");
			// An output with a command makes the player ask before running it.
			rule.Outputs.Add(new Output { Text = "Starting.", Cmd = "true" });
			kb.Rules.Add(rule);
			saveCkb("Run.ckb", kb);
			MainForm player = StartPlayer(dataPath + "Run.ckb");

			string asked = Dialogs.RunAnswering(() => Say(player, "start it"), form => {
				((CheckBox)LibraryTests.Field(form, "rememberCheckBox")).Checked = true;
				form.DialogResult = DialogResult.No;
			});
			Assert.Contains("wants to run this program", asked);
			// Answering No with remember checked marks the argument's knowledge base, at index 1,
			// as untrusted.
			KnowledgeBaseItem used = (KnowledgeBaseItem)preferences(player).V4Prefs.KnowledgeBases[1];
			Assert.True(used.Untrusted);
			// An empty result here means no message box opened for the repeated command.
			Assert.Equal("", Dialogs.RunClosingMessageBoxes(() => Say(player, "start it")));
			player.Close();
		}

		[Fact]
		public void KnowledgeBaseWithCodeAsksBeforeLoading()
		{
			KnowledgeBase kb = new KnowledgeBase();
			Rule rule = EngineTests.MakeRule("1", "secret");
			// A condition puts code into the knowledge base, so loading it brings up a prompt that
			// shows the code.
			rule.Outputs.Add(new Output { Text = "Only with code.", Condition = "1 + 1 == 2" });
			kb.Rules.Add(rule);
			saveCkb("Code.ckb", kb);

			MainForm player = null;
			// player is set inside the lambda because the start itself opens the prompt.
			string asked = Dialogs.RunAnswering(() => player = StartPlayer(dataPath + "Code.ckb"), form => form.DialogResult = DialogResult.Yes);
			Assert.Contains("1 + 1 == 2", asked);
			Assert.Equal("Only with code.", Say(player, "secret"));
			player.Close();
		}

		[Fact]
		public void ReplyCommandsLearnSkinAndQuit()
		{
			// A fixed size with resize off gives a FixedSingle border, and "#336633" gives the
			// colour 0x33, 0x66, 0x33.
			Verbot4Skin skin = new Verbot4Skin { WindowWidth = 300, WindowHeight = 400, AllowWindowResize = false, AppBackgroundColor = "#336633", CharacterFile = "Plain.ccs" };
			new XMLToolbox(typeof(Verbot4Skin)).SaveXML(skin, dataPath + "Green.vsk");
			// The second learn names a file one folder up, yet the test expects it written inside
			// the data folder; the send command passes "other" back in as input, which answers
			// "Sent.".
			MakeCkb("Commands.ckb", "learn it", "<learn #name: pet #input: my pet is a cat #output: Cats are nice.><learn #file: ../Outside.vkb #name: dog #input: a dog #output: Woof.>Learned.", "skin it", "<load Green.vsk>Green.", "say other", "<send other>", "other", "Sent.", "quit", "Bye. <quit>");
			MainForm player = StartPlayer(dataPath + "Commands.ckb");

			Assert.Equal("Learned.", Say(player, "learn it"));
			KnowledgeBase learned = (KnowledgeBase)new XMLToolbox(typeof(KnowledgeBase)).LoadXML(dataPath + "LearnedKnowledge.vkb");
			Assert.Equal("Cats are nice.", ((Output)learned.GetRuleByNameOrId("pet").Outputs[0]).Text);
			Assert.True(File.Exists(dataPath + "Outside.vkb"));
			Assert.False(File.Exists(dataPath + "../Outside.vkb"));

			Assert.Equal("Green.", Say(player, "skin it"));
			Assert.Equal(System.Drawing.Color.FromArgb(0x33, 0x66, 0x33), player.BackColor);
			Assert.Equal(FormBorderStyle.FixedSingle, player.FormBorderStyle);

			Assert.Equal("Sent.", Say(player, "say other"));
			bool closed = false;
			player.Closed += (sender, e) => closed = true;
			Say(player, "quit");
			// Quit closes the form later, so messages are pumped for up to five seconds until
			// Closed fires.
			DateTime until = DateTime.Now.AddSeconds(5);
			while (!closed && DateTime.Now < until)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Assert.True(closed);
		}

		[Fact]
		public void InputFromASecondStartIsAnswered()
		{
			// Port 0 lets the system pick a free port, which the client reads back from
			// LocalEndpoint.
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			copy(LibraryTests.RepoPath("Verbot4/Verbot4"), dataPath);
			File.Delete(prefsPath);
			MainForm player = new MainForm(new string[0], listener);
			player.Show();
			System.Threading.Thread answeredOn = null;
			// The thread that changed the output is recorded to check that the reply arrives on
			// the test's own UI thread.
			output(player).TextChanged += (sender, e) => answeredOn = System.Threading.Thread.CurrentThread;
			using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port))
			{
				StreamWriter writer = new StreamWriter(client.GetStream());
				writer.WriteLine("tell me a joke");
				writer.Flush();
			}
			DateTime until = DateTime.Now.AddSeconds(5);
			// The reply comes later than the socket write, so the loop pumps messages until it
			// appears or five seconds pass.
			while (output(player).Text != "Knock knock." && DateTime.Now < until)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Assert.Equal("Knock knock.", output(player).Text);
			Assert.Same(System.Threading.Thread.CurrentThread, answeredOn);
			player.Close();
		}

		[Fact]
		public void DictationPutsHeardWordsIntoTheInput()
		{
			// Recognised speech is read from console input in this test; the expected input text
			// ends with an added space.
			Console.SetIn(new StringReader("what is my name\n"));
			MainForm player = StartPlayer();
			System.Threading.Thread heardOn = null;
			input(player).TextChanged += (sender, e) => heardOn = System.Threading.Thread.CurrentThread;
			Call(player, "menuItemEnableSpeechRecognition_Click", player, EventArgs.Empty);
			DateTime until = DateTime.Now.AddSeconds(5);
			while (input(player).Text == "" && DateTime.Now < until)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Assert.Equal("what is my name ", input(player).Text);
			Assert.Same(System.Threading.Thread.CurrentThread, heardOn);
			// A second click turns recognition off again and unchecks the menu item.
			Call(player, "menuItemEnableSpeechRecognition_Click", player, EventArgs.Empty);
			Assert.False(((MenuItem)LibraryTests.Field(player, "menuItemEnableSpeechRecognition")).Checked);
			player.Close();
		}
	}
}
