/*
 * Drives the editor popups as a user would: code module, knowledge-base merge, skin and
 * replacement profile. Tests set private controls found with LibraryTests.Field and invoke private
 * handlers by name through PlayerTests.Call. Modal message boxes are answered through Dialogs, and
 * the asserts search the texts it collects. Each test first saves its input with XMLToolbox to a
 * temp file. It then checks the form and the in-memory object, and expects saving to be refused
 * with "Not Registered", so files on disk keep what the test wrote.
 */
using System;
using System.ComponentModel;
using DataGrid = System.Windows.Forms.DataGrid;
using DataTable = System.Data.DataTable;
using System.IO;
using System.Windows.Forms;
using Ixlerex.Verbot4;
using Verbot4Library;
using Xunit;

namespace Verbot4Tests
{
	public class EditorTests
	{
		private static object call(object owner, string method, params object[] args)
		{
			return PlayerTests.Call(owner, method, args);
		}

		[Fact]
		public void CodeModuleEditsCompileAndSaveIsRefused()
		{
			CodeModule module = new CodeModule { Name = "maths" };
			module.Functions.Add(new Function { Name = "Twice", Parameters = "int x", ReturnType = "int", Code = "return x * 2;" });
			string path = LibraryTests.TempFile("maths.vcm");
			new XMLToolbox(typeof(CodeModule)).SaveXML(module, path);
			CodeModulePopup popup = new CodeModulePopup();
			popup.OpenCodeModule(path);
			popup.Show();
			Assert.Equal(1, ((ListBox)LibraryTests.Field(popup, "functionsListBox")).Items.Count);
			// The untouched module compiles. Its message box text is collected, and the box is
			// closed.
			Assert.Contains("Compile Successful", Dialogs.RunClosingMessageBoxes(() => call(popup, "menuItemCompile_Click", popup, EventArgs.Empty)));

			((TextBox)LibraryTests.Field(popup, "newFunctionNameTextBox")).Text = "Broken";
			// The name is set before addNewFunction runs. The new function is expected at index 1,
			// which is selected next and given code that cannot compile.
			call(popup, "addNewFunction");
			((ListBox)LibraryTests.Field(popup, "functionsListBox")).SelectedIndex = 1;
			((RichTextBox)LibraryTests.Field(popup, "functionTextRichTextBox")).Text = "return nothing;";
			// Storing the edit must mark the title with " *" and reach the in-memory module's
			// second function.
			call(popup, "saveFunctionDetails");
			Assert.EndsWith(" *", popup.Text);
			Assert.Equal("return nothing;", ((Function)((CodeModule)LibraryTests.Field(popup, "codeModule")).Functions[1]).Code);
			Assert.Contains("Errors on Compile", Dialogs.RunClosingMessageBoxes(() => call(popup, "menuItemCompile_Click", popup, EventArgs.Empty)));
			// The save is refused, so the file still holds one function, the count of the module
			// first written.
			Assert.Contains("Not Registered", Dialogs.RunClosingMessageBoxes(() => call(popup, "saveMenuItem_Click", popup, EventArgs.Empty)));
			Assert.Equal(module.Functions.Count, ((CodeModule)new XMLToolbox(typeof(CodeModule)).LoadXML(path)).Functions.Count);
			string broken = LibraryTests.TempFile("broken.vcm");
			File.WriteAllText(broken, "not a module");
			// A file that is not a module brings up a question. It is answered No, and the popup
			// falls back to an untitled module.
			Dialogs.RunAnswering(() => popup.OpenCodeModule(broken), form => form.DialogResult = DialogResult.No);
			Assert.EndsWith(" - Untitled", popup.Text);
			popup.Dispose();
		}

		[Fact]
		public void MergeJoinsDuplicateInputsAddsNewRulesAndRenewsIds()
		{
			KnowledgeBase dest = new KnowledgeBase();
			Rule greeting = EngineTests.MakeRule("1", "hello", "Hi!");
			greeting.Children.Add(EngineTests.MakeRule("3", "how are you", "Fine."));
			dest.Rules.Add(greeting);
			Rule weather = EngineTests.MakeRule("2", "weather", "Sunny.");
			weather.Children.Add(EngineTests.MakeRule("4", "rain", "Wet."));
			dest.Rules.Add(weather);
			// The destination has hello (child "how are you") and weather (child rain) with ids 1
			// to 4. The source repeats Hello in another case with the extra input hey, and adds
			// hungry, whose ids 2 and 4 clash with the destination's.
			KnowledgeBase source = new KnowledgeBase();
			Rule hi = EngineTests.MakeRule("7", "Hello", "Hey there!");
			hi.Inputs.Add(new Input { Id = "b", Text = "hey" });
			hi.Children.Add(EngineTests.MakeRule("8", "How are you", "Good."));
			hi.Children.Add(EngineTests.MakeRule("9", "bye", "Bye."));
			source.Rules.Add(hi);
			Rule hungry = EngineTests.MakeRule("2", "i am hungry", "Eat.");
			hungry.Children.Add(EngineTests.MakeRule("4", "pizza", "Yum."));
			source.Rules.Add(hungry);
			string path = LibraryTests.TempFile("source.vkb");
			new XMLToolbox(typeof(KnowledgeBase)).SaveXML(source, path);

			MergeKnowledgeBasesPopup popup = new MergeKnowledgeBasesPopup(dest);
			popup.Show();
			((OpenFileDialog)LibraryTests.Field(popup, "mergeKBOpenFileDialog")).FileName = path;
			System.Threading.Thread reportedOn = null;
			Button ok = (Button)LibraryTests.Field(popup, "okButton");
			// This records which thread enables OK, so the test can require that the end of the
			// merge is reported on the UI thread.
			ok.EnabledChanged += (sender, e) => reportedOn = System.Threading.Thread.CurrentThread;
			// Merging opens the file dialog with FileName already set, and the answer clicks its
			// Open button.
			Dialogs.RunAnswering(() => call(popup, "mergeButton_Click", popup, EventArgs.Empty), form => {
				foreach (Control control in form.Controls)
				{
					if (control.Text == "Open")
					{
						((Button)control).PerformClick();
					}
				}
			});
			DateTime until = DateTime.Now.AddSeconds(5);
			// The merge may finish later. Pumping messages lets its completion reach this thread
			// and enable OK within five seconds.
			while (!ok.Enabled && DateTime.Now < until)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Assert.Same(System.Threading.Thread.CurrentThread, reportedOn);

			// Inputs match regardless of case, so Hello joins hello and adds only hey. Its child
			// "How are you" joins "how are you", which then has two outputs, and bye becomes a
			// second child.
			Assert.Equal(new[] { "hello", "hey" }, Array.ConvertAll(greeting.Inputs.ToArray(), i => ((Input)i).Text));
			Assert.Equal(2, greeting.Children.Count);
			Assert.Equal(2, ((Rule)greeting.Children[0]).Outputs.Count);
			// hungry is new, so the destination grows to 3 rules. The new rule gets a fresh id in
			// place of the clashing 2, and the existing rule 4 keeps its id.
			Assert.Equal(3, dest.Rules.Count);
			Rule food = (Rule)dest.Rules[2];
			Assert.NotEqual("2", food.Id);
			Assert.Same(food, dest.GetRule(food.Id));
			Assert.Same(weather.Children[0], dest.GetRule("4"));
			popup.Dispose();
		}

		[Fact]
		public void SkinOpensIntoTheFormAndSaveIsRefused()
		{
			Verbot4Skin skin = new Verbot4Skin { WindowHeight = 420, AllowWindowResize = false, InputTextColor = "#FF0000" };
			skin.InputFont.FontSize = 12;
			string path = LibraryTests.TempFile("red.vsk");
			new XMLToolbox(typeof(Verbot4Skin)).SaveXML(skin, path);
			SkinEditorPopup popup = new SkinEditorPopup();
			popup.Show();
			((OpenFileDialog)LibraryTests.Field(popup, "openFileDialog")).FileName = path;
			// This is called with FileName set, as if the open dialog had been confirmed.
			call(popup, "openFileDialog_FileOk", popup, new CancelEventArgs());
			Assert.Equal("420", ((TextBox)LibraryTests.Field(popup, "windowHeightTextBox")).Text);
			Assert.False(((CheckBox)LibraryTests.Field(popup, "allowResizeCheckBox")).Checked);
			// The skin's "#FF0000" must reach the colour panel as red.
			Assert.Equal(System.Drawing.Color.Red.ToArgb(), ((Panel)LibraryTests.Field(popup, "inputTextColorPanel")).BackColor.ToArgb());
			Assert.True(((ComboBox)LibraryTests.Field(popup, "agentTTSModeComboBox")).Items.Count > 0);
			Assert.False(popup.Text.EndsWith(" *"));
			((TrackBar)LibraryTests.Field(popup, "speedTrackBar")).Value = 120;
			Assert.EndsWith(" *", popup.Text);
			((ComboBox)LibraryTests.Field(popup, "agentTTSModeComboBox")).Items.Clear();
			File.Delete(path);
			Assert.Contains("Not Registered", Dialogs.RunClosingMessageBoxes(() => call(popup, "saveMenuItem_Click", popup, EventArgs.Empty)));
			Assert.False(File.Exists(path));
			Assert.EndsWith(" *", popup.Text);
			// newSkin resets the form to an untitled skin.
			call(popup, "newSkin");
			Assert.EndsWith(" - Untitled", popup.Text);
			popup.Dispose();
		}

		[Fact]
		public void ReplacementGridsSpeakDeleteAndCopyBackWithoutBlankRows()
		{
			// This writes preferences naming an agent file into the real application-data folder,
			// replacing any v4prefs.xml there. Speech is then checked through what the speak
			// button writes to standard output.
			string prefsFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Verbot4/";
			Directory.CreateDirectory(prefsFolder);
			new XMLToolbox(typeof(Verbot4Preferences)).SaveXML(new Verbot4Preferences { AgentFile = "merlin.acs" }, prefsFolder + "v4prefs.xml");
			ReplacementProfile profile = new ReplacementProfile();
			profile.Replacements.Add(new Replacement { TextToFind = "lol", TextForAgent = "ha ha", TextForOutput = "LOL" });
			profile.Replacements.Add(new Replacement { TextToFind = "brb", TextForAgent = "be right back", TextForOutput = "brb" });
			profile.InputReplacements.Add(new InputReplacement { TextToFind = "u", TextToInput = "you" });
			string path = LibraryTests.TempFile("laugh.vrp");
			new XMLToolbox(typeof(ReplacementProfile)).SaveXML(profile, path);

			ReplacementProfilePopup popup = new ReplacementProfilePopup();
			popup.Show();
			popup.OpenReplacementProfile(path);
			DataGrid grid = (DataGrid)LibraryTests.Field(popup, "rpDataGrid");
			// DataGridCell takes row then column, so (1, 0) is the brb row, whose agent text "be
			// right back" is spoken.
			grid.CurrentCell = new DataGridCell(1, 0);
			TextWriter console = Console.Out;
			StringWriter spoken = new StringWriter();
			Console.SetOut(spoken);
			call(popup, "speakButton_Click", popup, EventArgs.Empty);
			Console.SetOut(console);
			Assert.Contains("speak be right back", spoken.ToString());

			DataTable table = (DataTable)LibraryTests.Field(popup, "rpDataTable");
			table.DefaultView.Sort = "find";
			grid.CurrentCell = new DataGridCell(2, 0);
			spoken = new StringWriter();
			Console.SetOut(spoken);
			call(popup, "speakButton_Click", popup, EventArgs.Empty);
			grid.CurrentCell = new DataGridCell(3, 0);
			call(popup, "speakButton_Click", popup, EventArgs.Empty);
			Console.SetOut(console);
			// After sorting the view by find, the first text spoken for the cells picked must be
			// lol's agent text.
			Assert.StartsWith("speak ha ha", spoken.ToString().Substring(spoken.ToString().IndexOf("speak")));
			// saveDataGrid must skip this empty row. That leaves 2 replacements and marks the
			// profile changed.
			table.Rows.Add(table.NewRow());
			call(popup, "saveDataGrid");
			ReplacementProfile copied = (ReplacementProfile)LibraryTests.Field(popup, "replacementProfile");
			Assert.Equal(2, copied.Replacements.Count);
			Assert.True(copied.Changed);

			DataTable inputTable = (DataTable)LibraryTests.Field(popup, "inputRPDataTable");
			int rows = table.Rows.Count, inputRows = inputTable.Rows.Count;
			grid.Focus();
			// The grid's Leave handler runs before delete, as it would when the button takes focus
			// from the grid. The delete is then confirmed with Yes.
			call(popup, "rpDataGrid_Leave", popup, EventArgs.Empty);
			Dialogs.RunAnswering(() => call(popup, "deleteRowButton_Click", popup, EventArgs.Empty), form => form.DialogResult = DialogResult.Yes);
			// lol is removed from the underlying table, leaving brb first and the blank row added
			// earlier second. The input replacements are untouched.
			Assert.Equal(new object[] { rows - 1, "brb", "", inputRows }, new object[] { table.Rows.Count, table.Rows[0][0], table.Rows[1][0].ToString(), inputTable.Rows.Count });
			popup.Dispose();
		}
	}
}
