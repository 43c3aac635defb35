/*
 * Shows a dialog that merges a second knowledge base, loaded from a .vkb file, into kbDest in
 * place, and displays the combined rule tree. On load and before each merge, doInit rebuilds
 * mergedRules, a tree of MergedRuleNode objects that mirrors kbDest, and refreshRules copies those
 * nodes into the tree view. The merge button loads kbSource, then a background thread hands
 * performKnowledgeBaseMerge to the UI thread. That method folds each source rule into destination
 * rules that share an input text, ignoring case, or queues it as a new rule. Node colours record
 * the outcome: black for untouched destination rules, green for merged ones and blue for added
 * ones, while usedRuleIdList keeps regenerated ids from colliding.
 */
namespace Ixlerex.Verbot4
{
	using System;
	using System.IO;
	using System.Resources;
	using System.Threading;
	using System.Drawing;
	using System.Xml.Serialization;
	using System.Data;
	using System.Windows.Forms;
	using System.Collections;
	using Verbot4Library;
	using Rule = Verbot4Library.Rule;


	public class MergeKnowledgeBasesPopup : System.Windows.Forms.Form
	{
		/// <summary>
		/// Lets performKnowledgeBaseMerge call refreshRules through the tree's Invoke.
		/// </summary>
		private delegate void refreshRulesTree();

		// The destination KnowledgeBase
		public KnowledgeBase kbDest = null;
		// The source KnowledgeBase
		public KnowledgeBase kbSource = null;

		/// <summary>
		/// Rule ids already taken during the current merge. doInit clears it; it fills as
		/// destination rules are visited and as ensureUniqueRuleId settles new ids. The same id may
		/// be recorded more than once, which is harmless because only Contains is asked of it.
		/// </summary>
		public System.Collections.ArrayList usedRuleIdList = null;

		private System.Windows.Forms.RichTextBox infoRichTextBox;
		private System.Windows.Forms.GroupBox infoGroupBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private XMLToolbox xmlToolbox;
		private System.Windows.Forms.GroupBox rulesGroupBox;
		private System.Windows.Forms.TreeView rulesTreeView;

		private string xmlFileFilter="Verbot KnowledgeBase files (*.VKB)|*.vkb";
		private System.Windows.Forms.Button mergeButton;
		private System.Windows.Forms.OpenFileDialog mergeKBOpenFileDialog;
		private System.Windows.Forms.GroupBox ruleDetailsGroupBox;
		private System.Windows.Forms.RichTextBox ruleDetailsRichTextBox;

		/// <summary>
		/// Top-level MergedRuleNode objects, each holding its child nodes. They are kept apart from
		/// the tree view so refreshRules can clear the view and re-add the same nodes, and so
		/// getMergedRuleNode has something to search.
		/// </summary>
		private System.Collections.ArrayList mergedRules = null;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// kbDest is held by reference and is changed in place by a merge; the id list is only
		/// sized here and is filled later.
		/// </summary>
		public MergeKnowledgeBasesPopup(KnowledgeBase kbDest)
		{
			InitializeComponent();
			this.mergeKBOpenFileDialog.Filter= xmlFileFilter;
			this.kbDest = kbDest;
			this.Text = "Merge KnowledgeBases";
			// The toolbox reads .vkb files as KnowledgeBase objects, and its error events are
			// routed to the message-box handlers at the end of this class.
			this.xmlToolbox = new XMLToolbox(typeof(KnowledgeBase));
			this.xmlToolbox.OnXmlLoadError += new XMLToolbox.XmlLoadError( this.xmlToolbox_OnXmlLoadError);
			this.xmlToolbox.OnXmlSaveError += new XMLToolbox.XmlSaveError( this.xmlToolbox_OnXmlSaveError);
			mergedRules=new ArrayList();
			usedRuleIdList=new ArrayList(kbDest.Rules.Count);
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MergeKnowledgeBasesPopup));
			this.infoRichTextBox = new System.Windows.Forms.RichTextBox();
			this.infoGroupBox = new System.Windows.Forms.GroupBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.rulesGroupBox = new System.Windows.Forms.GroupBox();
			this.rulesTreeView = new System.Windows.Forms.TreeView();
			this.mergeButton = new System.Windows.Forms.Button();
			this.mergeKBOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.ruleDetailsGroupBox = new System.Windows.Forms.GroupBox();
			this.ruleDetailsRichTextBox = new System.Windows.Forms.RichTextBox();
			this.infoGroupBox.SuspendLayout();
			this.rulesGroupBox.SuspendLayout();
			this.ruleDetailsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// infoRichTextBox
			// 
			this.infoRichTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right);
			this.infoRichTextBox.Location = new System.Drawing.Point(8, 16);
			this.infoRichTextBox.Name = "infoRichTextBox";
			this.infoRichTextBox.Size = new System.Drawing.Size(432, 144);
			this.infoRichTextBox.TabIndex = 0;
			this.infoRichTextBox.Text = "";
			// 
			// infoGroupBox
			// 
			this.infoGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right);
			this.infoGroupBox.Controls.Add(this.infoRichTextBox);
			this.infoGroupBox.Location = new System.Drawing.Point(8, 8);
			this.infoGroupBox.Name = "infoGroupBox";
			this.infoGroupBox.Size = new System.Drawing.Size(448, 168);
			this.infoGroupBox.TabIndex = 1;
			this.infoGroupBox.TabStop = false;
			this.infoGroupBox.Text = "Information:";
			// 
			// okButton
			// 
			this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.okButton.Location = new System.Drawing.Point(112, 472);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancelButton.Location = new System.Drawing.Point(272, 472);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// rulesGroupBox
			// 
			this.rulesGroupBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right);
			this.rulesGroupBox.Controls.Add(this.rulesTreeView);
			this.rulesGroupBox.Location = new System.Drawing.Point(8, 184);
			this.rulesGroupBox.Name = "rulesGroupBox";
			this.rulesGroupBox.Size = new System.Drawing.Size(224, 280);
			this.rulesGroupBox.TabIndex = 4;
			this.rulesGroupBox.TabStop = false;
			this.rulesGroupBox.Text = "KnowledgeBase Rules";
			// 
			// rulesTreeView
			// 
			this.rulesTreeView.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right);
			this.rulesTreeView.ImageIndex = -1;
			this.rulesTreeView.Location = new System.Drawing.Point(8, 16);
			this.rulesTreeView.Name = "rulesTreeView";
			this.rulesTreeView.SelectedImageIndex = -1;
			this.rulesTreeView.Size = new System.Drawing.Size(208, 256);
			this.rulesTreeView.TabIndex = 0;
			this.rulesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.rulesTreeView_AfterSelect);
			// 
			// mergeButton
			// 
			this.mergeButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.mergeButton.Location = new System.Drawing.Point(240, 440);
			this.mergeButton.Name = "mergeButton";
			this.mergeButton.Size = new System.Drawing.Size(216, 23);
			this.mergeButton.TabIndex = 0;
			this.mergeButton.Text = "Merge with another KnowledgeBase";
			this.mergeButton.Click += new System.EventHandler(this.mergeButton_Click);
			// 
			// ruleDetailsGroupBox
			// 
			this.ruleDetailsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Right);
			this.ruleDetailsGroupBox.Controls.Add(this.ruleDetailsRichTextBox);
			this.ruleDetailsGroupBox.Location = new System.Drawing.Point(240, 184);
			this.ruleDetailsGroupBox.Name = "ruleDetailsGroupBox";
			this.ruleDetailsGroupBox.Size = new System.Drawing.Size(216, 248);
			this.ruleDetailsGroupBox.TabIndex = 6;
			this.ruleDetailsGroupBox.TabStop = false;
			this.ruleDetailsGroupBox.Text = "Rule Details";
			// 
			// ruleDetailsRichTextBox
			// 
			this.ruleDetailsRichTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right);
			this.ruleDetailsRichTextBox.Location = new System.Drawing.Point(8, 16);
			this.ruleDetailsRichTextBox.Name = "ruleDetailsRichTextBox";
			this.ruleDetailsRichTextBox.Size = new System.Drawing.Size(200, 224);
			this.ruleDetailsRichTextBox.TabIndex = 0;
			this.ruleDetailsRichTextBox.Text = "";
			// 
			// MergeKnowledgeBasesPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(464, 501);
			this.Controls.Add(this.ruleDetailsGroupBox);
			this.Controls.Add(this.rulesGroupBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.infoGroupBox);
			this.Controls.Add(this.mergeButton);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(400, 500);
			this.Name = "MergeKnowledgeBasesPopup";
			this.Load += new System.EventHandler(this.MergeKnowledgeBasesPopup_Load);
			this.infoGroupBox.ResumeLayout(false);
			this.rulesGroupBox.ResumeLayout(false);
			this.ruleDetailsGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#region form events
		/// <summary>
		/// doInit must run before refreshRules, because the tree is drawn from mergedRules, which
		/// doInit rebuilds from kbDest.
		/// </summary>
		private void MergeKnowledgeBasesPopup_Load(object sender, System.EventArgs e)
		{
			doInit();
			refreshRules();
		}
		/// <summary>
		/// Resets the dialog to show only kbDest and disables OK until a merge finishes. Because
		/// kbDest keeps the results of earlier merges, a second merge starts from the already
		/// merged base, drawn all in black.
		/// </summary>
		private void doInit()
		{
			ruleDetailsGroupBox.Visible=false;
			okButton.Enabled=false;
			rulesTreeView.Nodes.Clear();
			mergedRules.Clear();
			usedRuleIdList.Clear();
			initializeMergedRulesCollection();
		}
		private void initializeMergedRulesCollection()
		{
			foreach(Rule r in kbDest.Rules)
			{
				addNewMergedRule(r,null,Color.Black);
			}

		}
		/// <summary>
		/// Child nodes are already attached to each top-level node by addNewMergedRule, so adding
		/// only the top level places the whole tree. Setting SelectedNode raises AfterSelect, which
		/// shows the first rule's details.
		/// </summary>
		private void refreshRules()
		{
			rulesTreeView.Nodes.Clear();
			foreach(MergedRuleNode mrn in mergedRules)
			{
				addRuleToTree(mrn,null);
			}
			if(rulesTreeView.Nodes.Count>0)
			{
				rulesTreeView.SelectedNode=rulesTreeView.Nodes[0];
				rulesTreeView.SelectedNode.EnsureVisible();
			}
		}
		private void refreshRuleDetails()
		{

			if(rulesTreeView.SelectedNode!=null)
			{
				// get the top of the Rtf
				// because of a bug in the Windows control
				// we need to 'prime' the richtextbox
				// to get the proper font table in place
				// at the top - This is a hack to keep the different formatting styles
				// on the same line.
				this.ruleDetailsRichTextBox.Text="";
				this.ruleDetailsRichTextBox.SelectionColor=Color.Black;
				this.ruleDetailsRichTextBox.SelectedText="Rule Details: ";
				this.ruleDetailsRichTextBox.SelectionColor=Color.DarkSlateGray;
				this.ruleDetailsRichTextBox.SelectedText=" ";
				this.ruleDetailsRichTextBox.SelectionColor=Color.Red;
				this.ruleDetailsRichTextBox.SelectedText=" ";
				this.ruleDetailsRichTextBox.SelectionColor=Color.Blue;
				this.ruleDetailsRichTextBox.SelectedText=" ";
				this.ruleDetailsRichTextBox.SelectionColor=Color.Black;
				// remove the } in the middle of the Rtf
				string prefixRtf=this.ruleDetailsRichTextBox.Rtf.Substring(0,ruleDetailsRichTextBox.Rtf.LastIndexOf("}"));
				// get the Rtf from the end of that position
				string suffixRtf=this.ruleDetailsRichTextBox.Rtf.Substring(ruleDetailsRichTextBox.Rtf.LastIndexOf("}"));
				// make the box visible
				this.ruleDetailsGroupBox.Visible=true;
				// Details come from kbDest by the node's id, since merges write into kbDest. The
				// rule's RTF is spliced in before the final closing brace, so it sits inside the
				// primed document's group.
				Rule r=this.kbDest.GetRule(((MergedRuleNode)this.rulesTreeView.SelectedNode).id);
				// Add my new Rtf to the div placed at the top and end of the Rtf
				ruleDetailsRichTextBox.Rtf= prefixRtf+r.ToRTF()+suffixRtf;
			}
			else
			{
				// With no node selected, the details box is hidden rather than cleared.
				this.ruleDetailsGroupBox.Visible=false;
			}
		}
		/// <summary>
		/// ExpandAll opens the node and all its descendants, so the whole merged subtree is
		/// visible.
		/// </summary>
		private void addRuleToTree(MergedRuleNode mrn,MergedRuleNode parent)
		{
			if(parent==null)
			{
				this.rulesTreeView.Nodes.Add(mrn);
			}
			else
			{
				parent.Nodes.Add(mrn);
			}
			mrn.ExpandAll();
		}
		/// <summary>
		/// Builds a node for r and, recursively, for each child in the same colour, so one call
		/// mirrors a whole rule subtree. A top-level node goes into mergedRules and reaches the
		/// view only on the next refreshRules. A node with a parent is attached to that parent
		/// directly, and shows at once if the parent is already in the view.
		/// </summary>
		private MergedRuleNode addNewMergedRule(Rule r,MergedRuleNode parent,Color c)
		{
			MergedRuleNode mrn=new MergedRuleNode();
			mrn.Name=r.Name;
			mrn.id=r.Id;
			mrn.ForeColor=c;
			if(parent==null)
			{
				mergedRules.Add(mrn);
			}
			else
			{
				parent.Nodes.Add(mrn);
			}
			ArrayList children=r.Children;
			foreach(Rule childRule in children)
			{
				addNewMergedRule(childRule,mrn,c);
			}
			return mrn;
		}
		/// <summary>
		/// Depth-first search by rule id over every top-level node and its descendants. It returns
		/// the first match, or null when no node carries the id.
		/// </summary>
		private MergedRuleNode getMergedRuleNode(string id)
		{
			MergedRuleNode mrn=null;
			foreach(MergedRuleNode node in this.mergedRules)
			{
				mrn=getMergedRuleNode(id,node);
				if(mrn!=null)
				{
					break;
				}
			}
			return mrn;
		}
		/// <summary>
		/// A node is matched before its children are searched; children are tried in order, and the
		/// first hit stops the loop.
		/// </summary>
		private MergedRuleNode getMergedRuleNode(string id,MergedRuleNode mrnToCheck)
		{
			MergedRuleNode resultsMrn=null;
			if(mrnToCheck.id == id)
			{
				return mrnToCheck;
			}
			else
			{
				foreach(MergedRuleNode mrnSingleCheck in mrnToCheck.Nodes)
				{
					resultsMrn=getMergedRuleNode(id,mrnSingleCheck);
					if(resultsMrn!=null)
					{
						break;
					}
				}
			}
			return resultsMrn;
		}
		/// <summary>
		/// Nodes are built first, in blue, and then the rules are appended to kbDest's top level in
		/// their original order.
		/// </summary>
		private void addNewRules(ArrayList rulesToAdd)
		{
			foreach(Rule r in rulesToAdd)
			{
				addNewMergedRule(r,null,Color.Blue);
			}
			kbDest.Rules.AddRange(rulesToAdd);
		}
		#endregion
		#region KnowledgeBase Merge process
		/// <summary>
		/// Runs on the UI thread, handed there by the worker thread that the merge button starts,
		/// since it fills the controls. Each source rule is merged into every top-level destination
		/// rule that shares an input; unmatched ones become new rules.
		/// </summary>
		private void performKnowledgeBaseMerge()
		{
			ArrayList rulesToAdd=new ArrayList();
			infoRichTextBox.Text="";
			infoRichTextBox.SelectionColor=Color.Brown;
			infoRichTextBox.SelectedText="Checking for duplicate inputs...\r\n";
			infoRichTextBox.SelectionColor=Color.Black;
			bool foundDup;
			// Source rules are compared only with the destination rules present before this merge.
			// New rules wait in rulesToAdd and join kbDest after the loop, so two source rules
			// that share an input are not merged with each other.
			for(int j=0;j<kbSource.Rules.Count;j++)// each rule in source
			{
				foundDup=false;
				Rule srcR=(Rule)kbSource.Rules[j];
				for(int k=0;k<kbDest.Rules.Count;k++) // each rule in dest
				{
					Rule destR=(Rule)kbDest.Rules[k];
					// Destination ids are recorded as they are visited; ensureUniqueRuleId
					// checks against this list and against every rule of kbDest.
					usedRuleIdList.Add(destR.Id);
					// A source rule may merge into several destination rules. foundDup only
					// records whether at least one took it, and only unmatched rules become new
					// top-level rules.
					if(mergeRules(destR,srcR))
					{
						foundDup=true;
					}
				}
				if(!foundDup)
				{
					// Ids are settled before the rule joins kbDest, so GetRule cannot find the
					// rule itself.
					ensureUniqueRuleId(srcR);
					rulesToAdd.Add(srcR);
					infoRichTextBox.SelectionColor=Color.Blue;
					infoRichTextBox.SelectedText="A new rule: '"+srcR.Name+"' was added to the merged KnowledgeBase.\r\n";	
				}
			}
			addNewRules(rulesToAdd);
			// This method already runs on the UI thread, so this Invoke runs refreshRules at once
			// on that thread, redrawing the tree with the new blue nodes before OK is enabled.
			this.rulesTreeView.Invoke(new refreshRulesTree(this.refreshRules));
			okButton.Enabled=true;
		}

		/// <summary>
		/// Returns true when rDest and rSource share an input text compared after ToLower. It then
		/// appends rSource's inputs and outputs to rDest, drops duplicates, turns the node green
		/// and merges the children recursively. A null on either side returns false.
		/// </summary>
		private bool mergeRules(Rule rDest,Rule rSource)
		{
			bool foundDup=false;
			if(rDest!=null && rSource!=null)
			{
				// must check duplicate inputs - if there are duplicates concatentate the outputs
				for(int i=0;i< rDest.Inputs.Count; i++)//for each destination input
				{
					Input destInput=(Input)rDest.Inputs[i];
					for(int j=0;j<rSource.Inputs.Count;j++)// for each source input
					{
						Input srcInput=(Input)rSource.Inputs[j];
						if(srcInput.Text.ToLower()==destInput.Text.ToLower()) 
						{
							this.infoRichTextBox.SelectionColor=Color.Green;
							this.infoRichTextBox.SelectedText="Found duplicate inputs on Rules: '"+rDest.Name+"', and '"+rSource.Name+"'. Merging Rules.\r\n";
							// go duplicate this rule
							// add the new Inputs and Outputs to the destination Rule
							rDest.Inputs.AddRange(rSource.Inputs);
							rDest.Outputs.AddRange(rSource.Outputs);
							// now get rid of any duplicates
							removeDuplicateInputs(rDest);
							removeDuplicateOutputs(rDest);
							// update the tree nodes
							MergedRuleNode mrn=getMergedRuleNode(rDest.Id);
							mrn.ForeColor=Color.Green;
							// Setting both counters to their limits ends both loops, so a pair of
							// rules merges at most once. Example: dest inputs 'Hi','Bye' and
							// source 'hi','yo' give 'Hi','Bye','hi','yo', which dedup reduces to
							// 'Hi','Bye','yo'.
							i=rDest.Inputs.Count;
							j=rSource.Inputs.Count;
							foundDup=true;
						}
					}
				}
				if(foundDup)
				{// explore the children
					// Children are compared only after their parents merged. Each source child is
					// tried against every destination child; one with no match gets new ids and is
					// appended at once, so later source children are compared with it too.
					for(int i=0;i<rSource.Children.Count;i++)
					{
						bool foundChildDup=false;
						Rule subSrc=(Rule)rSource.Children[i];
						// for each child rule
						for(int j=0;j< rDest.Children.Count;j++ )
						{
							Rule destRule=(Rule)rDest.Children[j];
							usedRuleIdList.Add(destRule.Id);
							// compare the child in the destination rule
							if(mergeRules(destRule,subSrc))
							{
								foundChildDup=true;
							}
						}
						// this rule was not found to be identicaly merged
						if(!foundChildDup)
						{ //new rule
							ensureUniqueRuleId(subSrc);
							// The node for rDest is found by id, so the new blue subtree hangs
							// under it in the view as well as in the rule.
							MergedRuleNode destPositionNode=getMergedRuleNode(rDest.Id);
							addNewMergedRule(subSrc,destPositionNode,Color.Blue);
							rDest.Children.Add(subSrc);							
							// modify the information richtext
							this.infoRichTextBox.SelectionColor=Color.Blue;
							// The indent is raised for this one message and lowered again, so
							// later messages start at the old margin.
							this.infoRichTextBox.SelectionIndent+=10;
							this.infoRichTextBox.SelectedText="A new child rule: '"+subSrc.Name+"' was added to the: '"+rDest.Name+"' rule.\r\n";	
							this.infoRichTextBox.SelectionIndent-=10;

						}
					}
				}
			}
			return foundDup;
		}
		/// <summary>
		/// Regenerates the id until neither a recorded nor a destination rule uses it, then records
		/// it so no later rule can take it; the rule's children are treated the same way.
		/// </summary>
		private void ensureUniqueRuleId(Rule rNew)
		{
			
			while(usedRuleIdList.Contains(rNew.Id) || kbDest.GetRule(rNew.Id)!=null)
			{
				infoRichTextBox.SelectionColor=Color.OrangeRed;
				infoRichTextBox.SelectedText="A Duplicate Rule ID was found and regenerated in the: '"+rNew.Name+"' rule.\r\n";	
				// Each regeneration is logged, so one rule can produce several orange-red lines.
				rNew.Id=this.kbDest.GetNewRuleId();
			}
			usedRuleIdList.Add(rNew.Id);
			foreach(Rule child in rNew.Children)
			{
				ensureUniqueRuleId(child);
			}
		}
		/// <summary>
		/// Keeps the first of each set of inputs whose texts match after ToLower, so destination
		/// inputs win over the source inputs appended after them. RemoveAt followed by j-- keeps j
		/// on the entry that slid into the freed slot; for example, 'Hi','hello','HI' becomes
		/// 'Hi','hello'. Inputs with different text but an equal Id give the earlier one a new id.
		/// </summary>
		private void removeDuplicateInputs(Rule rDest)
		{
			for(int i=0;i<rDest.Inputs.Count;i++)
			{
				Input inFirst=(Input)rDest.Inputs[i];
				for(int j=i+1;j<rDest.Inputs.Count;j++)
				{
					if(i!=j)
					{
						Input inSecond=(Input)rDest.Inputs[j];
						if(inFirst.Text.ToLower()==inSecond.Text.ToLower())
						{
							rDest.Inputs.RemoveAt(j);
							j--;
						}
						else if (inFirst.Id==inSecond.Id)
						{
							inFirst.Id=rDest.GetNewInputId();
							infoRichTextBox.SelectionColor=Color.Red;
							infoRichTextBox.SelectedText="A Duplicate Input ID was found and regenerated in the: '"+rDest.Name+"' rule.\r\n";	
						}
					}
				}
			}
		}
		/// <summary>
		/// Works like removeDuplicateInputs, but on outputs: the first of each case-insensitive
		/// text match stays, and an equal Id on different texts gives the earlier output a new id.
		/// </summary>
		private void removeDuplicateOutputs(Rule rDest)
		{
			for(int i=0;i< rDest.Outputs.Count;i++)
			{
				Output outFirst=(Output)rDest.Outputs[i];
				for(int j=i+1;j<rDest.Outputs.Count;j++)
				{
					if(i!=j)
					{
						Output outSecond=(Output)rDest.Outputs[j];
						if(outFirst.Text.ToLower()==outSecond.Text.ToLower())
						{
							rDest.Outputs.RemoveAt(j);	
							j--;
						}
						else if (outFirst.Id==outSecond.Id)
						{
							outFirst.Id=rDest.GetNewOutputId();
							infoRichTextBox.SelectionColor=Color.Red;
							infoRichTextBox.SelectedText="A Duplicate Output ID was found and regenerated in the: '"+rDest.Name+"' rule.\r\n";	
						}
					}
				}
			}
		}
		#endregion
		#region  Button and other events
		/// <summary>
		/// Neither button reverts kbDest here; the merge has already written into it.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
			this.DialogResult=DialogResult.OK;
			this.Close();

		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.DialogResult=DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Loads the chosen file as kbSource and, if both knowledge bases exist, resets the view
		/// and starts the merge. The thread does no merging itself: it Invokes
		/// performKnowledgeBaseMerge onto the UI thread, and IsBackground stops it from holding the
		/// process open.
		/// </summary>
		private void mergeButton_Click(object sender, System.EventArgs e)
		{
			DialogResult drOpen= this.mergeKBOpenFileDialog.ShowDialog(this);
			if(drOpen == DialogResult.OK )
			{
				this.kbSource =(KnowledgeBase)this.xmlToolbox.LoadXML(mergeKBOpenFileDialog.FileName);
				if(kbSource!=null && kbDest!=null)
				{
					doInit();
					System.Threading.Thread myThread=new System.Threading.Thread( new ThreadStart(delegate { this.Invoke(new ThreadStart(performKnowledgeBaseMerge)); }));
					myThread.IsBackground=true;
					myThread.Start();
				}
				else
				{
					MessageBox.Show(this,"There was a problem loading the KnowledgeBases for Merging","Problem Opening KnowledgeBases",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				}
			
			}
		}
		/// <summary>
		/// Each selection change rebuilds the details box for the newly selected node.
		/// </summary>
		private void rulesTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			this.refreshRuleDetails();
		}
		#endregion
		#region XML IO
		/// <summary>
		/// Shows the full exception text from the toolbox's load error event; the path argument is
		/// not displayed.
		/// </summary>
		private void xmlToolbox_OnXmlLoadError(Exception e, string stPath)
		{
			
			MessageBox.Show("Error Loading XML File, make sure it is the correct format.\r\n"+e.ToString(),"Error Loading File",
				MessageBoxButtons.OK,MessageBoxIcon.Error);
		}


		// fires when we fail to save the XML File
		private void xmlToolbox_OnXmlSaveError(Exception e, string stPath)
		{
			MessageBox.Show("Error Saving XML File, make sure it is the correct format.\r\n"+e.ToString(),"Error Saving File",
				MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
		#endregion
	}
	#region tree nodes
	/// <summary>
	/// A tree node used in displaying the resultant rules
	/// </summary>
	internal class MergedRuleNode: TreeNode
	{
		/// <summary>
		/// Rule id, used to find the rule in kbDest and to locate this node in getMergedRuleNode.
		/// </summary>
		public string id;
		/// <summary>
		/// Name reads and writes the node's Text, so setting it changes the label shown in the
		/// tree.
		/// </summary>
		public string Name
		{
			get{ return base.Text; }
			set{ base.Text=value; }
		}
	}
	#endregion
}
