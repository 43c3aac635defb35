/*
 * Holds the Player's preferences object and edits it through a fixed-layout dialog. At
 * construction it loads the preferences from an XML file, or builds defaults with one sample
 * knowledge base. Each time the dialog becomes visible, it saves the current preferences, refills
 * the controls from them and clears the change flags. OK copies the controls back, sets the four
 * change flags and saves again. Other code can change the preferences directly through
 * AddKnowledgeBase, SetAgent, SetVoice and UpdateSkinFile, and can read the loaded skin and the
 * hidden agent control from the public fields.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Ixlerex.Verbot4;
using Verbot4Library;

namespace Verbot4GUILibrary
{
	/// <summary>
	/// The Options dialog. It keeps the Player's preferences (v4prefs.xml in
	/// ApplicationData/Verbot4/), the chosen skin and the Microsoft Agent control, and says what
	/// changed when it was last closed with OK.
	/// </summary>
	public class PreferencesPopup : Form
	{
		public Verbot4Preferences V4Prefs;
		public Verbot4Skin Verbot4Skin;
		public AxAgentObjects.AxAgent msAgent;
		/// <summary>
		/// Key of the character in the agent control's Characters collection, read by the character
		/// property.
		/// </summary>
		public string AgentName = "Verbot4Agent";
		public string agentDefaultPath;
		public string verbotIxlerexCharacterPath;
		public bool UsedKBsChanged;
		/// <summary>
		/// The four flags describe only the last OK, since RefreshPreferences clears them whenever
		/// the dialog is shown.
		/// </summary>
		public bool SkinChanged;
		public bool AgentChanged;
		public bool AgentTTSModeChanged;

		private string verbotDataPath;
		private string prefsPath;
		private XMLToolbox prefsXMLToolbox = new XMLToolbox(typeof(Verbot4Preferences));
		private XMLToolbox skinXMLToolbox = new XMLToolbox(typeof(Verbot4Skin));

		private CheckedListBox kbListBox = new CheckedListBox();
		private Button addKBButton = new Button();
		private RadioButton characterRadioButton = new RadioButton();
		private RadioButton agentRadioButton = new RadioButton();
		private ComboBox characterComboBox = new ComboBox();
		private ComboBox voiceComboBox = new ComboBox();
		private ComboBox agentComboBox = new ComboBox();
		private ComboBox ttsModeComboBox = new ComboBox();
		private TextBox skinTextBox = new TextBox();
		private Button skinButton = new Button();
		private NumericUpDown boredomUpDown = new NumericUpDown();
		private NumericUpDown autoenterUpDown = new NumericUpDown();
		private TextBox scheduleTextBox = new TextBox();
		private Button scheduleButton = new Button();
		private Button okButton = new Button();
		private Button cancelButton = new Button();
		private OpenFileDialog openFileDialog = new OpenFileDialog();

		public PreferencesPopup(Verbot4Engine verbot4Engine) {
			// Knowledge bases, characters and ttsmodes.xml are looked for under the user's
			// documents folder, while the preferences file lives under application data.
			verbotDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Verbot4" + Path.DirectorySeparatorChar;
			verbotIxlerexCharacterPath = verbotDataPath + "IxlerexCharacters" + Path.DirectorySeparatorChar;
			// When the system directory string is empty, the application folder is used instead of
			// the system directory's parent; either way, agent characters are listed from
			// msagent\chars beneath it.
			agentDefaultPath = (Environment.SystemDirectory == "" ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) : new DirectoryInfo(Environment.SystemDirectory).Parent.FullName) + "\\msagent\\chars\\";
			prefsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Verbot4" + Path.DirectorySeparatorChar + "v4prefs.xml";

			// A null result triggers the defaults below. V4Prefs must be set before
			// AddKnowledgeBase runs, because it writes into its list.
			V4Prefs = (Verbot4Preferences)prefsXMLToolbox.LoadXML(prefsPath);
			if (V4Prefs == null) {
				V4Prefs = new Verbot4Preferences();
				V4Prefs.CharacterFile = "Plain.ccs";
				AddKnowledgeBase(verbotDataPath + "Sample.ckb");
			}
			// A skin is loaded only for a non-empty path; otherwise Verbot4Skin stays null.
			if (V4Prefs.SkinPath != "") {
				Verbot4Skin = (Verbot4Skin)skinXMLToolbox.LoadXML(V4Prefs.SkinPath);
			}

			InitializeComponent();
			// Adding the default sample knowledge base set this flag, so it is cleared here to
			// start with nothing changed.
			UsedKBsChanged = false;
		}

		/// <summary>
		/// Places every control by absolute coordinates. The agent ActiveX control is set up
		/// between BeginInit and EndInit, kept hidden at 1×1, and added to Controls so it has a
		/// host.
		/// </summary>
		private void InitializeComponent() {
			Text = "Options";
			ClientSize = new Size(460, 430);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			msAgent = new AxAgentObjects.AxAgent();
			((System.ComponentModel.ISupportInitialize)(msAgent)).BeginInit();
			msAgent.ContainingControl = this;
			msAgent.SetBounds(0, 0, 1, 1);
			msAgent.Visible = false;
			((System.ComponentModel.ISupportInitialize)(msAgent)).EndInit();

			addRow("KnowledgeBases (checked ones are used):", 8);
			kbListBox.SetBounds(8, 26, 360, 96);
			kbListBox.CheckOnClick = true;
			addKBButton.SetBounds(376, 26, 76, 23);
			addKBButton.Text = "Add...";
			addKBButton.Click += new EventHandler(addKBButton_Click);

			characterRadioButton.SetBounds(8, 130, 200, 20);
			characterRadioButton.Text = "Ixlerex Character";
			agentRadioButton.SetBounds(230, 130, 200, 20);
			agentRadioButton.Text = "Microsoft Agent";
			addRow("Character:", 158);
			characterComboBox.SetBounds(120, 156, 332, 21);
			addRow("Voice:", 184);
			voiceComboBox.SetBounds(120, 182, 332, 21);
			addRow("Agent:", 210);
			agentComboBox.SetBounds(120, 208, 332, 21);
			addRow("Agent TTS Mode:", 236);
			ttsModeComboBox.SetBounds(120, 234, 332, 21);
			foreach (ComboBox comboBox in new ComboBox[] { characterComboBox, voiceComboBox, agentComboBox, ttsModeComboBox }) {
				comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			}

			addRow("Skin file:", 270);
			skinTextBox.SetBounds(120, 268, 250, 20);
			skinButton.SetBounds(376, 267, 76, 23);
			skinButton.Text = "Browse...";
			skinButton.Click += new EventHandler(skinButton_Click);
			addRow("Boredom (minutes):", 300);
			boredomUpDown.SetBounds(160, 298, 80, 20);
			boredomUpDown.Maximum = 1440;
			addRow("Autoenter (seconds):", 326);
			autoenterUpDown.SetBounds(160, 324, 80, 20);
			autoenterUpDown.Maximum = 3600;
			addRow("Schedule file:", 354);
			scheduleTextBox.SetBounds(120, 352, 250, 20);
			scheduleButton.SetBounds(376, 351, 76, 23);
			scheduleButton.Text = "Browse...";
			scheduleButton.Click += new EventHandler(scheduleButton_Click);

			okButton.SetBounds(296, 396, 75, 25);
			okButton.Text = "OK";
			okButton.Click += new EventHandler(okButton_Click);
			cancelButton.SetBounds(377, 396, 75, 25);
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { msAgent, kbListBox, addKBButton, characterRadioButton, agentRadioButton, characterComboBox, voiceComboBox, agentComboBox, ttsModeComboBox, skinTextBox, skinButton, boredomUpDown, autoenterUpDown, scheduleTextBox, scheduleButton, okButton, cancelButton });
			VisibleChanged += new EventHandler(PreferencesPopup_VisibleChanged);
		}

		/// <summary>
		/// Adds a caption label two pixels below the given top; the labels are not kept in fields.
		/// </summary>
		private void addRow(string text, int top) {
			Label label = new Label();
			label.SetBounds(8, top + 2, 360, 16);
			label.AutoSize = true;
			label.Text = text;
			Controls.Add(label);
		}

		public AgentObjects.IAgentCtlCharacter character {
			// Looks the character up by AgentName in the agent control's Characters collection.
			get { return msAgent.Characters[AgentName]; }
		}

		/// <summary>
		/// Marks the knowledge base used, adding it to the list when it is new.
		/// </summary>
		public void AddKnowledgeBase(string path) {
			// Paths are made absolute, so the same file given relatively or absolutely finds the
			// same item, compared as Fullpath (ending in the separator) plus Filename.
			path = Path.GetFullPath(path);
			KnowledgeBaseItem kbItem = null;
			// Scans every item and keeps the last match; this method adds an item only when none
			// matches.
			foreach (KnowledgeBaseItem item in V4Prefs.KnowledgeBases) {
				if (item.Fullpath + item.Filename == path) {
					kbItem = item;
				}
			}
			if (kbItem == null) {
				kbItem = new KnowledgeBaseItem();
				kbItem.Fullpath = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar;
				kbItem.Filename = Path.GetFileName(path);
				V4Prefs.KnowledgeBases.Add(kbItem);
			}
			// An existing item is marked used again even if it was unchecked, and the flag is set
			// either way.
			kbItem.Used = true;
			UsedKBsChanged = true;
		}

		public void SetAgent(string agentFile) {
			V4Prefs.AgentFile = agentFile;
		}

		/// <summary>
		/// The character's voice by number or name, or the agent's TTS mode id.
		/// </summary>
		public void SetVoice(string voice) {
			// When an agent is in use, the string is stored unchanged as the TTS mode id.
			if (!V4Prefs.UseIxlerexCharacter) {
				V4Prefs.AgentTTSMode = voice;
				return;
			}
			int index;
			// A number is taken as a voice index; otherwise the first installed voice whose
			// description contains the trimmed text, ignoring case, is used, e.g. "david" finds a
			// voice whose description includes "David".
			if (!Int32.TryParse(voice, out index)) {
				index = -1;
				SpeechLib.ISpeechObjectTokens voices = new SpeechLib.SpVoiceClass().GetVoices("", "");
				for (int i = 0; i < voices.Count && index == -1; i++) {
					if (voices.Item(i).GetDescription(0).ToLower().Contains(voice.Trim().ToLower())) {
						index = i;
					}
				}
			}
			// An unknown name or a negative number leaves the stored voice unchanged.
			if (index >= 0) {
				V4Prefs.CharacterTTSMode = index;
			}
		}

		public void UpdateSkinFile(string skinPath) {
			V4Prefs.SkinPath = skinPath;
			// An empty path clears the skin, and the preferences are saved at once.
			Verbot4Skin = skinPath == "" ? null : (Verbot4Skin)skinXMLToolbox.LoadXML(skinPath);
			SavePreferences();
		}

		public void SavePreferences() {
			// Creates the preferences folder first, so saving also works on first run.
			Directory.CreateDirectory(Path.GetDirectoryName(prefsPath));
			prefsXMLToolbox.SaveXML(V4Prefs, prefsPath);
		}

		/// <summary>
		/// Keeps the preferences as they are now and shows them, with nothing marked changed.
		/// </summary>
		public void RefreshPreferences() {
			// Saving first writes out changes made through the public setters before the controls
			// are refilled from them.
			SavePreferences();
			fillControls();
			UsedKBsChanged = false;
			SkinChanged = false;
			AgentChanged = false;
			AgentTTSModeChanged = false;
		}

		private void PreferencesPopup_VisibleChanged(object sender, EventArgs e) {
			if (Visible) {
				RefreshPreferences();
			}
		}

		/// <summary>
		/// Items follow the order of V4Prefs.KnowledgeBases, and okButton_Click relies on that
		/// order to pair each checkbox with its item by index.
		/// </summary>
		private void fillKnowledgeBases() {
			kbListBox.Items.Clear();
			foreach (KnowledgeBaseItem item in V4Prefs.KnowledgeBases) {
				kbListBox.Items.Add(item.Fullpath + item.Filename, item.Used);
			}
		}

		private void fillControls() {
			fillKnowledgeBases();
			characterRadioButton.Checked = V4Prefs.UseIxlerexCharacter;
			agentRadioButton.Checked = !V4Prefs.UseIxlerexCharacter;
			fillFiles(characterComboBox, verbotIxlerexCharacterPath, "*.ccs", V4Prefs.CharacterFile);
			fillFiles(agentComboBox, agentDefaultPath, "*.acs", V4Prefs.AgentFile);

			voiceComboBox.Items.Clear();
			foreach (SpeechLib.SpObjectToken token in new SpeechLib.SpVoiceClass().GetVoices("", "")) {
				voiceComboBox.Items.Add(token.GetDescription(0));
			}
			// Clamps the stored index to the installed voices, e.g. index 3 with two voices
			// selects 1; with no voices the index is -1 and nothing is selected.
			voiceComboBox.SelectedIndex = Math.Min(V4Prefs.CharacterTTSMode, voiceComboBox.Items.Count - 1);

			ttsModeComboBox.Items.Clear();
			// This entry, with an empty id, is always present, so the later cast of SelectedItem
			// has an item to read.
			ttsModeComboBox.Items.Add(new TTSModeItem("Default", ""));
			TTSModes ttsModes = (TTSModes)new XMLToolbox(typeof(TTSModes)).LoadXML(verbotDataPath + "ttsmodes.xml");
			if (ttsModes != null) {
				foreach (TTSMode ttsMode in ttsModes.TTSModesList) {
					ttsModeComboBox.Items.Add(new TTSModeItem(ttsMode.Name, ttsMode.Id));
				}
			}
			ttsModeComboBox.SelectedIndex = 0;
			// Selects the last entry whose id equals the stored mode; with no match, Default stays
			// selected.
			foreach (TTSModeItem item in ttsModeComboBox.Items) {
				if (item.Id == V4Prefs.AgentTTSMode) {
					ttsModeComboBox.SelectedItem = item;
				}
			}

			skinTextBox.Text = V4Prefs.SkinPath;
			// Stored values are clamped to the boxes' ranges, because Value rejects numbers
			// outside Minimum and Maximum.
			boredomUpDown.Value = Math.Max(0, Math.Min(V4Prefs.BoredomResponseTime, 1440));
			autoenterUpDown.Value = Math.Max(0, Math.Min(V4Prefs.AutoenterTime, 3600));
			scheduleTextBox.Text = V4Prefs.ScheduleFilePath;
		}

		/// <summary>
		/// Lists the matching file names in the folder, adds the saved choice when it is not among
		/// them so a missing file still shows, and selects it; an empty choice leaves nothing
		/// selected.
		/// </summary>
		private static void fillFiles(ComboBox comboBox, string folder, string pattern, string selected) {
			comboBox.Items.Clear();
			if (Directory.Exists(folder)) {
				foreach (string file in Directory.GetFiles(folder, pattern)) {
					comboBox.Items.Add(Path.GetFileName(file));
				}
			}
			if (selected != "" && !comboBox.Items.Contains(selected)) {
				comboBox.Items.Add(selected);
			}
			comboBox.SelectedItem = selected;
		}

		private void okButton_Click(object sender, EventArgs e) {
			for (int i = 0; i < kbListBox.Items.Count; i++) {
				KnowledgeBaseItem item = (KnowledgeBaseItem)V4Prefs.KnowledgeBases[i];
				if (item.Used != kbListBox.GetItemChecked(i)) {
					item.Used = kbListBox.GetItemChecked(i);
					UsedKBsChanged = true;
				}
			}
			// With no selection, the stored file is kept.
			string characterFile = characterComboBox.SelectedItem == null ? V4Prefs.CharacterFile : characterComboBox.SelectedItem.ToString();
			string agentFile = agentComboBox.SelectedItem == null ? V4Prefs.AgentFile : agentComboBox.SelectedItem.ToString();
			// Computed before the assignments below, so it compares the old stored values with the
			// controls.
			AgentChanged = V4Prefs.UseIxlerexCharacter != characterRadioButton.Checked || V4Prefs.CharacterFile != characterFile || V4Prefs.AgentFile != agentFile;
			V4Prefs.UseIxlerexCharacter = characterRadioButton.Checked;
			V4Prefs.CharacterFile = characterFile;
			V4Prefs.AgentFile = agentFile;

			string ttsMode = ((TTSModeItem)ttsModeComboBox.SelectedItem).Id;
			// Set by a change in either the character voice or the agent TTS mode; a voice
			// selection of -1 is stored as 0.
			AgentTTSModeChanged = V4Prefs.CharacterTTSMode != voiceComboBox.SelectedIndex || V4Prefs.AgentTTSMode != ttsMode;
			V4Prefs.CharacterTTSMode = Math.Max(voiceComboBox.SelectedIndex, 0);
			V4Prefs.AgentTTSMode = ttsMode;

			// Compared before UpdateSkinFile changes SkinPath; both branches save exactly once,
			// UpdateSkinFile through its own SavePreferences call.
			SkinChanged = V4Prefs.SkinPath != skinTextBox.Text.Trim();
			V4Prefs.BoredomResponseTime = typedNumber(boredomUpDown);
			V4Prefs.AutoenterTime = typedNumber(autoenterUpDown);
			V4Prefs.ScheduleFilePath = scheduleTextBox.Text.Trim();
			if (SkinChanged) {
				UpdateSkinFile(skinTextBox.Text.Trim());
			} else {
				SavePreferences();
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// The number typed into the box, within its Minimum and Maximum: Mono takes typed text into
		/// Value only on Enter or the arrows.
		/// </summary>
		private static int typedNumber(NumericUpDown upDown) {
			// E.g. typing 2000 in the boredom box gives 1440; text that does not parse leaves
			// Value as it was.
			decimal typed;
			if (decimal.TryParse(upDown.Text, out typed)) {
				upDown.Value = Math.Max(upDown.Minimum, Math.Min(typed, upDown.Maximum));
			}
			return (int)upDown.Value;
		}

		private void addKBButton_Click(object sender, EventArgs e) {
			// Offers .vkb files as well as .ckb files only when the registration checksum passes.
			openFileDialog.Filter = new RegCodeToolbox(prefsXMLToolbox).RegistrationCodeChecksumPassed() ? "All KnowledgeBases (*.vkb; *.ckb)|*.vkb;*.ckb" : "Compiled Verbot Knowledge Bases (*.ckb)|*.ckb";
			openFileDialog.InitialDirectory = verbotDataPath;
			if (openFileDialog.ShowDialog(this) == DialogResult.OK) {
				AddKnowledgeBase(openFileDialog.FileName);
				// Refills the list so the new or re-marked item shows checked.
				fillKnowledgeBases();
			}
		}

		private void skinButton_Click(object sender, EventArgs e) {
			openFileDialog.Filter = "Verbot Skins (*.vsk)|*.vsk";
			openFileDialog.InitialDirectory = verbotDataPath;
			if (openFileDialog.ShowDialog(this) == DialogResult.OK) {
				skinTextBox.Text = openFileDialog.FileName;
			}
		}

		private void scheduleButton_Click(object sender, EventArgs e) {
			openFileDialog.Filter = "Schedule files (*.xml)|*.xml|All files (*.*)|*.*";
			openFileDialog.InitialDirectory = verbotDataPath;
			if (openFileDialog.ShowDialog(this) == DialogResult.OK) {
				scheduleTextBox.Text = openFileDialog.FileName;
			}
		}
	}
}
