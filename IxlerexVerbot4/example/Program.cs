/*
 * Picks one editor dialog from the first command-line argument and, for some dialogs, opens the
 * file given as the second argument before showing it. The merge case instead loads a destination
 * knowledge base, runs the merge dialog modally and prints the resulting rules to the console.
 */
using System;
using System.Windows.Forms;
using Ixlerex.Verbot4;
using Verbot4Library;

namespace EditorExample
{
	/// <summary>
	/// Opens the editor dialog named on the command line:
	/// codemodule [file.vcm] | merge destination.vkb | skin | replacement [file.vrp]
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			// Lowercased so the dialog name matches in any case; with no arguments the empty
			// string falls through to the usage message.
			string dialog = args.Length > 0 ? args[0].ToLower() : "";
			string file = args.Length > 1 ? args[1] : null;
			switch (dialog)
			{
				case "codemodule":
					CodeModulePopup codeModulePopup = new CodeModulePopup();
					if (file != null)
					{
						codeModulePopup.OpenCodeModule(file);
					}
					Application.Run(codeModulePopup);
					break;
				case "merge":
					XMLToolbox kbXMLToolbox = new XMLToolbox(typeof(KnowledgeBase));
					kbXMLToolbox.OnXmlLoadError += (e, path) => Console.WriteLine("Could not load the destination knowledge base " + path + ": " + e.Message);
					// On a failed load the handler above prints the reason and the result is null,
					// so the merge dialog is never shown.
					KnowledgeBase kbDest = (KnowledgeBase)kbXMLToolbox.LoadXML(file);
					if (kbDest == null)
					{
						break;
					}
					MergeKnowledgeBasesPopup mergePopup = new MergeKnowledgeBasesPopup(kbDest);
					if (mergePopup.ShowDialog() == DialogResult.OK)
					{
						// Only top-level rules are listed; their nested rules appear only as a
						// count.
						foreach (Rule rule in mergePopup.kbDest.Rules)
						{
							Console.WriteLine(rule.Id + "\t" + rule.Name + "\t" + rule.Inputs.Count + " inputs\t" + rule.Children.Count + " children");
						}
					}
					break;
				case "skin":
					Application.Run(new SkinEditorPopup());
					break;
				case "replacement":
					ReplacementProfilePopup replacementPopup = new ReplacementProfilePopup();
					if (file != null)
					{
						replacementPopup.OpenReplacementProfile(file);
					}
					Application.Run(replacementPopup);
					break;
				default:
					Console.WriteLine("Usage: EditorExample.exe codemodule [file.vcm] | merge destination.vkb | skin | replacement [file.vrp]");
					break;
			}
		}
	}
}
