/*
 * Edits a replacement profile in two DataGrids. The upper grid holds input replacements (find text
 * and text for the engine). The lower grid holds output replacements (find, spoken and displayed
 * text). refreshDataGrid copies the in-memory ReplacementProfile into two DataTables, and
 * saveDataGrid rebuilds the profile from them whenever a grid loses focus and before every save.
 * New, open and close first pass through ensureRPSaved, which prompts while the profile's Changed
 * flag is set, and the title bar mirrors that flag. An MS Agent character loaded on form load
 * speaks the selected row's spoken text, using pitch, speed and voice taken from the shared
 * preferences file.
 */
using System; 
using System.Collections; 
using System.ComponentModel; 
using System.Data; 
using System.Drawing; 
using System.Resources;
using System.Windows.Forms; 
using Ixlerex.Verbot4; 
using Verbot4Library;
using AgentObjects; 

namespace Ixlerex.Verbot4 { 
	public class ReplacementProfilePopup: System.Windows.Forms.Form { 
		#region Initializations 
		#region DESIGNER VARIABLES 
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem newMenuItem;
		private System.Windows.Forms.MenuItem openMenuItem;
		private System.Windows.Forms.MenuItem saveMenuItem;
		private System.Windows.Forms.MenuItem saveAsMenuItem;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.MenuItem separatorMenuItem1;
		private System.Windows.Forms.MenuItem separatorMenuItem2;
		private System.Windows.Forms.MenuItem closeMenuItem;
		private System.Windows.Forms.Panel toolboxButtonPanel;
		private System.Windows.Forms.Button newButton;
		private System.Windows.Forms.Button openButton;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button speakButton;
		private AxAgentObjects.AxAgent rpMSAgent;
		private System.Windows.Forms.Button deleteRowButton;
		private System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.GroupBox outputReplacementsGroupBox;
		private System.Windows.Forms.DataGrid rpDataGrid;
		private System.Windows.Forms.Splitter mainSplitter;
		private System.Windows.Forms.GroupBox inputReplacementsGroupBox;
		private System.Windows.Forms.DataGrid inputRPDataGrid;
		private System.Windows.Forms.Button addDefaultInputReplacementsButton;
		private System.Windows.Forms.ToolTip toolTipButtons;
		private System.ComponentModel.IContainer components;
		#endregion 
		/// <summary>
		/// Reads the flag from whichever ReplacementProfile object is current; new, open and
		/// saveDataGrid all replace that object, so the value always refers to the latest one.
		/// </summary>
		public bool Changed { 
			get { 
				return replacementProfile.Changed;
			} 
		} 
		#region FILE VARIABLES 
		String xmlFileFilter = "Replacement files (*.VRP)|*.vrp"; 
		#endregion 
		#region CONTROL VARIABLES 
		/// <summary>
		/// Set only by the two grids' Enter handlers and read by the delete button to decide which
		/// grid to delete from; while it is still null, delete does nothing.
		/// </summary>
		Control controlLastFocused = null; 
		#endregion 
		#region DATATABLE VARIABLES 
		/// <summary>
		/// Each table name doubles as the MappingName of its DataGridTableStyle; if the two differ,
		/// the grid ignores the style and its headers and widths.
		/// </summary>
		String tableName = "ReplacementProfile"; 
		String findColumnLabel = "Text to Replace"; 
		String agentColumnLabel = "Spoken Text"; 
		String outputColumnLabel = "Displayed Text"; 

		String inputTableName = "InputReplacementProfile"; 
		String inputFindColumnLabel = "Input Text to Replace"; 
		String inputColumnLabel = "Input Text for Engine"; 

		DataTable rpDataTable; 
		DataGridTableStyle rpTableStyle; 
		DataGridColumnStyle csFind;
		DataGridColumnStyle csAgent;
		DataGridColumnStyle csOutput;
		DataColumn findColumn;
		DataColumn agentColumn;
		DataColumn outputColumn;

		DataTable inputRPDataTable; 
		DataGridTableStyle inputRPTableStyle; 
		DataGridColumnStyle csInputFind; 
		DataGridColumnStyle csInput; 
		DataColumn inputFindColumn; 
		DataColumn inputColumn;
		#endregion 
		#region VERBOT VARIABLES 
		String formName = "Replacement Profile"; 
		/// <summary>
		/// Acts as a marker: save and ensureRPSaved compare against it to decide whether a file
		/// path must be asked for. After an open or save it holds the full file path, which the
		/// title bar then shows.
		/// </summary>
		String rpName = "Untitled"; 
		ReplacementProfile replacementProfile; 
		XMLToolbox xmlToolbox; 
		RegCodeToolbox regCodeToolbox; 
		/// <summary>
		/// True while refreshDataGrid refills the tables, so the CurrentCellChanged handlers do not
		/// mark a freshly loaded profile as changed.
		/// </summary>
		bool performingRefresh = false; 
		#endregion 
		#region AGENT VARIABLES 
		String dataDirName = "Verbot4"; 
		String agentName = "Verbot"; 
		String verbotDataPath = ""; 
		String prefsPath = null; 
		String agentDefaultPath = ""; 
 
		XMLToolbox prefsXMLToolbox; 
		Verbot4Preferences V4Prefs; 
		/// <summary>
		/// Null until the Load handler succeeds and again after Closed unloads it;
		/// speakButton_Click returns early while it is null.
		/// </summary>
		AgentObjects.IAgentCtlCharacter character; 
		#endregion 
		#endregion 
		#region Constructor + Dispose 
		public ReplacementProfilePopup() { 
			// Required for Windows Form Designer support 
			InitializeComponent(); 
 
			// Initialize MSAgent Variables 
			agentDefaultPath = (Environment.SystemDirectory == "" ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) : new System.IO.DirectoryInfo(Environment.SystemDirectory).Parent.FullName) + "\\msagent\\chars\\"; 
			verbotDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + System.IO.Path.DirectorySeparatorChar + dataDirName + System.IO.Path.DirectorySeparatorChar; 
			prefsPath = verbotDataPath + "v4prefs.xml"; 
			prefsPath = System.IO.Path.GetFullPath(prefsPath); 
			prefsXMLToolbox = new XMLToolbox(typeof(Verbot4Preferences)); 
			// LoadXML yields null when the file is missing or unreadable, and a default
			// preferences object is then used so the agent settings below can always be read.
			V4Prefs = (Verbot4Preferences)prefsXMLToolbox.LoadXML(prefsPath); 
			if (V4Prefs == null) { 
				V4Prefs = new Verbot4Preferences(); 
			} 
			// Initialize Verbot 
			replacementProfile = new ReplacementProfile(); 
			// Load and save failures come back through these events and are shown as message
			// boxes, not thrown to the caller.
			xmlToolbox = new XMLToolbox(typeof (ReplacementProfile)); 
			xmlToolbox.OnXmlLoadError += new Ixlerex.Verbot4.XMLToolbox.XmlLoadError(xmlToolbox_OnXmlLoadError); 
			xmlToolbox.OnXmlSaveError += new Ixlerex.Verbot4.XMLToolbox.XmlSaveError(xmlToolbox_OnXmlSaveError); 
			// Saving goes through this wrapper around xmlToolbox, while loading uses xmlToolbox
			// directly.
			regCodeToolbox = new RegCodeToolbox(xmlToolbox); 

			// Load controls with filtering 
			openFileDialog.Filter = xmlFileFilter; 
			saveFileDialog.Filter = xmlFileFilter; 

			// Order matters: setupDataGrids creates the DataTables that refreshDataGrid fills, and
			// both need replacementProfile created above.
			setupDataGrids(); 
			refreshFormDetails(); 
			refreshDataGrid(); 
		} 

		/// <summary> 
		/// Clean up any resources being used. 
		/// </summary> 
		protected override void Dispose( bool disposing ) { 
			if( disposing ) { 
				if (components != null) { 
					components.Dispose(); 
				} 
			} 
			base.Dispose( disposing ); 
		} 
		#endregion 
		#region Windows Form Designer generated code 
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor. 
		/// </summary> 
		private void InitializeComponent() { 
			components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ReplacementProfilePopup));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.newMenuItem = new System.Windows.Forms.MenuItem();
			this.openMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem1 = new System.Windows.Forms.MenuItem();
			this.saveMenuItem = new System.Windows.Forms.MenuItem();
			this.saveAsMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem2 = new System.Windows.Forms.MenuItem();
			this.closeMenuItem = new System.Windows.Forms.MenuItem();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.toolboxButtonPanel = new System.Windows.Forms.Panel();
			this.addDefaultInputReplacementsButton = new System.Windows.Forms.Button();
			this.deleteRowButton = new System.Windows.Forms.Button();
			this.rpMSAgent = new AxAgentObjects.AxAgent();
			this.speakButton = new System.Windows.Forms.Button();
			this.newButton = new System.Windows.Forms.Button();
			this.openButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.inputReplacementsGroupBox = new System.Windows.Forms.GroupBox();
			this.inputRPDataGrid = new System.Windows.Forms.DataGrid();
			this.mainSplitter = new System.Windows.Forms.Splitter();
			this.outputReplacementsGroupBox = new System.Windows.Forms.GroupBox();
			this.rpDataGrid = new System.Windows.Forms.DataGrid();
			this.toolTipButtons = new System.Windows.Forms.ToolTip(this.components);
			this.toolboxButtonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.rpMSAgent)).BeginInit();
			this.mainPanel.SuspendLayout();
			this.inputReplacementsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.inputRPDataGrid)).BeginInit();
			this.outputReplacementsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.rpDataGrid)).BeginInit();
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
			// openFileDialog
			// 
			this.openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog_FileOk);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.FileName = "doc1";
			this.saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog_FileOk);
			// 
			// toolboxButtonPanel
			// 
			this.toolboxButtonPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.addDefaultInputReplacementsButton,
																							 this.deleteRowButton,
																							 this.rpMSAgent,
																							 this.speakButton,
																							 this.newButton,
																							 this.openButton,
																							 this.saveButton});
			this.toolboxButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolboxButtonPanel.Location = new System.Drawing.Point(0, 0);
			this.toolboxButtonPanel.Name = "toolboxButtonPanel";
			this.toolboxButtonPanel.Size = new System.Drawing.Size(352, 24);
			this.toolboxButtonPanel.TabIndex = 14;
			// 
			// addDefaultInputReplacementsButton
			// 
			this.addDefaultInputReplacementsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.addDefaultInputReplacementsButton.Image = ((System.Drawing.Image)(resources.GetObject("addDefaultInputReplacementsButton.Image")));
			this.addDefaultInputReplacementsButton.Location = new System.Drawing.Point(128, 1);
			this.addDefaultInputReplacementsButton.Name = "addDefaultInputReplacementsButton";
			this.addDefaultInputReplacementsButton.Size = new System.Drawing.Size(22, 22);
			this.addDefaultInputReplacementsButton.TabIndex = 9;
			this.toolTipButtons.SetToolTip(this.addDefaultInputReplacementsButton, "Add Default Input Replacements");
			this.addDefaultInputReplacementsButton.Click += new System.EventHandler(this.addDefaultInputReplacementsButton_Click);
			// 
			// deleteRowButton
			// 
			this.deleteRowButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.deleteRowButton.Image = ((System.Drawing.Image)(resources.GetObject("deleteRowButton.Image")));
			this.deleteRowButton.Location = new System.Drawing.Point(80, 1);
			this.deleteRowButton.Name = "deleteRowButton";
			this.deleteRowButton.Size = new System.Drawing.Size(22, 22);
			this.deleteRowButton.TabIndex = 8;
			this.toolTipButtons.SetToolTip(this.deleteRowButton, "Delete Selected Row");
			this.deleteRowButton.Click += new System.EventHandler(this.deleteRowButton_Click);
			// 
			// rpMSAgent
			// 
			this.rpMSAgent.ContainingControl = this;
			this.rpMSAgent.Enabled = true;
			this.rpMSAgent.Location = new System.Drawing.Point(288, 0);
			this.rpMSAgent.Name = "rpMSAgent";
			this.rpMSAgent.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rpMSAgent.OcxState")));
			this.rpMSAgent.Size = new System.Drawing.Size(32, 32);
			this.rpMSAgent.TabIndex = 7;
			// 
			// speakButton
			// 
			this.speakButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.speakButton.Image = ((System.Drawing.Image)(resources.GetObject("speakButton.Image")));
			this.speakButton.Location = new System.Drawing.Point(104, 1);
			this.speakButton.Name = "speakButton";
			this.speakButton.Size = new System.Drawing.Size(22, 22);
			this.speakButton.TabIndex = 6;
			this.toolTipButtons.SetToolTip(this.speakButton, "Speak Selected Row Agent Text");
			this.speakButton.Click += new System.EventHandler(this.speakButton_Click);
			// 
			// newButton
			// 
			this.newButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.newButton.Image = ((System.Drawing.Image)(resources.GetObject("newButton.Image")));
			this.newButton.Location = new System.Drawing.Point(0, 1);
			this.newButton.Name = "newButton";
			this.newButton.Size = new System.Drawing.Size(22, 22);
			this.newButton.TabIndex = 5;
			this.newButton.Click += new System.EventHandler(this.newButton_Click);
			// 
			// openButton
			// 
			this.openButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.openButton.Image = ((System.Drawing.Image)(resources.GetObject("openButton.Image")));
			this.openButton.Location = new System.Drawing.Point(24, 1);
			this.openButton.Name = "openButton";
			this.openButton.Size = new System.Drawing.Size(22, 22);
			this.openButton.TabIndex = 4;
			this.openButton.Click += new System.EventHandler(this.openButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.saveButton.Image = ((System.Drawing.Image)(resources.GetObject("saveButton.Image")));
			this.saveButton.Location = new System.Drawing.Point(48, 1);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(22, 22);
			this.saveButton.TabIndex = 3;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// mainPanel
			// 
			this.mainPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.inputReplacementsGroupBox,
																					this.mainSplitter,
																					this.outputReplacementsGroupBox});
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.Location = new System.Drawing.Point(0, 24);
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Size = new System.Drawing.Size(352, 401);
			this.mainPanel.TabIndex = 15;
			// 
			// inputReplacementsGroupBox
			// 
			this.inputReplacementsGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																									this.inputRPDataGrid});
			this.inputReplacementsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.inputReplacementsGroupBox.Location = new System.Drawing.Point(0, 0);
			this.inputReplacementsGroupBox.Name = "inputReplacementsGroupBox";
			this.inputReplacementsGroupBox.Size = new System.Drawing.Size(352, 198);
			this.inputReplacementsGroupBox.TabIndex = 2;
			this.inputReplacementsGroupBox.TabStop = false;
			this.inputReplacementsGroupBox.Text = "Input Replacements:";
			// 
			// inputRPDataGrid
			// 
			this.inputRPDataGrid.DataMember = "";
			this.inputRPDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.inputRPDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.inputRPDataGrid.Location = new System.Drawing.Point(3, 16);
			this.inputRPDataGrid.Name = "inputRPDataGrid";
			this.inputRPDataGrid.Size = new System.Drawing.Size(346, 179);
			this.inputRPDataGrid.TabIndex = 0;
			this.inputRPDataGrid.CurrentCellChanged += new System.EventHandler(this.inputRPDataGrid_CurrentCellChanged);
			this.inputRPDataGrid.Leave += new System.EventHandler(this.inputRPDataGrid_Leave);
			this.inputRPDataGrid.Enter += new System.EventHandler(this.inputRPDataGrid_Enter);
			// 
			// mainSplitter
			// 
			this.mainSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.mainSplitter.Location = new System.Drawing.Point(0, 198);
			this.mainSplitter.Name = "mainSplitter";
			this.mainSplitter.Size = new System.Drawing.Size(352, 3);
			this.mainSplitter.TabIndex = 1;
			this.mainSplitter.TabStop = false;
			// 
			// outputReplacementsGroupBox
			// 
			this.outputReplacementsGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																									 this.rpDataGrid});
			this.outputReplacementsGroupBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.outputReplacementsGroupBox.Location = new System.Drawing.Point(0, 201);
			this.outputReplacementsGroupBox.Name = "outputReplacementsGroupBox";
			this.outputReplacementsGroupBox.Size = new System.Drawing.Size(352, 200);
			this.outputReplacementsGroupBox.TabIndex = 0;
			this.outputReplacementsGroupBox.TabStop = false;
			this.outputReplacementsGroupBox.Text = "Output Replacements:";
			// 
			// rpDataGrid
			// 
			this.rpDataGrid.DataMember = "";
			this.rpDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rpDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.rpDataGrid.Location = new System.Drawing.Point(3, 16);
			this.rpDataGrid.Name = "rpDataGrid";
			this.rpDataGrid.Size = new System.Drawing.Size(346, 181);
			this.rpDataGrid.TabIndex = 3;
			this.rpDataGrid.CurrentCellChanged += new System.EventHandler(this.rpDataGrid_CurrentCellChanged);
			this.rpDataGrid.Leave += new System.EventHandler(this.rpDataGrid_Leave);
			this.rpDataGrid.Enter += new System.EventHandler(this.rpDataGrid_Enter);
			// 
			// ReplacementProfilePopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 425);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.mainPanel,
																		  this.toolboxButtonPanel});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.MinimumSize = new System.Drawing.Size(200, 300);
			this.Name = "ReplacementProfilePopup";
			this.Resize += new System.EventHandler(this.ReplacementProfilePopup_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ReplacementProfilePopup_Closing);
			this.Load += new System.EventHandler(this.ReplacementProfilePopup_Load);
			this.Closed += new System.EventHandler(this.ReplacementProfilePopup_Closed);
			this.toolboxButtonPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.rpMSAgent)).EndInit();
			this.mainPanel.ResumeLayout(false);
			this.inputReplacementsGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.inputRPDataGrid)).EndInit();
			this.outputReplacementsGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.rpDataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion 
 
		#region DATAGRID HANDLING 
		private void ReplacementProfilePopup_Load(object sender, System.EventArgs e) { 
			// Load Agent info 
			if (character == null) { 
				try { 
					// The character file name comes from preferences and is resolved under
					// agentDefaultPath. Any failure in this block is caught and shown, leaving
					// character null so speaking is disabled.
					rpMSAgent.Characters.Load(agentName, agentDefaultPath + V4Prefs.AgentFile); 
					character = rpMSAgent.Characters[agentName]; 
					// An empty TTS mode keeps the character's own default voice.
					if (V4Prefs.AgentTTSMode != "") { 
						rpMSAgent.Characters[agentName].TTSModeID = V4Prefs.AgentTTSMode; 
					} 

					character.Activate(1); 

				} 
				catch (Exception ex) { 
					MessageBox.Show("Unable to load agent voice for Replacement Profiles: " + Environment.NewLine + ex.ToString(), "Agent Exception", MessageBoxButtons.OK, MessageBoxIcon.Stop); 
				} 
			} 
		} 
 
		#region SET UP DATA GRIDS 
		private void setupDataGrids() {
			// datatable/datagrid #1
			rpDataTable = new DataTable(tableName);
			// These column names must match the MappingName values of the column styles below and
			// the lookups in speakButton_Click ("agent").
			findColumn = new DataColumn("find", System.Type.GetType("System.String"));
			agentColumn = new DataColumn("agent", System.Type.GetType("System.String"));
			outputColumn = new DataColumn("output", System.Type.GetType("System.String"));

			// Add the columns to the table and add the table to the grid
			rpDataTable.Columns.Add(findColumn);
			rpDataTable.Columns.Add(agentColumn);
			rpDataTable.Columns.Add(outputColumn);
			rpDataGrid.DataSource = rpDataTable;
			
			// setup the tablestyle
			rpTableStyle = new DataGridTableStyle();
			// Must equal tableName so this style binds to rpDataTable.
			rpTableStyle.MappingName = tableName;
			rpTableStyle.AlternatingBackColor = Color.LightGray;
			
			// create the find column style
			csFind = new DataGridTextBoxColumn();
			csFind.MappingName = "find";
			csFind.HeaderText = findColumnLabel;
			rpTableStyle.GridColumnStyles.Add(csFind);
			
			// create the agent column style
			csAgent = new DataGridTextBoxColumn();
			csAgent.MappingName = "agent";
			csAgent.HeaderText = agentColumnLabel;
			rpTableStyle.GridColumnStyles.Add(csAgent);
			
			// create the output column style
			csOutput = new DataGridTextBoxColumn();
			csOutput.MappingName = "output";
			csOutput.HeaderText = outputColumnLabel;
			rpTableStyle.GridColumnStyles.Add(csOutput);
			rpDataGrid.TableStyles.Add(rpTableStyle);

			// datatable/datagrid #2
			inputRPDataTable = new DataTable(inputTableName); 
 
			// These names must match the csInputFind and csInput MappingName values below.
			inputFindColumn = new DataColumn("inputfind", System.Type.GetType("System.String")); 
			inputColumn = new DataColumn("input", System.Type.GetType("System.String")); 
 
			// Add the columns to the table and add the table to the grid 
			inputRPDataTable.Columns.Add(inputFindColumn); 
			inputRPDataTable.Columns.Add(inputColumn); 
			inputRPDataGrid.DataSource = inputRPDataTable; 

			// setup the tablestyle 
			inputRPTableStyle = new DataGridTableStyle(); 
			inputRPTableStyle.MappingName = inputTableName; 
			inputRPTableStyle.AlternatingBackColor = Color.LightGray; 
 
			// create the find column style 
			csInputFind = new DataGridTextBoxColumn(); 
			csInputFind.MappingName = "inputfind"; 
			csInputFind.HeaderText = inputFindColumnLabel; 
			inputRPTableStyle.GridColumnStyles.Add(csInputFind); 
 
			// create the input column style 
			csInput = new DataGridTextBoxColumn(); 
			csInput.MappingName = "input"; 
			csInput.HeaderText = inputColumnLabel; 
			inputRPTableStyle.GridColumnStyles.Add(csInput); 
			inputRPDataGrid.TableStyles.Add(inputRPTableStyle); 
		} 
		#endregion 
 
		#region VERBOT DATA HANDLING 
		private void refreshFormDetails() { 
			this.Text = formName + " - " + rpName;
			if (replacementProfile.Changed) { 
				this.Text += " *"; 
			} 
		}         
 
		private void refreshDataGrid() { 
			performingRefresh = true; 
			// Clearing and re-adding rows fires CurrentCellChanged, which performingRefresh
			// suppresses.
			rpDataTable.Rows.Clear(); 
			foreach (Replacement find in replacementProfile.Replacements) { 
				DataRow row = rpDataTable.NewRow(); 
				row[findColumn] = find.TextToFind; 
				row[agentColumn] = find.TextForAgent; 
				row[outputColumn] = find.TextForOutput; 
				rpDataTable.Rows.Add(row); 
			} 
			// A trailing empty row is added to each table; saveDataGrid later drops it because its
			// find text is empty.
			rpDataTable.Rows.Add(rpDataTable.NewRow()); 

			inputRPDataTable.Rows.Clear(); 
			foreach (InputReplacement find in replacementProfile.InputReplacements) { 
				DataRow row = inputRPDataTable.NewRow(); 
				row[inputFindColumn] = find.TextToFind; 
				row[inputColumn] = find.TextToInput; 
				inputRPDataTable.Rows.Add(row); 
			} 
			inputRPDataTable.Rows.Add(inputRPDataTable.NewRow()); 
			performingRefresh = false; 
		} 
 
		/// <summary>
		/// Discards the current profile and builds a new one from the grid rows, so the grids are
		/// the only source of truth once edited. Empty cells hold DBNull, whose ToString() gives
		/// "", and rows with an empty find text are dropped. AcceptChanges can move the focus to the
		/// other grid, so the grid last focused is kept for the delete button.
		/// </summary>
		private void saveDataGrid() { 
			Control focused = controlLastFocused;
			replacementProfile = new ReplacementProfile(); 
 
			// Commits pending adds, edits and removals so every enumerated row is in a readable
			// state; a row left in the Deleted state would throw when its values are read.
			rpDataTable.AcceptChanges(); 
			foreach (DataRow row in rpDataTable.Rows) { 
				Replacement replacement = new Replacement(); 
				replacement.TextToFind = row[findColumn].ToString(); 
				replacement.TextForAgent = row[agentColumn].ToString(); 
				replacement.TextForOutput = row[outputColumn].ToString(); 
				// A row with find "" is skipped even if its other cells hold text. For example, a
				// row (DBNull, "hi", "hi") gives TextToFind "" and is not kept.
				if (!replacement.TextToFind.Equals("")) { 
					replacementProfile.Replacements.Add(replacement); 
				} 
			} 

			inputRPDataTable.AcceptChanges(); 
			foreach (DataRow row in inputRPDataTable.Rows) { 
				InputReplacement inputReplacement = new InputReplacement(); 
				inputReplacement.TextToFind = row[inputFindColumn].ToString(); 
				inputReplacement.TextToInput = row[inputColumn].ToString(); 
				if (!inputReplacement.TextToFind.Equals("")) { 
					replacementProfile.InputReplacements.Add(inputReplacement); 
				} 
			} 
			controlLastFocused = focused;

			// Marks the profile as changed even when the grid contents match what was loaded, so
			// leaving a grid always puts the asterisk in the title.
			setChanged(); 
		} 
		#endregion 
 
		#region VERBOT REPLACEMENTPROFILE HANDLING 
		private void newReplacementProfile() { 
			if (ensureRPSaved()) { 
				replacementProfile = new ReplacementProfile(); 
				refreshFormDetails(); 
				refreshDataGrid(); 
			} 
		} 
 
		/// <summary>
		/// Returns false only when the user cancels, either in the prompt or in the save dialog, so
		/// callers abort. Choosing No returns true and discards the edits.
		/// </summary>
		private bool ensureRPSaved() { 
			if (replacementProfile.Changed) { 
				DialogResult dialogResult = MessageBox.Show(this, "Save: " + rpName + " before closing?", "Save before closing?", MessageBoxButtons.YesNoCancel); 
				if (dialogResult == DialogResult.Cancel) { 
					return false; 
				} 
				else if (dialogResult == DialogResult.Yes) { 
					// For an unnamed profile the save itself runs from saveFileDialog_FileOk,
					// which fires before ShowDialog returns OK.
					if (rpName == "Untitled") { 
						// show save dialog 
						DialogResult showSaveFileDialogResult = saveFileDialog.ShowDialog(this); 
						if (showSaveFileDialogResult == DialogResult.Cancel) { 
							return false; 
						} 
					} 
					else { 
						// Saves to the file last opened or saved, without asking again.
						saveReplacementProfile(rpName); 
					} 
				} 
				else { 
					return true; 
				} 
			} 
			return true; 
		} 
 
		private void saveReplacementProfile(String stFilePath) { 
			saveDataGrid(); 
			// We only save replacement profiles that are valid and have not expired 
			regCodeToolbox.SaveXMLWithRegCodeCheck(replacementProfile, stFilePath); 
			// Later Save clicks reuse this path instead of showing the dialog.
			rpName = stFilePath; 
			setChanged(false); 
		} 
 
		/// <summary> 
		/// Use this function to open a replacement profile through code. 
		/// Use this instead of openReplacementProfile(String stFilePath) for external calls. 
		/// </summary> 
		/// <param name="stFilePath"></param> 
		public void OpenReplacementProfile(String stFilePath) { 
			openReplacementProfile(stFilePath); 
		} 
		
		private void openReplacementProfile(String stFilePath) { 
			if (ensureRPSaved()) { 
				// A failed load has already been reported by the load-error handler. The form then
				// shows an empty profile but still takes the file path as its name, so a later
				// Save writes to that path.
				replacementProfile = (ReplacementProfile)xmlToolbox.LoadXML(stFilePath); 
				if (replacementProfile == null) { 
					replacementProfile = new ReplacementProfile(); 
				} 
				// The freshly loaded profile keeps whatever Changed value it was deserialized
				// with, and refreshFormDetails shows it.
				rpName = stFilePath; 
				refreshFormDetails(); 
				refreshDataGrid(); 
			} 
		} 
 
		private void setChanged() { 
			setChanged(true); 
		} 
 
		private void setChanged(bool changed) { 
			replacementProfile.Changed = changed; 
			refreshFormDetails(); 
		} 
		#endregion 
		#endregion 
 
		#region Event Handlers 
		private void updateColumnSize() { 
			// This splits the grid width evenly after the row header and a 4-pixel margin. For
			// example, width 346 with a 35-pixel header gives (346-35-4)/3 = 102 per output column
			// and (346-35-4)/2 = 153 per input column. Integer division drops the remainder.
			int colAllowedWidth = ( rpDataGrid.Width - rpTableStyle.RowHeaderWidth - 4 ) / 3; 
			csFind.Width = colAllowedWidth; 
			csAgent.Width = colAllowedWidth; 
			csOutput.Width = colAllowedWidth; 
			int inputColAllowedWidth = ( inputRPDataGrid.Width - inputRPTableStyle.RowHeaderWidth - 4 ) / 2; 
			csInputFind.Width = inputColAllowedWidth; 
			csInput.Width = inputColAllowedWidth; 
		} 
 
		private void ReplacementProfilePopup_Resize(object sender, System.EventArgs e) { 
			updateColumnSize(); 
		} 

		private void closeMenuItem_Click(object sender, System.EventArgs e) { 
			this.Close(); 
		} 
 
		private void newMenuItem_Click(object sender, System.EventArgs e) { 
			newReplacementProfile(); 
		} 

		private void openFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e) { 
			openReplacementProfile(openFileDialog.FileName); 
		} 
 
		private void saveFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e) { 
			saveReplacementProfile(saveFileDialog.FileName); 
		} 
 
		private void openMenuItem_Click(object sender, System.EventArgs e) { 
			openFileDialog.ShowDialog(this); 
		} 
 
		private void saveMenuItem_Click(object sender, System.EventArgs e) { 
			if (rpName == "Untitled") { 
				saveFileDialog.ShowDialog(this); 
			} 
			else{ 
				saveReplacementProfile(rpName); 
			} 
		} 
 
		private void saveAsMenuItem_Click(object sender, System.EventArgs e) { 
			saveFileDialog.ShowDialog(this); 
		} 
 
		private void rpDataGrid_Leave(object sender, System.EventArgs e) { 
			saveDataGrid(); 
		} 
 
		/// <summary>
		/// Any move of the current cell marks the profile changed, including a click that edits
		/// nothing.
		/// </summary>
		private void rpDataGrid_CurrentCellChanged(object sender, System.EventArgs e) { 
			if (!performingRefresh) { 
				setChanged(); 
			} 
		} 
 
		private void inputRPDataGrid_CurrentCellChanged(object sender, System.EventArgs e) { 
			if (!performingRefresh) { 
				setChanged(); 
			} 
		} 
 
		private void inputRPDataGrid_Leave(object sender, System.EventArgs e) { 
			saveDataGrid(); 
		} 
 
		/// <summary>
		/// Cancelling the close keeps the form open when the user backs out of the save prompt.
		/// </summary>
		private void ReplacementProfilePopup_Closing(object sender, System.ComponentModel.CancelEventArgs e) { 
			if (!ensureRPSaved()) { 
				e.Cancel = true; 
			} 
		} 
 
		private void newButton_Click(object sender, System.EventArgs e) { 
			newReplacementProfile(); 
		} 
 
		private void openButton_Click(object sender, System.EventArgs e) { 
			openFileDialog.ShowDialog(this); 
		} 
 
		private void saveButton_Click(object sender, System.EventArgs e) { 
			if (rpName == "Untitled") { 
				saveFileDialog.ShowDialog(this); 
			} 
			else{ 
				saveReplacementProfile(rpName); 
			} 
		} 
 
 
		/// <summary>
		/// Does nothing if the agent failed to load.
		/// </summary>
		private void speakButton_Click(object sender, System.EventArgs e) { 
			if (character == null) { 
				return; 
			} 
			// Clears any queued animation or speech first, so Show, Speak and Hide run as one
			// fresh sequence.
			character.StopAll(null); 
			character.Show(true); 
			String stSpeak = ""; 
			// With no current row, or with the new-row placeholder selected, stSpeak stays empty
			// and only the speed and pitch tags are sent.
			if (rpDataTable.Rows.Count > 0) { 
				// The grid shows the table's default view, so its row number indexes that view; the
				// new-row placeholder lies past its end.
				if (rpDataGrid.CurrentCell.RowNumber < rpDataTable.DefaultView.Count) { 
					stSpeak = rpDataTable.DefaultView[rpDataGrid.CurrentCell.RowNumber]["agent"].ToString(); 
				} 
			} 
 
			// Add in speed and pitch values 
			String stPitchAdjustment = ""; 
			// A value of zero or less leaves the character's pitch unchanged. Otherwise the value
			// is sent as a Microsoft Agent inline speech tag. For example, a pitch of 120 becomes
			// \Pit=120\.
			if (V4Prefs.AgentPitch > 0) { 
				stPitchAdjustment = "\\Pit=" + V4Prefs.AgentPitch + "\\"; 
			} 
 
			String stSpeedAdjustment = ""; 
			// Same rule as pitch: only a positive speed adds the \Spd=n\ tag.
			if (V4Prefs.AgentSpeed > 0) { 
				stSpeedAdjustment = "\\Spd=" + V4Prefs.AgentSpeed + "\\"; 
			} 
 
			character.Speak(stSpeedAdjustment + stPitchAdjustment + stSpeak, null); 
			character.Hide(true); 
		} 
 
		private void deleteRowButton_Click(object sender, System.EventArgs e) { 
			// Only the grid entered most recently is affected. The confirmation shows the row
			// number as one-based, so view index 0 is reported as row 1.
			if (rpDataGrid == controlLastFocused) { 
				if (rpDataTable.Rows.Count > 0) { 
					if (rpDataGrid.CurrentRowIndex < rpDataTable.DefaultView.Count) { 
						String rowInfo = ""; 
						rowInfo = "Text to find: " + rpDataTable.DefaultView[rpDataGrid.CurrentCell.RowNumber][0] 
							+ "\r\n" + "Text for Agent: " + rpDataTable.DefaultView[rpDataGrid.CurrentCell.RowNumber][1] 
							+ "\r\n" + "Text for Output: " + rpDataTable.DefaultView[rpDataGrid.CurrentCell.RowNumber][2]; 
						if (MessageBox.Show(this, "Are you sure you want to delete row: " + (rpDataGrid.CurrentCell.RowNumber + 1) + "?" 
							+ "\r\n" + "Row Info:" + "\r\n" + rowInfo, 
							"Delete Row?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) 
							== DialogResult.Yes) { 
							// Goes through DefaultView to reach the underlying DataRow, so the
							// correct row is removed even if the view order differs from the table
							// order.
							rpDataTable.Rows.Remove(rpDataTable.DefaultView[rpDataGrid.CurrentCell.RowNumber].Row); 
						} 
					} 
				} 
			} 
			// Same confirmation and removal as above, for the two-column input table.
			if (inputRPDataGrid == controlLastFocused) { 
				if (inputRPDataTable.Rows.Count > 0) { 
					if (inputRPDataGrid.CurrentRowIndex < inputRPDataTable.DefaultView.Count) { 
						String rowInfo = ""; 
						rowInfo = "Text to find: " + inputRPDataTable.DefaultView[inputRPDataGrid.CurrentCell.RowNumber][0] 
							+ "\r\n" + "Text to Input: " + inputRPDataTable.DefaultView[inputRPDataGrid.CurrentCell.RowNumber][1] ; 
						if (MessageBox.Show(this, "Are you sure you want to delete row: " + (inputRPDataGrid.CurrentCell.RowNumber + 1) + "?" 
							+ "\r\n" + "Row Info:" + "\r\n" + rowInfo, 
							"Delete Row?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) 
							== DialogResult.Yes) { 
							inputRPDataTable.Rows.Remove(inputRPDataTable.DefaultView[inputRPDataGrid.CurrentCell.RowNumber].Row); 
						} 
					} 
				} 
			} 
		} 

		private void addDefaultInputReplacementsButton_Click(object sender, System.EventArgs e) { 
			if (MessageBox.Show(this, "This will add the default input replacements to this Replacement Profile," + Environment.NewLine + "Do you wish to continue?", 
				"Add Default Input Replacements?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) { 
 				// Appends the defaults after the existing rows, including the previous blank row,
 				// then adds a new blank row. Duplicates of rows already present are not filtered
 				// out.
 				ArrayList inputReplacements = TextToolbox.GetDefaultInputReplacements(); 
 				foreach (InputReplacement inputReplacement in inputReplacements) { 
 					DataRow row = inputRPDataTable.NewRow(); 
 					row[inputFindColumn] = inputReplacement.TextToFind; 
 					row[inputColumn] = inputReplacement.TextToInput; 
 					inputRPDataTable.Rows.Add(row); 
 				} 
				inputRPDataTable.Rows.Add(inputRPDataTable.NewRow()); 
			} 
		} 
 
		private void inputRPDataGrid_Enter(object sender, System.EventArgs e) { 
			controlLastFocused = inputRPDataGrid; 
		} 
 
		private void rpDataGrid_Enter(object sender, System.EventArgs e) { 
			controlLastFocused = rpDataGrid; 
		} 
 
 
		private void ReplacementProfilePopup_Closed(object sender, System.EventArgs e) { 
			// This.Closing gets called a second time after ReplacementProfilePopup closes which messes with the save check: we set changed to false here to make sure it doesn't call the save prompt again. 
			replacementProfile.Changed = false;
			// Stops any speech and unloads the character under agentName, so a later Load on this
			// form would load it again.
			if (character != null && rpMSAgent != null && agentName != null) { 
				character.StopAll(null); 
				rpMSAgent.Characters.Unload(agentName); 
				character = null; 
			} 
		} 
		#endregion 
 
		#region XML HANDLERS 
		/// <summary>
		/// Shows the full exception text; the path argument is not used in the message.
		/// </summary>
		private void xmlToolbox_OnXmlLoadError(Exception e, String stPath) { 
			MessageBox.Show("Error Loading XML File, make sure it is the correct format." + Environment.NewLine + e.ToString(), 
				"Error Loading File", MessageBoxButtons.OK, MessageBoxIcon.Stop); 
		} 
 
		private void xmlToolbox_OnXmlSaveError(Exception e, String stPath) { 
			MessageBox.Show("Error Saving XML File, make sure it is the correct format." + Environment.NewLine + e.ToString(), 
				"Error Saving File", MessageBoxButtons.OK, MessageBoxIcon.Stop); 
		} 
		#endregion 
	} 
}
