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
			Assert.Contains("Compile Successful", Dialogs.RunClosingMessageBoxes(() => call(popup, "menuItemCompile_Click", popup, EventArgs.Empty)));

			((TextBox)LibraryTests.Field(popup, "newFunctionNameTextBox")).Text = "Broken";
			call(popup, "addNewFunction");
			((ListBox)LibraryTests.Field(popup, "functionsListBox")).SelectedIndex = 1;
			((RichTextBox)LibraryTests.Field(popup, "functionTextRichTextBox")).Text = "return nothing;";
			call(popup, "saveFunctionDetails");
			Assert.EndsWith(" *", popup.Text);
			Assert.Equal("return nothing;", ((Function)((CodeModule)LibraryTests.Field(popup, "codeModule")).Functions[1]).Code);
			Assert.Contains("Errors on Compile", Dialogs.RunClosingMessageBoxes(() => call(popup, "menuItemCompile_Click", popup, EventArgs.Empty)));
			Assert.Contains("Not Registered", Dialogs.RunClosingMessageBoxes(() => call(popup, "saveMenuItem_Click", popup, EventArgs.Empty)));
			Assert.Equal(module.Functions.Count, ((CodeModule)new XMLToolbox(typeof(CodeModule)).LoadXML(path)).Functions.Count);
			popup.Dispose();
		}

		[Fact]
		public void MergeJoinsDuplicateInputsAddsNewRulesAndRenewsIds()
		{
			KnowledgeBase dest = new KnowledgeBase();
			Rule greeting = EngineTests.MakeRule("1", "hello", "Hi!");
			greeting.Children.Add(EngineTests.MakeRule("3", "how are you", "Fine."));
			dest.Rules.Add(greeting);
			dest.Rules.Add(EngineTests.MakeRule("2", "weather", "Sunny."));
			KnowledgeBase source = new KnowledgeBase();
			Rule hi = EngineTests.MakeRule("7", "Hello", "Hey there!");
			hi.Inputs.Add(new Input { Id = "b", Text = "hey" });
			hi.Children.Add(EngineTests.MakeRule("8", "How are you", "Good."));
			hi.Children.Add(EngineTests.MakeRule("9", "bye", "Bye."));
			source.Rules.Add(hi);
			source.Rules.Add(EngineTests.MakeRule("2", "i am hungry", "Eat."));

			MergeKnowledgeBasesPopup popup = new MergeKnowledgeBasesPopup(dest);
			popup.Show();
			popup.kbSource = source;
			call(popup, "doInit");
			call(popup, "performKnowledgeBaseMerge");

			Assert.Equal(new[] { "hello", "hey" }, Array.ConvertAll(greeting.Inputs.ToArray(), i => ((Input)i).Text));
			Assert.Equal(2, greeting.Children.Count);
			Assert.Equal(2, ((Rule)greeting.Children[0]).Outputs.Count);
			Assert.Equal(3, dest.Rules.Count);
			Rule food = (Rule)dest.Rules[2];
			Assert.NotEqual("2", food.Id);
			Assert.Same(food, dest.GetRule(food.Id));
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
			call(popup, "openFileDialog_FileOk", popup, new CancelEventArgs());
			Assert.Equal("420", ((TextBox)LibraryTests.Field(popup, "windowHeightTextBox")).Text);
			Assert.False(((CheckBox)LibraryTests.Field(popup, "allowResizeCheckBox")).Checked);
			Assert.Equal(System.Drawing.Color.Red.ToArgb(), ((Panel)LibraryTests.Field(popup, "inputTextColorPanel")).BackColor.ToArgb());
			Assert.True(((ComboBox)LibraryTests.Field(popup, "agentTTSModeComboBox")).Items.Count > 0);
			File.Delete(path);
			Assert.Contains("Not Registered", Dialogs.RunClosingMessageBoxes(() => call(popup, "saveMenuItem_Click", popup, EventArgs.Empty)));
			Assert.False(File.Exists(path));
			popup.Dispose();
		}

		[Fact]
		public void ReplacementGridsSpeakDeleteAndCopyBackWithoutBlankRows()
		{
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
			grid.CurrentCell = new DataGridCell(1, 0);
			TextWriter console = Console.Out;
			StringWriter spoken = new StringWriter();
			Console.SetOut(spoken);
			call(popup, "speakButton_Click", popup, EventArgs.Empty);
			Console.SetOut(console);
			Assert.Contains("speak be right back", spoken.ToString());

			DataTable table = (DataTable)LibraryTests.Field(popup, "rpDataTable");
			table.Rows.Add(table.NewRow());
			call(popup, "saveDataGrid");
			ReplacementProfile copied = (ReplacementProfile)LibraryTests.Field(popup, "replacementProfile");
			Assert.Equal(2, copied.Replacements.Count);
			Assert.True(copied.Changed);

			DataTable inputTable = (DataTable)LibraryTests.Field(popup, "inputRPDataTable");
			int rows = table.Rows.Count, inputRows = inputTable.Rows.Count;
			grid.Focus();
			call(popup, "rpDataGrid_Leave", popup, EventArgs.Empty);
			Dialogs.RunAnswering(() => call(popup, "deleteRowButton_Click", popup, EventArgs.Empty), form => form.DialogResult = DialogResult.Yes);
			Assert.Equal(new object[] { rows - 1, "lol", "", inputRows }, new object[] { table.Rows.Count, table.Rows[0][0], table.Rows[1][0].ToString(), inputTable.Rows.Count });
			popup.Dispose();
		}
	}
}
