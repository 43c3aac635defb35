/*
 * Edits a single Verbot4Skin through this dialog. refreshSkinComponents copies the skin into the
 * controls while inRefresh is set. Each user edit goes through setChanged, which sets the skin's
 * Changed flag and rebuilds the title. saveSkinFile copies the controls back into the skin with
 * saveSkinData and writes it through RegCodeToolbox. Agents come from .acs files, characters from
 * .ccs files under the data folder, and voices from SAPI. An agent's TTS mode, speed and pitch are
 * read by briefly loading it into the msAgent control under a fixed key.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;

using System.Windows.Forms;

using Ixlerex.Verbot4;
using Verbot4Library;

using SpeechLib;

namespace Ixlerex.Verbot4
{
	/// <summary>
	/// This is the form that edits one Verbot4Skin at a time. Colours are held in the panels and
	/// copied into the skin by saveSkinData, and every other control is filled from the skin by
	/// refreshSkinComponents.
	/// </summary>
	public class SkinEditorPopup : System.Windows.Forms.Form
	{
		/// <summary>
		/// Replaced on each call to refreshCharacterVoiceDropDown, where it lists the installed
		/// SAPI voices.
		/// </summary>
		SpVoice voice;
		/// <summary>
		/// The skin being edited. newSkin and openFileDialog_FileOk replace it. Its Changed flag
		/// drives the title star and the save prompt when the form closes.
		/// </summary>
		private Verbot4Skin verbot4Skin;
		/// <summary>
		/// Typed for Verbot4Skin. It loads skin files, and its load and save errors reach the two
		/// handlers wired in the constructor.
		/// </summary>
		private XMLToolbox xmlToolbox;
		/// <summary>
		/// Reads ttsmodes.xml from the data folder when the TTS mode list is rebuilt.
		/// </summary>
		private XMLToolbox ttsModesXMLToolbox;
		/// <summary>
		/// Does the actual write in saveSkinFile. Its boolean result decides whether the skin stays
		/// marked as changed.
		/// </summary>
		private RegCodeToolbox regCodeToolbox;
		/// <summary>
		/// The constructor sets this. It must end in a separator because relative character paths
		/// are appended directly. refreshAvailableCharacters does nothing while it is empty.
		/// </summary>
		public string verbotIxlerexCharacterPath = "";

		/// <summary>
		/// This holds "Untitled" until the skin is saved or opened, then the full file path. Save
		/// and the toolbar button branch on this exact text.
		/// </summary>
		string skinName = "Untitled";		// Name of the loaded skin

		// Defaults
		private string dataDirName = "Verbot4";
		private string verbotDataPath = "";
		/// <summary>
		/// Every agent path is this folder plus a file name, so it ends in "\\". For example, a
		/// system directory of C:\WINNT\system32 gives C:\WINNT\msagent\chars\. An empty system
		/// directory falls back to the application's base directory.
		/// </summary>
		private string agentDefaultPath = "";
		/// <summary>
		/// Both filters use the dialog format of description|patterns.
		/// </summary>
		private string backgroundImageFilter = "Image Files (*.bmp; *.gif; *.jpg; *.jpeg; *.png)|*.bmp;*.gif;*.jpg;*.jpeg;*.png";
		private string skinFileFilter = "Verbot Skin Files (*.vsk)|*.vsk";
		/// <summary>
		/// The first part of the title that refreshForm builds.
		/// </summary>
		private string formName = "Verbot Skin Editor";
		/// <summary>
		/// True only while refreshSkinComponents runs. setChanged and
		/// agentComboBox_SelectedIndexChanged ignore the events that fire during that time.
		/// </summary>
		private bool inRefresh = false;

		/// <summary>
		/// Reads the flag straight from the skin object, so it reflects the most recently loaded or
		/// created skin.
		/// </summary>
		public bool Changed
		{
			get{return verbot4Skin.Changed;}
		}

		/// <summary>
		/// These controls are created and their events wired in InitializeComponent.
		/// </summary>
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.Label agentLabel;
		private System.Windows.Forms.ComboBox agentComboBox;
		private System.Windows.Forms.Label windowHeightLabel;
		private System.Windows.Forms.Label windowHeightNoteLabel;
		private System.Windows.Forms.Label windowWidthNodeLabel;
		private System.Windows.Forms.TextBox windowWidthTextBox;
		private System.Windows.Forms.Label windowWidthLabel;
		private System.Windows.Forms.Label backgroundImageLabel;
		private System.Windows.Forms.TextBox backgroundImageTextBox;
		private System.Windows.Forms.GroupBox inputTextColorGroupBox;
		private System.Windows.Forms.GroupBox inputBackgroundColorGroupBox;
		private System.Windows.Forms.Button inputBackgroundColorButton;
		private System.Windows.Forms.Panel inputBackgroundColorPanel;
		private System.Windows.Forms.Label inputFontLabel;
		private System.Windows.Forms.TextBox inputFontTextBox;
		private System.Windows.Forms.Button inputFontButton;
		private System.Windows.Forms.Button outputFontButton;
		private System.Windows.Forms.TextBox outputFontTextBox;
		private System.Windows.Forms.Label outputFontLabel;
		private System.Windows.Forms.GroupBox outputTextColorGroupBox;
		private System.Windows.Forms.Button outputTextColorButton;
		private System.Windows.Forms.Panel outputTextColorPanel;
		private System.Windows.Forms.GroupBox outputBackgroundColorGroupBox;
		private System.Windows.Forms.Button outputBackgroundColorButton;
		private System.Windows.Forms.Button inputTextColorButton;
		private System.Windows.Forms.Panel inputTextColorPanel;
		private System.Windows.Forms.FontDialog inputFontDialog;
		private System.Windows.Forms.FontDialog outputFontDialog;
		private System.Windows.Forms.ColorDialog colorDialog;
		private System.Windows.Forms.Button backgroundImageButton;
		private System.Windows.Forms.OpenFileDialog backgroundImageOpenFileDialog;
		private System.Windows.Forms.CheckBox allowResizeCheckBox;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.TextBox windowHeightTextBox;
		/// <summary>
		/// Used only as a loader. Characters are loaded into it to read their TTS mode, speed and
		/// pitch, then unloaded.
		/// </summary>
		private AxAgentObjects.AxAgent msAgent;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem newMenuItem;
		private System.Windows.Forms.MenuItem openMenuItem;
		private System.Windows.Forms.MenuItem separatorMenuItem1;
		private System.Windows.Forms.MenuItem saveMenuItem;
		private System.Windows.Forms.MenuItem saveAsMenuItem;
		private System.Windows.Forms.MenuItem separatorMenuItem2;
		private System.Windows.Forms.MenuItem closeMenuItem;
		private System.Windows.Forms.Panel outputBackgroundColorPanel;
		private System.Windows.Forms.GroupBox appBackgroundColorGroupBox;
		private System.Windows.Forms.Button appBackgroundColorButton;
		private System.Windows.Forms.Panel appBackgroundColorPanel;
		private System.Windows.Forms.GroupBox agentBackgroundColorGroupBox;
		private System.Windows.Forms.Button agentBackgroundColorButton;
		private System.Windows.Forms.Panel agentBackgroundColorPanel;
		private System.Windows.Forms.Panel toolboxButtonPanel;
		private System.Windows.Forms.Button newButton;
		private System.Windows.Forms.Button openButton;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.GroupBox agentAttributesGroupBox;
		private System.Windows.Forms.TrackBar speedTrackBar;
		private System.Windows.Forms.Label pitchLabel;
		private System.Windows.Forms.Label speedLabel;
		private System.Windows.Forms.ComboBox agentTTSModeComboBox;
		private System.Windows.Forms.Label agentTTSModeLabel;
		private System.Windows.Forms.Button defaultSpeedAndPitchbutton;
		private System.Windows.Forms.TextBox speedTextBox;
		private System.Windows.Forms.TextBox pitchTextBox;
		private System.Windows.Forms.TrackBar pitchTrackBar;
		private System.Windows.Forms.ToolTip sliderToolTip;
		private System.Windows.Forms.Label backgroundImageNoteLabel;
		private System.Windows.Forms.Panel panelAgentCharacter;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panelAgentCustomizeTop;
		private System.Windows.Forms.Label labelAvatarToUse;
		private System.Windows.Forms.RadioButton radioButtonMicrosoftAgents;
		private System.Windows.Forms.RadioButton radioButtonIxlerexCharacters;
		private System.Windows.Forms.TabControl tabControlAvatars;
		private System.Windows.Forms.TabPage tabPageIxlerexCharacters;
		private System.Windows.Forms.TabPage tabPageMSAgents;
		private System.Windows.Forms.ComboBox comboBoxIxlerexCharacterVoices;
		private System.Windows.Forms.Label labelIxlerexCharacterVoiceMode;
		private System.Windows.Forms.ComboBox comboBoxIxlerexCharacters;
		private System.Windows.Forms.Label labelCharacter;

		/// <summary>
		/// Holds sliderToolTip and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Skin Editor Pop Class
		/// </summary>
		public SkinEditorPopup()
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// A skin must exist before the Load event, because the refresh methods and Changed
			// read it.
			verbot4Skin = new Verbot4Skin();

			// The same toolbox reports load and save failures through events rather than throwing
			// to the caller.
			xmlToolbox = new XMLToolbox(typeof(Verbot4Skin));
			xmlToolbox.OnXmlLoadError += new XMLToolbox.XmlLoadError(xmlToolbox_OnXmlLoadError);
			xmlToolbox.OnXmlSaveError +=new XMLToolbox.XmlSaveError(xmlToolbox_OnXmlSaveError);

			ttsModesXMLToolbox = new XMLToolbox(typeof(TTSModes));
			// Shares the skin XMLToolbox instance rather than creating its own.
			regCodeToolbox = new RegCodeToolbox(xmlToolbox);

			// fiture out where the agents are on the system... in theory they
			// would be in the standarrd window's system32 directory but they
			// are not (in win2000).
			// Instead they are in \winnt\msagent\chars\
			agentDefaultPath = (System.Environment.SystemDirectory == "" ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) : new DirectoryInfo(System.Environment.SystemDirectory).Parent.FullName) + "\\msagent\\chars\\";

			// The path ends in a separator, e.g. "...\Documents\Verbot4\", so names like
			// "ttsmodes.xml" and "IxlerexCharacters" are appended directly.
			verbotDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + dataDirName + Path.DirectorySeparatorChar;

			// All three dialogs open in the data folder computed above.
			backgroundImageOpenFileDialog.Filter = backgroundImageFilter;
			backgroundImageOpenFileDialog.InitialDirectory = verbotDataPath;

			saveFileDialog.Filter = skinFileFilter;
			saveFileDialog.InitialDirectory = verbotDataPath;

			openFileDialog.Filter = skinFileFilter;
			openFileDialog.InitialDirectory = verbotDataPath;

			// For example, ...\Documents\Verbot4\IxlerexCharacters\. The trailing separator lets
			// populateAvailableCharactersRecursive append paths such as "Sub\bob.ccs" directly.
			verbotIxlerexCharacterPath = verbotDataPath + "IxlerexCharacters" + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The container is disposed only on an explicit Dispose, not during finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SkinEditorPopup));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.newMenuItem = new System.Windows.Forms.MenuItem();
			this.openMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem1 = new System.Windows.Forms.MenuItem();
			this.saveMenuItem = new System.Windows.Forms.MenuItem();
			this.saveAsMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem2 = new System.Windows.Forms.MenuItem();
			this.closeMenuItem = new System.Windows.Forms.MenuItem();
			this.agentLabel = new System.Windows.Forms.Label();
			this.agentComboBox = new System.Windows.Forms.ComboBox();
			this.windowHeightLabel = new System.Windows.Forms.Label();
			this.windowHeightTextBox = new System.Windows.Forms.TextBox();
			this.windowHeightNoteLabel = new System.Windows.Forms.Label();
			this.windowWidthNodeLabel = new System.Windows.Forms.Label();
			this.windowWidthTextBox = new System.Windows.Forms.TextBox();
			this.windowWidthLabel = new System.Windows.Forms.Label();
			this.backgroundImageLabel = new System.Windows.Forms.Label();
			this.backgroundImageTextBox = new System.Windows.Forms.TextBox();
			this.inputTextColorGroupBox = new System.Windows.Forms.GroupBox();
			this.inputTextColorButton = new System.Windows.Forms.Button();
			this.inputTextColorPanel = new System.Windows.Forms.Panel();
			this.inputBackgroundColorGroupBox = new System.Windows.Forms.GroupBox();
			this.inputBackgroundColorButton = new System.Windows.Forms.Button();
			this.inputBackgroundColorPanel = new System.Windows.Forms.Panel();
			this.inputFontLabel = new System.Windows.Forms.Label();
			this.inputFontDialog = new System.Windows.Forms.FontDialog();
			this.inputFontTextBox = new System.Windows.Forms.TextBox();
			this.inputFontButton = new System.Windows.Forms.Button();
			this.outputFontButton = new System.Windows.Forms.Button();
			this.outputFontTextBox = new System.Windows.Forms.TextBox();
			this.outputFontLabel = new System.Windows.Forms.Label();
			this.outputTextColorGroupBox = new System.Windows.Forms.GroupBox();
			this.outputTextColorButton = new System.Windows.Forms.Button();
			this.outputTextColorPanel = new System.Windows.Forms.Panel();
			this.outputBackgroundColorGroupBox = new System.Windows.Forms.GroupBox();
			this.outputBackgroundColorButton = new System.Windows.Forms.Button();
			this.outputBackgroundColorPanel = new System.Windows.Forms.Panel();
			this.outputFontDialog = new System.Windows.Forms.FontDialog();
			this.backgroundImageButton = new System.Windows.Forms.Button();
			this.allowResizeCheckBox = new System.Windows.Forms.CheckBox();
			this.backgroundImageOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.colorDialog = new System.Windows.Forms.ColorDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.msAgent = new AxAgentObjects.AxAgent();
			this.appBackgroundColorGroupBox = new System.Windows.Forms.GroupBox();
			this.appBackgroundColorButton = new System.Windows.Forms.Button();
			this.appBackgroundColorPanel = new System.Windows.Forms.Panel();
			this.agentBackgroundColorGroupBox = new System.Windows.Forms.GroupBox();
			this.agentBackgroundColorButton = new System.Windows.Forms.Button();
			this.agentBackgroundColorPanel = new System.Windows.Forms.Panel();
			this.toolboxButtonPanel = new System.Windows.Forms.Panel();
			this.newButton = new System.Windows.Forms.Button();
			this.openButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.agentAttributesGroupBox = new System.Windows.Forms.GroupBox();
			this.speedTrackBar = new System.Windows.Forms.TrackBar();
			this.pitchLabel = new System.Windows.Forms.Label();
			this.speedLabel = new System.Windows.Forms.Label();
			this.agentTTSModeComboBox = new System.Windows.Forms.ComboBox();
			this.agentTTSModeLabel = new System.Windows.Forms.Label();
			this.defaultSpeedAndPitchbutton = new System.Windows.Forms.Button();
			this.speedTextBox = new System.Windows.Forms.TextBox();
			this.pitchTextBox = new System.Windows.Forms.TextBox();
			this.pitchTrackBar = new System.Windows.Forms.TrackBar();
			this.sliderToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.backgroundImageNoteLabel = new System.Windows.Forms.Label();
			this.panelAgentCharacter = new System.Windows.Forms.Panel();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panelAgentCustomizeTop = new System.Windows.Forms.Panel();
			this.labelAvatarToUse = new System.Windows.Forms.Label();
			this.radioButtonMicrosoftAgents = new System.Windows.Forms.RadioButton();
			this.radioButtonIxlerexCharacters = new System.Windows.Forms.RadioButton();
			this.tabControlAvatars = new System.Windows.Forms.TabControl();
			this.tabPageIxlerexCharacters = new System.Windows.Forms.TabPage();
			this.tabPageMSAgents = new System.Windows.Forms.TabPage();
			this.comboBoxIxlerexCharacterVoices = new System.Windows.Forms.ComboBox();
			this.labelIxlerexCharacterVoiceMode = new System.Windows.Forms.Label();
			this.comboBoxIxlerexCharacters = new System.Windows.Forms.ComboBox();
			this.labelCharacter = new System.Windows.Forms.Label();
			this.inputTextColorGroupBox.SuspendLayout();
			this.inputBackgroundColorGroupBox.SuspendLayout();
			this.outputTextColorGroupBox.SuspendLayout();
			this.outputBackgroundColorGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.msAgent)).BeginInit();
			this.appBackgroundColorGroupBox.SuspendLayout();
			this.agentBackgroundColorGroupBox.SuspendLayout();
			this.toolboxButtonPanel.SuspendLayout();
			this.agentAttributesGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.speedTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pitchTrackBar)).BeginInit();
			this.panelAgentCharacter.SuspendLayout();
			this.panelBottom.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panelAgentCustomizeTop.SuspendLayout();
			this.tabControlAvatars.SuspendLayout();
			this.tabPageIxlerexCharacters.SuspendLayout();
			this.tabPageMSAgents.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.fileMenuItem});
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.newMenuItem,
																						 this.openMenuItem,
																						 this.separatorMenuItem1,
																						 this.saveMenuItem,
																						 this.saveAsMenuItem,
																						 this.separatorMenuItem2,
																						 this.closeMenuItem});
			this.fileMenuItem.Text = "File";
			// 
			// newMenuItem
			// 
			this.newMenuItem.Index = 0;
			this.newMenuItem.Text = "New";
			this.newMenuItem.Click += new System.EventHandler(this.newMenuItem_Click);
			// 
			// openMenuItem
			// 
			this.openMenuItem.Index = 1;
			this.openMenuItem.Text = "Open";
			this.openMenuItem.Click += new System.EventHandler(this.openMenuItem_Click);
			// 
			// separatorMenuItem1
			// 
			this.separatorMenuItem1.Index = 2;
			this.separatorMenuItem1.Text = "-";
			// 
			// saveMenuItem
			// 
			this.saveMenuItem.Index = 3;
			this.saveMenuItem.Text = "Save";
			this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
			// 
			// saveAsMenuItem
			// 
			this.saveAsMenuItem.Index = 4;
			this.saveAsMenuItem.Text = "Save As...";
			this.saveAsMenuItem.Click += new System.EventHandler(this.saveAsMenuItem_Click);
			// 
			// separatorMenuItem2
			// 
			this.separatorMenuItem2.Index = 5;
			this.separatorMenuItem2.Text = "-";
			// 
			// closeMenuItem
			// 
			this.closeMenuItem.Index = 6;
			this.closeMenuItem.Text = "Close";
			this.closeMenuItem.Click += new System.EventHandler(this.closeMenuItem_Click);
			// 
			// agentLabel
			// 
			this.agentLabel.Location = new System.Drawing.Point(8, 8);
			this.agentLabel.Name = "agentLabel";
			this.agentLabel.Size = new System.Drawing.Size(72, 18);
			this.agentLabel.TabIndex = 0;
			this.agentLabel.Text = "Agent to use:";
			// 
			// agentComboBox
			// 
			this.agentComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.agentComboBox.Location = new System.Drawing.Point(88, 8);
			this.agentComboBox.Name = "agentComboBox";
			this.agentComboBox.Size = new System.Drawing.Size(392, 21);
			this.agentComboBox.TabIndex = 1;
			this.agentComboBox.SelectedIndexChanged += new System.EventHandler(this.agentComboBox_SelectedIndexChanged);
			// 
			// windowHeightLabel
			// 
			this.windowHeightLabel.Location = new System.Drawing.Point(8, 8);
			this.windowHeightLabel.Name = "windowHeightLabel";
			this.windowHeightLabel.Size = new System.Drawing.Size(88, 16);
			this.windowHeightLabel.TabIndex = 2;
			this.windowHeightLabel.Text = "Window Height:";
			// 
			// windowHeightTextBox
			// 
			this.windowHeightTextBox.Location = new System.Drawing.Point(104, 8);
			this.windowHeightTextBox.Name = "windowHeightTextBox";
			this.windowHeightTextBox.Size = new System.Drawing.Size(64, 20);
			this.windowHeightTextBox.TabIndex = 3;
			this.windowHeightTextBox.Text = "0";
			this.windowHeightTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.windowHeightTextBox_KeyPress);
			this.windowHeightTextBox.TextChanged += new System.EventHandler(this.windowHeightTextBox_TextChanged);
			// 
			// windowHeightNoteLabel
			// 
			this.windowHeightNoteLabel.Location = new System.Drawing.Point(168, 8);
			this.windowHeightNoteLabel.Name = "windowHeightNoteLabel";
			this.windowHeightNoteLabel.Size = new System.Drawing.Size(152, 19);
			this.windowHeightNoteLabel.TabIndex = 4;
			this.windowHeightNoteLabel.Text = "Use \"0\" to not change size";
			// 
			// windowWidthNodeLabel
			// 
			this.windowWidthNodeLabel.Location = new System.Drawing.Point(168, 32);
			this.windowWidthNodeLabel.Name = "windowWidthNodeLabel";
			this.windowWidthNodeLabel.Size = new System.Drawing.Size(152, 19);
			this.windowWidthNodeLabel.TabIndex = 7;
			this.windowWidthNodeLabel.Text = "Use \"0\" to not change size";
			// 
			// windowWidthTextBox
			// 
			this.windowWidthTextBox.Location = new System.Drawing.Point(104, 32);
			this.windowWidthTextBox.Name = "windowWidthTextBox";
			this.windowWidthTextBox.Size = new System.Drawing.Size(64, 20);
			this.windowWidthTextBox.TabIndex = 6;
			this.windowWidthTextBox.Text = "0";
			this.windowWidthTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.windowWidthTextBox_KeyPress);
			this.windowWidthTextBox.TextChanged += new System.EventHandler(this.windowWidthTextBox_TextChanged);
			// 
			// windowWidthLabel
			// 
			this.windowWidthLabel.Location = new System.Drawing.Point(8, 32);
			this.windowWidthLabel.Name = "windowWidthLabel";
			this.windowWidthLabel.Size = new System.Drawing.Size(88, 16);
			this.windowWidthLabel.TabIndex = 5;
			this.windowWidthLabel.Text = "Window Width:";
			// 
			// backgroundImageLabel
			// 
			this.backgroundImageLabel.Location = new System.Drawing.Point(8, 144);
			this.backgroundImageLabel.Name = "backgroundImageLabel";
			this.backgroundImageLabel.Size = new System.Drawing.Size(152, 16);
			this.backgroundImageLabel.TabIndex = 8;
			this.backgroundImageLabel.Text = "Background Image Filename:";
			// 
			// backgroundImageTextBox
			// 
			this.backgroundImageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.backgroundImageTextBox.BackColor = System.Drawing.SystemColors.HighlightText;
			this.backgroundImageTextBox.Location = new System.Drawing.Point(152, 144);
			this.backgroundImageTextBox.Name = "backgroundImageTextBox";
			this.backgroundImageTextBox.Size = new System.Drawing.Size(256, 20);
			this.backgroundImageTextBox.TabIndex = 9;
			this.backgroundImageTextBox.Text = "";
			this.backgroundImageTextBox.TextChanged += new System.EventHandler(this.backgroundImageTextBox_TextChanged);
			// 
			// inputTextColorGroupBox
			// 
			this.inputTextColorGroupBox.Controls.Add(this.inputTextColorButton);
			this.inputTextColorGroupBox.Controls.Add(this.inputTextColorPanel);
			this.inputTextColorGroupBox.Location = new System.Drawing.Point(8, 192);
			this.inputTextColorGroupBox.Name = "inputTextColorGroupBox";
			this.inputTextColorGroupBox.Size = new System.Drawing.Size(152, 104);
			this.inputTextColorGroupBox.TabIndex = 10;
			this.inputTextColorGroupBox.TabStop = false;
			this.inputTextColorGroupBox.Text = "Input Text Color";
			// 
			// inputTextColorButton
			// 
			this.inputTextColorButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.inputTextColorButton.Location = new System.Drawing.Point(8, 16);
			this.inputTextColorButton.Name = "inputTextColorButton";
			this.inputTextColorButton.Size = new System.Drawing.Size(136, 23);
			this.inputTextColorButton.TabIndex = 11;
			this.inputTextColorButton.Text = "Choose Color";
			this.inputTextColorButton.Click += new System.EventHandler(this.inputTextColorButton_Click);
			// 
			// inputTextColorPanel
			// 
			this.inputTextColorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.inputTextColorPanel.BackColor = System.Drawing.SystemColors.ControlText;
			this.inputTextColorPanel.Location = new System.Drawing.Point(8, 48);
			this.inputTextColorPanel.Name = "inputTextColorPanel";
			this.inputTextColorPanel.Size = new System.Drawing.Size(136, 48);
			this.inputTextColorPanel.TabIndex = 11;
			this.inputTextColorPanel.Click += new System.EventHandler(this.inputTextColorPanel_Click);
			// 
			// inputBackgroundColorGroupBox
			// 
			this.inputBackgroundColorGroupBox.Controls.Add(this.inputBackgroundColorButton);
			this.inputBackgroundColorGroupBox.Controls.Add(this.inputBackgroundColorPanel);
			this.inputBackgroundColorGroupBox.Location = new System.Drawing.Point(160, 192);
			this.inputBackgroundColorGroupBox.Name = "inputBackgroundColorGroupBox";
			this.inputBackgroundColorGroupBox.Size = new System.Drawing.Size(152, 104);
			this.inputBackgroundColorGroupBox.TabIndex = 11;
			this.inputBackgroundColorGroupBox.TabStop = false;
			this.inputBackgroundColorGroupBox.Text = "Input Background Color";
			// 
			// inputBackgroundColorButton
			// 
			this.inputBackgroundColorButton.Location = new System.Drawing.Point(8, 16);
			this.inputBackgroundColorButton.Name = "inputBackgroundColorButton";
			this.inputBackgroundColorButton.Size = new System.Drawing.Size(136, 23);
			this.inputBackgroundColorButton.TabIndex = 11;
			this.inputBackgroundColorButton.Text = "Choose Color";
			this.inputBackgroundColorButton.Click += new System.EventHandler(this.inputBackgroundColorButton_Click);
			// 
			// inputBackgroundColorPanel
			// 
			this.inputBackgroundColorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.inputBackgroundColorPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.inputBackgroundColorPanel.Location = new System.Drawing.Point(8, 48);
			this.inputBackgroundColorPanel.Name = "inputBackgroundColorPanel";
			this.inputBackgroundColorPanel.Size = new System.Drawing.Size(136, 48);
			this.inputBackgroundColorPanel.TabIndex = 11;
			this.inputBackgroundColorPanel.Click += new System.EventHandler(this.inputBackgroundColorPanel_Click);
			// 
			// inputFontLabel
			// 
			this.inputFontLabel.Location = new System.Drawing.Point(8, 80);
			this.inputFontLabel.Name = "inputFontLabel";
			this.inputFontLabel.Size = new System.Drawing.Size(88, 16);
			this.inputFontLabel.TabIndex = 12;
			this.inputFontLabel.Text = "Input Text Font:";
			// 
			// inputFontTextBox
			// 
			this.inputFontTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.inputFontTextBox.BackColor = System.Drawing.SystemColors.HighlightText;
			this.inputFontTextBox.Location = new System.Drawing.Point(104, 80);
			this.inputFontTextBox.Name = "inputFontTextBox";
			this.inputFontTextBox.ReadOnly = true;
			this.inputFontTextBox.Size = new System.Drawing.Size(304, 20);
			this.inputFontTextBox.TabIndex = 13;
			this.inputFontTextBox.Text = "Microsoft Sans Serif, 8.25pt";
			// 
			// inputFontButton
			// 
			this.inputFontButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.inputFontButton.Location = new System.Drawing.Point(416, 80);
			this.inputFontButton.Name = "inputFontButton";
			this.inputFontButton.TabIndex = 14;
			this.inputFontButton.Text = "Choose";
			this.inputFontButton.Click += new System.EventHandler(this.inputFontButton_Click);
			// 
			// outputFontButton
			// 
			this.outputFontButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.outputFontButton.Location = new System.Drawing.Point(416, 112);
			this.outputFontButton.Name = "outputFontButton";
			this.outputFontButton.TabIndex = 17;
			this.outputFontButton.Text = "Choose";
			this.outputFontButton.Click += new System.EventHandler(this.outputFontButton_Click);
			// 
			// outputFontTextBox
			// 
			this.outputFontTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.outputFontTextBox.BackColor = System.Drawing.SystemColors.HighlightText;
			this.outputFontTextBox.Location = new System.Drawing.Point(104, 112);
			this.outputFontTextBox.Name = "outputFontTextBox";
			this.outputFontTextBox.ReadOnly = true;
			this.outputFontTextBox.Size = new System.Drawing.Size(304, 20);
			this.outputFontTextBox.TabIndex = 16;
			this.outputFontTextBox.Text = "Microsoft Sans Serif, 8.25pt";
			// 
			// outputFontLabel
			// 
			this.outputFontLabel.Location = new System.Drawing.Point(8, 112);
			this.outputFontLabel.Name = "outputFontLabel";
			this.outputFontLabel.Size = new System.Drawing.Size(96, 16);
			this.outputFontLabel.TabIndex = 15;
			this.outputFontLabel.Text = "Output Text Font:";
			// 
			// outputTextColorGroupBox
			// 
			this.outputTextColorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.outputTextColorGroupBox.Controls.Add(this.outputTextColorButton);
			this.outputTextColorGroupBox.Controls.Add(this.outputTextColorPanel);
			this.outputTextColorGroupBox.Location = new System.Drawing.Point(8, 296);
			this.outputTextColorGroupBox.Name = "outputTextColorGroupBox";
			this.outputTextColorGroupBox.Size = new System.Drawing.Size(152, 80);
			this.outputTextColorGroupBox.TabIndex = 18;
			this.outputTextColorGroupBox.TabStop = false;
			this.outputTextColorGroupBox.Text = "Output Text Color";
			// 
			// outputTextColorButton
			// 
			this.outputTextColorButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.outputTextColorButton.Location = new System.Drawing.Point(8, 16);
			this.outputTextColorButton.Name = "outputTextColorButton";
			this.outputTextColorButton.Size = new System.Drawing.Size(136, 23);
			this.outputTextColorButton.TabIndex = 11;
			this.outputTextColorButton.Text = "Choose Color";
			this.outputTextColorButton.Click += new System.EventHandler(this.outputTextColorButton_Click);
			// 
			// outputTextColorPanel
			// 
			this.outputTextColorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.outputTextColorPanel.BackColor = System.Drawing.SystemColors.ControlText;
			this.outputTextColorPanel.Location = new System.Drawing.Point(8, 48);
			this.outputTextColorPanel.Name = "outputTextColorPanel";
			this.outputTextColorPanel.Size = new System.Drawing.Size(136, 24);
			this.outputTextColorPanel.TabIndex = 11;
			this.outputTextColorPanel.Click += new System.EventHandler(this.outputTextColorPanel_Click);
			// 
			// outputBackgroundColorGroupBox
			// 
			this.outputBackgroundColorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.outputBackgroundColorGroupBox.Controls.Add(this.outputBackgroundColorButton);
			this.outputBackgroundColorGroupBox.Controls.Add(this.outputBackgroundColorPanel);
			this.outputBackgroundColorGroupBox.Location = new System.Drawing.Point(160, 296);
			this.outputBackgroundColorGroupBox.Name = "outputBackgroundColorGroupBox";
			this.outputBackgroundColorGroupBox.Size = new System.Drawing.Size(152, 80);
			this.outputBackgroundColorGroupBox.TabIndex = 19;
			this.outputBackgroundColorGroupBox.TabStop = false;
			this.outputBackgroundColorGroupBox.Text = "Output Background Color";
			// 
			// outputBackgroundColorButton
			// 
			this.outputBackgroundColorButton.Location = new System.Drawing.Point(8, 16);
			this.outputBackgroundColorButton.Name = "outputBackgroundColorButton";
			this.outputBackgroundColorButton.Size = new System.Drawing.Size(136, 23);
			this.outputBackgroundColorButton.TabIndex = 11;
			this.outputBackgroundColorButton.Text = "Choose Color";
			this.outputBackgroundColorButton.Click += new System.EventHandler(this.outputBackgroundColorButton_Click);
			// 
			// outputBackgroundColorPanel
			// 
			this.outputBackgroundColorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.outputBackgroundColorPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.outputBackgroundColorPanel.Location = new System.Drawing.Point(8, 48);
			this.outputBackgroundColorPanel.Name = "outputBackgroundColorPanel";
			this.outputBackgroundColorPanel.Size = new System.Drawing.Size(136, 24);
			this.outputBackgroundColorPanel.TabIndex = 11;
			this.outputBackgroundColorPanel.Click += new System.EventHandler(this.outputBackgroundColorPanel_Click);
			// 
			// backgroundImageButton
			// 
			this.backgroundImageButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.backgroundImageButton.Location = new System.Drawing.Point(416, 144);
			this.backgroundImageButton.Name = "backgroundImageButton";
			this.backgroundImageButton.TabIndex = 20;
			this.backgroundImageButton.Text = "Choose";
			this.backgroundImageButton.Click += new System.EventHandler(this.backgroundImageButton_Click);
			// 
			// allowResizeCheckBox
			// 
			this.allowResizeCheckBox.Checked = true;
			this.allowResizeCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.allowResizeCheckBox.Location = new System.Drawing.Point(96, 56);
			this.allowResizeCheckBox.Name = "allowResizeCheckBox";
			this.allowResizeCheckBox.Size = new System.Drawing.Size(168, 16);
			this.allowResizeCheckBox.TabIndex = 21;
			this.allowResizeCheckBox.Text = "Allow User to resize window";
			this.allowResizeCheckBox.CheckedChanged += new System.EventHandler(this.allowResizeCheckBox_CheckedChanged);
			// 
			// backgroundImageOpenFileDialog
			// 
			this.backgroundImageOpenFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.backgroundImageOpenFileDialog_FileOk);
			// 
			// openFileDialog
			// 
			this.openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog_FileOk);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog_FileOk);
			// 
			// msAgent
			// 
			this.msAgent.ContainingControl = this;
			this.msAgent.Enabled = true;
			this.msAgent.Location = new System.Drawing.Point(344, 8);
			this.msAgent.Name = "msAgent";
			this.msAgent.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("msAgent.OcxState")));
			this.msAgent.Size = new System.Drawing.Size(32, 32);
			this.msAgent.TabIndex = 24;
			// 
			// appBackgroundColorGroupBox
			// 
			this.appBackgroundColorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.appBackgroundColorGroupBox.Controls.Add(this.appBackgroundColorButton);
			this.appBackgroundColorGroupBox.Controls.Add(this.appBackgroundColorPanel);
			this.appBackgroundColorGroupBox.Location = new System.Drawing.Point(320, 192);
			this.appBackgroundColorGroupBox.Name = "appBackgroundColorGroupBox";
			this.appBackgroundColorGroupBox.Size = new System.Drawing.Size(172, 104);
			this.appBackgroundColorGroupBox.TabIndex = 25;
			this.appBackgroundColorGroupBox.TabStop = false;
			this.appBackgroundColorGroupBox.Text = "Background Color";
			// 
			// appBackgroundColorButton
			// 
			this.appBackgroundColorButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.appBackgroundColorButton.Location = new System.Drawing.Point(8, 16);
			this.appBackgroundColorButton.Name = "appBackgroundColorButton";
			this.appBackgroundColorButton.Size = new System.Drawing.Size(156, 23);
			this.appBackgroundColorButton.TabIndex = 12;
			this.appBackgroundColorButton.Text = "Choose Color";
			this.appBackgroundColorButton.Click += new System.EventHandler(this.appBackgroundColorButton_Click);
			// 
			// appBackgroundColorPanel
			// 
			this.appBackgroundColorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.appBackgroundColorPanel.Location = new System.Drawing.Point(8, 48);
			this.appBackgroundColorPanel.Name = "appBackgroundColorPanel";
			this.appBackgroundColorPanel.Size = new System.Drawing.Size(156, 48);
			this.appBackgroundColorPanel.TabIndex = 0;
			this.appBackgroundColorPanel.Click += new System.EventHandler(this.appBackgroundColorPanel_Click);
			// 
			// agentBackgroundColorGroupBox
			// 
			this.agentBackgroundColorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.agentBackgroundColorGroupBox.Controls.Add(this.agentBackgroundColorButton);
			this.agentBackgroundColorGroupBox.Controls.Add(this.agentBackgroundColorPanel);
			this.agentBackgroundColorGroupBox.Location = new System.Drawing.Point(320, 296);
			this.agentBackgroundColorGroupBox.Name = "agentBackgroundColorGroupBox";
			this.agentBackgroundColorGroupBox.Size = new System.Drawing.Size(172, 80);
			this.agentBackgroundColorGroupBox.TabIndex = 26;
			this.agentBackgroundColorGroupBox.TabStop = false;
			this.agentBackgroundColorGroupBox.Text = "Agent Background";
			// 
			// agentBackgroundColorButton
			// 
			this.agentBackgroundColorButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.agentBackgroundColorButton.Location = new System.Drawing.Point(8, 16);
			this.agentBackgroundColorButton.Name = "agentBackgroundColorButton";
			this.agentBackgroundColorButton.Size = new System.Drawing.Size(156, 23);
			this.agentBackgroundColorButton.TabIndex = 12;
			this.agentBackgroundColorButton.Text = "Choose Color";
			this.agentBackgroundColorButton.Click += new System.EventHandler(this.agentBackgroundColorButton_Click);
			// 
			// agentBackgroundColorPanel
			// 
			this.agentBackgroundColorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.agentBackgroundColorPanel.Location = new System.Drawing.Point(8, 48);
			this.agentBackgroundColorPanel.Name = "agentBackgroundColorPanel";
			this.agentBackgroundColorPanel.Size = new System.Drawing.Size(156, 24);
			this.agentBackgroundColorPanel.TabIndex = 0;
			this.agentBackgroundColorPanel.Click += new System.EventHandler(this.agentBackgroundColorPanel_Click);
			// 
			// toolboxButtonPanel
			// 
			this.toolboxButtonPanel.Controls.Add(this.newButton);
			this.toolboxButtonPanel.Controls.Add(this.openButton);
			this.toolboxButtonPanel.Controls.Add(this.saveButton);
			this.toolboxButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolboxButtonPanel.Location = new System.Drawing.Point(0, 0);
			this.toolboxButtonPanel.Name = "toolboxButtonPanel";
			this.toolboxButtonPanel.Size = new System.Drawing.Size(504, 24);
			this.toolboxButtonPanel.TabIndex = 27;
			// 
			// newButton
			// 
			this.newButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.newButton.Image = ((System.Drawing.Image)(resources.GetObject("newButton.Image")));
			this.newButton.Location = new System.Drawing.Point(0, 1);
			this.newButton.Name = "newButton";
			this.newButton.Size = new System.Drawing.Size(22, 22);
			this.newButton.TabIndex = 5;
			this.newButton.Click += new System.EventHandler(this.newButton_Click);
			// 
			// openButton
			// 
			this.openButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.openButton.Image = ((System.Drawing.Image)(resources.GetObject("openButton.Image")));
			this.openButton.Location = new System.Drawing.Point(24, 1);
			this.openButton.Name = "openButton";
			this.openButton.Size = new System.Drawing.Size(22, 22);
			this.openButton.TabIndex = 4;
			this.openButton.Click += new System.EventHandler(this.openButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.saveButton.Image = ((System.Drawing.Image)(resources.GetObject("saveButton.Image")));
			this.saveButton.Location = new System.Drawing.Point(48, 1);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(22, 22);
			this.saveButton.TabIndex = 3;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// agentAttributesGroupBox
			// 
			this.agentAttributesGroupBox.Controls.Add(this.tabControlAvatars);
			this.agentAttributesGroupBox.Controls.Add(this.panelAgentCustomizeTop);
			this.agentAttributesGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.agentAttributesGroupBox.Location = new System.Drawing.Point(0, 0);
			this.agentAttributesGroupBox.Name = "agentAttributesGroupBox";
			this.agentAttributesGroupBox.Size = new System.Drawing.Size(504, 193);
			this.agentAttributesGroupBox.TabIndex = 28;
			this.agentAttributesGroupBox.TabStop = false;
			this.agentAttributesGroupBox.Text = "Avatar Attributes";
			// 
			// speedTrackBar
			// 
			this.speedTrackBar.Location = new System.Drawing.Point(48, 72);
			this.speedTrackBar.Maximum = 250;
			this.speedTrackBar.Minimum = 50;
			this.speedTrackBar.Name = "speedTrackBar";
			this.speedTrackBar.TabIndex = 32;
			this.speedTrackBar.TickFrequency = 10;
			this.speedTrackBar.Value = 50;
			this.speedTrackBar.ValueChanged += new System.EventHandler(this.speedTrackBar_ValueChanged);
			// 
			// pitchLabel
			// 
			this.pitchLabel.Location = new System.Drawing.Point(184, 80);
			this.pitchLabel.Name = "pitchLabel";
			this.pitchLabel.Size = new System.Drawing.Size(40, 16);
			this.pitchLabel.TabIndex = 31;
			this.pitchLabel.Text = "Pitch:";
			this.pitchLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// speedLabel
			// 
			this.speedLabel.Location = new System.Drawing.Point(8, 80);
			this.speedLabel.Name = "speedLabel";
			this.speedLabel.Size = new System.Drawing.Size(40, 16);
			this.speedLabel.TabIndex = 30;
			this.speedLabel.Text = "Speed:";
			this.speedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// agentTTSModeComboBox
			// 
			this.agentTTSModeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.agentTTSModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.agentTTSModeComboBox.Location = new System.Drawing.Point(88, 40);
			this.agentTTSModeComboBox.Name = "agentTTSModeComboBox";
			this.agentTTSModeComboBox.Size = new System.Drawing.Size(392, 21);
			this.agentTTSModeComboBox.TabIndex = 29;
			this.agentTTSModeComboBox.SelectedIndexChanged += new System.EventHandler(this.languageComboBox_SelectedIndexChanged);
			// 
			// agentTTSModeLabel
			// 
			this.agentTTSModeLabel.Location = new System.Drawing.Point(8, 40);
			this.agentTTSModeLabel.Name = "agentTTSModeLabel";
			this.agentTTSModeLabel.Size = new System.Drawing.Size(80, 16);
			this.agentTTSModeLabel.TabIndex = 28;
			this.agentTTSModeLabel.Text = "TTS Mode:";
			// 
			// defaultSpeedAndPitchbutton
			// 
			this.defaultSpeedAndPitchbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.defaultSpeedAndPitchbutton.Location = new System.Drawing.Point(376, 80);
			this.defaultSpeedAndPitchbutton.Name = "defaultSpeedAndPitchbutton";
			this.defaultSpeedAndPitchbutton.Size = new System.Drawing.Size(104, 23);
			this.defaultSpeedAndPitchbutton.TabIndex = 36;
			this.defaultSpeedAndPitchbutton.Text = "Reset to Defaults";
			this.defaultSpeedAndPitchbutton.Click += new System.EventHandler(this.defaultSpeedAndPitchbutton_Click);
			// 
			// speedTextBox
			// 
			this.speedTextBox.Location = new System.Drawing.Point(152, 80);
			this.speedTextBox.Name = "speedTextBox";
			this.speedTextBox.ReadOnly = true;
			this.speedTextBox.Size = new System.Drawing.Size(32, 20);
			this.speedTextBox.TabIndex = 35;
			this.speedTextBox.Text = "";
			// 
			// pitchTextBox
			// 
			this.pitchTextBox.Location = new System.Drawing.Point(328, 80);
			this.pitchTextBox.Name = "pitchTextBox";
			this.pitchTextBox.ReadOnly = true;
			this.pitchTextBox.Size = new System.Drawing.Size(32, 20);
			this.pitchTextBox.TabIndex = 34;
			this.pitchTextBox.Text = "";
			// 
			// pitchTrackBar
			// 
			this.pitchTrackBar.Location = new System.Drawing.Point(224, 72);
			this.pitchTrackBar.Maximum = 400;
			this.pitchTrackBar.Minimum = 50;
			this.pitchTrackBar.Name = "pitchTrackBar";
			this.pitchTrackBar.TabIndex = 33;
			this.pitchTrackBar.TickFrequency = 18;
			this.pitchTrackBar.Value = 50;
			this.pitchTrackBar.ValueChanged += new System.EventHandler(this.pitchTrackBar_ValueChanged);
			// 
			// sliderToolTip
			// 
			this.sliderToolTip.ShowAlways = true;
			// 
			// backgroundImageNoteLabel
			// 
			this.backgroundImageNoteLabel.Location = new System.Drawing.Point(8, 168);
			this.backgroundImageNoteLabel.Name = "backgroundImageNoteLabel";
			this.backgroundImageNoteLabel.Size = new System.Drawing.Size(488, 16);
			this.backgroundImageNoteLabel.TabIndex = 29;
			this.backgroundImageNoteLabel.Text = "NOTE: The background image must be in the same directory as the skin to sucessfull" +
				"y load.";
			// 
			// panelAgentCharacter
			// 
			this.panelAgentCharacter.Controls.Add(this.agentAttributesGroupBox);
			this.panelAgentCharacter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelAgentCharacter.Location = new System.Drawing.Point(0, 24);
			this.panelAgentCharacter.Name = "panelAgentCharacter";
			this.panelAgentCharacter.Size = new System.Drawing.Size(504, 193);
			this.panelAgentCharacter.TabIndex = 30;
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.inputFontTextBox);
			this.panelBottom.Controls.Add(this.msAgent);
			this.panelBottom.Controls.Add(this.outputTextColorGroupBox);
			this.panelBottom.Controls.Add(this.agentBackgroundColorGroupBox);
			this.panelBottom.Controls.Add(this.outputFontButton);
			this.panelBottom.Controls.Add(this.windowWidthLabel);
			this.panelBottom.Controls.Add(this.outputFontTextBox);
			this.panelBottom.Controls.Add(this.inputTextColorGroupBox);
			this.panelBottom.Controls.Add(this.outputFontLabel);
			this.panelBottom.Controls.Add(this.windowWidthNodeLabel);
			this.panelBottom.Controls.Add(this.backgroundImageTextBox);
			this.panelBottom.Controls.Add(this.backgroundImageLabel);
			this.panelBottom.Controls.Add(this.outputBackgroundColorGroupBox);
			this.panelBottom.Controls.Add(this.windowWidthTextBox);
			this.panelBottom.Controls.Add(this.appBackgroundColorGroupBox);
			this.panelBottom.Controls.Add(this.windowHeightNoteLabel);
			this.panelBottom.Controls.Add(this.backgroundImageButton);
			this.panelBottom.Controls.Add(this.allowResizeCheckBox);
			this.panelBottom.Controls.Add(this.inputBackgroundColorGroupBox);
			this.panelBottom.Controls.Add(this.windowHeightTextBox);
			this.panelBottom.Controls.Add(this.windowHeightLabel);
			this.panelBottom.Controls.Add(this.backgroundImageNoteLabel);
			this.panelBottom.Controls.Add(this.inputFontLabel);
			this.panelBottom.Controls.Add(this.inputFontButton);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 217);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(504, 384);
			this.panelBottom.TabIndex = 31;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.speedTextBox);
			this.panel1.Controls.Add(this.pitchTextBox);
			this.panel1.Controls.Add(this.pitchTrackBar);
			this.panel1.Controls.Add(this.agentLabel);
			this.panel1.Controls.Add(this.agentComboBox);
			this.panel1.Controls.Add(this.speedTrackBar);
			this.panel1.Controls.Add(this.pitchLabel);
			this.panel1.Controls.Add(this.speedLabel);
			this.panel1.Controls.Add(this.agentTTSModeComboBox);
			this.panel1.Controls.Add(this.agentTTSModeLabel);
			this.panel1.Controls.Add(this.defaultSpeedAndPitchbutton);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(490, 116);
			this.panel1.TabIndex = 37;
			// 
			// panelAgentCustomizeTop
			// 
			this.panelAgentCustomizeTop.Controls.Add(this.labelAvatarToUse);
			this.panelAgentCustomizeTop.Controls.Add(this.radioButtonMicrosoftAgents);
			this.panelAgentCustomizeTop.Controls.Add(this.radioButtonIxlerexCharacters);
			this.panelAgentCustomizeTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelAgentCustomizeTop.Location = new System.Drawing.Point(3, 16);
			this.panelAgentCustomizeTop.Name = "panelAgentCustomizeTop";
			this.panelAgentCustomizeTop.Size = new System.Drawing.Size(498, 32);
			this.panelAgentCustomizeTop.TabIndex = 38;
			// 
			// labelAvatarToUse
			// 
			this.labelAvatarToUse.Location = new System.Drawing.Point(8, 8);
			this.labelAvatarToUse.Name = "labelAvatarToUse";
			this.labelAvatarToUse.Size = new System.Drawing.Size(80, 16);
			this.labelAvatarToUse.TabIndex = 2;
			this.labelAvatarToUse.Text = "Avatar Type:";
			// 
			// radioButtonMicrosoftAgents
			// 
			this.radioButtonMicrosoftAgents.Location = new System.Drawing.Point(248, 8);
			this.radioButtonMicrosoftAgents.Name = "radioButtonMicrosoftAgents";
			this.radioButtonMicrosoftAgents.Size = new System.Drawing.Size(112, 16);
			this.radioButtonMicrosoftAgents.TabIndex = 1;
			this.radioButtonMicrosoftAgents.Text = "Microsoft Agents";
			this.radioButtonMicrosoftAgents.Click += new System.EventHandler(this.radioButtonMicrosoftAgents_Click);
			// 
			// radioButtonIxlerexCharacters
			// 
			this.radioButtonIxlerexCharacters.Checked = true;
			this.radioButtonIxlerexCharacters.Location = new System.Drawing.Point(96, 8);
			this.radioButtonIxlerexCharacters.Name = "radioButtonIxlerexCharacters";
			this.radioButtonIxlerexCharacters.Size = new System.Drawing.Size(144, 16);
			this.radioButtonIxlerexCharacters.TabIndex = 0;
			this.radioButtonIxlerexCharacters.TabStop = true;
			this.radioButtonIxlerexCharacters.Text = "Ixlerex Characters";
			this.radioButtonIxlerexCharacters.Click += new System.EventHandler(this.radioButtonIxlerexCharacters_Click);
			// 
			// tabControlAvatars
			// 
			this.tabControlAvatars.Controls.Add(this.tabPageIxlerexCharacters);
			this.tabControlAvatars.Controls.Add(this.tabPageMSAgents);
			this.tabControlAvatars.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControlAvatars.Location = new System.Drawing.Point(3, 48);
			this.tabControlAvatars.Name = "tabControlAvatars";
			this.tabControlAvatars.SelectedIndex = 0;
			this.tabControlAvatars.Size = new System.Drawing.Size(498, 142);
			this.tabControlAvatars.TabIndex = 39;
			// 
			// tabPageIxlerexCharacters
			// 
			this.tabPageIxlerexCharacters.Controls.Add(this.comboBoxIxlerexCharacterVoices);
			this.tabPageIxlerexCharacters.Controls.Add(this.labelIxlerexCharacterVoiceMode);
			this.tabPageIxlerexCharacters.Controls.Add(this.comboBoxIxlerexCharacters);
			this.tabPageIxlerexCharacters.Controls.Add(this.labelCharacter);
			this.tabPageIxlerexCharacters.Location = new System.Drawing.Point(4, 22);
			this.tabPageIxlerexCharacters.Name = "tabPageIxlerexCharacters";
			this.tabPageIxlerexCharacters.Size = new System.Drawing.Size(490, 116);
			this.tabPageIxlerexCharacters.TabIndex = 0;
			this.tabPageIxlerexCharacters.Text = "Ixlerex Characters";
			// 
			// tabPageMSAgents
			// 
			this.tabPageMSAgents.Controls.Add(this.panel1);
			this.tabPageMSAgents.Location = new System.Drawing.Point(4, 22);
			this.tabPageMSAgents.Name = "tabPageMSAgents";
			this.tabPageMSAgents.Size = new System.Drawing.Size(490, 116);
			this.tabPageMSAgents.TabIndex = 1;
			this.tabPageMSAgents.Text = "MS Agents";
			// 
			// comboBoxIxlerexCharacterVoices
			// 
			this.comboBoxIxlerexCharacterVoices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxIxlerexCharacterVoices.Location = new System.Drawing.Point(72, 47);
			this.comboBoxIxlerexCharacterVoices.Name = "comboBoxIxlerexCharacterVoices";
			this.comboBoxIxlerexCharacterVoices.Size = new System.Drawing.Size(264, 21);
			this.comboBoxIxlerexCharacterVoices.TabIndex = 38;
			this.comboBoxIxlerexCharacterVoices.SelectedIndexChanged += new System.EventHandler(this.languageComboBox_SelectedIndexChanged);
			// 
			// labelIxlerexCharacterVoiceMode
			// 
			this.labelIxlerexCharacterVoiceMode.Location = new System.Drawing.Point(8, 49);
			this.labelIxlerexCharacterVoiceMode.Name = "labelIxlerexCharacterVoiceMode";
			this.labelIxlerexCharacterVoiceMode.Size = new System.Drawing.Size(72, 16);
			this.labelIxlerexCharacterVoiceMode.TabIndex = 37;
			this.labelIxlerexCharacterVoiceMode.Text = "Voice Mode:";
			// 
			// comboBoxIxlerexCharacters
			// 
			this.comboBoxIxlerexCharacters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxIxlerexCharacters.Location = new System.Drawing.Point(72, 15);
			this.comboBoxIxlerexCharacters.Name = "comboBoxIxlerexCharacters";
			this.comboBoxIxlerexCharacters.Size = new System.Drawing.Size(264, 21);
			this.comboBoxIxlerexCharacters.TabIndex = 36;
			this.comboBoxIxlerexCharacters.SelectedIndexChanged += new System.EventHandler(this.languageComboBox_SelectedIndexChanged);
			// 
			// labelCharacter
			// 
			this.labelCharacter.Location = new System.Drawing.Point(8, 17);
			this.labelCharacter.Name = "labelCharacter";
			this.labelCharacter.Size = new System.Drawing.Size(64, 16);
			this.labelCharacter.TabIndex = 35;
			this.labelCharacter.Text = "Character:";
			// 
			// SkinEditorPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 601);
			this.Controls.Add(this.panelAgentCharacter);
			this.Controls.Add(this.panelBottom);
			this.Controls.Add(this.toolboxButtonPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.MinimumSize = new System.Drawing.Size(512, 602);
			this.Name = "SkinEditorPopup";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SkinEditorPopup_Closing);
			this.Load += new System.EventHandler(this.SkinEditorPopup_Load);
			this.Closed += new System.EventHandler(this.SkinEditorPopup_Closed);
			this.inputTextColorGroupBox.ResumeLayout(false);
			this.inputBackgroundColorGroupBox.ResumeLayout(false);
			this.outputTextColorGroupBox.ResumeLayout(false);
			this.outputBackgroundColorGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.msAgent)).EndInit();
			this.appBackgroundColorGroupBox.ResumeLayout(false);
			this.agentBackgroundColorGroupBox.ResumeLayout(false);
			this.toolboxButtonPanel.ResumeLayout(false);
			this.agentAttributesGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.speedTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pitchTrackBar)).EndInit();
			this.panelAgentCharacter.ResumeLayout(false);
			this.panelBottom.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panelAgentCustomizeTop.ResumeLayout(false);
			this.tabControlAvatars.ResumeLayout(false);
			this.tabPageIxlerexCharacters.ResumeLayout(false);
			this.tabPageMSAgents.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void SkinEditorPopup_Load(object sender, System.EventArgs e)
		{
			// The controls are filled first, then the title is built from skinName and the changed
			// flag.
			refreshSkinComponents();
			// The title is built after the refresh. The refresh itself runs with inRefresh set and
			// leaves the flag as the skin holds it.
			refreshForm();
			// These are set here as well because ValueChanged doesn't fire when the refresh leaves
			// a slider at its designer value of 50.
			sliderToolTip.SetToolTip(this.pitchTrackBar, "" + pitchTrackBar.Value);
			sliderToolTip.SetToolTip(this.speedTrackBar, "" + speedTrackBar.Value);
			this.speedTextBox.Text = "" + speedTrackBar.Value;
			this.pitchTextBox.Text = "" + pitchTrackBar.Value;
		}

		/// <summary>
		/// The shorthand every change handler uses to mark a user edit.
		/// </summary>
		private void setChanged()
		{
			setChanged(true);
		}

		private void setChanged(bool changed)
		{
			// Controls fire TextChanged, CheckedChanged and SelectedIndexChanged while
			// refreshSkinComponents fills them. Without this guard, just loading a skin would mark
			// it changed and add the star to the title.
			if (! inRefresh)
			{
				verbot4Skin.Changed = changed;
				// The title is rebuilt on every accepted call so the star follows the flag both
				// ways.
				refreshForm();
			}
		}

		/// <summary>
		/// Called only by saveSkinFile, just before writing. Fonts and the background image name
		/// are already in the skin; everything else is copied from the controls here.
		/// </summary>
		private void saveSkinData()
		{
			// If no agent is selected, the skin keeps its previous AgentFileName.
			if (agentComboBox.SelectedItem != null)
			{
				// Only the file name is stored, e.g. "merlin.acs". The full path is rebuilt from
				// agentDefaultPath when needed.
				verbot4Skin.AgentFileName = agentComboBox.SelectedItem.ToString();
			}
			// With no TTS mode listed, the skin keeps its previous AgentTTSMode.
			if (agentTTSModeComboBox.SelectedItem != null)
				verbot4Skin.AgentTTSMode = ((TTSModeItem)agentTTSModeComboBox.SelectedItem).Id;
				// The slider ranges are 50..250 and 50..400, so these values pass the range checks
				// in refreshSpeedAndPitch when the skin is reopened.
				verbot4Skin.AgentSpeed = speedTrackBar.Value;
				verbot4Skin.AgentPitch = pitchTrackBar.Value;

				try 
				{
					// Empty, non-numeric or overflowing text, such as "99999999999", falls back to
					// 0. The form's label says 0 means "do not change size".
					verbot4Skin.WindowHeight = Int32.Parse(this.windowHeightTextBox.Text);
				}
				catch 
				{
					verbot4Skin.WindowHeight = 0;
					// Rewriting the box raises TextChanged, which marks the skin changed during a
					// save.
					this.windowHeightTextBox.Text = "0";
				}

				try 
				{
					verbot4Skin.WindowWidth = Int32.Parse(this.windowWidthTextBox.Text);
				}
				catch 
				{
					verbot4Skin.WindowWidth = 0;
					this.windowWidthTextBox.Text = "0";
				}

				// The checkbox state is stored as is; it has no effect inside this editor.
				verbot4Skin.AllowWindowResize = allowResizeCheckBox.Checked;

				// Colours live only in the panels' BackColor until this point. Choosing a colour
				// does not touch verbot4Skin.
				verbot4Skin.InputTextColor = verbot4Skin.RGBToHex(this.inputTextColorPanel.BackColor.ToArgb());
				// Each panel is converted the same way. refreshColorPanels reads the hex strings
				// back with HexToRGB.
				verbot4Skin.InputBackgroundColor = verbot4Skin.RGBToHex(this.inputBackgroundColorPanel.BackColor.ToArgb());
				verbot4Skin.OutputTextColor = verbot4Skin.RGBToHex(this.outputTextColorPanel.BackColor.ToArgb());
				verbot4Skin.OutputBackgroundColor = verbot4Skin.RGBToHex(this.outputBackgroundColorPanel.BackColor.ToArgb());
				verbot4Skin.AppBackgroundColor = verbot4Skin.RGBToHex(this.appBackgroundColorPanel.BackColor.ToArgb());
				verbot4Skin.AgentPanelBackgroundColor = verbot4Skin.RGBToHex(this.agentBackgroundColorPanel.BackColor.ToArgb());

				// The text box wins over the dialog's earlier assignment, so a name typed by hand
				// is what gets saved.
				verbot4Skin.BackgroundImageFileName = this.backgroundImageTextBox.Text;

			// This is a path relative to the IxlerexCharacters folder. It is null when no
			// character file was found.
			verbot4Skin.CharacterFile = (string)comboBoxIxlerexCharacters.SelectedItem;
			// The skin stores the voice's position in SAPI's list, not its name. The same index
			// selects whichever voice SAPI lists at that position.
			verbot4Skin.CharacterTTSMode = this.comboBoxIxlerexCharacterVoices.SelectedIndex;

			// Only this button's state is stored. The Microsoft agent settings are saved alongside
			// it regardless.
			verbot4Skin.UseIxlerexCharacter = this.radioButtonIxlerexCharacters.Checked;
		}

		/// <summary>
		/// stPath is a full path, either skinName or the path just chosen in the save dialog.
		/// </summary>
		private void saveSkinFile(string stPath)
		{
			saveSkinData();
			// saveSkinData may rewrite a size box to "0", which marks the skin changed. Clearing
			// the flag after it leaves the saved skin unmarked and removes the star; a skin that
			// was not written stays marked.
			setChanged(false);

			// A failed write restores the star so the close prompt still offers to save.
			if (!regCodeToolbox.SaveXMLWithRegCodeCheck(verbot4Skin, stPath))
			{
				setChanged(true);
			}
		}

		/// <summary>
		/// Gives the user the opportunity to save the current skin before
		/// doing something else (currently called at form closing, new skin
		/// and loading a new skin)
		/// </summary>
		/// <returns>True means current skin is saved or no need to save, false means cancel the current action.</returns>
		private bool ensureSkinSaved()
		{
			// Nothing is asked when the skin is unchanged.
			if (verbot4Skin.Changed)
			{
				// Yes saves, No discards and returns true, and Cancel returns false, which stops
				// the form closing.
				DialogResult dr = MessageBox.Show(this, "Save: " + skinName + " before closing?", "Save before closing?", MessageBoxButtons.YesNoCancel);

				if (dr == DialogResult.Cancel)
				{
					return false;
				}
				else if (dr == DialogResult.Yes)
				{
					// For a skin that has never been saved, the actual write happens in
					// saveFileDialog_FileOk.
					if (skinName == "Untitled")
					{
						// When this returns OK, saveFileDialog_FileOk has already set skinName and
						// written the skin.
						DialogResult drr = saveFileDialog.ShowDialog(this);
						if (drr == DialogResult.Cancel)
						{
							return false;
						}
					}
					else
					{
						// A skin that already has a path is written to that path without a dialog.
						saveSkinFile(skinName);
					}
				}
				else
				{
					return true;
				}
			}
			
			return true;
		}

		/// <summary>
		/// New is set to brand-new, fresh settings.
		/// </summary>
		private void newSkin()
		{
			// The old skin object is dropped along with its Changed flag.
			verbot4Skin = new Verbot4Skin();
			skinName = "Untitled";
			// The title is rebuilt from the new object first. The refill after it runs under
			// inRefresh and does not mark the new skin changed.
			refreshForm();
			refreshSkinComponents();
		}

		/// <summary>
		/// The title ends in " *" while the skin has unsaved changes.
		/// </summary>
		private void refreshForm()
		{
			// For example, "Verbot Skin Editor - Untitled *" or "Verbot Skin Editor -
			// C:\...\a.vsk".
			this.Text = formName + " - " + skinName;

			if (verbot4Skin.Changed)
			{
				this.Text += " *";
			}
		}

		private void refreshSkinComponents()
		{
			// Every change handler checks this flag so that filling the controls from the skin
			// doesn't count as a user edit. The flag must be cleared at the end.
			inRefresh = true;

			// The character list and voice list only read the skin. The radio step then sets the
			// visible tab.
			refreshAvailableCharacters();
			refreshCharacterVoiceDropDown();
			refreshCharacterAgentRadioButtons();

			// The agent must be selected before the TTS modes and the speed and pitch are read.
			// Both of those load the character file named by agentComboBox.SelectedItem.
			refreshAvailableAgents();
			SelectChosenAgent();

			refreshAvailableAgentTTSModes();
			// The skin's saved mode overrides the mode the agent reports. If the saved id isn't in
			// the list, the agent's own mode stays selected.
			SelectChosenTTSMode();
			refreshSpeedAndPitch();

			// These assignments raise TextChanged, which inRefresh turns into no-ops.
			windowHeightTextBox.Text = "" + verbot4Skin.WindowHeight;
			windowWidthTextBox.Text = "" + verbot4Skin.WindowWidth;

			allowResizeCheckBox.Checked = verbot4Skin.AllowWindowResize;
			backgroundImageTextBox.Text = verbot4Skin.BackgroundImageFileName;

			// Fonts and colours come last. Neither raises a handler that calls setChanged.
			refreshFontTextBoxes();
			refreshColorPanels();
			// Cleared so later control events count as user edits again.
			inRefresh = false;
		}

		private void refreshFontTextBoxes()
		{
			// The Font constructor here measures size in points, matching the SizeInPoints the
			// font dialogs store.
			Font inputFont = new Font(verbot4Skin.InputFont.FontName, verbot4Skin.InputFont.FontSize, verbot4Skin.InputFont.FontStyle);
			Font outputFont = new Font(verbot4Skin.OutputFont.FontName, verbot4Skin.OutputFont.FontSize, verbot4Skin.OutputFont.FontStyle);

			// The text box also renders in the chosen font, and the font dialogs are seeded from
			// it.
			inputFontTextBox.Font = inputFont;
			// The text reads "Name, sizept", e.g. "Microsoft Sans Serif, 8.25pt".
			inputFontTextBox.Text = inputFont.Name;
			inputFontTextBox.Text += ", " + inputFont.SizeInPoints + "pt";

			outputFontTextBox.Font = outputFont;
			outputFontTextBox.Text = outputFont.Name;
			outputFontTextBox.Text += ", " + outputFont.SizeInPoints + "pt";
		}

		private void refreshColorPanels()
		{
			// Each call passes a fallback colour as the second argument: black for the text
			// colours, white for the input and output backgrounds, and the system control colour
			// for the two panel backgrounds.
			Color c = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.InputTextColor, Color.Black.ToArgb()));
			inputTextColorPanel.BackColor = c;

			c = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.InputBackgroundColor, Color.White.ToArgb()));
			inputBackgroundColorPanel.BackColor = c;
			
			
			c = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.OutputTextColor, Color.Black.ToArgb()));
			outputTextColorPanel.BackColor = c;

			c = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.OutputBackgroundColor, Color.White.ToArgb()));
			outputBackgroundColorPanel.BackColor = c;

			c = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.AppBackgroundColor, SystemColors.Control.ToArgb()));
			appBackgroundColorPanel.BackColor = c;

			c = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.AgentPanelBackgroundColor, SystemColors.Control.ToArgb()));
			agentBackgroundColorPanel.BackColor = c;
		}

		private void refreshAvailableAgents()
		{
			// Agent files are looked up in this folder only.
			DirectoryInfo di = new DirectoryInfo(agentDefaultPath);
			// Only *.acs files directly in the agent folder are listed. Subfolders are not
			// searched.
			FileInfo[] fi = di.GetFiles("*.acs");
			// Cleared so repeated refreshes don't duplicate entries. Clearing also drops the
			// selection.
			agentComboBox.Items.Clear();

			// Fill the dropbox with the agents
			foreach(FileInfo f in fi)
			{
				// The name includes the extension, which is the form SelectChosenAgent compares
				// with AgentFileName.
				agentComboBox.Items.Add(f.Name);
			}
		}

		/// <summary>
		/// Ids are compared exactly here, while refreshAvailableAgentTTSModes compares them without
		/// case.
		/// </summary>
		public void SelectChosenTTSMode()
		{
			// Make sure the ttsMode combo box has the correct item selected
			foreach (TTSModeItem ttsModeItem in this.agentTTSModeComboBox.Items)
			{
				// Every item is checked, so the last match wins. With no match, the current
				// selection is left alone.
				if (ttsModeItem.Id == verbot4Skin.AgentTTSMode)
				{
					// This raises SelectedIndexChanged, which marks the skin changed unless a
					// refresh is running.
					this.agentTTSModeComboBox.SelectedItem = ttsModeItem;
				}
			}

		}

		/// <summary>
		/// The comparison is exact and case-sensitive. With no match the list, cleared by
		/// refreshAvailableAgents, has no selection, and the TTS and speed code falls back to
		/// merlin.acs.
		/// </summary>
		public void SelectChosenAgent()
		{
			// Make sure the agent combo box has the correct item selected.
			foreach (string availableAgent in this.agentComboBox.Items)
			{
				if (availableAgent == verbot4Skin.AgentFileName)
				{
					this.agentComboBox.SelectedItem = availableAgent;
				}
			}
		}

		/// <summary>
		/// OK marks the skin changed. Cancel leaves both the panel and the flag as they were.
		/// </summary>
		private void showColorDialog(Panel thePanel)
		{
			// Cancel leaves the panel as it was, so saveSkinData writes its old colour.
			DialogResult result = colorDialog.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				setChanged();
				// The panel now holds the colour until saveSkinData reads it.
				thePanel.BackColor = colorDialog.Color;
			}
		}

		/// <summary>
		/// The agent reports its own TTS mode id. The list becomes "Default" plus the entries in
		/// ttsmodes.xml, and the agent's mode is preselected when it appears there.
		/// </summary>
		private void refreshAvailableAgentTTSModes()
		{
			string agentPath = "";
			try 
			{

				if (agentComboBox.SelectedItem == null)
				{
					// merlin.acs is the file used when no agent is selected, for example when the
					// agent folder is empty.
					agentPath = agentDefaultPath + "merlin.acs";
				} 
				else
				{
					agentPath = agentDefaultPath + agentComboBox.SelectedItem.ToString();
				}
				string key = "AgentTTSModes";
				// The character is loaded under a fixed key only to read its TTSModeID. It is
				// unloaded at the end, so each refresh starts with the key free.
				this.msAgent.Characters.Load(key, agentPath);
				// This is the mode the agent character file itself reports, before the skin's
				// saved mode is applied.
				string ttsModeSelected = msAgent.Characters[key].TTSModeID;

				this.agentTTSModeComboBox.Items.Clear();
				// Index 0 is always "Default" with an empty id. It is also what gets selected when
				// ttsmodes.xml has no match or fails to load.
				this.agentTTSModeComboBox.Items.Add(new TTSModeItem("Default", ""));

				try 
				{
					// For example, ...\Documents\Verbot4\ttsmodes.xml.
					TTSModes ttsModes = (TTSModes)this.ttsModesXMLToolbox.LoadXML(Path.GetFullPath(verbotDataPath + "ttsmodes.xml"));
					if (ttsModes != null) 
					{
						foreach (TTSMode ttsMode in ttsModes.TTSModesList) 
						{
							// An entry that throws is skipped without ending the loop. If the
							// throw happens in the comparison, the entry has already been added
							// but is not selected.
							try 
							{
								TTSModeItem ttsModeItemNew = new TTSModeItem(ttsMode.Name, ttsMode.Id);
								this.agentTTSModeComboBox.Items.Add(ttsModeItemNew);
								// The ids are compared case-insensitively. If several entries
								// match, the last one appended stays selected.
								if (ttsModeSelected.ToLower() == ttsMode.Id.ToLower())
								{
									this.agentTTSModeComboBox.SelectedIndex = this.agentTTSModeComboBox.Items.Count - 1;
								}	
							} 
							catch {}
						}
					}
				} 
				catch (Exception ex) 
				{
					// After this message the list still holds "Default", which the check below
					// selects.
					MessageBox.Show("Exception Testing TTSModes: " + ex.Message + "\n" + ex.ToString() + "\n" + ex.StackTrace);
				}

				if (this.agentTTSModeComboBox.SelectedIndex == -1)
				{
					// -1 means no entry matched the agent's mode.
					this.agentTTSModeComboBox.SelectedIndex = 0;
				}

				// The character is unloaded once its mode has been read.
				msAgent.Characters.Unload(key);
			}
			catch 
			{
				// If the load throws before the list is cleared, the previous list and selection
				// remain.
				MessageBox.Show("Unable to load agent for tts mode testing: " + agentPath, "Agent Loading Exception");
			}
		}

		/// <summary>
		/// Clears the saved mode and rebuilds the list for the agent currently selected.
		/// </summary>
		private void resetAvailableAgentTTSModes()
		{
			verbot4Skin.AgentTTSMode = "";
			refreshAvailableAgentTTSModes();
		}

		private void refreshSpeedAndPitch()
		{
			string agentPath = "";
			try
			{
				if (agentComboBox.SelectedItem == null)
				{
					agentPath = agentDefaultPath + "merlin.acs";
				}
				else
				{
					agentPath = agentDefaultPath + agentComboBox.SelectedItem.ToString();
				}
				// A different key from the TTS lookup, so the two loads don't collide.
				string key = "AgentSpeedAndPitch";
				this.msAgent.Characters.Load(key, agentPath);
				AgentObjects.IAgentCtlCharacter agent = this.msAgent.Characters[key];
				// This puts the character 100 pixels past the left edge of the screen, so it can
				// be shown and made to speak without being seen.
				agent.Left = (short)(-100 - agent.Width);
				agent.Show(0);
				// Anything queued on the character is stopped before the measuring pause is
				// spoken.
				agent.StopAll(null);
				// The short pause is spoken so the agent fills in Speed and Pitch. Until then they
				// read -1.
				agent.Speak("\\Pau=1\\", null);

				// This waits at most 100 × 10 ms, about one second, for Speed and Pitch to become
				// valid. After that it goes on with whatever they hold.
				for (int i = 0; i < 100; i++) 
				{
					if (agent.Speed != -1 && agent.Pitch != -1) 
					{
						break;
					}
					System.Threading.Thread.Sleep(10);
				}

				// The order of preference is the skin's value, then the agent's own value, then
				// the middle of the slider. Each one is used only if it lies in the slider's
				// range, because TrackBar.Value throws outside Minimum..Maximum. The middle is (50
				// + 250) / 2 = 150 for speed.
				if (verbot4Skin.AgentSpeed >= speedTrackBar.Minimum && verbot4Skin.AgentSpeed <= speedTrackBar.Maximum)
				{
					this.speedTrackBar.Value = verbot4Skin.AgentSpeed;
				}
				else if (agent.Speed >= speedTrackBar.Minimum && agent.Speed <= speedTrackBar.Maximum)
				{
					this.speedTrackBar.Value = agent.Speed;
				}
				else
				{
					this.speedTrackBar.Value = (speedTrackBar.Minimum + speedTrackBar.Maximum) / 2;
				}

				if (verbot4Skin.AgentPitch >= pitchTrackBar.Minimum && verbot4Skin.AgentPitch <= pitchTrackBar.Maximum)
				{
					this.pitchTrackBar.Value = verbot4Skin.AgentPitch;
				}
				else if (agent.Pitch >= pitchTrackBar.Minimum && agent.Pitch <= pitchTrackBar.Maximum)
				{
					this.pitchTrackBar.Value = agent.Pitch;
				}
				else
				{
					// The middle for pitch is (50 + 400) / 2 = 225.
					this.pitchTrackBar.Value = (pitchTrackBar.Minimum + pitchTrackBar.Maximum) / 2;
				}

				// clean up
				agent.Hide(0);
				// The character is hidden and stopped before unloading, mirroring the setup above.
				agent.StopAll(null);
				// This unloads the hidden character so the key is free for the next refresh.
				msAgent.Characters.Unload(key);

			}
			catch (Exception)
			{
				// On failure the sliders keep their previous values.
				MessageBox.Show("Unable to load agent for speed and pitch: " + agentPath, "Agent Loading Exception");
			}
		}

		/// <summary>
		/// Used by the Reset to Defaults button and when the agent changes.
		/// </summary>
		private void resetSpeedAndPitch()
		{
			// -1 lies below both slider minimums, so refreshSpeedAndPitch falls through to the
			// agent's own speed and pitch.
			verbot4Skin.AgentSpeed = -1;
			verbot4Skin.AgentPitch = -1;
			refreshSpeedAndPitch();
		}

		private void backgroundImageButton_Click(object sender, System.EventArgs e)
		{
			// The chosen file is handled in backgroundImageOpenFileDialog_FileOk.
			backgroundImageOpenFileDialog.ShowDialog();
		}

		private void backgroundImageOpenFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string abosulteFileName = backgroundImageOpenFileDialog.FileName;
			// Only the file name is kept, e.g. "C:\pics\bg.png" becomes "bg.png". The form's note
			// says the image must sit beside the skin file. A name without a separator gives index
			// -1 + 1 = 0 and is kept whole.
			verbot4Skin.BackgroundImageFileName = abosulteFileName.Substring(abosulteFileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			// Setting the text raises TextChanged outside a refresh, so picking an image marks the
			// skin changed.
			backgroundImageTextBox.Text = verbot4Skin.BackgroundImageFileName;
		}

		private void inputFontButton_Click(object sender, System.EventArgs e)
		{
			// Set and show the dialog
			inputFontDialog.Font = inputFontTextBox.Font;
			// The dialog is seeded from the text box, whose Font was built from the skin.
			DialogResult result = inputFontDialog.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				setChanged();
				// Unlike colours, fonts are written into the skin as soon as they are chosen.
				this.verbot4Skin.InputFont.FontName = this.inputFontDialog.Font.Name;
				// Size is stored in points, the unit refreshFontTextBoxes uses to rebuild the
				// font.
				this.verbot4Skin.InputFont.FontSize = this.inputFontDialog.Font.SizeInPoints;
				this.verbot4Skin.InputFont.FontStyle = this.inputFontDialog.Font.Style;
				// Rebuilds both boxes so the label and the preview font show the new choice.
				refreshFontTextBoxes();
			}
		}

		private void outputFontButton_Click(object sender, System.EventArgs e)
		{
			// Set and show the dialog
			outputFontDialog.Font = outputFontTextBox.Font;
			DialogResult result = outputFontDialog.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				setChanged();
				// Same as the input font: name, point size and style go straight into the skin.
				this.verbot4Skin.OutputFont.FontName = this.outputFontDialog.Font.Name;
				this.verbot4Skin.OutputFont.FontSize = this.outputFontDialog.Font.SizeInPoints;
				this.verbot4Skin.OutputFont.FontStyle = this.outputFontDialog.Font.Style;
				refreshFontTextBoxes();
			}
		}

		private void inputTextColorButton_Click(object sender, System.EventArgs e)
		{
			// The button and the panel in each colour group open the dialog for the same panel.
			showColorDialog(this.inputTextColorPanel);
		}

		private void inputTextColorPanel_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.inputTextColorPanel);
		}

		private void inputBackgroundColorButton_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.inputBackgroundColorPanel);
		}

		private void inputBackgroundColorPanel_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.inputBackgroundColorPanel);
		}

		private void outputTextColorButton_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.outputTextColorPanel);
		}

		private void outputTextColorPanel_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.outputTextColorPanel);
		}

		private void outputBackgroundColorButton_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.outputBackgroundColorPanel);
		}

		private void outputBackgroundColorPanel_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.outputBackgroundColorPanel);
		}

		private void newMenuItem_Click(object sender, System.EventArgs e)
		{
			newSkin();
		}

		private void openMenuItem_Click(object sender, System.EventArgs e)
		{
			// The skin is loaded in openFileDialog_FileOk once a file is chosen.
			openFileDialog.ShowDialog(this);
		}

		private void saveMenuItem_Click(object sender, System.EventArgs e)
		{
			// "Untitled" means no path yet, so the dialog's FileOk handler picks one and writes.
			if (this.skinName == "Untitled")
			{
				this.saveFileDialog.ShowDialog(this);
			}
			else
			{
				this.saveSkinFile(skinName);
			}
		}

		private void saveAsMenuItem_Click(object sender, System.EventArgs e)
		{
			// Save As always prompts. FileOk replaces skinName, so later plain saves go to the new
			// path.
			this.saveFileDialog.ShowDialog(this);
		}

		private void closeMenuItem_Click(object sender, System.EventArgs e)
		{
			// Close raises Closing, where ensureSkinSaved can cancel it.
			this.Close();
		}

		private void SkinEditorPopup_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (! ensureSkinSaved())
			{
				// Setting Cancel keeps the form open with its edits intact.
				e.Cancel = true;
			}
		}

		private void saveFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The full path is kept, so later plain saves write to the same file and the title
			// shows the path.
			this.skinName = this.saveFileDialog.FileName;
			// The FileOk handler does the write, so ShowDialog returns only after the save has
			// been attempted.
			this.saveSkinFile(skinName);
		}

		private void openFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// skinName is set before loading so the title shows the opened path.
			this.skinName = this.openFileDialog.FileName;
			verbot4Skin = (Verbot4Skin)xmlToolbox.LoadXML(skinName);
			// The title is built first. The refill that follows runs under inRefresh and leaves
			// the loaded skin's flag alone.
			refreshForm();
			refreshSkinComponents();
		}

		private void appBackgroundColorButton_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.appBackgroundColorPanel);
		}

		private void appBackgroundColorPanel_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.appBackgroundColorPanel);
		}

		private void agentBackgroundColorButton_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.agentBackgroundColorPanel);
		}

		private void agentBackgroundColorPanel_Click(object sender, System.EventArgs e)
		{
			showColorDialog(this.agentBackgroundColorPanel);
		}

		private void backgroundImageTextBox_TextChanged(object sender, System.EventArgs e)
		{
			// Also fires during refresh, where setChanged ignores it.
			setChanged();
		}

		private void allowResizeCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			setChanged();
		}

		/// <summary>
		/// Fires on user selection and during refresh. Only the first counts.
		/// </summary>
		private void agentComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// During a refresh, SelectChosenAgent sets this selection. Without the guard, loading
			// a skin would throw away its saved TTS mode, speed and pitch.
			if (! inRefresh)
			{
				setChanged();
				// Clearing AgentTTSMode first means SelectChosenTTSMode then matches the "Default"
				// entry, whose id is empty.
				resetAvailableAgentTTSModes();
				// Setting the skin's values to -1 makes the sliders take the agent's own speed and
				// pitch. Their ValueChanged events mark the skin again.
				resetSpeedAndPitch();
				SelectChosenTTSMode();
			}
		}

		private void languageComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Shared by the TTS mode list and both character lists. Any selection change is an
			// edit.
			setChanged();
		}

		private void windowHeightTextBox_TextChanged(object sender, System.EventArgs e)
		{
			setChanged();
		}

		private void windowWidthTextBox_TextChanged(object sender, System.EventArgs e)
		{
			setChanged();
		}

		private void windowHeightTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Only digits and Backspace are accepted from the keyboard. Text set in code or pasted
			// is not filtered here.
			if ((! Char.IsDigit(e.KeyChar)) && (e.KeyChar != (char)(Keys.Back)))
			{
				// Handled drops the keystroke. For example, "-" or "a" never reaches the box,
				// while "7" and Backspace do.
				e.Handled = true;
			}
		}

		private void windowWidthTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Same digit filter as the height box.
			if ((! Char.IsDigit(e.KeyChar)) && (e.KeyChar != (char)(Keys.Back)))
			{
				e.Handled = true;
			}		
		}

		private void newButton_Click(object sender, System.EventArgs e)
		{
			this.newSkin();
		}

		private void openButton_Click(object sender, System.EventArgs e)
		{
			this.openFileDialog.ShowDialog(this);
		}

		private void saveButton_Click(object sender, System.EventArgs e)
		{
			// Same branching as saveMenuItem_Click.
			if (this.skinName == "Untitled")
			{
				this.saveFileDialog.ShowDialog(this);
			}
			else
			{
				this.saveSkinFile(skinName);
			}
		}

		private void speedTrackBar_ValueChanged(object sender, System.EventArgs e)
		{
			// The tooltip and the read-only box mirror the slider. They are also set on Load for
			// the case where the value never changes.
			sliderToolTip.SetToolTip(this.speedTrackBar, "" + speedTrackBar.Value);
			this.speedTextBox.Text = "" + speedTrackBar.Value;
			// Changes made by refreshSpeedAndPitch during a refresh are ignored by setChanged.
			setChanged();
		}

		private void pitchTrackBar_ValueChanged(object sender, System.EventArgs e)
		{
			// Same mirroring as the speed slider.
			sliderToolTip.SetToolTip(this.pitchTrackBar, "" + pitchTrackBar.Value);
			this.pitchTextBox.Text = "" + pitchTrackBar.Value;
			setChanged();
		}

		private void defaultSpeedAndPitchbutton_Click(object sender, System.EventArgs e)
		{
			// The skin's speed and pitch become -1 until the sliders set them again on the next
			// save.
			resetSpeedAndPitch();
		}

		private void SkinEditorPopup_Closed(object sender, System.EventArgs e)
		{
			// After the form closes, Changed always reads false for callers, whatever was
			// discarded.
			verbot4Skin.Changed = false;
		}

		/// <summary>
		/// Click fires only for user clicks, so setting Checked in code never reaches this handler.
		/// </summary>
		private void radioButtonIxlerexCharacters_Click(object sender, System.EventArgs e)
		{
			// The tab shown always follows the avatar type. saveSkinData stores this radio
			// button's state as UseIxlerexCharacter.
			this.radioButtonMicrosoftAgents.Checked = false;
			this.tabControlAvatars.SelectedTab = this.tabPageIxlerexCharacters;
			setChanged();
		}

		private void radioButtonMicrosoftAgents_Click(object sender, System.EventArgs e)
		{
			// The opposite button is cleared and the tab switched, mirroring the handler above.
			this.radioButtonIxlerexCharacters.Checked = false;
			this.tabControlAvatars.SelectedTab = this.tabPageMSAgents;
			setChanged();
		}

		private void refreshAvailableCharacters()
		{
			// The character folder is created if missing, so a fresh install shows an empty list
			// instead of failing.
			if (this.verbotIxlerexCharacterPath != "")
			{
				if (! Directory.Exists(this.verbotIxlerexCharacterPath))
				{
					Directory.CreateDirectory(this.verbotIxlerexCharacterPath);
				}

				this.comboBoxIxlerexCharacters.Items.Clear();

				// "" starts the scan at the top of the character folder.
				this.populateAvailableCharactersRecursive(@"");

				// Select the first item if there is not a preselected one.
				if (this.comboBoxIxlerexCharacters.Items.Count > 0 && this.comboBoxIxlerexCharacters.SelectedItem == null)
				{
					// If the skin's file was not found, the first entry is selected. saveSkinData
					// would then store that file as CharacterFile.
					this.comboBoxIxlerexCharacters.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Depth-first: the files in a folder are listed before its subfolders.
		/// </summary>
		private void populateAvailableCharactersRecursive(string stRelativePath)
		{
			string stCurrentPath = verbotIxlerexCharacterPath + stRelativePath;
			if (Directory.Exists(stCurrentPath))
			{
				DirectoryInfo di = new DirectoryInfo(stCurrentPath);

				FileInfo[] files = di.GetFiles("*.ccs");
				foreach (FileInfo f in files)
				{
					// Entries are relative to the character folder, e.g. "Sub\bob.ccs", which
					// matches how CharacterFile is stored.
					string stCharacterFileName = stRelativePath + f.Name;
					this.comboBoxIxlerexCharacters.Items.Add(stCharacterFileName);
					
					// Exact string comparison, so a different case or separator in the saved path
					// is not matched.
					if (this.verbot4Skin.CharacterFile == stCharacterFileName)
					{
						this.comboBoxIxlerexCharacters.SelectedIndex = (this.comboBoxIxlerexCharacters.Items.Count - 1);
					}
				}

				DirectoryInfo[] directories = di.GetDirectories();

				foreach (DirectoryInfo diSub in directories)
				{
					// Relative paths grow per level, e.g. "" then "Sub\" then "Sub\Deep\".
					this.populateAvailableCharactersRecursive(stRelativePath + diSub.Name + Path.DirectorySeparatorChar);
				}

			}
		}

		private void refreshCharacterVoiceDropDown()
		{

			// Each refresh replaces the voice object and rebuilds the list in the order SAPI
			// returns the voices.
			this.voice = new SpVoiceClass();
			if (this.voice != null)
			{
				// Empty required and optional attributes ask SAPI for every installed voice.
				ISpeechObjectTokens sot = this.voice.GetVoices("", "");
				this.comboBoxIxlerexCharacterVoices.Items.Clear();
				for (int i = 0; i < sot.Count; i++)
				{
					// The list shows each voice's description.
					this.comboBoxIxlerexCharacterVoices.Items.Add(sot.Item(i).GetDescription(0));
					// For example, a saved CharacterTTSMode of 2 selects the third voice listed.
					if (this.verbot4Skin.CharacterTTSMode == i)
					{
						this.comboBoxIxlerexCharacterVoices.SelectedIndex = this.comboBoxIxlerexCharacterVoices.Items.Count - 1;
					}
				}

				// Select the first item if none are selected
				if (this.comboBoxIxlerexCharacterVoices.Items.Count > 0 && this.comboBoxIxlerexCharacterVoices.SelectedItem == null)
				{
					// Used when the saved index is beyond the installed voices or negative.
					this.comboBoxIxlerexCharacterVoices.SelectedIndex = 0;
				}
			}
		}

		private void refreshCharacterAgentRadioButtons()
		{
			// Both buttons are cleared first, then exactly one is set from the skin. The tab
			// follows the choice.
			this.radioButtonIxlerexCharacters.Checked = false;
			this.radioButtonMicrosoftAgents.Checked = false;
			// The MS Agents tab is shown by default and replaced below when the skin uses a
			// character.
			this.tabControlAvatars.SelectedTab = this.tabPageMSAgents;


			if (this.verbot4Skin.UseIxlerexCharacter)
			{
				this.radioButtonIxlerexCharacters.Checked = true;
				this.tabControlAvatars.SelectedTab = this.tabPageIxlerexCharacters;
			}
			else
			{
				this.radioButtonMicrosoftAgents.Checked = true;
			}
		}


		#region XML handlers

		private void xmlToolbox_OnXmlLoadError(Exception e, string stPath)
		{
			// Shows the full exception text so the user can see what failed in the file.
			MessageBox.Show("Error Loading XML File, make sure it is the correct format.\r\n" + e.ToString(), "Error Loading File", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void xmlToolbox_OnXmlSaveError(Exception e, string stPath)
		{
			// Shown when a write through the toolbox fails.
			MessageBox.Show("Error Saving XML File, make sure it is the correct format.\r\n" + e.ToString(), "Error Saving File", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion XML
	}
}
