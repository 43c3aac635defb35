/*
 * Provides a Windows Forms editor for one code module, which is a named list of functions that
 * each carry a name, parameters, a return type and a code body. The module can be loaded from and
 * saved to XML files, compiled as a test, or shown as assembled source. All handlers share the
 * `codeModule` object, the `cmName` path and two edit flags. Detail edits mark the module changed
 * and are copied into the selected function when a field loses focus. New, Open and Close first
 * pass through `ensureCMSaved`, and both file dialogs do their real work in their `FileOk`
 * handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Ixlerex.Verbot4;
using Verbot4Library;

namespace Ixlerex.Verbot4
{
	public class CodeModulePopup : System.Windows.Forms.Form
	{

        /// <summary>
        /// Uses the standard Windows Forms filter format, "description|pattern", so both dialogs
        /// list only .vcm files.
        /// </summary>
        private string xmlFileFilter = "Code Module files (*.VCM)|*.vcm";
        private string formName = "Verbot 4 Code Module Editor";

        /// <summary>
        /// Holds either the full path of the current file or the sentinel "Untitled", which the
        /// save paths test to decide whether to ask for a file name first.
        /// </summary>
        private string cmName = "Untitled";

        /// <summary>
        /// Seeds the return-type combo box. Other types read from a loaded function are added to it
        /// later by `refreshFunctionDetails`.
        /// </summary>
        private string[] stArrReturnTypes = new string[] {"string", "bool", "int", "double", "object", "void"};

        /// <summary>
        /// Set by edits to the parameters, return type or code controls, and cleared by
        /// `saveFunctionDetails`. The Leave handlers check it so that a field losing focus without
        /// any edit writes nothing.
        /// </summary>
        private bool bFunctionChanged = false;
        /// <summary>
        /// Is true only while `refreshFunctionDetails` fills the controls from a function. This
        /// keeps the TextChanged handlers from treating that programmatic fill as a user edit.
        /// </summary>
        private bool bRefreshingFunction = false;
		/// <summary>
		/// Used to store changes, but also to store references
		/// </summary>
		private CodeModule codeModule;

        /// <summary>
        /// Used to compile code for testing
        /// </summary>
        private CSharpToolbox csToolbox;
        /// <summary>
        /// Starts empty before each compile. The compile error handler appends one entry per error,
        /// and `menuItemCompile_Click` reads the result.
        /// </summary>
        private string stCompileErrors = "";
        /// <summary>
        /// Filled in the same way as `stCompileErrors`, but by the warning handler.
        /// </summary>
        private string stCompileWarnings = "";
        private XMLToolbox xmlToolbox;
        private RegCodeToolbox regCodeToolbox;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.Panel toolboxButtonPanel;
		private System.Windows.Forms.Button newButton;
		private System.Windows.Forms.Button openButton;
		private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem filemenuItem;
        private System.Windows.Forms.MenuItem newMenuItem;
        private System.Windows.Forms.MenuItem openMenuItem;
        private System.Windows.Forms.MenuItem saveMenuItem;
        private System.Windows.Forms.MenuItem saveasMenuItem;
        private System.Windows.Forms.MenuItem closeMenuItem;
        private System.Windows.Forms.MenuItem separatorMenuItem1;
        private System.Windows.Forms.MenuItem separatorMenuItem2;
        private System.Windows.Forms.Panel leftMainPanel;
        private System.Windows.Forms.Splitter mainSplitter;
        private System.Windows.Forms.Panel rightMainPanel;
        private System.Windows.Forms.GroupBox moduleGroupBox;
        private System.Windows.Forms.GroupBox functionsGroupBox;
        private System.Windows.Forms.GroupBox functionDetailsGroupBox;
        private System.Windows.Forms.TextBox moduleNameTextBox;
        private System.Windows.Forms.Button moduleNameRenameButton;
        private System.Windows.Forms.Panel functionAddRemovePanel;
        private System.Windows.Forms.Label newFunctionNameLabel;
        private System.Windows.Forms.TextBox newFunctionNameTextBox;
        private System.Windows.Forms.Button addFunctionButton;
        private System.Windows.Forms.Button deleteFunctionButton;
        private System.Windows.Forms.Panel functionDetailsTopPanel;
        private System.Windows.Forms.RichTextBox functionTextRichTextBox;
        private System.Windows.Forms.Label functionNameLabel;
        private System.Windows.Forms.TextBox functionNameTextBox;
        private System.Windows.Forms.Button functionRenameButton;
        private System.Windows.Forms.TextBox functionParametersTextBox;
        private System.Windows.Forms.Label functionParametersLabel;
        private System.Windows.Forms.Label functionReturnTypeLabel;
        private System.Windows.Forms.ComboBox functionReturnTypeComboBox;
        private System.Windows.Forms.ListBox functionsListBox;
private System.Windows.Forms.MenuItem menuItemTools;
private System.Windows.Forms.MenuItem menuItemCompile;
private System.Windows.Forms.MenuItem menuItemShowCode;
		/// <summary>
		/// Stays null unless the designer adds components, which is why `Dispose` checks it before
		/// disposing.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Reads the flag straight from the current module. `CodeModulePopup_Closed` clears that
        /// flag, so it reads false once the form has closed.
        /// </summary>
        public bool Changed
        {
            get
            {
                return codeModule.Changed;
            }
        }

		public CodeModulePopup()
		{
            // Must run first, because the dialogs and the combo box set up below are created
            // inside it.
            InitializeComponent();

            csToolbox = new CSharpToolbox();
            // The compile handlers are attached once here. Every later compile therefore appends
            // to the two message buffers.
            csToolbox.OnCompileError += new CSharpToolbox.CompileError(csToolbox_OnCompileError);
            csToolbox.OnCompileWarning += new CSharpToolbox.CompileWarning(csToolbox_OnCompileWarning);
            
            openFileDialog.Filter = xmlFileFilter;
            openFileDialog.FileName = "";
            saveFileDialog.Filter = xmlFileFilter;
            // "Untitled" is the suggested file name until a real file is opened or saved.
            saveFileDialog.FileName = cmName;
            this.Text = formName + " - " + cmName;

            codeModule = new CodeModule();

            // The toolbox is built for the `CodeModule` type, so `LoadXML` returns an object that
            // can be cast to `CodeModule`, or null when loading fails.
            xmlToolbox = new XMLToolbox(typeof(CodeModule));
            xmlToolbox.OnXmlLoadError += new XMLToolbox.XmlLoadError(xmlToolbox_OnXmlLoadError);
            xmlToolbox.OnXmlSaveError += new XMLToolbox.XmlSaveError(xmlToolbox_OnXmlSaveError);
            // The save wrapper receives this same `xmlToolbox` instance, whose error handlers were
            // attached just above.
            regCodeToolbox = new RegCodeToolbox(xmlToolbox);

            // Fills the combo box in array order, so "string" is the first item.
            foreach (string stRetType in stArrReturnTypes)
            {
                functionReturnTypeComboBox.Items.Add(stRetType);
            }

        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only owned components are disposed on an explicit dispose. The base call always
			// runs.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CodeModulePopup));
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.rightMainPanel = new System.Windows.Forms.Panel();
            this.functionDetailsGroupBox = new System.Windows.Forms.GroupBox();
            this.functionTextRichTextBox = new System.Windows.Forms.RichTextBox();
            this.functionDetailsTopPanel = new System.Windows.Forms.Panel();
            this.functionReturnTypeComboBox = new System.Windows.Forms.ComboBox();
            this.functionReturnTypeLabel = new System.Windows.Forms.Label();
            this.functionParametersTextBox = new System.Windows.Forms.TextBox();
            this.functionParametersLabel = new System.Windows.Forms.Label();
            this.functionRenameButton = new System.Windows.Forms.Button();
            this.functionNameTextBox = new System.Windows.Forms.TextBox();
            this.functionNameLabel = new System.Windows.Forms.Label();
            this.mainSplitter = new System.Windows.Forms.Splitter();
            this.leftMainPanel = new System.Windows.Forms.Panel();
            this.functionsGroupBox = new System.Windows.Forms.GroupBox();
            this.functionsListBox = new System.Windows.Forms.ListBox();
            this.functionAddRemovePanel = new System.Windows.Forms.Panel();
            this.deleteFunctionButton = new System.Windows.Forms.Button();
            this.addFunctionButton = new System.Windows.Forms.Button();
            this.newFunctionNameTextBox = new System.Windows.Forms.TextBox();
            this.newFunctionNameLabel = new System.Windows.Forms.Label();
            this.moduleGroupBox = new System.Windows.Forms.GroupBox();
            this.moduleNameRenameButton = new System.Windows.Forms.Button();
            this.moduleNameTextBox = new System.Windows.Forms.TextBox();
            this.toolboxButtonPanel = new System.Windows.Forms.Panel();
            this.newButton = new System.Windows.Forms.Button();
            this.openButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.filemenuItem = new System.Windows.Forms.MenuItem();
            this.newMenuItem = new System.Windows.Forms.MenuItem();
            this.openMenuItem = new System.Windows.Forms.MenuItem();
            this.separatorMenuItem1 = new System.Windows.Forms.MenuItem();
            this.saveMenuItem = new System.Windows.Forms.MenuItem();
            this.saveasMenuItem = new System.Windows.Forms.MenuItem();
            this.separatorMenuItem2 = new System.Windows.Forms.MenuItem();
            this.closeMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItemTools = new System.Windows.Forms.MenuItem();
            this.menuItemCompile = new System.Windows.Forms.MenuItem();
            this.menuItemShowCode = new System.Windows.Forms.MenuItem();
            this.mainPanel.SuspendLayout();
            this.rightMainPanel.SuspendLayout();
            this.functionDetailsGroupBox.SuspendLayout();
            this.functionDetailsTopPanel.SuspendLayout();
            this.leftMainPanel.SuspendLayout();
            this.functionsGroupBox.SuspendLayout();
            this.functionAddRemovePanel.SuspendLayout();
            this.moduleGroupBox.SuspendLayout();
            this.toolboxButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog_FileOk);
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog_FileOk);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                    this.rightMainPanel,
                                                                                    this.mainSplitter,
                                                                                    this.leftMainPanel,
                                                                                    this.toolboxButtonPanel});
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(632, 453);
            this.mainPanel.TabIndex = 0;
            // 
            // rightMainPanel
            // 
            this.rightMainPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                         this.functionDetailsGroupBox});
            this.rightMainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightMainPanel.Location = new System.Drawing.Point(211, 24);
            this.rightMainPanel.Name = "rightMainPanel";
            this.rightMainPanel.Size = new System.Drawing.Size(421, 429);
            this.rightMainPanel.TabIndex = 17;
            this.rightMainPanel.Visible = false;
            // 
            // functionDetailsGroupBox
            // 
            this.functionDetailsGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                                  this.functionTextRichTextBox,
                                                                                                  this.functionDetailsTopPanel});
            this.functionDetailsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.functionDetailsGroupBox.Location = new System.Drawing.Point(0, 0);
            this.functionDetailsGroupBox.Name = "functionDetailsGroupBox";
            this.functionDetailsGroupBox.Size = new System.Drawing.Size(421, 429);
            this.functionDetailsGroupBox.TabIndex = 0;
            this.functionDetailsGroupBox.TabStop = false;
            this.functionDetailsGroupBox.Text = "Function Details:";
            // 
            // functionTextRichTextBox
            // 
            this.functionTextRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.functionTextRichTextBox.Location = new System.Drawing.Point(3, 104);
            this.functionTextRichTextBox.Name = "functionTextRichTextBox";
            this.functionTextRichTextBox.Size = new System.Drawing.Size(415, 322);
            this.functionTextRichTextBox.TabIndex = 1;
            this.functionTextRichTextBox.Text = "";
            this.functionTextRichTextBox.Leave += new System.EventHandler(this.functionTextRichTextBox_Leave);
            this.functionTextRichTextBox.TextChanged += new System.EventHandler(this.functionTextRichTextBox_TextChanged);
            // 
            // functionDetailsTopPanel
            // 
            this.functionDetailsTopPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                                  this.functionReturnTypeComboBox,
                                                                                                  this.functionReturnTypeLabel,
                                                                                                  this.functionParametersTextBox,
                                                                                                  this.functionParametersLabel,
                                                                                                  this.functionRenameButton,
                                                                                                  this.functionNameTextBox,
                                                                                                  this.functionNameLabel});
            this.functionDetailsTopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.functionDetailsTopPanel.Location = new System.Drawing.Point(3, 16);
            this.functionDetailsTopPanel.Name = "functionDetailsTopPanel";
            this.functionDetailsTopPanel.Size = new System.Drawing.Size(415, 88);
            this.functionDetailsTopPanel.TabIndex = 0;
            // 
            // functionReturnTypeComboBox
            // 
            this.functionReturnTypeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.functionReturnTypeComboBox.Location = new System.Drawing.Point(96, 56);
            this.functionReturnTypeComboBox.Name = "functionReturnTypeComboBox";
            this.functionReturnTypeComboBox.Size = new System.Drawing.Size(256, 21);
            this.functionReturnTypeComboBox.TabIndex = 6;
            this.functionReturnTypeComboBox.TextChanged += new System.EventHandler(this.functionReturnTypeComboBox_TextChanged);
            this.functionReturnTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.functionReturnTypeComboBox_SelectedIndexChanged);
            this.functionReturnTypeComboBox.Leave += new System.EventHandler(this.functionReturnTypeComboBox_Leave);
            // 
            // functionReturnTypeLabel
            // 
            this.functionReturnTypeLabel.Location = new System.Drawing.Point(8, 58);
            this.functionReturnTypeLabel.Name = "functionReturnTypeLabel";
            this.functionReturnTypeLabel.Size = new System.Drawing.Size(88, 16);
            this.functionReturnTypeLabel.TabIndex = 5;
            this.functionReturnTypeLabel.Text = "Return Type:";
            // 
            // functionParametersTextBox
            // 
            this.functionParametersTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.functionParametersTextBox.Location = new System.Drawing.Point(96, 32);
            this.functionParametersTextBox.Name = "functionParametersTextBox";
            this.functionParametersTextBox.Size = new System.Drawing.Size(256, 20);
            this.functionParametersTextBox.TabIndex = 4;
            this.functionParametersTextBox.Text = "";
            this.functionParametersTextBox.TextChanged += new System.EventHandler(this.functionParametersTextBox_TextChanged);
            this.functionParametersTextBox.Leave += new System.EventHandler(this.functionParametersTextBox_Leave);
            // 
            // functionParametersLabel
            // 
            this.functionParametersLabel.Location = new System.Drawing.Point(8, 34);
            this.functionParametersLabel.Name = "functionParametersLabel";
            this.functionParametersLabel.Size = new System.Drawing.Size(88, 16);
            this.functionParametersLabel.TabIndex = 3;
            this.functionParametersLabel.Text = "Parameters:";
            // 
            // functionRenameButton
            // 
            this.functionRenameButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.functionRenameButton.Location = new System.Drawing.Point(352, 8);
            this.functionRenameButton.Name = "functionRenameButton";
            this.functionRenameButton.Size = new System.Drawing.Size(56, 23);
            this.functionRenameButton.TabIndex = 2;
            this.functionRenameButton.Text = "Rename";
            this.functionRenameButton.Click += new System.EventHandler(this.functionRenameButton_Click);
            // 
            // functionNameTextBox
            // 
            this.functionNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.functionNameTextBox.Location = new System.Drawing.Point(96, 8);
            this.functionNameTextBox.Name = "functionNameTextBox";
            this.functionNameTextBox.Size = new System.Drawing.Size(256, 20);
            this.functionNameTextBox.TabIndex = 1;
            this.functionNameTextBox.Text = "";
            // 
            // functionNameLabel
            // 
            this.functionNameLabel.Location = new System.Drawing.Point(8, 10);
            this.functionNameLabel.Name = "functionNameLabel";
            this.functionNameLabel.Size = new System.Drawing.Size(88, 16);
            this.functionNameLabel.TabIndex = 0;
            this.functionNameLabel.Text = "Function Name:";
            // 
            // mainSplitter
            // 
            this.mainSplitter.Location = new System.Drawing.Point(208, 24);
            this.mainSplitter.Name = "mainSplitter";
            this.mainSplitter.Size = new System.Drawing.Size(3, 429);
            this.mainSplitter.TabIndex = 16;
            this.mainSplitter.TabStop = false;
            // 
            // leftMainPanel
            // 
            this.leftMainPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                        this.functionsGroupBox,
                                                                                        this.moduleGroupBox});
            this.leftMainPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftMainPanel.Location = new System.Drawing.Point(0, 24);
            this.leftMainPanel.Name = "leftMainPanel";
            this.leftMainPanel.Size = new System.Drawing.Size(208, 429);
            this.leftMainPanel.TabIndex = 15;
            // 
            // functionsGroupBox
            // 
            this.functionsGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                            this.functionsListBox,
                                                                                            this.functionAddRemovePanel});
            this.functionsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.functionsGroupBox.Location = new System.Drawing.Point(0, 48);
            this.functionsGroupBox.Name = "functionsGroupBox";
            this.functionsGroupBox.Size = new System.Drawing.Size(208, 381);
            this.functionsGroupBox.TabIndex = 2;
            this.functionsGroupBox.TabStop = false;
            this.functionsGroupBox.Text = "Functions:";
            // 
            // functionsListBox
            // 
            this.functionsListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.functionsListBox.Location = new System.Drawing.Point(3, 88);
            this.functionsListBox.Name = "functionsListBox";
            this.functionsListBox.Size = new System.Drawing.Size(202, 290);
            this.functionsListBox.TabIndex = 1;
            this.functionsListBox.SelectedIndexChanged += new System.EventHandler(this.functionsListBox_SelectedIndexChanged);
            // 
            // functionAddRemovePanel
            // 
            this.functionAddRemovePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                                 this.deleteFunctionButton,
                                                                                                 this.addFunctionButton,
                                                                                                 this.newFunctionNameTextBox,
                                                                                                 this.newFunctionNameLabel});
            this.functionAddRemovePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.functionAddRemovePanel.Location = new System.Drawing.Point(3, 16);
            this.functionAddRemovePanel.Name = "functionAddRemovePanel";
            this.functionAddRemovePanel.Size = new System.Drawing.Size(202, 72);
            this.functionAddRemovePanel.TabIndex = 0;
            // 
            // deleteFunctionButton
            // 
            this.deleteFunctionButton.Location = new System.Drawing.Point(8, 40);
            this.deleteFunctionButton.Name = "deleteFunctionButton";
            this.deleteFunctionButton.TabIndex = 3;
            this.deleteFunctionButton.Text = "Delete";
            this.deleteFunctionButton.Click += new System.EventHandler(this.deleteFunctionButton_Click);
            // 
            // addFunctionButton
            // 
            this.addFunctionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addFunctionButton.Location = new System.Drawing.Point(168, 16);
            this.addFunctionButton.Name = "addFunctionButton";
            this.addFunctionButton.Size = new System.Drawing.Size(32, 23);
            this.addFunctionButton.TabIndex = 2;
            this.addFunctionButton.Text = "Add";
            this.addFunctionButton.Click += new System.EventHandler(this.addFunctionButton_Click);
            // 
            // newFunctionNameTextBox
            // 
            this.newFunctionNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.newFunctionNameTextBox.Location = new System.Drawing.Point(8, 16);
            this.newFunctionNameTextBox.Name = "newFunctionNameTextBox";
            this.newFunctionNameTextBox.Size = new System.Drawing.Size(152, 20);
            this.newFunctionNameTextBox.TabIndex = 1;
            this.newFunctionNameTextBox.Text = "";
            this.newFunctionNameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.newFunctionNameTextBox_KeyPress);
            // 
            // newFunctionNameLabel
            // 
            this.newFunctionNameLabel.Location = new System.Drawing.Point(8, 0);
            this.newFunctionNameLabel.Name = "newFunctionNameLabel";
            this.newFunctionNameLabel.Size = new System.Drawing.Size(112, 16);
            this.newFunctionNameLabel.TabIndex = 0;
            this.newFunctionNameLabel.Text = "New Function Name:";
            // 
            // moduleGroupBox
            // 
            this.moduleGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                         this.moduleNameRenameButton,
                                                                                         this.moduleNameTextBox});
            this.moduleGroupBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.moduleGroupBox.Location = new System.Drawing.Point(0, 0);
            this.moduleGroupBox.Name = "moduleGroupBox";
            this.moduleGroupBox.Size = new System.Drawing.Size(208, 48);
            this.moduleGroupBox.TabIndex = 1;
            this.moduleGroupBox.TabStop = false;
            this.moduleGroupBox.Text = "Module";
            // 
            // moduleNameRenameButton
            // 
            this.moduleNameRenameButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.moduleNameRenameButton.Location = new System.Drawing.Point(128, 16);
            this.moduleNameRenameButton.Name = "moduleNameRenameButton";
            this.moduleNameRenameButton.TabIndex = 2;
            this.moduleNameRenameButton.Text = "Rename";
            this.moduleNameRenameButton.Click += new System.EventHandler(this.moduleNameRenameButton_Click);
            // 
            // moduleNameTextBox
            // 
            this.moduleNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.moduleNameTextBox.Location = new System.Drawing.Point(8, 16);
            this.moduleNameTextBox.Name = "moduleNameTextBox";
            this.moduleNameTextBox.Size = new System.Drawing.Size(112, 20);
            this.moduleNameTextBox.TabIndex = 0;
            this.moduleNameTextBox.Text = "";
            // 
            // toolboxButtonPanel
            // 
            this.toolboxButtonPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                             this.newButton,
                                                                                             this.openButton,
                                                                                             this.saveButton});
            this.toolboxButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolboxButtonPanel.Location = new System.Drawing.Point(0, 0);
            this.toolboxButtonPanel.Name = "toolboxButtonPanel";
            this.toolboxButtonPanel.Size = new System.Drawing.Size(632, 24);
            this.toolboxButtonPanel.TabIndex = 14;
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
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.filemenuItem,
                                                                                     this.menuItemTools});
            // 
            // filemenuItem
            // 
            this.filemenuItem.Index = 0;
            this.filemenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.newMenuItem,
                                                                                         this.openMenuItem,
                                                                                         this.separatorMenuItem1,
                                                                                         this.saveMenuItem,
                                                                                         this.saveasMenuItem,
                                                                                         this.separatorMenuItem2,
                                                                                         this.closeMenuItem});
            this.filemenuItem.Text = "File";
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
            // saveasMenuItem
            // 
            this.saveasMenuItem.Index = 4;
            this.saveasMenuItem.Text = "Save As...";
            this.saveasMenuItem.Click += new System.EventHandler(this.saveasMenuItem_Click);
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
            // menuItemTools
            // 
            this.menuItemTools.Index = 1;
            this.menuItemTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                          this.menuItemCompile,
                                                                                          this.menuItemShowCode});
            this.menuItemTools.Text = "Tools";
            // 
            // menuItemCompile
            // 
            this.menuItemCompile.Index = 0;
            this.menuItemCompile.Text = "Compile";
            this.menuItemCompile.Click += new System.EventHandler(this.menuItemCompile_Click);
            // 
            // menuItemShowCode
            // 
            this.menuItemShowCode.Index = 1;
            this.menuItemShowCode.Text = "Show Code...";
            this.menuItemShowCode.Click += new System.EventHandler(this.menuItemShowCode_Click);
            // 
            // CodeModulePopup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(632, 453);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.mainPanel});
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.Name = "CodeModulePopup";
            this.Text = "Code Module Editor";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.CodeModulePopup_Closing);
            this.Closed += new System.EventHandler(this.CodeModulePopup_Closed);
            this.mainPanel.ResumeLayout(false);
            this.rightMainPanel.ResumeLayout(false);
            this.functionDetailsGroupBox.ResumeLayout(false);
            this.functionDetailsTopPanel.ResumeLayout(false);
            this.leftMainPanel.ResumeLayout(false);
            this.functionsGroupBox.ResumeLayout(false);
            this.functionAddRemovePanel.ResumeLayout(false);
            this.moduleGroupBox.ResumeLayout(false);
            this.toolboxButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		#region form refreshing methods

        /// <summary>
        /// Rebuilds the window title from the current path and adds " *" while unsaved changes
        /// exist. For example, a changed module at "a.vcm" gives the form name, then " - a.vcm *".
        /// </summary>
        private void refreshFormDetails()
        {
            this.Text = formName + " - " + cmName;

            if (codeModule.Changed)
            {
                this.Text += " *";
            }
        }

        /// <summary>
        /// Shows the module's own Name property, which is separate from the file path kept in
        /// `cmName`.
        /// </summary>
        private void refreshModuleName()
        {
            moduleNameTextBox.Text = codeModule.Name;
        }

        /// <summary>
        /// Discards every list item and makes one new item for each function, in the module's
        /// order.
        /// </summary>
        private void refreshFunctionList()
        {

            functionsListBox.Items.Clear();

            CodeModuleFunctionListViewItem li;
            foreach (Function function in codeModule.Functions)
            {
                li = new CodeModuleFunctionListViewItem(function);
                functionsListBox.Items.Add(li);
                // Each item is selected as it is added, so after the loop the last function is
                // selected and its details are shown. With an empty module the loop adds nothing
                // and selects nothing.
                functionsListBox.SelectedItem = li;
            }

        }

        private void refreshFunctionDetails()
        {
            if (functionsListBox.SelectedItems != null)
            {
                // Raised so that writing the fields below does not set `bFunctionChanged`.
                bRefreshingFunction = true;
                CodeModuleFunctionListViewItem li = (CodeModuleFunctionListViewItem)functionsListBox.SelectedItem;
                if (li != null && li.FunctionObject != null)
                {
                    rightMainPanel.Visible = true;

                    functionNameTextBox.Text = li.FunctionObject.Name;

                    functionParametersTextBox.Text = li.FunctionObject.Parameters;

                    // A ComboBox only selects a value that exists in its Items. An unlisted type
                    // such as "float" is added here and stays in the list for the rest of the
                    // session.
                    if (!functionReturnTypeComboBox.Items.Contains(li.FunctionObject.ReturnType))
                    {
                        functionReturnTypeComboBox.Items.Add(li.FunctionObject.ReturnType);
                    }
                    functionReturnTypeComboBox.SelectedItem = li.FunctionObject.ReturnType;

                    functionTextRichTextBox.Text = li.FunctionObject.Code;
                }
                else
                {
                    // With no function selected, the whole details panel is hidden, so stale
                    // details cannot be edited.
                    rightMainPanel.Visible = false;
                }
                bRefreshingFunction = false;
            }

        }

		#endregion

		#region logic methods

        /// <summary>
        /// Returns true when the caller may replace or close the module, and false to stop. An
        /// unchanged module returns true at once. Cancel returns false. No returns true without
        /// saving. Yes saves first: to `cmName` if it is a real path, or through the save dialog
        /// for an "Untitled" module, where cancelling that dialog returns false.
        /// </summary>
        private bool ensureCMSaved()
        {
            if (codeModule.Changed)
            {
                DialogResult result = MessageBox.Show(
                    this,
                    "Save: " + cmName + " before closing?",
                    "Save before closing?",
                    MessageBoxButtons.YesNoCancel
                );

                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else if (result == DialogResult.Yes)
                {
                    //save it right it away
                    if (cmName == "Untitled")
                    {
                        // Choosing OK raises `saveFileDialog_FileOk`, which performs the actual
                        // save before `ShowDialog` returns.
                        DialogResult innerResult = saveFileDialog.ShowDialog(this);
                        //if they Cancel the saveFileDialog, stop the closing
                        if (innerResult == DialogResult.Cancel)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        saveCodeModule(cmName);
                    }
                }
                else
                {
                    //they do not want to save the CM, so let it be closed
                    return true;
                }
            }

            //close it if we made it this far
            return true;
        }

        /// <summary>
        /// Writes through the save wrapper, then treats the given path as the module's file so
        /// later Save commands overwrite it without a dialog.
        /// </summary>
        private void saveCodeModule(string stFilePath)
        {

            regCodeToolbox.SaveXMLWithRegCodeCheck(codeModule, stFilePath);

            cmName = stFilePath;

            // Clears the dirty flag and, through `refreshFormDetails`, removes the " *" from the
            // title.
            setChanged(false);
        }

        private void setChanged()
        {
            setChanged(true);
        }

        /// <summary>
        /// Every change to the module's dirty state goes through here, so the title always follows
        /// the flag.
        /// </summary>
        private void setChanged(bool changed)
        {
            codeModule.Changed = changed;
            refreshFormDetails();
        }

		#endregion

		#region action commands

        /// <summary>
        /// Does nothing if the user cancels the save prompt. Otherwise it swaps in an empty module
        /// and resets the path to the "Untitled" sentinel.
        /// </summary>
        private void newCodeModule()
        {
            if (ensureCMSaved())
            {
                codeModule = new CodeModule();

                cmName = "Untitled";

                // Clearing the list here also drops the list items that still pointed at functions
                // of the old module.
                refreshFunctionList();

                refreshFormDetails();
                refreshModuleName();
            }
        }

        /// <summary>
        /// Public entry for opening a known path. It goes through the same save prompt as the Open
        /// dialog.
        /// </summary>
        public void OpenCodeModule(string stFilePath)
        {
            openCodeModule(stFilePath);
        }

        private void openCodeModule(string stFilePath)
        {

            if (ensureCMSaved())
            {
                // Makes the save dialog suggest the opened file's path on the next Save As.
                saveFileDialog.FileName = stFilePath;

                codeModule = (CodeModule)xmlToolbox.LoadXML(stFilePath);
                // If loading fails, the load error handler has already shown a message. An empty,
                // untitled module replaces the null, so later code always has a module to work on
                // and Save asks for a file instead of overwriting the one that failed to load.
                if (codeModule == null)
                {
                    codeModule = new CodeModule();
                    stFilePath = "Untitled";
                }

                cmName = stFilePath;

                refreshFunctionList();

                refreshFormDetails();
                refreshModuleName();
            }
        }

        /// <summary>
        /// Adds a function with the trimmed name and default values for its other properties. The
        /// name is not compared with existing names, so the same name can appear twice.
        /// </summary>
        private void addNewFunction()
        {
            if (newFunctionNameTextBox.Text.Trim() != "")
            {
                string stFunctionName = newFunctionNameTextBox.Text.Trim();

                Function newFunction = new Function();
                newFunction.Name = stFunctionName;

                codeModule.Functions.Add(newFunction);

                CodeModuleFunctionListViewItem li = new CodeModuleFunctionListViewItem(
                    newFunction
                );

                // The new item is added to the end of the list but not selected, so the details
                // panel keeps showing the previous selection.
                functionsListBox.Items.Add(li);

                setChanged();

                // Clearing the box readies it for the next name. This also happens when Enter in
                // the box triggers the add.
                newFunctionNameTextBox.Text = "";
            }
            else
            {
                //show message - please enter a name for the new function
                MessageBox.Show(this, "Please enter a name for the new function.", "Enter Function Name", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

		#endregion

		#region event handlers
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void addFunctionButton_Click(object sender, System.EventArgs e)
		{
            // Handles the Add button. The Enter key in the name box reaches the same method
            // through the KeyPress handler.
            addNewFunction();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		#region button events


		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void deleteFunctionButton_Click(object sender, System.EventArgs e)
		{
            // Removes the function from both the module and the list, so the two collections stay
            // in step.
            if (functionsListBox.SelectedItem != null)
            {
                CodeModuleFunctionListViewItem li = (CodeModuleFunctionListViewItem)functionsListBox.SelectedItem;
                codeModule.Functions.Remove(li.FunctionObject);
                functionsListBox.Items.Remove(li);

                setChanged();
            }
            else
            {
                MessageBox.Show(this, "You must select the function to delete from the list.", "Select a Function to Delete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void functionsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//when a function is selected, show the details for that function

            refreshFunctionDetails();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************

		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void moduleNameRenameButton_Click(object sender, System.EventArgs e)
		{
            // Trims the text and accepts an empty result, unlike the function rename, which
            // rejects an empty name.
            codeModule.Name = moduleNameTextBox.Text.Trim();
            setChanged();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void functionRenameButton_Click(object sender, System.EventArgs e)
		{
            // Only the name is changed here. Parameters, return type and code are saved separately
            // through the Leave handlers.
            if (functionsListBox.SelectedItems != null)
            {
                string stNewName = functionNameTextBox.Text.Trim();
                if (stNewName != "")
                {
                    CodeModuleFunctionListViewItem li = (CodeModuleFunctionListViewItem)functionsListBox.SelectedItem;
                    li.FunctionObject.Name = stNewName;

                    setChanged();

                    // The list is rebuilt so the item shows the new name. The rebuild then leaves
                    // the last function selected, which need not be the renamed one.
                    refreshFunctionList();
                }
                else
                {
                    MessageBox.Show(this, "You cannot rename a function to an empty name.", "Must enter function name", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
		//method end
		}
		//*********************************************************************************
		//********************************************************************************

        private void saveFunctionDetails()
        {
            // Copies the parameters, the return type and the code from the controls into the
            // selected function, all at once. Only the parameters and the return type are trimmed.
            // The code is stored exactly as typed.
            if (functionsListBox.SelectedItems != null)
            {
                string stNewParameters = functionParametersTextBox.Text.Trim();
                string stNewReturnType = functionReturnTypeComboBox.Text.Trim();
                string stNewCode = functionTextRichTextBox.Text;

                CodeModuleFunctionListViewItem li = (CodeModuleFunctionListViewItem)functionsListBox.SelectedItem;

                li.FunctionObject.Parameters = stNewParameters;
                li.FunctionObject.ReturnType = stNewReturnType;
                li.FunctionObject.Code = stNewCode;

                setChanged();
                // Cleared only after the copy, so a later Leave with no new edits writes nothing.
                bFunctionChanged = false;
            }
        }

        /// <summary>
        /// The four change handlers below only raise the flag. The actual write waits until one of
        /// the edited controls loses focus.
        /// </summary>
        private void functionTextRichTextBox_TextChanged(object sender, System.EventArgs e)
        {
            if (!bRefreshingFunction)
            {
                bFunctionChanged = true;
            }
        }

        private void functionReturnTypeComboBox_TextChanged(object sender, System.EventArgs e)
        {
            if (!bRefreshingFunction)
            {
                bFunctionChanged = true;
            }
        }

        /// <summary>
        /// Choosing an item from the list fires this handler, while typing a new type fires the
        /// TextChanged handler.
        /// </summary>
        private void functionReturnTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!bRefreshingFunction)
            {
                bFunctionChanged = true;
            }
        }

        private void functionParametersTextBox_TextChanged(object sender, System.EventArgs e)
        {
            if (!bRefreshingFunction)
            {
                bFunctionChanged = true;
            }
        }

        /// <summary>
        /// The three Leave handlers are the only place where detail edits reach the function
        /// object.
        /// </summary>
        private void functionParametersTextBox_Leave(object sender, System.EventArgs e)
        {
            if (bFunctionChanged)
            {
                saveFunctionDetails();
            }
        }

        private void functionReturnTypeComboBox_Leave(object sender, System.EventArgs e)
        {
            if (bFunctionChanged)
            {
                saveFunctionDetails();
            }
        }

        private void functionTextRichTextBox_Leave(object sender, System.EventArgs e)
        {
            if (bFunctionChanged)
            {
                saveFunctionDetails();
            }
        }

		#endregion

        #region menu events

		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void newMenuItem_Click(object sender, System.EventArgs e)
		{
			newCodeModule();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void openMenuItem_Click(object sender, System.EventArgs e)
		{
			// Opening happens in `openFileDialog_FileOk`, so if the user cancels this dialog the
			// current module is kept unchanged.
			openFileDialog.ShowDialog();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void saveMenuItem_Click(object sender, System.EventArgs e)
		{
            // A module that has never been saved asks for a file. Otherwise it overwrites its
            // current file. The toolbar Save button uses this same logic.
            if (cmName == "Untitled")
            {
                saveFileDialog.ShowDialog();
            }
            else
            {
                saveCodeModule(cmName);
            }
		//method end
        }
        //*********************************************************************************
        //********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void saveasMenuItem_Click(object sender, System.EventArgs e)
		{
            // Always asks for a path. The chosen path becomes the new `cmName` through the FileOk
            // handler.
            saveFileDialog.ShowDialog();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void closeMenuItem_Click(object sender, System.EventArgs e)
		{
			// Closing raises `CodeModulePopup_Closing`, which can cancel it through the save
			// prompt.
			this.Close();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
        #endregion
		
		#region toolbox events
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void newButton_Click(object sender, System.EventArgs e)
		{
			newCodeModule();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void openButton_Click(object sender, System.EventArgs e)
		{
			openFileDialog.ShowDialog();
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void saveButton_Click(object sender, System.EventArgs e)
		{
            if (cmName == "Untitled")
            {
                saveFileDialog.ShowDialog();
            }
            else
            {
                saveCodeModule(cmName);
            }
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		#endregion

		#region form level events

		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void CodeModulePopup_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // Setting Cancel keeps the form open when the user cancels either the save prompt or
            // the save dialog.
            if (!ensureCMSaved())
            {
                e.Cancel = true;
            }
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void saveFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // Saves to the chosen path while the dialog is still ending. This is why
            // `ensureCMSaved` does not save again after `ShowDialog` returns.
            saveCodeModule(saveFileDialog.FileName);
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void openFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // The unsaved-changes prompt appears here, after the file has been chosen and before
            // the new module replaces the current one.
            openCodeModule(openFileDialog.FileName);
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		//*********************************************************************************
		//*********************************************************************************
		//method begin
		private void CodeModulePopup_Closed(object sender, System.EventArgs e)
		{
            // Clears the flag after closing, so the Changed property reads false from then on.
            codeModule.Changed = false;
		//method end
		}
		//*********************************************************************************
		//********************************************************************************
		
		#endregion

		#endregion

        private void newFunctionNameTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            //on return, add the new function name to the list

            if (e.KeyChar == '\r')
            {
                // '\r' is the character reported for the Enter key, so pressing Enter acts like
                // clicking Add.
                addNewFunction();
            }
        }

        private void menuItemCompile_Click(object sender, System.EventArgs e)
        {

            // Cleared first because the compile handlers only append, and messages from an earlier
            // compile would otherwise remain.
            stCompileErrors = "";
            stCompileWarnings = "";

            // Only this module is compiled, since any modules the toolbox held before are removed
            // first.
            csToolbox.CodeModules.Clear();
            csToolbox.CodeModules.Add(codeModule);
            bool success = csToolbox.Compile();

            if (success)
            {
                System.Windows.Forms.MessageBox.Show("No Compiler Errors.", "Compile Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // Yes shows the collected text. No and Cancel just close the box. Warnings are
                // shown only on this failure path and never after a successful compile.
                DialogResult result = System.Windows.Forms.MessageBox.Show("Compiler Errors were found. Would you like to see the error text now?", "Errors on Compile", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error);

                if (result == DialogResult.Yes)
                {
                    string stMessage = "";

                    // Sections are added only when they have content. With one error "x" on line
                    // "y" and no warnings, the message is "Errors:", a line break, then "x", "y",
                    // each followed by a line break.
                    if (stCompileErrors != "")
                    {
                        stMessage += "Errors:\r\n" + stCompileErrors;
                    }
                    if (stCompileWarnings != "")
                    {
                        stMessage += "Warnings:\r\n" + stCompileWarnings;
                    }

                    System.Windows.Forms.MessageBox.Show(stMessage, "Compiler Errors", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void menuItemShowCode_Click(object sender, System.EventArgs e)
        {
            // Same preparation as the compile, but `AssembleCode` only builds the source text
            // without compiling it.
            csToolbox.CodeModules.Clear();
            csToolbox.CodeModules.Add(codeModule);
            csToolbox.AssembleCode();
            string stScriptCode = csToolbox.Code;

            // assembled script wasn't previously very readable, make it readable
            stScriptCode = stScriptCode.Replace("}", "\r\n}");

            // Shown without blocking, so the editor stays usable while the code window is open.
            CodeViewPopup p = new CodeViewPopup(stScriptCode);
            p.Show();
        }

        #region csToolbox events

        private void csToolbox_OnCompileError(string errorText, string lineText)
        {
            // Each error adds two lines, the message and then the line text. For example, "x" and
            // "y" append "x\r\ny\r\n".
            stCompileErrors += errorText + "\r\n" + lineText + "\r\n";
        }

        private void csToolbox_OnCompileWarning(string warningText, string lineText)
        {
            stCompileWarnings += warningText + "\r\n" + lineText + "\r\n";
        }

        #endregion


        #region xmlToolbox events
        /// <summary>
        /// `openCodeModule` relies on this message for load failures and then replaces the null
        /// result with an empty module.
        /// </summary>
        private void xmlToolbox_OnXmlLoadError(Exception e, string stPath)
        {
            System.Windows.Forms.MessageBox.Show(
                "Error Loading XML File, make sure it is the correct format.\r\n" + e.ToString(),
                "Error Loading File",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }

        /// <summary>
        /// Reports a save failure and includes the exception text. `stPath` is not used in this
        /// message.
        /// </summary>
        private void xmlToolbox_OnXmlSaveError(Exception e, string stPath)
        {
            System.Windows.Forms.MessageBox.Show(
                "Error Saving XML File:\r\n" + e.ToString(),
                "Error Saving File",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }
        #endregion

    }
}
