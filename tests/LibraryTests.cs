/*
 * Shared helpers for the test classes: a temp folder, the checkout root, reflective access to
 * private fields and a minimal SWF file. Alongside them are tests of the library's XML
 * persistence, learn-command parsing, text helpers, skin colours, code-module compilation,
 * registration refusal and SWF frame reading.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Ixlerex.Verbot4;
using SWFToImageLibrary;
using Verbot4Library;
using Xunit;

namespace Verbot4Tests
{
	public class LibraryTests
	{
		public static string TempFile(string name)
		{
			// Every test uses this one folder, so a name used by two tests refers to the same
			// file, and files from earlier runs remain.
			string folder = Path.Combine(Path.GetTempPath(), "verbot4tests");
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, name);
		}

		/// <summary>
		/// A file of the checkout, found from the test assembly's folder upwards.
		/// </summary>
		public static string RepoPath(string relative)
		{
			// The search walks up to the first folder holding Verbot4.sln. If there is none,
			// Parent becomes null and the loop throws.
			DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!File.Exists(Path.Combine(folder.FullName, "Verbot4.sln")))
			{
				folder = folder.Parent;
			}
			return Path.Combine(folder.FullName, relative);
		}

		public static object Field(object owner, string name)
		{
			// Only non-public instance fields of the owner's runtime type and its non-private
			// inherited ones are found. An unknown name makes GetField return null, and the call
			// then throws.
			return owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// An uncompressed SWF header whose frame is width x height pixels.
		/// </summary>
		public static byte[] Swf(int width, int height)
		{
			// Values are in twips, 20 per pixel, in the SWF RECT order Xmin, Xmax, Ymin, Ymax, so
			// a width of 120 gives an Xmax of 2400.
			int[] values = { 0, width * 20, 0, height * 20 };
			bool[] bits = new bool[5 + 4 * 16];
			// The first 5 bits give the field size, 16, high bit first. Values are signed, so
			// above 32767 twips (1638 pixels) they do not fit.
			for (int b = 0; b < 5; b++) bits[b] = ((16 >> (4 - b)) & 1) == 1;
			for (int v = 0; v < 4; v++)
				for (int b = 0; b < 16; b++) bits[5 + v * 16 + b] = ((values[v] >> (15 - b)) & 1) == 1;
			// That is 8 header bytes, plus the 69 RECT bits rounded up to 9 bytes, plus 4 zero
			// bytes for frame rate and frame count: 21 bytes.
			byte[] swf = new byte[8 + (bits.Length + 7) / 8 + 4];
			swf[0] = (byte)'F'; swf[1] = (byte)'W'; swf[2] = (byte)'S'; swf[3] = 6;
			// Bytes 4 to 7 hold the whole file length, which SWF stores little-endian.
			BitConverter.GetBytes(swf.Length).CopyTo(swf, 4);
			// Bits are packed from byte 8, most significant bit first within each byte.
			for (int i = 0; i < bits.Length; i++) if (bits[i]) swf[8 + i / 8] |= (byte)(0x80 >> (i % 8));
			return swf;
		}

		[Fact]
		public void KnowledgeBaseRoundTripKeepsChildRules()
		{
			KnowledgeBase kb = new KnowledgeBase();
			Rule parent = new Rule { Id = "1", Name = "greeting" };
			parent.Inputs.Add(new Input { Id = "i1", Text = "hello", Condition = "true" });
			Rule child = new Rule { Id = "2", Name = "how are you" };
			child.Outputs.Add(new Output { Id = "o1", Text = "Fine.", Cmd = "notepad" });
			child.VirtualParents.Add("1");
			parent.Children.Add(child);
			kb.Rules.Add(parent);
			kb.ResourceFiles.Add("default.vrp");

			XMLToolbox xml = new XMLToolbox(typeof(KnowledgeBase));
			string path = TempFile("roundtrip.vkb");
			Assert.True(xml.SaveXML(kb, path));
			KnowledgeBase loaded = (KnowledgeBase)xml.LoadXML(path);

			// The child is found by name under its parent, which shows that nesting survived the
			// round trip.
			Rule loadedChild = loaded.GetRuleByNameOrId("how are you");
			Assert.Equal("2", loadedChild.Id);
			Assert.Equal("notepad", ((Output)loadedChild.Outputs[0]).Cmd);
			Assert.Equal("1", loadedChild.VirtualParents[0]);
			Assert.Same(loadedChild, loaded.GetRule("2"));
			Assert.Equal("default.vrp", loaded.ResourceFiles[0]);
			// Deleting by id reaches nested rules too.
			loaded.DeleteRule("2");
			Assert.Null(loaded.GetRule("2"));
		}

		[Fact]
		public void LoadingABadFileRaisesTheErrorAndGivesNull()
		{
			string path = TempFile("bad.vkb");
			File.WriteAllText(path, "not xml");
			XMLToolbox xml = new XMLToolbox(typeof(KnowledgeBase));
			string failedPath = null;
			// A failed load raises OnXmlLoadError with the path and returns null instead of
			// throwing.
			xml.OnXmlLoadError += (e, stPath) => failedPath = stPath;
			Assert.Null(xml.LoadXML(path));
			Assert.Equal(path, failedPath);
		}

		[Fact]
		public void LearnArgumentsAreParsed()
		{
			// Each "#key:" runs to the next #. The two #input entries give two inputs, kept
			// upper-case as the MY CAT check shows. The output keeps its case and its <...> tag.
			LearnCommand learn = new LearnCommand("#file: pets.vkb #name: cat #childof: animals #input: I have a cat #input: my cat #output: What is its <printtext name>? #virtualparent: pets");
			Assert.Equal("pets.vkb", learn.FileName);
			Assert.Equal("cat", learn.RuleName);
			Assert.True(learn.RuleNameEntered);
			Assert.Equal("animals", learn.ChildOf);
			Assert.Equal(2, learn.InputsToAdd.Count);
			Assert.Contains(new Input { Text = "MY CAT" }, learn.InputsToAdd.ToArray());
			Assert.Equal("What is its <printtext name>?", ((Output)learn.OutputsToAdd[0]).Text);
			Assert.Equal("pets", learn.VirtualParentsToAdd[0]);

			// Without #file the file name is empty, and without #name RuleNameEntered is false.
			LearnCommand unnamed = new LearnCommand("#input: hi #output: hello");
			Assert.Equal("", unnamed.FileName);
			Assert.False(unnamed.RuleNameEntered);
		}

		[Fact]
		public void MatchingCharCountsNestingAndMissesWhenUnclosed()
		{
			// Index 2 is the "<" of "<learn". The inner "<b c>" is skipped, so the match is the
			// ">" at 18, and an unclosed "<" gives -1.
			Assert.Equal(18, TextToolbox.FindNextMatchingChar("a <learn #o: <b c>> d", 2));
			Assert.Equal(-1, TextToolbox.FindNextMatchingChar("a <learn <b>", 2));
		}

		[Fact]
		public void QuotedProgramPathIsSplitFromItsArguments()
		{
			// The quoted path loses its quotes, while the rest keeps its quotes as the second
			// element. Text with no space gives a single element.
			Assert.Equal(new[] { @"C:\Program Files\App\app.exe", "-x \"y z\"" }, TextToolbox.splitOnFirstUnquotedSpace("\"C:\\Program Files\\App\\app.exe\" -x \"y z\""));
			Assert.Equal(new[] { "notepad" }, TextToolbox.splitOnFirstUnquotedSpace("notepad"));
			// A bare \n becomes \r\n, and an existing \r\n is not doubled. Extensions come back
			// lower-case with their dot, and the dot in a folder name is never taken.
			Assert.Equal("a\r\nb\r\nc", TextToolbox.AddCarriageReturns("a\nb\r\nc"));
			Assert.Equal(".ckb", TextToolbox.GetFileExtension("/home/u/My.Bot/Sample.CKB"));
			Assert.Equal("", TextToolbox.GetFileExtension("/home/u/My.Bot/readme"));
		}

		[Fact]
		public void SkinColoursFallBackOnBadStrings()
		{
			Verbot4Skin skin = new Verbot4Skin();
			// The colour must survive RGBToHex and back. Malformed hex (a G digit) or an empty
			// string gives the fallback argument.
			Assert.Equal(Color.Red.ToArgb(), skin.HexToRGB(skin.RGBToHex(Color.Red.ToArgb()), 0));
			Assert.Equal(Color.White.ToArgb(), skin.HexToRGB("#12345G", Color.White.ToArgb()));
			Assert.Equal(Color.White.ToArgb(), skin.HexToRGB("", Color.White.ToArgb()));
		}

		[Fact]
		public void CodeModuleCompilesAndErrorsReportTheirLine()
		{
			CodeModule module = new CodeModule();
			module.Functions.Add(new Function { Name = "Twice", Parameters = "int x", ReturnType = "int", Code = "return x * 2;" });
			CSharpToolbox good = new CSharpToolbox();
			good.CodeModules.Add(module);
			Assert.True(good.Compile());
			Assert.Contains("public static int Twice(int x)", good.Code);

			// This function has no Parameters, and its body names something undefined, so the
			// module no longer compiles.
			module.Functions.Add(new Function { Name = "Broken", ReturnType = "string", Code = "return undefinedName;" });
			CSharpToolbox bad = new CSharpToolbox();
			bad.CodeModules.Add(module);
			string errors = "";
			bad.OnCompileError += (text, line) => errors += text + "|" + line;
			Assert.False(bad.Compile());
			Assert.Contains("undefinedName", errors);
			// The handler's second argument is the source line of the error, here the function's
			// body.
			Assert.Contains("|return undefinedName;", errors);
		}

		[Fact]
		public void UnregisteredCopySavesNothingAndSaysWhy()
		{
			RegCodeToolbox regCodeToolbox = new RegCodeToolbox(new XMLToolbox(typeof(CodeModule)));
			string path = TempFile("unregistered.vcm");
			File.Delete(path);
			Assert.False(regCodeToolbox.ValidateRegistrationCodeAgainstServer());
			// This writes under the current user's registry and is not removed afterwards.
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Ixlerex\Verbot"))
			{
				// The code has the expected shape, but the next line requires it to fail the
				// checksum.
				key.SetValue("RegistrationCode", "ABCDE-FGHIJ-KLMNO-12345");
			}
			Assert.False(regCodeToolbox.RegistrationCodeChecksumPassed());
			bool saved = true;
			// The file was deleted first, so File.Exists below can only pass if this save wrote
			// nothing.
			string shown = Dialogs.RunClosingMessageBoxes(() => saved = regCodeToolbox.SaveXMLWithRegCodeCheck(new CodeModule(), path));
			Assert.False(saved);
			Assert.False(File.Exists(path));
			Assert.Contains("Not Registered", shown);
		}

		[Fact]
		public void SwfFrameSizeIsReadAndOtherFilesAreRefused()
		{
			string swf = TempFile("frame.swf");
			File.WriteAllBytes(swf, Swf(120, 90));
			SWFToImageIndex.InitLibrary();
			Image image = SWFToImageIndex.GetImageFromSWF(swf, 0, 0);
			// The size is read from the header's RECT: 2400 by 1800 twips, back to 120 by 90
			// pixels.
			Assert.Equal(new Size(120, 90), image.Size);

			string png = TempFile("notswf.swf");
			File.WriteAllBytes(png, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0, 0, 0, 0, 0, 0 });
			// These bytes start like a PNG rather than with the SWF signature, so reading them
			// must throw.
			Assert.ThrowsAny<Exception>(() => SWFToImageIndex.GetImageFromSWF(png, 10, 10));
		}
	}
}
