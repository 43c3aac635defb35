/*
 * Runs a desktop chatbot window. Text typed or spoken by the user, clipboard text, timer events,
 * command-line arguments and lines sent to a loopback socket all end up in getReply, which asks
 * the engine for a reply over the knowledge bases marked used. Each reply is split three ways:
 * sendToOutputTextBox renders the text and its links, runProgram starts the reply's command after
 * a trust check, and sendToAgent turns angle-bracket tags into agent commands. Those commands are
 * queued and run one at a time by a background thread. The constructor must finish before
 * MainForm_Load deploys the skin, loads knowledge bases and sends the startup input, and only then
 * are command-line inputs replayed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

using Verbot4Library;
using Verbot4GUILibrary;

namespace Ixlerex.Verbot4
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region fields

		/// <summary>
		/// The same State object is passed to every engine call; reloadKnowledgeBases saves its
		/// variables to varsFile before rebuilding the engine and reads them back afterwards, and
		/// closing the form saves them again.
		/// </summary>
		private State state; //used to track wild cards, varaiables, and some other stuff
		private RegCodeToolbox regCodeToolbox;

		/// <summary>
		/// Filters for the two open dialogs. The knowledge base dialog gets allKBFilter only when
		/// the registration checksum passes; otherwise it offers compiled .ckb files only.
		/// </summary>
		private string allKBFilter = "All KnowledgeBases (*.vkb; *.ckb)|*.vkb;*.ckb";
		private string kbFilter = "Verbot Knowledge Bases (*.vkb)|*.vkb";
		private string ckbFilter = "Compiled Verbot Knowledge Bases (*.ckb)|*.ckb";
		private string textFilefilter = "Text files (*.txt; *.rtf)|*.txt;*.rtf";
		private string allFilefilter = "All files (*.*)|*.*";
		/// <summary>
		/// Stays null when the registry key cannot be created or opened in the constructor.
		/// </summary>
		private Microsoft.Win32.RegistryKey verbotKey;
		
		/// <summary>
		/// Replaced by a new instance on every reloadKnowledgeBases, which attaches the progress
		/// handler to the new engine each time.
		/// </summary>
		private Verbot4Engine verbot4Engine; 
		/// <summary>
		/// Reads and writes KnowledgeBase XML for source files and learning files. It is also
		/// handed to RegCodeToolbox, and its load and save errors are shown as message boxes.
		/// </summary>
		private XMLToolbox xmlToolboxKB = new XMLToolbox(typeof(Verbot4Library.KnowledgeBase));

		/// <summary>
		/// Created on the first click of the speech menu item and kept for the rest of the session;
		/// grammar holds the dictation grammar made from it.
		/// </summary>
		private SpeechLib.SpSharedRecoContext recoContext;
		private SpeechLib.ISpeechRecoGrammar grammar;

		/// <summary>
		/// Command-line arguments kept from Main so that handleKBArgs and handleInputArgs can use
		/// them once the form has loaded.
		/// </summary>
		private string[] args;

		/// <summary>
		/// setMinimumSizeToFaceSize never lets the minimum width go below this value.
		/// </summary>
		private int minimumWidth = 168; //was getting error when it tried to anchor the char to the top

		/// <summary>
		/// True while a View menu handler sets the size, so that MainForm_Resize does not record
		/// that size as the user-defined one.
		/// </summary>
		private bool windowViewSizeMenuClicked = false;
		/// <summary>
		/// Null when another running instance already holds the port. In that case listenThread
		/// returns at once.
		/// </summary>
		private TcpListener listener;

		/// <summary>
		/// One width and height pair for each View menu mode. Activated restores the pair for the
		/// checked mode and Deactivate uses it as the MinimumSize.
		/// </summary>
		private int defaultWidth;
		private int defaultHeight;
		private int defaultSmallWidth;
		private int defaultSmallHeight;
		private int defaultFaceWidth;
		private int defaultFaceHeight;
		private int defaultUserWidth;
		private int defaultUserHeight;

		private string formName = "Verbot 4.1"; 

		/// <summary>
		/// The file name is appended to verbotDataPath, so the variables live in the per-user data
		/// folder.
		/// </summary>
		private string varsFile = "v4vars.dat";

		/// <summary>
		/// exeDirectory and verbotDataPath end with a separator, so file and folder names are
		/// concatenated straight onto them.
		/// </summary>
		private string exeDirectory = "";
		private string dataDirName = "Verbot4";
		/// <summary>
		/// This path is relative to the Personal folder; the constructor's error handler prepends
		/// that folder.
		/// </summary>
		private string errorLogName = "Verbot4" + System.IO.Path.DirectorySeparatorChar + "Verbot4Errors.log";
		private string verbotDataPath = "";

		/// <summary>
		/// Used for learn and unlearn commands that do not name a file.
		/// </summary>
		private string learningKBName = "LearnedKnowledge.vkb";

		/// <summary>
		/// Filled by "learn" tags while sendToAgent walks a reply, then applied all at once after
		/// every tag has run.
		/// </summary>
		private ArrayList learnCommands = new ArrayList();
		/// <summary>
		/// Cache of learning knowledge bases, keyed by bare file name. Each one is loaded once from
		/// verbotDataPath; later learn and unlearn commands change the cached object and save it
		/// whole.
		/// </summary>
		private Hashtable learningKBs = new Hashtable();
		/// <summary>
		/// File names changed since the last reload. sendToAgent clears the list after pushing
		/// those knowledge bases back into the engine.
		/// </summary>
		private ArrayList kbsNeedReload = new ArrayList();
		/// <summary>
		/// Set in MainForm_Closing so that the Deactivate raised during close also empties the
		/// agent queue.
		/// </summary>
		private bool isClosing = false;
		private ChatTextLogger logger;

		/// <summary>
		/// history holds the newest input at index 0 and at most maxHistorySize entries. A
		/// currHistoryPosition of -1 means the user is not browsing the history.
		/// </summary>
		private int maxHistorySize = 63;
		private int currHistoryPosition = -1;
		private ArrayList history;

		//popups
		private PreferencesPopup preferencesPopup;
        private RunProgramSecurityPopup runProgramSecurityPopup;
		private ProgressBarPopup progressBarPopup;
		private AboutPopupPlayer aboutPopupPlayer;

		/// <summary>
		/// Polled once per scheduleTimer tick. It exists only when a schedule file path is set in
		/// the preferences.
		/// </summary>
		private Verbot4Library.Schedule schedule;

		/// <summary>
		/// Stack of the rule ids whose replies are being processed. A count above one means the
		/// current reply came from a "send" inside another reply, so output is appended rather than
		/// replaced, and a rule id already on the stack is not answered again.
		/// </summary>
		private Stack sentRuleIds;

		/// <summary>
		/// Character control used instead of the msAgent character when V4Prefs.UseIxlerexCharacter
		/// is set. It fills agentPanel.
		/// </summary>
		private JalriRex.IxlerexCharacterControl characterControl;

		/// <summary>
		/// Loopback port used both to receive input and to detect a running instance.
		/// </summary>
		private static int port = 12161;

		private System.Windows.Forms.MenuItem autoReadClipboardMenuItem;
		private System.Windows.Forms.Timer scheduleTimer;
		private System.Windows.Forms.MenuItem registerNowMenuItem;
		private RichTextBoxLinks.RichTextBoxEx outputTextBox;
		private System.Windows.Forms.MenuItem menuItemEnableSpeechRecognition;
		private System.Windows.Forms.TextBox inputTextBox;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem optionsMenuItem;
		private System.Windows.Forms.MenuItem loadTextMenuItem;
		private System.Windows.Forms.OpenFileDialog textFilesOpenFileDialog;
		private System.Windows.Forms.Timer boredTimer;
		private System.Windows.Forms.Panel agentPanel;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem separatorMenuItem1;
		private System.Windows.Forms.MenuItem helpMenuItem;
		private System.Windows.Forms.MenuItem aboutMenuItem;
		private System.Windows.Forms.MenuItem onlineHelpMenuItem;
		private System.Windows.Forms.MenuItem agentsMenuItem;
		private System.Windows.Forms.MenuItem knowledgeBasesMenuItem;
		private System.Windows.Forms.MenuItem voicesMenuItem;
		private System.Windows.Forms.OpenFileDialog kbOpenFileDialog;
		private System.Windows.Forms.MenuItem loadKbMenuItem;
		private System.Windows.Forms.MenuItem downloadItem;
		private System.Windows.Forms.MenuItem readClipboardMenuItem;
		private System.Windows.Forms.MenuItem reloadKnowledgeBasesMenuItem;
		private System.Windows.Forms.MenuItem separatorMenuItem2;
		private System.Windows.Forms.Timer autoenterTimer;
		private System.Windows.Forms.MenuItem windowNormalMenuItem;
		private System.Windows.Forms.MenuItem windowSmallMenuItem;
		private System.Windows.Forms.MenuItem windowFaceMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem viewMenuItem;
		private System.Windows.Forms.ContextMenu mainContextMenu;
		private System.Windows.Forms.MenuItem windowSizeMenuItem;
		private System.Windows.Forms.MenuItem skinSizeMenuItem;
		private Ixlerex.AutoUpdater.AutoUpdater autoUpdater1;
		private System.Windows.Forms.MenuItem separatorMenuItem3;
		private System.Windows.Forms.MenuItem communityForumMenuItem;
		private System.Windows.Forms.MenuItem separatorMenuItem4;
		private System.Windows.Forms.MenuItem stopAgentContextMenuItem;
		private System.Windows.Forms.MenuItem stopAgentMenuItem;
		private System.Windows.Forms.MenuItem separatorMenuItem5;
		private System.Windows.Forms.MenuItem windowUserMenuItem;
		private System.ComponentModel.IContainer components;

        #endregion

        //agent commands
        private struct AgentCommand {
			/// <summary>
			/// Command is one of the case labels in agentThreadLoop, and Args is the raw argument
			/// text that goes with it.
			/// </summary>
			public string Command;
			public string Args;
		}

		/// <summary>
		/// Shared by the UI thread, which enqueues and clears, and by the agent thread, which
		/// dequeues. Every access locks the queue itself.
		/// </summary>
		private System.Collections.Queue agentCommands = null;
		/// <summary>
		/// Started the first time a command is queued and started again whenever the previous
		/// thread is no longer alive.
		/// </summary>
		private System.Threading.Thread agentThread = null;

		/// <summary>
		/// readClipboard skips text equal to this value. The Read Clipboard menu item resets it so
		/// that the same text can be read again on request.
		/// </summary>
		private string lastClipboardText = null; // we don't want to read the same input twice.

		//Structure member for ChangeClipboardChain 
		//and SetClipboardViewer Win32 API calls
		[System.Runtime.InteropServices.DllImport("User32.dll",EntryPoint="SetClipboardViewer")]
		protected static extern int SetClipboardViewer(int hWndNewViewer);

		/// <summary>
		/// Called while the form closes to take this window out of the clipboard viewer chain,
		/// giving the chain nextClipboardViewer in its place.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("User32.dll",  EntryPoint="ChangeClipboardChain", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

		/// <summary>
		/// Used by WndProc to forward clipboard chain messages to the next viewer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("User32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

		//Next window in the clipboard Chain
		IntPtr nextClipboardViewer;


		#region get/set

		/// <summary>
		/// msAgent, character and agentName all read from preferencesPopup, so none of them can be
		/// used before the constructor creates it. character may be null, and every caller checks
		/// for that.
		/// </summary>
		private AxAgentObjects.AxAgent msAgent {
            get {return this.preferencesPopup.msAgent;}
		}

		private AgentObjects.IAgentCtlCharacter character {
			get {return this.preferencesPopup.character;}
		}

		private string agentName {
			get {return this.preferencesPopup.AgentName;}
		}

        #endregion

        /// <summary>
        /// InitializeComponent runs outside the try block, so a failure there reaches the caller. A
        /// failure anywhere after it is written to the error log and shown in a message box, and
        /// the form is left partly set up.
        /// </summary>
        public MainForm(string[] args, TcpListener listener) {
			InitializeComponent();
			try {
				state = new State();  //used to track wild cards, varaiables, and some other stuff
				sentRuleIds = new Stack();

				// Keeps the executable path up to and including its last separator. For example,
				// C:\App\V.exe gives C:\App\.
				exeDirectory = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                verbotDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + dataDirName + System.IO.Path.DirectorySeparatorChar;

                // The handlers must be attached before RegCodeToolbox receives the toolbox, so
                // that any load or save error it causes is shown.
                xmlToolboxKB.OnXmlLoadError += new XMLToolbox.XmlLoadError(xmlToolboxKB_OnXmlLoadError);
				xmlToolboxKB.OnXmlSaveError += new XMLToolbox.XmlSaveError(xmlToolboxKB_OnXmlSaveError);

                // Replaces the update source and login values that InitializeComponent set.
                autoUpdater1.ConfigURL = "https://update.vendor.example/verbot4standard/UpdateVersion.xml";
				autoUpdater1.LoginUserName = "<STANDARD_UPDATE_USER>";
				autoUpdater1.LoginUserPass = "<STANDARD_UPDATE_PASSWORD>";

                regCodeToolbox = new RegCodeToolbox(xmlToolboxKB);
                // The registration checksum decides which file types the knowledge base dialog
                // offers.
                if (this.regCodeToolbox.RegistrationCodeChecksumPassed())
                {
                    kbOpenFileDialog.Filter = allKBFilter;
                }
                else
                {
                    kbOpenFileDialog.Filter = ckbFilter;
                }

				//get the registry keys
				try {
					// CreateSubKey makes sure the key exists, so the writable OpenSubKey that
					// follows finds it.
					Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Ixlerex\Verbot");
					verbotKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Ixlerex\Verbot", true);
				} catch (Exception e) {
					MessageBox.Show("Problem accessing registry: " + e.ToString());
					//this is ok the user just wont get registry writes.
				}

				// The queue must exist before anything can call agentControler or agentStopAll.
				agentCommands = new System.Collections.Queue();

				// The designer size is taken as both the normal and the user-defined default
				// before any skin or agent resizes the window.
				defaultWidth = Width;
				defaultHeight = Height;
				defaultUserWidth = Width;
				defaultUserHeight = Height;

				// This engine only lives until MainForm_Load calls reloadKnowledgeBases, which
				// builds a new one.
				verbot4Engine = new Verbot4Engine();
				verbot4Engine.OnRuleCompiled += new Verbot4Engine.RuleCompiled(verbot4Engine_OnRuleCompiled);
                textFilesOpenFileDialog.Filter = textFilefilter;
                textFilesOpenFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

				// Runs before LoadVars and the logger because both use files under verbotDataPath,
				// which this step creates and fills.
				ensureDataFileStructure();

				kbOpenFileDialog.InitialDirectory = verbotDataPath;
			
				//Open and read the variable list
				state.LoadVars(verbotDataPath + varsFile);

				logger = new ChatTextLogger(verbotDataPath + "logs" + System.IO.Path.DirectorySeparatorChar);

				characterControl = new JalriRex.IxlerexCharacterControl();
				agentPanel.Controls.Add(characterControl);
				characterControl.Dock = DockStyle.Fill;
                
				// Must be created before the msAgent events are attached, because the msAgent
				// property reads from this popup.
				preferencesPopup = new PreferencesPopup(verbot4Engine);
				msAgent.ClickEvent += new AxAgentObjects._AgentEvents_ClickEventHandler(msAgent_ClickEvent);
				msAgent.DragComplete += new AxAgentObjects._AgentEvents_DragCompleteEventHandler(msAgent_DragComplete);

                runProgramSecurityPopup = new RunProgramSecurityPopup();
				progressBarPopup = new ProgressBarPopup();

				// Converts the boredom time from minutes to milliseconds; for example, 5 gives
				// 300000. A value below 1 sets int.MaxValue, which is about 24.8 days.
				if (preferencesPopup.V4Prefs.BoredomResponseTime < 1) {
					boredTimer.Interval = int.MaxValue;
				} else {
					boredTimer.Interval = (preferencesPopup.V4Prefs.BoredomResponseTime * 60 * 1000);
				}

				// Converts the auto-enter time from seconds to milliseconds; for example, 3 gives
				// 3000. This timer is only started by typing in inputTextBox_TextChanged.
				if (preferencesPopup.V4Prefs.AutoenterTime < 1) {
					autoenterTimer.Interval = int.MaxValue;
				} else {
					autoenterTimer.Interval = (preferencesPopup.V4Prefs.AutoenterTime * 1000);
				}
				
				boredTimer.Start();

				// A schedule is built, and its timer started, only when the preferences name a
				// schedule file.
				if ((preferencesPopup.V4Prefs.ScheduleFilePath != null) && (preferencesPopup.V4Prefs.ScheduleFilePath != "")) {
					schedule = new Verbot4Library.Schedule(preferencesPopup.V4Prefs.ScheduleFilePath);
					scheduleTimer.Start();
				}

				Text = formName;
				exeDirectory = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                verbotDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + dataDirName + System.IO.Path.DirectorySeparatorChar;

				this.args = args;
				this.listener = listener;
				// The listener thread is a background thread, so it does not keep the process
				// alive after the form closes.
				Thread listenThread = new Thread(new ThreadStart(this.listenThread));
				listenThread.IsBackground = true;
				listenThread.Start();

				history = new ArrayList();

				// Each popup's Deactivate handler returns focus to this form and shows the msAgent
				// character again.
				progressBarPopup.Deactivate += new EventHandler(progressBarPopup_Deactivate);
				preferencesPopup.Deactivate += new EventHandler(preferencesPopup_Deactivate);
			} catch (Exception error) {
				string stError = "Problem in MainForm Constructor (Verbot 4 Player): " + error.Message + "\r\n" + error.StackTrace;
				ErrorLogger.SendToLogFile(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + errorLogName, stError);
				MessageBox.Show("An error has been logged to the My Documents" + System.IO.Path.DirectorySeparatorChar + errorLogName + " file. Please send this file to support@botsite.example so that this problem can be resolved.", "Error Logged");
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if(this.components != null) {
					this.components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the menus, dialogs, timers and text boxes and wires their events. Index sets an
		/// item's place within its parent menu, and the autoUpdater values set here are replaced in
		/// the constructor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.inputTextBox = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.loadKbMenuItem = new System.Windows.Forms.MenuItem();
			this.reloadKnowledgeBasesMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem2 = new System.Windows.Forms.MenuItem();
			this.loadTextMenuItem = new System.Windows.Forms.MenuItem();
			this.readClipboardMenuItem = new System.Windows.Forms.MenuItem();
			this.autoReadClipboardMenuItem = new System.Windows.Forms.MenuItem();
			this.stopAgentMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem1 = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.optionsMenuItem = new System.Windows.Forms.MenuItem();
			this.viewMenuItem = new System.Windows.Forms.MenuItem();
			this.windowNormalMenuItem = new System.Windows.Forms.MenuItem();
			this.windowSmallMenuItem = new System.Windows.Forms.MenuItem();
			this.windowFaceMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem5 = new System.Windows.Forms.MenuItem();
			this.windowUserMenuItem = new System.Windows.Forms.MenuItem();
			this.downloadItem = new System.Windows.Forms.MenuItem();
			this.agentsMenuItem = new System.Windows.Forms.MenuItem();
			this.knowledgeBasesMenuItem = new System.Windows.Forms.MenuItem();
			this.voicesMenuItem = new System.Windows.Forms.MenuItem();
			this.helpMenuItem = new System.Windows.Forms.MenuItem();
			this.onlineHelpMenuItem = new System.Windows.Forms.MenuItem();
			this.communityForumMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem4 = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.registerNowMenuItem = new System.Windows.Forms.MenuItem();
			this.textFilesOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.boredTimer = new System.Windows.Forms.Timer(this.components);
			this.agentPanel = new System.Windows.Forms.Panel();
			this.kbOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.autoenterTimer = new System.Windows.Forms.Timer(this.components);
			this.mainContextMenu = new System.Windows.Forms.ContextMenu();
			this.stopAgentContextMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem3 = new System.Windows.Forms.MenuItem();
			this.windowSizeMenuItem = new System.Windows.Forms.MenuItem();
			this.skinSizeMenuItem = new System.Windows.Forms.MenuItem();
			this.autoUpdater1 = new Ixlerex.AutoUpdater.AutoUpdater();
			this.scheduleTimer = new System.Windows.Forms.Timer(this.components);
			this.outputTextBox = new RichTextBoxLinks.RichTextBoxEx();
			this.menuItemEnableSpeechRecognition = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// inputTextBox
			// 
			this.inputTextBox.AcceptsReturn = true;
			this.inputTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.inputTextBox.Location = new System.Drawing.Point(8, 208);
			this.inputTextBox.Multiline = true;
			this.inputTextBox.Name = "inputTextBox";
			this.inputTextBox.Size = new System.Drawing.Size(300, 20);
			this.inputTextBox.TabIndex = 0;
			this.inputTextBox.Text = "";
			this.inputTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.inputTextBox_KeyDown);
			this.inputTextBox.TextChanged += new System.EventHandler(this.inputTextBox_TextChanged);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileMenuItem,
            this.editMenuItem,
            this.downloadItem,
            this.helpMenuItem});
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.loadKbMenuItem,
            this.reloadKnowledgeBasesMenuItem,
            this.separatorMenuItem2,
            this.loadTextMenuItem,
            this.readClipboardMenuItem,
            this.autoReadClipboardMenuItem,
            this.menuItemEnableSpeechRecognition,
            this.stopAgentMenuItem,
            this.separatorMenuItem1,
            this.exitMenuItem});
			this.fileMenuItem.Text = "File";
			// 
			// loadKbMenuItem
			// 
			this.loadKbMenuItem.Index = 0;
			this.loadKbMenuItem.Text = "Load KnowledgeBase...";
			this.loadKbMenuItem.Click += new System.EventHandler(this.loadKbMenuItem_Click);
			// 
			// reloadKnowledgeBasesMenuItem
			// 
			this.reloadKnowledgeBasesMenuItem.Index = 1;
			this.reloadKnowledgeBasesMenuItem.Text = "Reload KnowledgeBase(s)";
			this.reloadKnowledgeBasesMenuItem.Click += new System.EventHandler(this.reloadKnowledgeBasesMenuItem_Click);
			// 
			// separatorMenuItem2
			// 
			this.separatorMenuItem2.Index = 2;
			this.separatorMenuItem2.Text = "-";
			// 
			// loadTextMenuItem
			// 
			this.loadTextMenuItem.Index = 3;
			this.loadTextMenuItem.Text = "Load Text File...";
			this.loadTextMenuItem.Click += new System.EventHandler(this.loadTextMenuItem_Click);
			// 
			// readClipboardMenuItem
			// 
			this.readClipboardMenuItem.Index = 4;
			this.readClipboardMenuItem.Text = "Read Clipboard";
			this.readClipboardMenuItem.Click += new System.EventHandler(this.readClipboardMenuItem_Click);
			// 
			// autoReadClipboardMenuItem
			// 
			this.autoReadClipboardMenuItem.Index = 5;
			this.autoReadClipboardMenuItem.Text = "Auto Read Clipboard";
			this.autoReadClipboardMenuItem.Click += new System.EventHandler(this.autoReadClipboardMenuItem_Click);
			// 
			// stopAgentMenuItem
			// 
			this.stopAgentMenuItem.Index = 7;
			this.stopAgentMenuItem.Text = "Stop Agent";
			this.stopAgentMenuItem.Click += new System.EventHandler(this.stopAgentMenuItem_Click);
			// 
			// separatorMenuItem1
			// 
			this.separatorMenuItem1.Index = 8;
			this.separatorMenuItem1.Text = "-";
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 9;
			this.exitMenuItem.Text = "Exit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// editMenuItem
			// 
			this.editMenuItem.Index = 1;
			this.editMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.optionsMenuItem,
            this.viewMenuItem});
			this.editMenuItem.Text = "Edit";
			// 
			// optionsMenuItem
			// 
			this.optionsMenuItem.Index = 0;
			this.optionsMenuItem.Text = "Options";
			this.optionsMenuItem.Click += new System.EventHandler(this.optionsMenuItem_Click);
			// 
			// viewMenuItem
			// 
			this.viewMenuItem.Index = 1;
			this.viewMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.windowNormalMenuItem,
            this.windowSmallMenuItem,
            this.windowFaceMenuItem,
            this.separatorMenuItem5,
            this.windowUserMenuItem});
			this.viewMenuItem.Text = "View";
			// 
			// windowNormalMenuItem
			// 
			this.windowNormalMenuItem.Checked = true;
			this.windowNormalMenuItem.Index = 0;
			this.windowNormalMenuItem.RadioCheck = true;
			this.windowNormalMenuItem.Text = "Normal Window";
			this.windowNormalMenuItem.Click += new System.EventHandler(this.windowNormalMenuItem_Click);
			// 
			// windowSmallMenuItem
			// 
			this.windowSmallMenuItem.Index = 1;
			this.windowSmallMenuItem.RadioCheck = true;
			this.windowSmallMenuItem.Text = "Small Window";
			this.windowSmallMenuItem.Click += new System.EventHandler(this.windowSmallMenuItem_Click);
			// 
			// windowFaceMenuItem
			// 
			this.windowFaceMenuItem.Index = 2;
			this.windowFaceMenuItem.RadioCheck = true;
			this.windowFaceMenuItem.Text = "Face Only";
			this.windowFaceMenuItem.Click += new System.EventHandler(this.windowFaceMenuItem_Click);
			// 
			// separatorMenuItem5
			// 
			this.separatorMenuItem5.Index = 3;
			this.separatorMenuItem5.Text = "-";
			// 
			// windowUserMenuItem
			// 
			this.windowUserMenuItem.Index = 4;
			this.windowUserMenuItem.RadioCheck = true;
			this.windowUserMenuItem.Text = "User Defined";
			this.windowUserMenuItem.Click += new System.EventHandler(this.windowUserMenuItem_Click);
			// 
			// downloadItem
			// 
			this.downloadItem.Index = 2;
			this.downloadItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.agentsMenuItem,
            this.knowledgeBasesMenuItem,
            this.voicesMenuItem});
			this.downloadItem.Text = "Download";
			// 
			// agentsMenuItem
			// 
			this.agentsMenuItem.Index = 0;
			this.agentsMenuItem.Text = "Agents";
			this.agentsMenuItem.Click += new System.EventHandler(this.agentsMenuItem_Click);
			// 
			// knowledgeBasesMenuItem
			// 
			this.knowledgeBasesMenuItem.Index = 1;
			this.knowledgeBasesMenuItem.Text = "KnowledgeBases";
			this.knowledgeBasesMenuItem.Click += new System.EventHandler(this.knowledgeBasesMenuItem_Click);
			// 
			// voicesMenuItem
			// 
			this.voicesMenuItem.Index = 2;
			this.voicesMenuItem.Text = "Voices";
			this.voicesMenuItem.Click += new System.EventHandler(this.voicesMenuItem_Click);
			// 
			// helpMenuItem
			// 
			this.helpMenuItem.Index = 3;
			this.helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.onlineHelpMenuItem,
            this.communityForumMenuItem,
            this.separatorMenuItem4,
            this.aboutMenuItem,
            this.registerNowMenuItem});
			this.helpMenuItem.Text = "Help";
			// 
			// onlineHelpMenuItem
			// 
			this.onlineHelpMenuItem.Index = 0;
			this.onlineHelpMenuItem.Text = "Online Help";
			this.onlineHelpMenuItem.Click += new System.EventHandler(this.onlineHelpMenuItem_Click);
			// 
			// communityForumMenuItem
			// 
			this.communityForumMenuItem.Index = 1;
			this.communityForumMenuItem.Text = "Community Forum";
			this.communityForumMenuItem.Click += new System.EventHandler(this.communityForumMenuItem_Click);
			// 
			// separatorMenuItem4
			// 
			this.separatorMenuItem4.Index = 2;
			this.separatorMenuItem4.Text = "-";
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 3;
			this.aboutMenuItem.Text = "About";
			this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
			// 
			// registerNowMenuItem
			// 
			this.registerNowMenuItem.Index = 4;
			this.registerNowMenuItem.Text = "Register Now";
			this.registerNowMenuItem.Click += new System.EventHandler(this.registerNowMenuItem_Click);
			// 
			// textFilesOpenFileDialog
			// 
			this.textFilesOpenFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.textFilesOpenFileDialog_FileOk);
			// 
			// boredTimer
			// 
			this.boredTimer.Interval = 300000;
			this.boredTimer.Tick += new System.EventHandler(this.boredTimer_Tick);
			// 
			// agentPanel
			// 
			this.agentPanel.BackColor = System.Drawing.SystemColors.Control;
			this.agentPanel.Location = new System.Drawing.Point(56, 0);
			this.agentPanel.Name = "agentPanel";
			this.agentPanel.Size = new System.Drawing.Size(200, 200);
			this.agentPanel.TabIndex = 3;
			// 
			// kbOpenFileDialog
			// 
			this.kbOpenFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.kbOpenFileDialog_FileOk);
			// 
			// autoenterTimer
			// 
			this.autoenterTimer.Interval = 5000;
			this.autoenterTimer.Tick += new System.EventHandler(this.autoenterTimer_Tick);
			// 
			// mainContextMenu
			// 
			this.mainContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.stopAgentContextMenuItem,
            this.separatorMenuItem3,
            this.windowSizeMenuItem,
            this.skinSizeMenuItem});
			// 
			// stopAgentContextMenuItem
			// 
			this.stopAgentContextMenuItem.Index = 0;
			this.stopAgentContextMenuItem.Text = "Stop Agent";
			this.stopAgentContextMenuItem.Click += new System.EventHandler(this.stopAgentContextMenuItem_Click);
			// 
			// separatorMenuItem3
			// 
			this.separatorMenuItem3.Index = 1;
			this.separatorMenuItem3.Text = "-";
			// 
			// windowSizeMenuItem
			// 
			this.windowSizeMenuItem.Index = 2;
			this.windowSizeMenuItem.Text = "Window Size";
			this.windowSizeMenuItem.Click += new System.EventHandler(this.windowSizeMenuItem_Click);
			// 
			// skinSizeMenuItem
			// 
			this.skinSizeMenuItem.Index = 3;
			this.skinSizeMenuItem.Text = "Skin Size";
			this.skinSizeMenuItem.Click += new System.EventHandler(this.skinSizeMenuItem_Click);
			// 
			// autoUpdater1
			// 
			this.autoUpdater1.AutoDownload = false;
			this.autoUpdater1.ConfigURL = "https://update.vendor.example/verbot4player/test/UpdateVersion.xml";
			this.autoUpdater1.DownloadForm = null;
			this.autoUpdater1.LoginUserName = "<PLAYER_UPDATE_USER>";
			this.autoUpdater1.LoginUserPass = "<PLAYER_UPDATE_PASSWORD>";
			this.autoUpdater1.ProxyURL = null;
			this.autoUpdater1.RestartForm = null;
			// 
			// scheduleTimer
			// 
			this.scheduleTimer.Interval = 60000;
			this.scheduleTimer.Tick += new System.EventHandler(this.scheduleTimer_Tick);
			// 
			// outputTextBox
			// 
			this.outputTextBox.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
			this.outputTextBox.Location = new System.Drawing.Point(8, 240);
			this.outputTextBox.Name = "outputTextBox";
			this.outputTextBox.ReadOnly = true;
			this.outputTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.outputTextBox.Size = new System.Drawing.Size(300, 100);
			this.outputTextBox.TabIndex = 1;
			this.outputTextBox.Text = "";
			this.outputTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.outputTextBox_LinkClicked);
			// 
			// menuItemEnableSpeechRecognition
			// 
			this.menuItemEnableSpeechRecognition.Index = 6;
			this.menuItemEnableSpeechRecognition.Text = "Enable Speech Recognition";
			this.menuItemEnableSpeechRecognition.Click += new System.EventHandler(this.menuItemEnableSpeechRecognition_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(320, 345);
			this.ContextMenu = this.mainContextMenu;
			this.Controls.Add(this.outputTextBox);
			this.Controls.Add(this.agentPanel);
			this.Controls.Add(this.inputTextBox);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(210, 248);
			this.Name = "MainForm";
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Move += new System.EventHandler(this.MainForm_Move);
			this.MinimumSizeChanged += new System.EventHandler(this.MainForm_MinimumSizeChanged);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
			this.ResumeLayout(false);
		}

		#region main

		/// <summary>
		/// The form hosts COM controls and uses the clipboard, so the main thread runs as a
		/// single-threaded apartment.
		/// </summary>
		[STAThreadAttribute()]
		static void Main(string [] args) 
		{
			// A help switch prints the usage text and exits before any window or socket is
			// created.
			if (printUsageHelp(args))
				return;

			// Only one instance can bind the loopback port. If Start fails, an instance is taken
			// to be running already: the first --input= argument is written to it as one line and
			// this process exits. For example, --input=hello sends "hello".
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			try 
			{
				listener.Start();
			} catch {
				listener = null;
				try {
					const string startString = "--input=";
					foreach (string s in args)
						if (s.StartsWith(startString)) {
							TcpClient client = new TcpClient();
							client.Connect("localhost", port);
							StreamWriter w = new StreamWriter(client.GetStream());
							w.WriteLine(s.Substring(startString.Length));
							w.Flush();
							w.Close();
							return;
						}
				} catch {};
			}

			// Reached as the first instance, or when there was no --input= argument, or when
			// sending failed; in the last two cases listener is null and a second window opens
			// without a socket.
			Application.Run(new MainForm(args, listener));
		}

		#endregion

		#region method:printUsageHelp
		/// <summary>
		/// Compares each argument in lower case with -h, --help, /h and /?. It prints the usage
		/// text and returns true at the first match, and returns false when none matches, including
		/// when there are no arguments.
		/// </summary>
		private static bool printUsageHelp(string[] args)
		{
            foreach (var arg in args)
            {
                var argLower = arg.ToLower();
                if (argLower == "-h" ||
                    argLower == "--help" ||
                    argLower == "/h" ||
                    argLower == "/?")
                {
                    string usageHelpOutput = "Verbot 4 Player - Ixlerex, Inc.\n\nUsage: Verbot4Player.exe [OPTION]... [FILENAME]\n\t--help\t\tdisplay this help document\n\t--input=\"TEXT\"\tsends the given TEXT as input\nFILENAME can be a KnowledgeBase to load or a text file to read.\n";
                    Console.WriteLine(usageHelpOutput);

                    return true;
                }
            }

            return false;
		}
		#endregion

		#region method:MainForm_Load

		/// <summary>
		/// Startup order matters here. The form is shown first, then the clipboard viewer is
		/// registered and the skin and agent are deployed. Knowledge bases named on the command
		/// line are applied before the reload, the startup input fires, and only then are
		/// command-line inputs answered. Any exception stops the remaining steps and is shown in a
		/// message box.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			try {
				startUpdate();
				regCodeToolbox.ValidateRegistrationCodeAgainstServer();

				// Shows an out-of-date warning when the running assembly's path contains either
				// folder name.
				string location = Assembly.GetExecutingAssembly().Location;
				if (location.IndexOf("Verbot4Player") != -1) {
					MessageBox.Show("The version you are running is out of date.\r\nVisit us at www.botsite.example to download the latest version.", "Version out of Date", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				} else if (location.IndexOf("Verbot4Standard") != -1) {
                    MessageBox.Show("The version you are running is out of date.\r\nVisit us at www.botsite.example to download the latest version.\r\nIf you have not yet received a product key, please contact us at support@botsite.example with your full name and email address.", "Version out of Date", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

				if (regCodeToolbox.RegistrationCodeChecksumPassed()) {
					registerNowMenuItem.Visible = false;
				}

				// Showing and refreshing the form first gives it a handle and a real size before
				// the skin and agent layout code measures it.
				Show();
				Refresh();

				// Start listening to the clipboard events with this control. 
				nextClipboardViewer = (IntPtr) SetClipboardViewer((int)this.Handle);

				// from this point on, we can capture the clipboard events.
				deployVerbot4Skin(preferencesPopup.Verbot4Skin);

				// Runs before the reload so that knowledge bases named on the command line are
				// part of the first set loaded.
				handleKBArgs();

				reloadKnowledgeBases();
				// Clearing Lastfired lets the engine answer "_startup" as a fresh input.
				state.Lastfired = "";
				getReply("_startup");

				// Runs last, so inputs given on the command line are answered after the startup
				// reply.
				handleInputArgs();
			} catch (Exception other_exception) {
				System.Windows.Forms.MessageBox.Show(other_exception.Message +
					"\r\n" + other_exception.StackTrace, "Exception caught");
			}
		}
		#endregion

		#region method:WndProc
		//Override WndProc to handle clipboard events.
		protected override void WndProc( ref Message m )
		{
			// The first case reads the clipboard when Auto Read is checked and always passes the
			// message on. The second case handles a viewer leaving the chain: if the leaving
			// window is our next viewer, its successor in LParam becomes the new next viewer;
			// otherwise the message is passed on. All other messages go to the base class.
			switch(m.Msg) {
				case 0x308:
					if (autoReadClipboardMenuItem.Checked)
						readClipboard();
					// pass the message on to the next window in the clipboard chain
					SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
					break;
				case 0x30d:
                    if (m.WParam == nextClipboardViewer)
                        nextClipboardViewer = m.LParam;
                    else
                        SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}
		#endregion

		#region method:listenThread
		/// <summary>
		/// Accepts one connection at a time and reads a single line from it. Invoke runs the reply
		/// on the UI thread, because getReply updates controls, and restores a minimized window
		/// first. Any error just closes the client. The loop waits 500 ms between connections and
		/// has no exit of its own; it ends with the process.
		/// </summary>
		private void listenThread() {
			while (listener != null) {
				TcpClient client = null;
				try {
					client = listener.AcceptTcpClient();
					StreamReader reader = new StreamReader(client.GetStream());
					string input = reader.ReadLine();
					//show this window and bring it into focus.
					Invoke((MethodInvoker)delegate {
						WindowState = FormWindowState.Normal;
						getReply(input.Trim());
					});
					client.Close();
				} catch {
					if (client != null)
						client.Close();
				};
				Thread.Sleep(500);
			}
		}
		#endregion

		#region method:startUpdate
		/// <summary>
		/// Sets the restart popup and turns on automatic download before starting the update check.
		/// </summary>
		private void startUpdate() {
			autoUpdater1.RestartForm = new NewVersionPlayerPopup();
			autoUpdater1.AutoDownload = true;
			autoUpdater1.TryUpdate();
        }
		#endregion

		#region method:ensureDataFileStructure
		/// <summary>
		/// Copies the data folder that sits next to the executable into the per-user data folder.
		/// </summary>
		private void ensureDataFileStructure() {
			ensureDataFileStructureRecursive(exeDirectory + dataDirName, verbotDataPath);
		}

		/// <summary>
		/// destPath must end with a separator. A source file is copied when the destination has no
		/// file of that name or when the source was written later; newer destination files are left
		/// alone and nothing is ever deleted. If the source folder is missing, only the destination
		/// folder is created.
		/// </summary>
		private void ensureDataFileStructureRecursive(string sourcePath, string destPath)
		{
			DirectoryInfo dest = new DirectoryInfo(destPath);
			if (!dest.Exists) {
				dest.Create();
			}

			DirectoryInfo di = new DirectoryInfo(sourcePath);
			if (!di.Exists) {
				return;
			}

			//copy files
			foreach(FileInfo file in di.GetFiles()) {
				bool needsCopy = false;
				FileInfo destFile = new FileInfo(destPath + file.Name);
				if (!destFile.Exists) {
					needsCopy = true;
				} else {
					// Searches the destination listing for the file with the same name and
					// compares last-write times to decide whether the copy is stale.
					foreach (FileInfo destInfo in dest.GetFiles()) {
						if (destInfo.Name == file.Name && file.LastWriteTime > destInfo.LastWriteTime) {
							needsCopy = true;
							break;
						}
					}
				}

				if (needsCopy) {
					file.CopyTo(destPath + file.Name, true);
				}
			}
			
			//copy dirs
			foreach(DirectoryInfo subDi in di.GetDirectories()) {
				// Each subfolder path gets a trailing separator so that the recursive call can
				// concatenate file names onto it.
				string newPath = destPath + subDi.Name + System.IO.Path.DirectorySeparatorChar;

				if (!System.IO.Directory.Exists(newPath)) {
					System.IO.Directory.CreateDirectory(newPath);
				}
				ensureDataFileStructureRecursive(subDi.FullName, newPath);
			}
		}
		#endregion

		#region method:sendToOutputTextBox
		/// <summary>
		/// Builds the text-box version of a reply by walking its &lt;...&gt; tags. Text outside
		/// tags is kept as it is. Inside tags, printtext inserts its argument, print and readprint
		/// insert the contents of a file, and link and linkonly record a link with its position;
		/// every other tag is dropped. For example, "Hi &lt;printtext there&gt; you", with the
		/// close found at index 19, gives "Hi there you".
		/// </summary>
		private void sendToOutputTextBox(string text)
		{
            string returnText = "";
			string markBegin = "<";
			ArrayList linksToAdd = new ArrayList();

			int markBeginPos = text.IndexOf(markBegin);
			int markEndPos = -1;

			//check for print functionality
			while (markBeginPos != -1) {
				// Appends the plain text between the previous close (or the start) and this
				// opening bracket.
				returnText += text.Substring(markEndPos + 1, markBeginPos - (markEndPos + 1));

				// When TextToolbox.FindNextMatchingChar returns -1, the rest of the text is taken
				// as the tag body.
				markEndPos = TextToolbox.FindNextMatchingChar(text, markBeginPos);

				if (markEndPos == -1)
					markEndPos = text.Length;

				string embeddedOutputCommandText = text.Substring(markBeginPos + 1, markEndPos - markBeginPos - 1).Trim();

				if (embeddedOutputCommandText != "") {
					string command;
					string args;

					// The command ends at the first space or at the first CRLF, whichever comes
					// first; for example, "link a#b" gives command "link" and argument "a#b". The
					// command is lower-cased and the argument is kept as written.
					int spacePos = embeddedOutputCommandText.IndexOf(" ");
					int carraigeReturnPos = embeddedOutputCommandText.IndexOf("\r\n");

					if ((carraigeReturnPos != -1) && ((spacePos == -1) || (carraigeReturnPos < spacePos))) {
						spacePos = carraigeReturnPos;
					}

					if (spacePos == -1) {
						command = embeddedOutputCommandText.ToLower();
						args = "";
					} else {
						command = embeddedOutputCommandText.Substring(0, spacePos).ToLower();
						args = embeddedOutputCommandText.Substring(spacePos + 1);
					}

					switch (command) {
						case "printtext":
							returnText += args;
							break;
						case "print":
						case "readprint":
							returnText += TextToolbox.AddCarriageReturns(loadTextFile(args, false));
							break;
						case "link":
						case "linkonly":
							int currentTotalTextLength = 0;
							// A link's position is the output length so far, with each CRLF
							// counted as one character to match how the text box stores line
							// breaks. Inside a send chain it is shifted by the existing text box
							// length plus 2 for the two-space joiner added below.
							int newTextLength = returnText.Replace("\r\n", "\n").Length;

							if (sentRuleIds.Count > 1) {
								currentTotalTextLength = outputTextBox.Text.Length;
								
								if (outputTextBox.Text != "") {
									currentTotalTextLength += 2;
								}
							}
					
							linksToAdd.Add(new LinkToAddItem(args, (currentTotalTextLength + newTextLength)));
							break;
					}
				}

				// Searching resumes after the close. When the close is at or past the last
				// character, the loop ends.
				if (markEndPos < text.Length - 1) {
					markBeginPos = text.IndexOf(markBegin, markEndPos + 1);
				} else {
					markBeginPos = -1;
				}
			}

			// markEndPos is still -1 only when the text contains no tag at all, so the whole text
			// is shown unchanged.
			if (markEndPos == -1) {
				returnText = text;
			} else if (markEndPos < text.Length - 1) {
				returnText += text.Substring(markEndPos + 1);
			}

			//add current output to existing output if we are in a rule link chain.
			if (sentRuleIds.Count > 1) {
				if (outputTextBox.Text == "") {
					outputTextBox.Text = returnText;
				} else {
					outputTextBox.Text += "  " + returnText;
				}
			} else {
				outputTextBox.Text = returnText;
			}

			//add in links
			for (int i = linksToAdd.Count - 1; i >= 0; i--)	{
				LinkToAddItem linkItem = (LinkToAddItem)linksToAdd[i];
				int pos = linkItem.Position;
				if (pos > outputTextBox.Text.Length) {
					pos = outputTextBox.Text.Length;
				} else if (pos < 0) {
					pos = 0;
				}
				outputTextBox.InsertLink(linkItem.Text, linkItem.LinkDefinition, pos);
			}

			outputTextBox.Refresh();
		}
		#endregion

		#region method:sendToAgent
		/// <summary>
		/// Sends a reply to the agent: plain text between tags becomes agent.speak and each tag
		/// body runs as a command. For example, "Hi &lt;agent.play Wave&gt; bye" speaks "Hi ",
		/// plays Wave, then speaks " bye". Nothing happens when the msAgent mode has no character
		/// loaded. Any exception is shown in a message box, and the boredom timer restarts in every
		/// case.
		/// </summary>
		private void sendToAgent(string text, Verbot4Library.KnowledgeBaseItem kbItem)
		{
			if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character == null) {
				return;
			}

			try {
				boredTimer.Stop();

				const string markOpen = "<";

				// Only a top-level reply stops the agent and empties the queue. A nested send
				// keeps the earlier reply's queued speech.
				if (sentRuleIds.Count <= 1) {
					agentStopAll();
				}

				int iMarkOpenFirstPos = text.IndexOf(markOpen);
				int iMarkCloseLastPos = -1;

				// A reply with no tag is spoken whole.
				if (iMarkOpenFirstPos == -1) {
					runEmbeddedOutputCommand("agent.speak " + text, kbItem);
				} else {
					while (iMarkOpenFirstPos != -1) {
						 //add text between previous tag and current <
						string freshSpeakText = text.Substring(iMarkCloseLastPos + 1, iMarkOpenFirstPos - (iMarkCloseLastPos + 1));

						if (freshSpeakText != "") {
							runEmbeddedOutputCommand("agent.speak " + freshSpeakText, kbItem);
						}

						// An unclosed tag runs to the end of the text, the same way
						// sendToOutputTextBox handles it.
						iMarkCloseLastPos = TextToolbox.FindNextMatchingChar(text, iMarkOpenFirstPos);

						if (iMarkCloseLastPos == -1)
							iMarkCloseLastPos = text.Length;

						string embeddedOutputCommandText = text.Substring(iMarkOpenFirstPos + 1, iMarkCloseLastPos - iMarkOpenFirstPos - 1).Trim();

						if (embeddedOutputCommandText != "") {
							runEmbeddedOutputCommand(embeddedOutputCommandText, kbItem);
						}

						if (iMarkCloseLastPos < text.Length - 1) {
							iMarkOpenFirstPos = text.IndexOf(markOpen, iMarkCloseLastPos + 1);
						} else {
							iMarkOpenFirstPos = -1;
						}
					}

					//at the end of the string, speak the remaining text text
					if ((iMarkCloseLastPos != -1) && (iMarkCloseLastPos < text.Length - 1)) {
						string sSpeakText = text.Substring(iMarkCloseLastPos + 1);
						runEmbeddedOutputCommand("agent.speak " + sSpeakText, kbItem);
					}
				}

				// Learn tags are applied only after all other tags have run, so every knowledge
				// base a reply changes is saved and then reloaded once per reply.
				if (learnCommands.Count != 0) {
					foreach (LearnCommand stMessage in learnCommands) {
						addToLearningKB(stMessage);
					}

					foreach (string stFileName in kbsNeedReload) {
						reloadLearningKB(stFileName);
					}

					kbsNeedReload.Clear();
					learnCommands.Clear();
				}
			} catch (Exception other_exception) {
				System.Windows.Forms.MessageBox.Show(other_exception.Message +
					"\r\n" + other_exception.StackTrace);
			}

			boredTimer.Start();
		}

		#region method:runEmbeddedOutputCommand
		/// <summary>
		/// Splits a tag body at the first space or CRLF into a lower-cased command and its raw
		/// argument, then runs it. Commands not in the switch are ignored, and exceptions are
		/// swallowed. Most agent commands are queued instead of run here, so they stay in order
		/// with the speech queued before them.
		/// </summary>
		private void runEmbeddedOutputCommand(string command, Verbot4Library.KnowledgeBaseItem kbItem)
		{
			int spacePos = command.IndexOf(" ");
			int carraigeReturnPos = command.IndexOf("\r\n");
			
            string commandPart, argsPart;

            if ((carraigeReturnPos != -1) && ((spacePos == -1) || (carraigeReturnPos < spacePos))) {
				spacePos = carraigeReturnPos;
			}

			if (spacePos == -1) {
				commandPart = command.ToLower();
				argsPart = "";
			} else {
				commandPart = command.Substring(0, spacePos).ToLower();
                argsPart = command.Substring(spacePos + 1);
			}

			
			try {
                switch (commandPart)
                {
                    case "quit":
                    case "exit":
                        // Quitting goes through the queue, so the form closes only after earlier
                        // commands have run and the audio has stopped.
                        agentControler("agent.quit", argsPart);
                        break;
                    case "run":
                        runProgram(argsPart, kbItem);
                        break;
                    case "read":
                    case "readprint":
                        // Blocks the calling thread, polling every 500 ms, until the msAgent audio
                        // status is 0. Only then does it load the file and speak it.
                        Thread.Sleep(100);

                        while (msAgent.AudioOutput.Status != 0)
                        {
                            System.Threading.Thread.Sleep(500);
                        }

                        loadTextFile(argsPart);
                        break;
                    case "link":
                        // For the agent, a link tag speaks only the Text part that LinkToAddItem
                        // takes from the argument.
                        var additionalLink = new LinkToAddItem(argsPart, 0);
                        agentControler("agent.speak", additionalLink.Text);
                        break;
                    case "send":
                        // Runs a full nested reply. The sentRuleIds stack in getReply keeps a rule
                        // already being answered from being answered again.
                        getReply(argsPart);
                        break;
                    case "load":
                        try {
                            string fileToLoad = argsPart;

                            // A bare file name is resolved against the folder of the knowledge
                            // base that produced this reply.
                            if(fileToLoad.IndexOf(Path.DirectorySeparatorChar) == -1)
                            {
                                string kbPath = kbItem.Fullpath.Substring(0, kbItem.Fullpath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                fileToLoad = String.Concat(kbPath, fileToLoad);
                            }

                            string fileExt = TextToolbox.GetFileExtension(fileToLoad);
                            // A .vsk file is applied as a skin. Any other file is added as a
                            // knowledge base, and the engine is reloaded only when the set of used
                            // knowledge bases changed.
                            if (fileExt == ".vsk") {
                                this.preferencesPopup.UpdateSkinFile(fileToLoad);
                                this.deployVerbot4Skin(this.preferencesPopup.Verbot4Skin);
                            } else {
                                this.preferencesPopup.AddKnowledgeBase(fileToLoad);
                                if (this.preferencesPopup.UsedKBsChanged) {
                                    this.preferencesPopup.RefreshPreferences();
                                    this.reloadKnowledgeBases();
                                }
                            }
                        } catch {
                        }
                        break;
                    case "unload":
                        try {
                            // Clears Used on the first entry whose full path or file name matches
                            // the argument, ignoring case.
                            ArrayList KBItems = this.preferencesPopup.V4Prefs.KnowledgeBases;
                            foreach (Verbot4Library.KnowledgeBaseItem item in KBItems) {
                                if ((item.Fullpath.ToLower() == argsPart.ToLower()) || (item.Filename.ToLower() == argsPart.ToLower())) {
                                    preferencesPopup.UsedKBsChanged = true;
                                    item.Used = false;
                                    break;
                                }
                            }

                            if (preferencesPopup.UsedKBsChanged) {
                                this.preferencesPopup.RefreshPreferences();
                                this.reloadKnowledgeBases();
                            }
                        } catch {
                        }
                        break;
                    case "learn":
                        // Stored for now; sendToAgent applies it after the whole reply has been
                        // processed.
                        learnCommands.Add(new LearnCommand(argsPart));
                        break;
                    case "unlearn":
                        // Queued for the agent thread, so the rule is removed in order with the
                        // surrounding speech.
                        agentControler("unlearn", argsPart);
                        break;
                    case "agent.pause":
                        agentControler("agent.pause", argsPart);
                        break;
                    case "agent.speak":
                        agentControler("agent.speak", argsPart);
                        break;
                    case "agent.play":
                        agentControler("agent.play", argsPart);
                        break;
                    case "agent.gestureat":
                        agentControler("agent.gestureat", argsPart);
                        break;
                    case "agent.moveto":
                        agentControler("agent.moveto", argsPart);
                        break;
                    case "agent.movehome":
                        agentControler("agent.movehome", argsPart);
                        break;
                    case "agent.load":
                        agentControler("agent.load", argsPart);
                        break;
                    case "agent.setvoice":
                        agentControler("agent.setvoice", argsPart);
                        break;
                    case "agent.setpitch":
                        agentControler("agent.setpitch", argsPart);
                        break;
                    case "agent.setspeed":
                        agentControler("agent.setspeed", argsPart);
                        break;
                    case "agent.setvolume":
                        agentControler("agent.setvolume", argsPart);
                        break;
                }
			} catch (Exception e) {
				string error = e.ToString();
			}
		}
		#endregion
		#endregion

		#region method:agentControler
		/// <summary>
		/// Starts the background agent thread if it is not running, then queues the command under
		/// the queue lock. Commands run in the order they were queued.
		/// </summary>
		private void agentControler(string command, string args) {
			if (agentThread == null || !agentThread.IsAlive) {
				agentThread = new System.Threading.Thread(new ThreadStart(agentThreadLoop));
				agentThread.IsBackground = true;
				agentThread.Start();
			}
			AgentCommand agentCommand = new AgentCommand();
			agentCommand.Command = command;
			agentCommand.Args = args;
			lock (agentCommands) {
				agentCommands.Enqueue(agentCommand);
			}
		}

		#region method:agentStopAll
		/// <summary>
		/// Drops every command still waiting. Only in msAgent mode is the character's current
		/// action also stopped.
		/// </summary>
		private void agentStopAll() {
			lock (agentCommands) {
				agentCommands.Clear();
			}
			if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character != null) {
				character.StopAll(null);
			}
		}
		#endregion

		#region method:agentThreadLoop
		/// <summary>
		/// Checks the queue every 100 ms, takes one command under the lock and runs it outside the
		/// lock, so the UI can keep queueing meanwhile. A hidden msAgent character is shown for the
		/// command and hidden again after it. Exceptions are caught for each command so that the
		/// loop keeps running; the loop never ends on its own.
		/// </summary>
		private void agentThreadLoop() {
            string args = "";

			while (true) {
                Thread.Sleep(100);

                object nextCommand = null;
                lock (agentCommands) {
                    if (agentCommands.Count != 0)
                        nextCommand = agentCommands.Dequeue();
                }
                if (nextCommand != null)
				{
                    AgentCommand agentCommand = (AgentCommand) nextCommand;

					// make agent visible if not visible.
					bool mustHide = false;
					try {
                        if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character != null && !character.Visible) {
                            mustHide = true;
                            character.Show(true);
                        }
					} catch {}

					try	{
						args = agentCommand.Args;

                        switch (agentCommand.Command)
                        {
                            case "unlearn":
                                delFromLearningKB(args);
                                break;
                            // Waits for the agent audio to finish, then closes the form on the UI
                            // thread through BeginInvoke.
                            case "agent.quit":
                                Thread.Sleep(100);
                                
                                while (msAgent.AudioOutput.Status != 0)
                                    System.Threading.Thread.Sleep(500);

                                BeginInvoke(new MethodInvoker(Close));
                                break;
                            // Embeds a pause tag in the speech text, so the length of the pause is
                            // whatever the argument says.
                            case "agent.pause":
                                if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character != null)
                                {
                                    character.Speak("\\Pau=" + args + "\\", null);
                                }
                                break;
                            case "agent.speak":
                                if (preferencesPopup.V4Prefs.UseIxlerexCharacter) {
                                    characterControl.SpeakText(args);
                                } else if (character != null) {
                                    // Speed and pitch tags are prefixed only when their setting is
                                    // above 0. For example, speed 150 and pitch 0 give "\Spd=150\"
                                    // followed by the text.
                                    string sPitch = "";
                                    if (preferencesPopup.V4Prefs.AgentPitch > 0) {
                                        sPitch = "\\Pit=" + preferencesPopup.V4Prefs.AgentPitch + "\\";
                                    }
                                    string sSpeed = "";
                                    if (preferencesPopup.V4Prefs.AgentSpeed > 0) {
                                        sSpeed = "\\Spd=" + preferencesPopup.V4Prefs.AgentSpeed + "\\";
                                    }

                                    character.Speak(sSpeed + sPitch + args, null);
                                }
                                break;
                            case "agent.play":
                                if (preferencesPopup.V4Prefs.UseIxlerexCharacter) {
                                    characterControl.PlayAnimation(args);
                                } else if (character != null) {
                                    character.Play(args);
                                }
                                break;
                            case "agent.gestureat":
                                if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character != null) {
                                    // The argument must be two numbers separated by a space, such
                                    // as "100 200".
                                    short iGestureAt_X = Int16.Parse(args.Substring(0, args.IndexOf(" ")));
                                    short iGestureAt_Y = Int16.Parse(args.Substring(args.IndexOf(" ") + 1));
                                    character.GestureAt(iGestureAt_X, iGestureAt_Y);
                                }
                                break;
                            case "agent.moveto":
                                if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character != null)
                                {
                                    // Expects three numbers separated by spaces, x, y and speed,
                                    // such as "100 200 5". An argument with no space does nothing.
                                    if (args.IndexOf(" ") != -1)
                                    {
                                        int iMoveto_Pos1 = args.IndexOf(" ");
                                        int iMoveto_Pos2 = args.IndexOf(" ", iMoveto_Pos1 + 1);

                                        short iMoveto_X = Int16.Parse(args.Substring(0, iMoveto_Pos1));
                                        short iMoveto_Y = Int16.Parse(args.Substring(iMoveto_Pos1 + 1, (iMoveto_Pos2 - iMoveto_Pos1)));
                                        short iMoveto_Speed = Int16.Parse(args.Substring(iMoveto_Pos2 + 1));
                                        character.MoveTo(iMoveto_X, iMoveto_Y, iMoveto_Speed);
                                    }
                                }
                                break;
                            case "agent.movehome":
                                anchorAgent();
                                break;
                            case "agent.load":
                                // Only a different agent file is loaded. The preference is set
                                // here, and the load itself runs on the UI thread.
                                if (args != preferencesPopup.V4Prefs.AgentFile)
                                {
                                    try
                                    {
                                        preferencesPopup.SetAgent(args);
                                        Invoke(new MethodInvoker(loadAgent));
                                    }
                                    catch { }
                                }
                                break;
                            case "agent.setvoice":
                                try
                                {
                                    // Stores the voice in the preferences and applies it at once
                                    // to whichever character is active.
                                    preferencesPopup.SetVoice(args);
                                    changeVoice();
                                }
                                catch { }
                                break;
                            case "agent.setpitch":
                                try
                                {
                                    // Pitch and speed only change the stored preference. The next
                                    // agent.speak reads them, and text that does not parse is
                                    // ignored.
                                    preferencesPopup.V4Prefs.AgentPitch = Int32.Parse(args);
                                }
                                catch { }
                                break;
                            case "agent.setspeed":
                                try
                                {
                                    preferencesPopup.V4Prefs.AgentSpeed = Int32.Parse(args);
                                }
                                catch { }
                                break;
                        }
					} catch (Exception agent_other_exception) {
						agent_other_exception.ToString();
					}

					if (mustHide) {
						if (msAgent.GetOcx() != null) {
							if (character != null) {
								character.Hide(true);
							}
						}
					}
				}
			}
		}
		#endregion
		#endregion

		#region method:addToLearningKB
		/// <summary>
		/// Merges a learn command into a learning knowledge base and saves it. The target list is
		/// either the top-level rules or the children of the ChildOf rule. With a rule name, the
		/// first rule of that name receives the additions; without one, the first rule that already
		/// has one of the command's inputs does. If no rule matches, a new rule with a fresh id is
		/// built from the command and appended.
		/// </summary>
		private void addToLearningKB(LearnCommand learnCommand) 
		{
			// Backslashes are turned into slashes so that GetFileName strips either style of
			// folder; for example, "sub\my.vkb" gives "my.vkb". The learning file therefore always
			// lives directly in verbotDataPath.
			learnCommand.FileName = Path.GetFileName(learnCommand.FileName.Replace('\\', '/'));
			if (learnCommand.FileName == "") {
				learnCommand.FileName = learningKBName;
			}

			// Loaded from disk the first time it is needed, or started empty when the file does
			// not exist, and then kept in the cache.
			if (learningKBs[learnCommand.FileName] == null) {
				if (File.Exists(verbotDataPath + learnCommand.FileName)) {
					learningKBs[learnCommand.FileName] = (KnowledgeBase)xmlToolboxKB.LoadXML(verbotDataPath + learnCommand.FileName);
				} else {
					learningKBs[learnCommand.FileName] = new KnowledgeBase();
				}
			}

			KnowledgeBase learningKB = (KnowledgeBase)learningKBs[learnCommand.FileName];

			//If we haven't updated the kb in the learn file then we need to reload it into the player.
			if (!kbsNeedReload.Contains(learnCommand.FileName)) {
				// The name is recorded once, so sendToAgent reloads each changed knowledge base
				// only once.
				kbsNeedReload.Add(learnCommand.FileName);
			}

			ArrayList rules = learningKB.Rules;

			if (learnCommand.ChildOf != "") {
				Rule rule = learningKB.GetRuleByNameOrId(learnCommand.ChildOf);
				rules = rule.Children;
			}

			bool ruleAdded = false;
			ArrayList inputs = new ArrayList();
			ArrayList outputs = new ArrayList();

			foreach (Rule rule in rules) {

				bool addInputsToThisRule = false;
				if (learnCommand.RuleNameEntered) {
					if (rule.Name != learnCommand.RuleName) {
						continue;
					} else {
						// the first rule your learn command matches.  Assuming there aren't two rules
						// with the same name in the same parant categroy.
						addInputsToThisRule = true;
					}
				}

				// The inputs list holds the inputs of this rule scanned so far. New inputs are
				// checked against it before they are added to the rule.
				inputs.Clear();		
				foreach (Input input in rule.Inputs) {
					inputs.Add(input);
					if ((addInputsToThisRule) || (learnCommand.InputsToAdd.Contains(input))) {
						ruleAdded = true;
						foreach (Input inputToAdd in learnCommand.InputsToAdd) {
							if (!inputs.Contains(inputToAdd)) {
								rule.Inputs.Add(inputToAdd);
							}
						}

						// Outputs are copied in full first, so an output the rule already has is
						// not added twice.
						outputs.Clear();
						foreach (Output output in rule.Outputs) {
							outputs.Add(output);
						}
						foreach (Output outputToAdd in learnCommand.OutputsToAdd) {
							if (!outputs.Contains(outputToAdd)) {
								rule.Outputs.Add(outputToAdd);
							}
						}

						// A virtual parent is added by id to this rule's VirtualParents. A virtual
						// child gets this rule's id in its own VirtualParents, so both kinds of
						// link are stored on the child side.
						foreach (string vParentNameOrId in learnCommand.VirtualParentsToAdd) {
							Rule virtualParent = learningKB.GetRuleByNameOrId(vParentNameOrId);
							// here we make sure we don't add the same virtual parent twice to the same rule.
							if (!rule.VirtualParents.Contains(virtualParent.Id)) {
								rule.VirtualParents.Add(virtualParent.Id);
							}
						}

						foreach (string vChildNameOrId in learnCommand.VirtualChildrenToAdd) {
							Rule virtualChild = learningKB.GetRuleByNameOrId(vChildNameOrId);
							// here we make sure we don't add the same virtual child twice to the same rule.
							if (!virtualChild.VirtualParents.Contains(rule.Id)) {
								virtualChild.VirtualParents.Add(rule.Id);
							}
						}
						// Only the first matching rule is changed.
						break;
					}
				}
				if (ruleAdded) {
					break;
				}
			}
			if (!ruleAdded) {
				Rule rule = new Rule();

				rule.Name = learnCommand.RuleName;
				rule.Id = learningKB.GetNewRuleId();
				foreach (Input input in learnCommand.InputsToAdd) {
					rule.Inputs.Add(input);
				}

				foreach (Output output in learnCommand.OutputsToAdd){
					rule.Outputs.Add(output);
				}

				foreach (string vParentNameOrId in learnCommand.VirtualParentsToAdd) {
					Rule virtualParent = learningKB.GetRuleByNameOrId(vParentNameOrId);
					// here we make sure we don't add the same virtual parent twice to the same rule.
					if (!rule.VirtualParents.Contains(virtualParent.Id)) {
						rule.VirtualParents.Add(virtualParent.Id);
					}
				}

				foreach (string vChildNameOrId in learnCommand.VirtualChildrenToAdd) {
					Rule virtualChild = learningKB.GetRuleByNameOrId(vChildNameOrId);
					// here we make sure we don't add the same virtual parent twice to the same rule.
					if (!virtualChild.VirtualParents.Contains(rule.Id)) {
						virtualChild.VirtualParents.Add(rule.Id);
					}
				}

				rules.Add(rule);
			}

			// The whole cached knowledge base is written back, including any earlier changes held
			// in the cache.
			xmlToolboxKB.SaveXML(learningKB, verbotDataPath + learnCommand.FileName);
		}
		#endregion

		#region method:delFromLearningKB
		/// <summary>
		/// Parses an argument made of "#key:value" parts; for example, "#name:Greet#input:hi"
		/// removes the input "hi" from the rule named Greet in the default learning file. The key
		/// is taken exactly as written between # and :, the value is trimmed, and unknown keys are
		/// ignored. With no input or output parts, the whole rule is deleted.
		/// </summary>
		private void delFromLearningKB(string stArg)
		{
			const string iDEL_ARG_IDENTIFIER = "#";
			const string iDEL_COND_IDENTIFIER = ":";

			string stArgCommand = "";
			string stCommandArgs = "";

			string stFileName = learningKBName;
			string stRuleName = "";

			int iArgCommandPos = 0;
			int iArgArgsPos = 0;

			bool delRule = true;
			ArrayList inputsToDel = new ArrayList();
			ArrayList outputsToDel = new ArrayList();

			iArgCommandPos = stArg.IndexOf(iDEL_ARG_IDENTIFIER);
			while (iArgCommandPos != -1) {
				iArgArgsPos = stArg.IndexOf(iDEL_COND_IDENTIFIER, iArgCommandPos);
				// The key is the text between # and the next colon, and the value runs to the next
				// # or to the end of the argument.
				stArgCommand = stArg.Substring(iArgCommandPos + 1, iArgArgsPos - iArgCommandPos - 1);
				iArgCommandPos = stArg.IndexOf(iDEL_ARG_IDENTIFIER, iArgArgsPos);
				if (iArgCommandPos != -1) {
					stCommandArgs = stArg.Substring(iArgArgsPos + 1, iArgCommandPos - iArgArgsPos - 1).Trim();
				} else {
					stCommandArgs = stArg.Substring(iArgArgsPos + 1, stArg.Length - iArgArgsPos - 1).Trim();
				}

				switch (stArgCommand) {
					case "file":
						stFileName = Path.GetFileName(stCommandArgs.Replace('\\', '/'));
						break;
					case "name":
						stRuleName = stCommandArgs;
						break;
					case "input":
						delRule = false;
						inputsToDel.Add(stCommandArgs);
						break;
					case "output":
						delRule = false;
						outputsToDel.Add(stCommandArgs);
						break;
				}
			}

			// Without a rule name, nothing is loaded, changed or saved.
			if ((stRuleName != null) && (stRuleName != "")) {
				if (learningKBs[stFileName] == null) {
					if (File.Exists(verbotDataPath + stFileName)) {
						learningKBs[stFileName] = (KnowledgeBase)xmlToolboxKB.LoadXML(verbotDataPath + stFileName);
					} else {
						learningKBs[stFileName] = new KnowledgeBase();
					}
				}

				KnowledgeBase kbToDelFrom = (KnowledgeBase)learningKBs[stFileName];

				//If we haven't updated the kb in the learn file then we need to reload it into the player.
				if (!kbsNeedReload.Contains(stFileName)) {
					kbsNeedReload.Add(stFileName);
				}

				// The file is saved even when no rule has the given name or id, but then nothing
				// in it changes.
				Rule ruleToDel = kbToDelFrom.GetRuleByNameOrId(stRuleName);

				if (ruleToDel != null) {
					if (delRule) {
						kbToDelFrom.DeleteRule(ruleToDel.Id);
					} else {
						foreach (string inputToDel in inputsToDel) {
							// Removes every input whose Text matches exactly. The index steps back
							// after each removal so that the item moved into its place is still
							// checked.
							for (int i = 0; i < ruleToDel.Inputs.Count; i++) {
								if (((Input)ruleToDel.Inputs[i]).Text == inputToDel){
									ruleToDel.Inputs.RemoveAt(i);
									i--;
								}
							}
						}

						foreach (string outputToDel in outputsToDel) {
							for (int i = 0; i < ruleToDel.Outputs.Count; i++) {
								if (((Output)ruleToDel.Outputs[i]).Text == outputToDel){
									ruleToDel.Outputs.RemoveAt(i);
									i--;
								}
							}
						}
					}
				}
				xmlToolboxKB.SaveXML(kbToDelFrom, verbotDataPath + stFileName);
			}
		}
        #endregion

        #region method:reloadLearningKB
        /// <summary>
        /// Pushes the cached learning knowledge base into the engine for the first preferences
        /// entry with that file name, but only when that entry is in use. A file that no
        /// preferences entry names stays saved on disk without being loaded.
        /// </summary>
        private void reloadLearningKB(string stFileName)
		{
			KnowledgeBase kbToReload = (KnowledgeBase) learningKBs[stFileName];

			if (kbToReload != null) {
				foreach (Verbot4Library.KnowledgeBaseItem kbItem in preferencesPopup.V4Prefs.KnowledgeBases) {
					if (kbItem.Filename == stFileName) {
						if (kbItem.Used) {
							verbot4Engine.ReloadKnowledgeBase(kbToReload, kbItem);
						}
						break;
					}
				}
			}
		}
		#endregion

		#region method:loadTextFile
		/// <summary>
		/// The single-argument form always speaks the text.
		/// </summary>
		private string loadTextFile(string stFile) {
			return loadTextFile(stFile, true);
		}

		private string loadTextFile(string stFile, bool speak) {
			string stText = "";

			stFile = stFile.Trim();

			if (stFile.StartsWith("http://")) {
				stText = TextToolbox.FetchWebPage(stFile);
			} else {

				if (stFile.IndexOf(System.IO.Path.DirectorySeparatorChar) == -1) {
					stFile = verbotDataPath + stFile;
				}

                try
                {
                    using (var streamReaderFile = new StreamReader(stFile))
                    {
                        stText = streamReaderFile.ReadToEnd();
                    }
                }
                catch
                {
                }
            }

			if (speak) {
				try {
					if (TextToolbox.GetFileExtension(stFile) == ".rtf") {
						stText = convertRtfToText(stText);
					}

					// A knowledge base entry named after the file stands in for the source, so a
					// "run" tag in the text is checked under that file name.
					Verbot4Library.KnowledgeBaseItem kbItem = new Verbot4Library.KnowledgeBaseItem();
					kbItem.Filename = stFile;

					if (character != null && !preferencesPopup.V4Prefs.UseIxlerexCharacter) {
						character.Show(true);
					}
					sendToAgent(stText, kbItem);
				} catch {}
			}

			return stText;
		}

		/// <summary>
		/// Converts RTF to plain text through a temporary RichTextBox. Input the box rejects gives
		/// an empty string.
		/// </summary>
		private string convertRtfToText(string rtf) {
			string sRet = "";
			try {
				using (System.Windows.Forms.RichTextBox rtbConvert = new RichTextBox()) {
					rtbConvert.Rtf = rtf;
					sRet = rtbConvert.Text;
				}
			} catch {}

			return sRet;
		}

        #endregion

        #region method:inputTextBox_KeyDown

        /// <summary>
        /// Enter sends the trimmed text, including empty text, and adds it to the front of history;
        /// once history holds 63 entries the oldest, at index 62, is dropped first. Up steps to
        /// older entries and wraps around, so with three entries repeated presses show entries 0,
        /// 1, 2 and then 0 again. Down steps back toward the newest entry, and one press past it
        /// clears the box.
        /// </summary>
        private void inputTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                {
                    e.Handled = true;

                    string text = inputTextBox.Text.Trim();

                    if (history.Count >= maxHistorySize && maxHistorySize > 0)
                    {
                        history.RemoveAt(maxHistorySize - 1);
                    }

                    currHistoryPosition = -1;
                    history.Insert(0, text);
                    getReply(text);
                    inputTextBox.Text = "";
                    break;
                }
                case Keys.Up:
                {
                    e.Handled = true;
                    currHistoryPosition++;

                    if (history.Count == 0)
                    {
                        currHistoryPosition = -1;
                    }

                    if (history.Count > 0)
                    {
                        // The modulo keeps the position within the history; for example, position
                        // 3 with three entries becomes 0.
                        currHistoryPosition %= history.Count;
                        inputTextBox.Text = (string)history[currHistoryPosition];
                        inputTextBox.Select(inputTextBox.Text.Length, 0);
                    }

                    break;
                }
                case Keys.Down:
                {
                    e.Handled = true;
                    currHistoryPosition--;

                    if (currHistoryPosition < 0)
                    {
                        currHistoryPosition = -1;
                    }

                    if (currHistoryPosition > -1)
                    {
                        inputTextBox.Text = (string)history[currHistoryPosition];
                        inputTextBox.Select(inputTextBox.Text.Length, 0);
                    }
                    else
                    {
                        inputTextBox.Text = "";
                    }

                    break;
                }
            }
        }
		#endregion

		#region method:getReply
		/// <summary>
		/// Restarting the boredom timer makes the "_bored" input wait a full interval after this
		/// input. The engine sees only the knowledge bases marked used, each given as Fullpath plus
		/// Filename. A reply whose rule id is already on sentRuleIds is dropped entirely, and a
		/// null reply clears the output box.
		/// </summary>
		private void getReply(string input) {
			boredTimer.Stop();
			boredTimer.Start();

			ArrayList kbsFilenames = new ArrayList();

			foreach (Verbot4Library.KnowledgeBaseItem kbItem in preferencesPopup.V4Prefs.KnowledgeBases) {
				if (kbItem.Used) {
					kbsFilenames.Add(kbItem.Fullpath + kbItem.Filename);
				}
			}

			state.CurrentKBs = kbsFilenames;

			// The state carries wildcard and variable values between calls, so replies can depend
			// on earlier inputs.
			Reply reply = verbot4Engine.GetReply(input, state);

			if (reply != null) {
				if (!sentRuleIds.Contains(reply.RuleId)) {
					sentRuleIds.Push(reply.RuleId);
					// Conversations are logged only when the registration checksum passes.
					if (regCodeToolbox.RegistrationCodeChecksumPassed()) {
						logger.Log(input, reply.Text);
					}
					sendToOutputTextBox(reply.Text);
					runProgram(reply.Cmd, reply.KBItem);
					sendToAgent(reply.AgentText, reply.KBItem);
					// Popped only after the text, the program and the agent have handled the
					// reply, so any send tag inside it sees this rule on the stack.
					sentRuleIds.Pop();
				}
			} else {
				sendToOutputTextBox("");
			}
		}
		#endregion

		#region method:runProgram
		/// <summary>
		/// Splits the command at the first unquoted space into a program and its arguments; an
		/// empty program does nothing. A Trusted knowledge base runs it at once and an Untrusted
		/// one silently skips it. Otherwise the user is asked, and with Remember checked the answer
		/// is saved to the preferences. loadKBThread clears Trusted whenever a knowledge base's
		/// build changes.
		/// </summary>
		private void runProgram(string command, Verbot4Library.KnowledgeBaseItem kbItem)
		{
			string programName = "";
			string arguments = "";
			string[] programInput = TextToolbox.splitOnFirstUnquotedSpace(command);

			programName = programInput[0].Trim();
			if (programInput.Length > 1) {
				arguments = programInput[1];
			}

			if (programName != "") {
				
				if (kbItem.Trusted) {
					//the kb is trusted so run the command
					runProgram(programName, arguments);
					return;
				} else {
					//prompt the user if they want to trust this kb
					
					//if the kb is already untrusted then just return
					if (kbItem.Untrusted) 
						return;

					runProgramSecurityPopup.Init(kbItem.Filename, command);
					DialogResult result = runProgramSecurityPopup.ShowDialog(this);

					if (result == DialogResult.Yes) {
						//the user hit yes
						if (runProgramSecurityPopup.RememberSelection) {
							kbItem.Trusted = true;
							preferencesPopup.SavePreferences();
						}

						runProgram(programName, arguments);
						return;
					} else {
						//the user hit no
						if (runProgramSecurityPopup.RememberSelection) {
							kbItem.Untrusted = true;
							preferencesPopup.SavePreferences();
						}

						return;
					}

				}
			}

		}
		/// <summary>
		/// Starts the program through the shell, so documents and addresses open with their
		/// associated application. A failure is shown in a message box.
		/// </summary>
		private void runProgram(string filename, string args)
		{
			try {
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				process.StartInfo.FileName = filename;
				process.StartInfo.Arguments = args;
				process.StartInfo.CreateNoWindow = true;
				// CreateNoWindow has no effect when UseShellExecute is true.
				process.StartInfo.UseShellExecute = true;
				process.Start();
			} catch (Exception e) {
				MessageBox.Show("Could not run " + filename + ": " + e.Message, "Error");
			}
		}
		#endregion

		#region method:loadAgent
		/// <summary>
		/// Unloads any previous msAgent character, ignoring failures, then loads either the
		/// character control's face file or the msAgent character with its voice. The layout then
		/// runs in order: normal window size, panel sized to the character, panel centered,
		/// character anchored, minimum size set. Any failure shows a message naming the file that
		/// was being loaded.
		/// </summary>
		private void loadAgent() {
			try {
				try {
					msAgent.Characters.Unload(agentName);
				} catch {}

				if (preferencesPopup.V4Prefs.UseIxlerexCharacter) {
					string path = preferencesPopup.verbotIxlerexCharacterPath + preferencesPopup.V4Prefs.CharacterFile;
					if (File.Exists(path)) {
						characterControl.LoadFaceXML(path);
					}

					characterControl.SetSpeechObjectToken(preferencesPopup.V4Prefs.CharacterTTSMode);
				} else {
					msAgent.Characters.Load(agentName, preferencesPopup.agentDefaultPath + preferencesPopup.V4Prefs.AgentFile);
					if (preferencesPopup.V4Prefs.AgentTTSMode != "") {
						msAgent.Characters[agentName].TTSModeID = preferencesPopup.V4Prefs.AgentTTSMode;
					}

					character.Activate(1);
				}

                resizeWindowToNormal();
				resizeAgentPanel();
				centerAgentPanel();
				anchorAgent();
				setMinimumSizeToFaceSize();

				if (!preferencesPopup.V4Prefs.UseIxlerexCharacter) {
					character.Show(null);
					character.Balloon.Style = 0;
				}
			} catch {
				string programName = "Error loading agent: " + preferencesPopup.agentDefaultPath + preferencesPopup.V4Prefs.AgentFile;
				if (preferencesPopup.V4Prefs.UseIxlerexCharacter) {
					programName = "Error loading character: " + preferencesPopup.verbotIxlerexCharacterPath + preferencesPopup.V4Prefs.CharacterFile;
				}
				System.Windows.Forms.MessageBox.Show(programName ,"Error");
			}
		}
		#endregion

		#region method:anchorAgent
		/// <summary>
		/// The msAgent character is placed in screen coordinates, so the panel position is
		/// converted to screen space and the character is centered on it. For example, a 200x200
		/// panel at screen point (100,50) and a 128x128 character give left 136 and top 86.
		/// </summary>
		private void anchorAgent() {
			try {
				if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character != null) {
					Point p = this.PointToScreen(agentPanel.Location);
					short newLeft = (short)((agentPanel.Width - character.Width)/2);
					short newTop = (short)((agentPanel.Height- character.Height)/2);
					character.Left = (short)(p.X + newLeft);
					character.Top = (short)(p.Y + newTop);
				}
			} catch {}
		}
		#endregion

		#region method:resizeAgentPanel
		/// <summary>
		/// Sizes agentPanel to the character and grows or shrinks the window by the same amount,
		/// moving both text boxes by the height change. For example, a panel that goes from 200 to
		/// 250 pixels tall makes the window 50 taller and moves both boxes 50 down. MinimumSize is
		/// cleared first so that shrinking is allowed, and the new size becomes the normal default.
		/// </summary>
		private void resizeAgentPanel() {
			try {
				int newAgentPanelWidth = agentPanel.Width;
				int newAgentPanelHeight = agentPanel.Height;

				if (preferencesPopup.V4Prefs.UseIxlerexCharacter) {
					newAgentPanelWidth = characterControl.CharacterBounds.Width;
					newAgentPanelHeight = characterControl.CharacterBounds.Height;
				} else {
					newAgentPanelWidth = character.Width;
					newAgentPanelHeight = character.Height;
				}
				int agentPanelWidthChange = newAgentPanelWidth - agentPanel.Width;
				int agentPanelHeightChange = newAgentPanelHeight - agentPanel.Height;

				agentPanel.Width = newAgentPanelWidth;
				agentPanel.Height = newAgentPanelHeight;

				AnchorStyles outputTextBoxAnchors = outputTextBox.Anchor;
	
				Point newInputLocation = new Point(inputTextBox.Location.X, inputTextBox.Location.Y + agentPanelHeightChange);
				Point newOutputLocation = new Point(outputTextBox.Location.X, outputTextBox.Location.Y + agentPanelHeightChange);

				MinimumSize = new Size(0,0);

				Width = Width + agentPanelWidthChange;

				// Turning off the output box's anchors while the height changes keeps it from
				// stretching; its anchors are put back at the end.
				outputTextBox.Anchor = AnchorStyles.None;

				Height = Height + agentPanelHeightChange;

				int titleBarHeight = Height - ClientSize.Height;

				//Need to set them both here so that when we check Width - ClientSize.Width, below, we 
				//are newly updated.
				defaultHeight = Height;
				defaultWidth = Width;


				inputTextBox.Location = newInputLocation;
				outputTextBox.Location = newOutputLocation;

				// If the moved output box would run past the bottom of the window, it is shortened
				// to fit with 4 pixels to spare.
				int heightMarginForOutputTextBox = Height - (outputTextBox.Location.Y + titleBarHeight);
				if ((heightMarginForOutputTextBox > 0) && (outputTextBox.Height > heightMarginForOutputTextBox)) {
					outputTextBox.Height = heightMarginForOutputTextBox - 4;
				}

				outputTextBox.Anchor = outputTextBoxAnchors;
			} catch {}
		}
		#endregion

		#region method:centerAgentPanel
		/// <summary>
		/// Sets the panel's left edge to (window width - 8 - panel width) / 2; for example, width
		/// 328 and panel 200 give 60. The panel's vertical position is kept.
		/// </summary>
		private void centerAgentPanel() {
			try {
				Point newAgentPanelLocation = new Point(((Bounds.Width - 8 - agentPanel.Width) / 2), agentPanel.Location.Y);
				agentPanel.Location = newAgentPanelLocation;
			} catch {}
		}
		#endregion

		#region method:handleKBArgs
		/// <summary>
		/// The first .ckb or .vkb argument turns off every configured knowledge base, so only the
		/// ones named on the command line stay used. A bare name is looked for in verbotDataPath,
		/// and other arguments are ignored here.
		/// </summary>
		private void handleKBArgs() {
			if (args.Length > 0) {
				bool kbsUpdated = false;
				foreach (string arg in args) {
					string tmpArg = arg;
					if (tmpArg.IndexOf(System.IO.Path.DirectorySeparatorChar) == -1) {
						tmpArg = verbotDataPath + tmpArg;
					}

					string extension = TextToolbox.GetFileExtension(tmpArg);

					if (extension == ".ckb" || extension == ".vkb") {
						if (!kbsUpdated) {
							ArrayList KBItems = preferencesPopup.V4Prefs.KnowledgeBases;
							foreach (Verbot4Library.KnowledgeBaseItem item in KBItems) {
								item.Used = false;
							}
						}
						kbsUpdated = true;

						preferencesPopup.AddKnowledgeBase(tmpArg);
					}
				}

				if (preferencesPopup.UsedKBsChanged) {
					preferencesPopup.RefreshPreferences();
					reloadKnowledgeBases();
				}
			}
		}
		#endregion 
		#region method:handleInputArgs
		/// <summary>
		/// --input= arguments are sent as input in order. A .txt argument is spoken and its text
		/// shown in the output box.
		/// </summary>
		private void handleInputArgs() {
			const string startString = "--input=";
			if (args.Length > 0) {
				foreach (string input in args) {
					if (input.StartsWith(startString)) {
						getReply(input.Substring(startString.Length));
					} else if (TextToolbox.GetFileExtension(input) == ".txt") {
						outputTextBox.Text = TextToolbox.AddCarriageReturns(loadTextFile(input));
					}
				}
			};
		}
		#endregion

		#region method:loadKB
		/// <summary>
		/// Loads a source knowledge base from XML and compiles it into the engine. Any failure, or
		/// a null load, returns null.
		/// </summary>
		private CompiledKnowledgeBase loadKB(Verbot4Library.KnowledgeBaseItem knowledgeBaseItem) {
			try {
				KnowledgeBase kb = (KnowledgeBase)xmlToolboxKB.LoadXML(knowledgeBaseItem.Fullpath + knowledgeBaseItem.Filename);
				if (kb == null) {
					return null;
				}
				return verbot4Engine.AddKnowledgeBase(kb, knowledgeBaseItem);
			} catch {
				return null;
			}
		}
		#endregion

		#region method:loadCompiledKB
		/// <summary>
		/// Adds an already compiled knowledge base to the engine and attaches its preferences
		/// entry. Any failure returns null.
		/// </summary>
		private CompiledKnowledgeBase loadCompiledKB(Verbot4Library.KnowledgeBaseItem knowledgeBaseItem) {
			try {
				CompiledKnowledgeBase kb = verbot4Engine.AddCompiledKnowledgeBase(knowledgeBaseItem.Fullpath + knowledgeBaseItem.Filename);
				kb.KnowledgeBaseItem = knowledgeBaseItem;
				return kb;
			} catch {
				return null;
			}
		}
		#endregion

		#region method:loadKBThread
		/// <summary>
		/// Loads every used knowledge base into the current engine on the calling thread. Compiled
		/// files always load; source files load only when the registration checksum passes, and
		/// otherwise their entry is removed from the preferences. An entry that fails to load is
		/// marked unused. When the checksum passes, the names of the loaded files are passed to the
		/// logger.
		/// </summary>
		private void loadKBThread()
		{
			double loadKBTime = 0;
			ArrayList loadedCkbs = new ArrayList();
			bool verifiedRegistrationCodeChecksum = regCodeToolbox.RegistrationCodeChecksumPassed();

			for (int iKBCounter = 0; iKBCounter < preferencesPopup.V4Prefs.KnowledgeBases.Count; iKBCounter++) {
				Verbot4Library.KnowledgeBaseItem knowledgeBaseItem = (Verbot4Library.KnowledgeBaseItem)preferencesPopup.V4Prefs.KnowledgeBases[iKBCounter];

				if (knowledgeBaseItem.Used) {
					string fileExt = TextToolbox.GetFileExtension(knowledgeBaseItem.Filename);

					DateTime loadTimeBegin = System.DateTime.Now;
					CompiledKnowledgeBase ckb = new CompiledKnowledgeBase();

					if (fileExt == ".ckb") {
						ckb = loadCompiledKB(knowledgeBaseItem);
					} else {
						if (verifiedRegistrationCodeChecksum) {
							ckb = loadKB(knowledgeBaseItem);
						} else 
						{
							//remove the ckb if not registered
							preferencesPopup.V4Prefs.KnowledgeBases.Remove(knowledgeBaseItem);
							preferencesPopup.SavePreferences();
							// The item was removed from the list being walked, so the counter
							// steps back to avoid skipping the item that moved into its slot.
							iKBCounter--;
						}
					}

					if (ckb != null) {
						loadedCkbs.Add(knowledgeBaseItem.Filename);

						// A build number different from the stored one clears Trusted, so changed
						// code is asked about again.
						if (ckb.Build != knowledgeBaseItem.Build) {
							// if the kb build number is different than the user setting, default to untrusted incase it has changed
							knowledgeBaseItem.Build = ckb.Build;
							knowledgeBaseItem.Trusted = false;
						}

						//if the ckb contains code then run a security check on it
						if (ckb.ContainsCode) {
							if (knowledgeBaseItem.Untrusted) {
								//if the ckb is untrusted then unload it
								knowledgeBaseItem.Used = false;
							} else if (!knowledgeBaseItem.Trusted) {
								//if the ckb isn't trusted then prompt the user about the risk
								runProgramSecurityPopup.InitForCode(knowledgeBaseItem.Filename, ckb.Code);
								DialogResult result = runProgramSecurityPopup.ShowDialog(this);
								
								if (result == DialogResult.Yes) {
									//the user hit yes
									if (runProgramSecurityPopup.RememberSelection) {
										knowledgeBaseItem.Trusted = true;
										preferencesPopup.SavePreferences();
									}
								} else {
									//the user hit no
									if (runProgramSecurityPopup.RememberSelection) {
										knowledgeBaseItem.Untrusted = true;
										preferencesPopup.SavePreferences();
									}
									//unload the knowledgebase
									knowledgeBaseItem.Used = false;
								}
							}
						}
					} else {
						knowledgeBaseItem.Used = false;
					}

					TimeSpan loadTime = System.DateTime.Now.Subtract(loadTimeBegin);
					loadKBTime += loadTime.TotalMilliseconds/1000;
				}
            }
			if (verifiedRegistrationCodeChecksum) {
				logger.SetKnowledgeBases(loadedCkbs);
			}
		}
		#endregion

		#region method:reloadKnowledgeBases
		/// <summary>
		/// Saves the state variables, builds a fresh engine with the progress handler attached,
		/// reloads the variables and loads the knowledge bases again. Callers that want a greeting
		/// clear Lastfired and send "_startup" afterwards.
		/// </summary>
		private void reloadKnowledgeBases() {
			state.SaveVars(verbotDataPath + varsFile);

			verbot4Engine = new Verbot4Engine();
			verbot4Engine.OnRuleCompiled += new Verbot4Engine.RuleCompiled(verbot4Engine_OnRuleCompiled);

			state.LoadVars(verbotDataPath + varsFile);

			loadKBThread();
        }
        #endregion

        #region Misc Methods

		private void MainForm_Move(object sender, System.EventArgs e) {
			anchorAgent();
		}

		/// <summary>
		/// A resize made by the user in the normal window state becomes the user-defined size and
		/// checks that menu item. Resizes made by the View menu handlers are skipped through
		/// windowViewSizeMenuClicked.
		/// </summary>
		private void MainForm_Resize(object sender, System.EventArgs e) {
			centerAgentPanel();
			anchorAgent();
			if ((!windowViewSizeMenuClicked) && (WindowState == FormWindowState.Normal)) { 
				defaultUserWidth = Width;
				defaultUserHeight = Height;
				checkUserMenuItem();
				setMinimumSizeToFaceSize();
			}
		}

		/// <summary>
		/// After the options dialog closes, timer intervals are worked out again the same way as in
		/// the constructor. A change in the used knowledge bases reloads them and sends "_startup".
		/// A skin change redeploys the skin, which reloads the agent as well; otherwise an agent
		/// change reloads the agent and a voice change only swaps the voice.
		/// </summary>
		private void optionsMenuItem_Click(object sender, System.EventArgs e) {
			preferencesPopup.ShowDialog(this);
			if (preferencesPopup.V4Prefs.BoredomResponseTime < 1) {
				boredTimer.Interval = int.MaxValue;
			} else {
				boredTimer.Interval = (preferencesPopup.V4Prefs.BoredomResponseTime * 60 * 1000);
			}

			if ((preferencesPopup.V4Prefs.ScheduleFilePath != null) && (preferencesPopup.V4Prefs.ScheduleFilePath != "")) {
				schedule = new Verbot4Library.Schedule(preferencesPopup.V4Prefs.ScheduleFilePath);
				scheduleTimer.Start();
			}

			if (preferencesPopup.V4Prefs.AutoenterTime < 1) {
				autoenterTimer.Interval = int.MaxValue;
			} else {
				autoenterTimer.Interval = (preferencesPopup.V4Prefs.AutoenterTime * 1000);
			}

			if (preferencesPopup.UsedKBsChanged) {
				reloadKnowledgeBases();
				state.Lastfired = "";
				getReply("_startup");
			}

			if (preferencesPopup.SkinChanged) {
				try {
					deployVerbot4Skin(preferencesPopup.Verbot4Skin);
				} catch {}
			} else {
				if (preferencesPopup.AgentChanged) {
					loadAgent();
				} else if (preferencesPopup.AgentTTSModeChanged) {
					try {
						changeVoice();
					} catch {}
				}
			}
		}

		/// <summary>
		/// Applies the voice setting for whichever character kind is active. In msAgent mode an
		/// empty voice setting leaves the character's voice as it is.
		/// </summary>
		private void changeVoice() {
            if (preferencesPopup.V4Prefs.UseIxlerexCharacter) {
				characterControl.SetSpeechObjectToken(preferencesPopup.V4Prefs.CharacterTTSMode);
			} else {
				if (preferencesPopup.V4Prefs.AgentTTSMode != "") {
					msAgent.Characters[agentName].TTSModeID = preferencesPopup.V4Prefs.AgentTTSMode;
				}
			}
		}

		/// <summary>
		/// With no skin path or no skin, the agent is loaded from the current preferences.
		/// Otherwise the skin's agent and character settings are copied into the preferences first.
		/// The skin then sets the window size, resizability, fonts, colors and background; a width
		/// or height of 0 keeps the current value, and when both are 0 the window goes back to its
		/// normal size.
		/// </summary>
		private void deployVerbot4Skin(Verbot4Skin verbot4Skin) {
			if ((preferencesPopup.V4Prefs.SkinPath == "") || (verbot4Skin == null)) {
				loadAgent();
			} else {
				preferencesPopup.V4Prefs.AgentFile = verbot4Skin.AgentFileName;
				preferencesPopup.V4Prefs.AgentTTSMode = verbot4Skin.AgentTTSMode;
				preferencesPopup.V4Prefs.AgentPitch = verbot4Skin.AgentPitch;
				preferencesPopup.V4Prefs.AgentSpeed = verbot4Skin.AgentSpeed;
				preferencesPopup.V4Prefs.CharacterFile = verbot4Skin.CharacterFile;
				preferencesPopup.V4Prefs.CharacterTTSMode = verbot4Skin.CharacterTTSMode;
				preferencesPopup.V4Prefs.UseIxlerexCharacter = verbot4Skin.UseIxlerexCharacter;
				loadAgent();
			}

			if (verbot4Skin == null) {
				return;
			}

            if (verbot4Skin.WindowHeight != 0)
            {
                this.Height = verbot4Skin.WindowHeight;
                defaultHeight = Height;
            }

            if (verbot4Skin.WindowWidth != 0)
            {
                this.Width = verbot4Skin.WindowWidth;
                defaultWidth = Width;
            }

            if (verbot4Skin.WindowHeight == 0 && verbot4Skin.WindowWidth == 0) {
				resizeWindowToNormal();
			} else {
				checkNormalMenuItem();
			}

			// A skin that forbids resizing also disables the View menu, so the size presets cannot
			// be used.
			if (verbot4Skin.AllowWindowResize) {
				this.FormBorderStyle = FormBorderStyle.Sizable;
				this.MaximizeBox = true;
				viewMenuItem.Enabled = true;
				viewMenuItem.Text = "View";
			} else {
				this.FormBorderStyle = FormBorderStyle.FixedSingle;
				this.MaximizeBox = false;
				viewMenuItem.Enabled = false;
				viewMenuItem.Text = "View Disabled by Skin";
			}

            var inputFont = new System.Drawing.Font(
	            verbot4Skin.InputFont.FontName, verbot4Skin.InputFont.FontSize,
	            verbot4Skin.InputFont.FontStyle
            );

            var outputFont = new System.Drawing.Font(
	            verbot4Skin.OutputFont.FontName, verbot4Skin.OutputFont.FontSize,
	            verbot4Skin.OutputFont.FontStyle
            );

            inputTextBox.Font = inputFont;
			outputTextBox.Font = outputFont;

            verbot4Skin.RGBToHex(SystemColors.Control.ToArgb());
            
            // Each skin color string is turned into ARGB by HexToRGB, and the second argument is
            // the color used when the skin gives none.
            inputTextBox.ForeColor = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.InputTextColor, Color.Black.ToArgb()));
			inputTextBox.BackColor = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.InputBackgroundColor, Color.White.ToArgb()));
		
            outputTextBox.ForeColor = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.OutputTextColor, Color.Black.ToArgb()));
			outputTextBox.BackColor = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.OutputBackgroundColor, Color.White.ToArgb()));

			BackColor = Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.AppBackgroundColor, SystemColors.Control.ToArgb()));
		
			//try to set the background image.  The if statement catches the case where we don't have a skin or a background.
			try {
				if (verbot4Skin.BackgroundImageFileName != "") {
					agentPanel.BackColor = Color.Transparent;
					characterControl.BackColor = Color.Transparent;
					string path = preferencesPopup.V4Prefs.SkinPath;
					// The background image is looked for first in the skin file's folder and then
					// in verbotDataPath. If neither load works, the exception is caught below and
					// the image stays empty.
					path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) +1);
					try {
						BackgroundImage = null;
						BackgroundImage = Image.FromFile(path + verbot4Skin.BackgroundImageFileName);
					} catch {}

					if (BackgroundImage == null) {
						BackgroundImage = Image.FromFile(verbotDataPath + verbot4Skin.BackgroundImageFileName);
					}
				} else {
					// Without a background image, the panel and the character control take the
					// skin's panel color.
					BackgroundImage = null;
					agentPanel.BackColor = System.Drawing.Color.FromArgb(verbot4Skin.HexToRGB(verbot4Skin.AgentPanelBackgroundColor, System.Drawing.SystemColors.Control.ToArgb()));
					characterControl.BackColor = agentPanel.BackColor;
				}
			} catch (Exception e) {
				e.ToString();
			}

			Refresh();
		}

        #endregion

        private void loadTextMenuItem_Click(object sender, System.EventArgs e) {
			textFilesOpenFileDialog.ShowDialog(this);
		}

		/// <summary>
		/// Shows the chosen file in the output box and also speaks it, because the single-argument
		/// loadTextFile is used.
		/// </summary>
		private void textFilesOpenFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
			outputTextBox.Text = TextToolbox.AddCarriageReturns(loadTextFile(textFilesOpenFileDialog.FileName));
		}

		/// <summary>
		/// Fires after BoredomResponseTime minutes with no input, since getReply restarts this
		/// timer on every reply.
		/// </summary>
		private void boredTimer_Tick(object sender, System.EventArgs e) {
			getReply("_bored");
		}

		/// <summary>
		/// Fires once the user has stopped typing for AutoenterTime seconds and sends the untrimmed
		/// text, adding it to history the same way Enter does. Clearing the box raises TextChanged,
		/// which restarts the timer; the next tick finds the box empty and only stops the timer.
		/// </summary>
		private void autoenterTimer_Tick(object sender, System.EventArgs e) {
			string text = inputTextBox.Text;

            if (text.Trim() != "")
            {
                if (history.Count >= maxHistorySize && maxHistorySize > 0)
                {
                    history.RemoveAt(maxHistorySize - 1);
                }

                currHistoryPosition = -1;
                history.Insert(0, text);
                getReply(text);
                inputTextBox.Text = "";
            }

            autoenterTimer.Stop();
		}

		/// <summary>
		/// Every 60 seconds, each non-empty event from the schedule is sent as input, in the order
		/// the schedule returns them.
		/// </summary>
		private void scheduleTimer_Tick(object sender, System.EventArgs e) {

            if (schedule != null)
            {
                ArrayList events = schedule.GetCurrentEvents();
                foreach (string sEvent in events)
                {
                    if ((sEvent != null) && (sEvent != ""))
                    {
                        getReply(sEvent);
                    }
                }
            }
		}

		/// <summary>
		/// Shows the msAgent character and sets the window back to the size of the checked View
		/// mode.
		/// </summary>
		private void MainForm_Activated(object sender, System.EventArgs e) {
			try {
				if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character != null) {
					character.Show(true);
				}
			}catch{}

			setMinimumSizeToFaceSize();

			if (windowNormalMenuItem.Checked) {
				Width = defaultWidth;
				Height = defaultHeight;
			} else if (windowSmallMenuItem.Checked) {
				Width = defaultSmallWidth;
				Height = defaultSmallHeight;
			} else if (windowFaceMenuItem.Checked) {
				Width = defaultFaceWidth;
				Height = defaultFaceHeight;
			} else if (windowUserMenuItem.Checked) {
				Width = defaultUserWidth;
				Height = defaultUserHeight;
			}
		}

		/// <summary>
		/// Hides the msAgent character while the form is inactive, and empties the agent queue when
		/// the form is closing. MinimumSize is pinned to the current mode's size.
		/// </summary>
		private void MainForm_Deactivate(object sender, System.EventArgs e) {
			try {
				if (isClosing) {
					agentStopAll();
				}

				if (!preferencesPopup.V4Prefs.UseIxlerexCharacter && character != null) {
					character.Hide(true);
				}
			}catch{}

			if (windowNormalMenuItem.Checked) {
				MinimumSize = new System.Drawing.Size(defaultWidth, defaultHeight);
			} else if (windowSmallMenuItem.Checked) {
				MinimumSize = new System.Drawing.Size(defaultSmallWidth, defaultSmallHeight);
			} else if (windowFaceMenuItem.Checked) {
				MinimumSize = new System.Drawing.Size(defaultFaceWidth, defaultFaceHeight);
			} else if (windowUserMenuItem.Checked) {
				MinimumSize = new System.Drawing.Size(defaultUserWidth, defaultUserHeight);
			} else {
				MinimumSize = new System.Drawing.Size(Width, Height);
			}
		}

		private void msAgent_ClickEvent(object sender, AxAgentObjects._AgentEvents_ClickEvent e) {
			if ((character != null) && (!character.Visible)) {
				try {
					character.Show(true);
				} catch {}
			}
		}

		/// <summary>
		/// After the user drags the msAgent character, it snaps back to the middle of the panel.
		/// </summary>
		private void msAgent_DragComplete(object sender, AxAgentObjects._AgentEvents_DragCompleteEvent e) {
			anchorAgent();
		}

		/// <summary>
		/// The progress popup is used only when a knowledge base has more than 10 rules. It opens
		/// at the first rule and hides at the last, and the bar shows the completed share as a
		/// whole percentage; for example, 37 of 200 gives 18.
		/// </summary>
		private void verbot4Engine_OnRuleCompiled(int completed, int total)	{
			if (total > 10) {
				if (completed <= 1) {
					progressBarPopup.Show();
					progressBarPopup.KBProgressBar.Value = 0;
					progressBarPopup.KBProgressBar.Maximum = 100;
					progressBarPopup.KBProgressBar.Minimum = 0;
					progressBarPopup.KBProgressBar.Step = 1;
				} else if (completed == total) {
					progressBarPopup.Hide();
				}

				double k = completed;
				double n = total;
				int percentage = (int)((k/n) * 100);

				progressBarPopup.KBProgressBar.Value = percentage;
				progressBarPopup.KBProgressBar.Update();
			}
		}

		private void exitMenuItem_Click(object sender, System.EventArgs e) {
			Close();
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e) {
			aboutPopupPlayer = new AboutPopupPlayer();
			aboutPopupPlayer.ShowDialog(this);
		}

		/// <summary>
		/// Takes the form out of the clipboard chain and saves the state variables. Failures are
		/// ignored so that the form still closes.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			try {
				isClosing = true;
				ChangeClipboardChain(this.Handle, nextClipboardViewer);
				state.SaveVars(verbotDataPath + varsFile);
			} catch {}
		}

		private void loadKbMenuItem_Click(object sender, System.EventArgs e) {
			kbOpenFileDialog.ShowDialog();
		}

		/// <summary>
		/// Every configured knowledge base is turned off first, so the picked file becomes the only
		/// used one. The engine is reloaded and "_startup" is sent only if the used set changed.
		/// </summary>
		private void kbOpenFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
			ArrayList KBItems = preferencesPopup.V4Prefs.KnowledgeBases;
			foreach (Verbot4Library.KnowledgeBaseItem item in KBItems) {
				item.Used = false;
			}

			string stFile = kbOpenFileDialog.FileName;

			preferencesPopup.AddKnowledgeBase(stFile);

			if (preferencesPopup.UsedKBsChanged) {
				preferencesPopup.RefreshPreferences();
				reloadKnowledgeBases();
				state.Lastfired = "";
				getReply("_startup");
			}
		}

		private void onlineHelpMenuItem_Click(object sender, System.EventArgs e) {
            openWebPage("http://www.botsite.example/player_help/");
		}

		private void communityForumMenuItem_Click(object sender, System.EventArgs e) {
            openWebPage("http://www.botsite.example/forums/");
		}

		private void agentsMenuItem_Click(object sender, System.EventArgs e) {
            openWebPage("http://www.botsite.example/fwd/?dest=agents");
		}

		private void knowledgeBasesMenuItem_Click(object sender, System.EventArgs e) {
            openWebPage("http://www.botportal.example/fwd/?dest=kbs");
		}

		private void voicesMenuItem_Click(object sender, System.EventArgs e) {
			openWebPage("http://www.botportal.example/fwd/?dest=voices");
		}

		private void readClipboardMenuItem_Click(object sender, System.EventArgs e) {
			lastClipboardText = ""; //Reset the clipboard so if a user clicks this we will read the input.
			readClipboard();
		}

		/// <summary>
		/// Only text on the clipboard is read. Text equal to the last text read is skipped, so each
		/// clipboard change is spoken once. The text goes to the agent under a knowledge base entry
		/// named "Clipboard".
		/// </summary>
		private void readClipboard() {
			IDataObject iData = Clipboard.GetDataObject();
			if (iData.GetDataPresent(DataFormats.Text)) {
				string text = iData.GetData(DataFormats.Text).ToString();
				if (text == null) {
					text = "The clipboard is empty.";
				}

				if (text != lastClipboardText) {
					lastClipboardText = text;
					Verbot4Library.KnowledgeBaseItem kbItem = new Verbot4Library.KnowledgeBaseItem();
					kbItem.Filename = "Clipboard";
					if (character != null && !preferencesPopup.V4Prefs.UseIxlerexCharacter) {
						character.Show(true);
					}

                    sendToAgent(text, kbItem);
				}
			}
		}

		private void reloadKnowledgeBasesMenuItem_Click(object sender, System.EventArgs e) {
			reloadKnowledgeBases();
			state.Lastfired = "";
			getReply("_startup");
		}

		/// <summary>
		/// Each keystroke restarts the auto-enter countdown.
		/// </summary>
		private void inputTextBox_TextChanged(object sender, System.EventArgs e) {
			autoenterTimer.Stop();
			autoenterTimer.Start();
		}

		#region Window view size option methods
		/// <summary>
		/// Leaves a maximized or minimized state and applies the normal size remembered by
		/// resizeAgentPanel or the skin.
		/// </summary>
		private void resizeWindowToNormal() {
			WindowState = FormWindowState.Normal;
			Width = defaultWidth;
			Height = defaultHeight;
			checkNormalMenuItem();
		}

		private void checkNormalMenuItem() {
			windowNormalMenuItem.Checked = true;
			windowSmallMenuItem.Checked = false;
			windowFaceMenuItem.Checked = false;
			windowUserMenuItem.Checked = false;
		}

		private void checkUserMenuItem() {
			windowNormalMenuItem.Checked = false;
			windowSmallMenuItem.Checked = false;
			windowFaceMenuItem.Checked = false;
			windowUserMenuItem.Checked = true;
		}

		private void windowNormalMenuItem_Click(object sender, System.EventArgs e) {
			windowViewSizeMenuClicked = true;
			resizeWindowToNormal();
			windowViewSizeMenuClicked = false;
		}

		/// <summary>
		/// The small view is as wide as the panel and reaches down to the bottom of the input box.
		/// For example, a 29-pixel frame, an input at Y 208 and height 20 give a height of 257.
		/// </summary>
		private void windowSmallMenuItem_Click(object sender, System.EventArgs e) {
			windowViewSizeMenuClicked = true;
			WindowState = FormWindowState.Normal;
			Width = agentPanel.Width;
			int titleBarHeight = Height - ClientSize.Height + 2; //the 2 takes into account the extra pixels from the border.
			Height = inputTextBox.Location.Y + inputTextBox.Height + titleBarHeight;
			defaultSmallHeight = Height;
			defaultSmallWidth = Width;
			windowNormalMenuItem.Checked = false;
			windowSmallMenuItem.Checked = true;
			windowFaceMenuItem.Checked = false;
			windowUserMenuItem.Checked = false;
			windowViewSizeMenuClicked = false;
		}

		/// <summary>
		/// The face-only view shows just the panel, plus the frame height worked out the same way
		/// as in the small view.
		/// </summary>
		private void windowFaceMenuItem_Click(object sender, System.EventArgs e) {
			windowViewSizeMenuClicked = true;
			WindowState = FormWindowState.Normal;
			Width = agentPanel.Width;
			int titleBarHeight = Height - ClientSize.Height + 2;
			Height = agentPanel.Height + titleBarHeight;
			defaultFaceHeight = Height;
			defaultFaceWidth = Width;
			windowNormalMenuItem.Checked = false;
			windowSmallMenuItem.Checked = false;
			windowFaceMenuItem.Checked = true;
			windowUserMenuItem.Checked = false;
			windowViewSizeMenuClicked = false;
		}

		/// <summary>
		/// Goes back to the size the user last set by hand, which MainForm_Resize records.
		/// </summary>
		private void windowUserMenuItem_Click(object sender, System.EventArgs e) {
			windowViewSizeMenuClicked = true;
			WindowState = FormWindowState.Normal;
			Width = defaultUserWidth;
			Height = defaultUserHeight;
			checkUserMenuItem();
			setMinimumSizeToFaceSize();
			windowViewSizeMenuClicked = false;
		}

		/// <summary>
		/// Shows the outer window size, while Skin Size shows the client area.
		/// </summary>
		private void windowSizeMenuItem_Click(object sender, System.EventArgs e) {
			MessageBox.Show("Height: " + Height + "\r\nWidth: " + Width, "Window Size", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void skinSizeMenuItem_Click(object sender, System.EventArgs e) {
			MessageBox.Show("Height: " + ClientSize.Height + "\r\nWidth: " + ClientSize.Width, "Skin Size", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		#endregion

		private void stopAgentContextMenuItem_Click(object sender, System.EventArgs e) {
			agentStopAll();
		}

		private void stopAgentMenuItem_Click(object sender, System.EventArgs e) {
			agentStopAll();
		}

		private void MainForm_MinimumSizeChanged(object sender, System.EventArgs e) {
		}

		/// <summary>
		/// The minimum size fits the panel and the frame; the width is the panel width plus 5, but
		/// never less than minimumWidth. For example, a 128-pixel panel gives max(133, 168), which
		/// is 168.
		/// </summary>
		private void setMinimumSizeToFaceSize() {
			int titleBarHeight = Height - ClientSize.Height + 2;
			MinimumSize = new System.Drawing.Size(Math.Max(agentPanel.Width + 5, this.minimumWidth), agentPanel.Height + titleBarHeight);
		}

		/// <summary>
		/// After the popup closes, focus returns here and the msAgent character is shown again.
		/// </summary>
		private void progressBarPopup_Deactivate(object sender, System.EventArgs e) {
			try {
				Focus();

				if (!this.preferencesPopup.V4Prefs.UseIxlerexCharacter && this.character != null) {
					this.character.Show(true);
				}
			} catch {}
		}

		private void preferencesPopup_Deactivate(object sender, System.EventArgs e) {
			try {
				Focus();

				if (!this.preferencesPopup.V4Prefs.UseIxlerexCharacter && this.character != null) {
					this.character.Show(true);
				}
			} catch {}
		}

		#region method:autoReadClipboardMenuItem_Click
		private void autoReadClipboardMenuItem_Click(object sender, System.EventArgs e)
		{
			autoReadClipboardMenuItem.Checked = !autoReadClipboardMenuItem.Checked; 
		}
		#endregion

		#region method:menuItemEnableSpeechRecognition_Click
		/// <summary>
		/// The shared recognizer and its dictation grammar are created on the first click. Each
		/// click then switches dictation on or off and keeps the menu check mark in step.
		/// </summary>
		private void menuItemEnableSpeechRecognition_Click(object sender, System.EventArgs e)
		{
			if (recoContext == null) {
				recoContext = new SpeechLib.SpSharedRecoContext();
				recoContext.Recognition += new SpeechLib._ISpeechRecoContextEvents_RecognitionEventHandler(recoContext_Recognition);
				grammar = recoContext.CreateGrammar(0);
				grammar.DictationLoad("", SpeechLib.SpeechLoadOption.SLOStatic);
			}

			menuItemEnableSpeechRecognition.Checked = !menuItemEnableSpeechRecognition.Checked;
			grammar.DictationSetState(menuItemEnableSpeechRecognition.Checked ? SpeechLib.SpeechRuleState.SGDSActive : SpeechLib.SpeechRuleState.SGDSInactive);
		}
		#endregion

		#region method:recoContext_Recognition
		/// <summary>
		/// Appends each recognized word and a space to the input box without sending anything. Each
		/// change restarts the auto-enter timer, so the words are sent after the set pause.
		/// </summary>
		private void recoContext_Recognition(int StreamNumber, object StreamPosition, SpeechLib.SpeechRecognitionType RecognitionType, SpeechLib.ISpeechRecoResult Result)
		{
            for (int i = 0; i < Result.PhraseInfo.Elements.Count; ++i)
            {
                SpeechLib.ISpeechPhraseElement el = Result.PhraseInfo.Elements.Item(i);
                this.inputTextBox.Text += el.DisplayText + " ";
            }
		}
		#endregion

		#region method:openWebPage
		/// <summary>
		/// Opens the address with the default handler, and shows the address in a message box when
		/// that fails.
		/// </summary>
		private void openWebPage(string url)
		{
			try {
				System.Diagnostics.Process.Start(url);
			} catch {
				MessageBox.Show("Could not open default web browser.\r\nGo to: " + url);
			}
		}
		#endregion

		private void registerNowMenuItem_Click(object sender, System.EventArgs e) {
            openWebPage("http://www.botsite.example/products.php");
        }

		#region Link support
		private void outputTextBox_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e) {
			handleLinkClicked(e.LinkText);
		}

		private void handleLinkClicked(string linkText) {
			char[] delims = new char[]{'#'};
			string[] parsed = linkText.Split(delims);

			if (parsed.Length > 1) {
				string linkTextToProcess = parsed[1];

                if (linkTextToProcess.StartsWith("http://") || linkTextToProcess.StartsWith("https://"))
                {
					openWebPage(linkTextToProcess);
				} else {
					getReply(linkTextToProcess);
				}

                inputTextBox.Select(inputTextBox.Text.Length, 0);
                inputTextBox.Focus();
			}
		}
		#endregion

		/// <summary>
		/// Load and save failures from xmlToolboxKB are shown with the exception text; the path
		/// argument is not displayed.
		/// </summary>
		private void xmlToolboxKB_OnXmlLoadError(System.Exception e, string stPath) {
			MessageBox.Show("Error Loading XML File, make sure it is the correct format.\r\n" + e.ToString(), "Error Loading File", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void xmlToolboxKB_OnXmlSaveError(System.Exception e, string stPath) {
			MessageBox.Show("Error Saving XML File, make sure it is the correct format.\r\n" + e.ToString(), "Error Saving File", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
    }
}
