// Stand-in for SAPI 5 (SpeechLib), a speech device that isn't here. Speak hands the text to
// espeak-ng where it is installed and raises viseme events worked out from the text's letters
// while it speaks, then EndStream. Dictation hears the lines typed on the program's standard
// input.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SpeechLib
{
	public enum SpeechVoiceSpeakFlags { SVSFDefault = 0, SVSFlagsAsync = 1, SVSFPurgeBeforeSpeak = 2 }
	public enum SpeechVisemeFeature { SVF_None = 0, SVF_Stressed = 1, SVF_Emphasis = 2 }
	public enum SpeechVisemeType { SVP_0, SVP_1, SVP_2, SVP_3, SVP_4, SVP_5, SVP_6, SVP_7, SVP_8, SVP_9, SVP_10, SVP_11, SVP_12, SVP_13, SVP_14, SVP_15, SVP_16, SVP_17, SVP_18, SVP_19, SVP_20, SVP_21 }
	public enum SpeechRecognitionType { SRTStandard = 0, SRTAutopause = 1, SRTEmulated = 2 }
	public enum SpeechLoadOption { SLOStatic = 0, SLODynamic = 1 }
	public enum SpeechRuleState { SGDSInactive = 0, SGDSActive = 1 }

	public delegate void _ISpeechVoiceEvents_VisemeEventHandler(int StreamNumber, object StreamPosition, int Duration, SpeechVisemeType NextVisemeId, SpeechVisemeFeature Feature, SpeechVisemeType CurrentVisemeId);
	public delegate void _ISpeechVoiceEvents_PhonemeEventHandler(int StreamNumber, object StreamPosition, int Duration, short NextPhoneId, SpeechVisemeFeature Feature, short CurrentPhoneId);
	public delegate void _ISpeechVoiceEvents_BookmarkEventHandler(int StreamNumber, object StreamPosition, string Bookmark, int BookmarkId);
	public delegate void _ISpeechVoiceEvents_EndStreamEventHandler(int StreamNumber, object StreamPosition);
	public delegate void _ISpeechRecoContextEvents_RecognitionEventHandler(int StreamNumber, object StreamPosition, SpeechRecognitionType RecognitionType, ISpeechRecoResult Result);

	/// <summary>
	/// A voice: Id is the espeak-ng voice name.
	/// </summary>
	public class SpObjectToken
	{
		public string Id;
		private string description;

		public SpObjectToken(string id, string description)
		{
			Id = id;
			this.description = description;
		}

		/// <summary>
		/// The Locale argument is ignored, so the same description built in GetVoices is always
		/// returned; SAPI instead gives the description for that locale.
		/// </summary>
		public string GetDescription(int Locale)
		{
			return description;
		}
	}

	public class ISpeechObjectTokens : IEnumerable
	{
		private ArrayList tokens;

		public ISpeechObjectTokens(ArrayList tokens)
		{
			this.tokens = tokens;
		}

		public int Count
		{
			get { return tokens.Count; }
		}

		public SpObjectToken Item(int Index)
		{
			return (SpObjectToken)tokens[Index];
		}

		public IEnumerator GetEnumerator()
		{
			return tokens.GetEnumerator();
		}
	}

	public class SpVoice
	{
		public event _ISpeechVoiceEvents_VisemeEventHandler Viseme;
		public event _ISpeechVoiceEvents_PhonemeEventHandler Phoneme;
		public event _ISpeechVoiceEvents_BookmarkEventHandler Bookmark;
		public event _ISpeechVoiceEvents_EndStreamEventHandler EndStream;

		public SpObjectToken Voice;
		/// <summary>
		/// Milliseconds each letter is shown for while speaking.
		/// </summary>
		private const int LetterDuration = 60;
		private static ArrayList voices;
		private int streamNumber = 0;
		/// <summary>
		/// The thread speaking the last text given; the next one waits for it.
		/// </summary>
		private Thread lastSpeaker;

		public SpVoice()
		{
			Voice = GetVoices("", "").Item(0);
		}

		/// <summary>
		/// espeak-ng's voices, its default English first, or one default voice where it is not
		/// installed.
		/// </summary>
		public ISpeechObjectTokens GetVoices(string RequiredAttributes, string OptionalAttributes)
		{
			// Both attribute filters are ignored in this stub, while SAPI narrows the voice list
			// by them. The list is built once per process and shared by every SpVoice.
			if (voices == null)
			{
				voices = new ArrayList();
				string listing = run("--voices");
				foreach (string line in listing.Split('\n'))
				{
					string[] columns = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (columns.Length >= 5 && columns[0] != "Pty")
					{
						voices.Insert(columns[4] == "gmw/en" ? 0 : voices.Count, new SpObjectToken(columns[1], columns[3].Replace('_', ' ') + " (" + columns[1] + ")"));
					}
				}
				if (voices.Count == 0)
				{
					voices.Add(new SpObjectToken("en", "Default"));
				}
			}
			return new ISpeechObjectTokens(voices);
		}

		/// <summary>
		/// SVSFPurgeBeforeSpeak is ignored here: new text always waits behind the previous speaker
		/// thread, whereas SAPI first drops the speech already queued.
		/// </summary>
		public int Speak(string Text, SpeechVoiceSpeakFlags Flags)
		{
			int stream;
			Thread speaker;
			lock (this)
			{
				stream = ++streamNumber;
				Thread previous = lastSpeaker;
				speaker = new Thread(delegate() { if (previous != null) previous.Join(); speak(Text, stream); });
				lastSpeaker = speaker;
				speaker.IsBackground = true;
				speaker.Start();
			}
			if ((Flags & SpeechVoiceSpeakFlags.SVSFlagsAsync) == 0)
			{
				speaker.Join();
			}
			return stream;
		}

		private void speak(string text, int stream)
		{
			Thread espeak = new Thread(delegate() { run("-v " + Voice.Id + " \"" + text.Replace("\\", " ").Replace("\"", " ") + "\""); });
			espeak.IsBackground = true;
			espeak.Start();
			int position = 0;
			foreach (char letter in text + " ")
			{
				int viseme = VisemeOf(letter);
				if (Viseme != null)
				{
					// NextVisemeId is always SVP_0 in this stub, while SAPI passes the viseme that
					// follows.
					Viseme(stream, position, LetterDuration, SpeechVisemeType.SVP_0, SpeechVisemeFeature.SVF_None, (SpeechVisemeType)viseme);
				}
				position++;
				Thread.Sleep(LetterDuration);
			}
			espeak.Join();
			if (EndStream != null)
			{
				EndStream(stream, position);
			}
		}

		/// <summary>
		/// The SAPI viseme (0 silence ... 21 p b m) of a letter.
		/// </summary>
		public static int VisemeOf(char letter)
		{
			const string letters = "abcdefghijklmnopqrstuvwxyz";
			int[] visemes = { 2, 21, 15, 19, 4, 18, 20, 12, 6, 16, 20, 14, 21, 19, 8, 21, 20, 13, 15, 19, 7, 18, 7, 15, 6, 15 };
			int index = letters.IndexOf(Char.ToLower(letter));
			return index == -1 ? 0 : visemes[index];
		}

		private static string run(string arguments)
		{
			try
			{
				ProcessStartInfo start = new ProcessStartInfo("espeak-ng", arguments);
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				start.RedirectStandardError = true;
				using (Process process = Process.Start(start))
				{
					process.ErrorDataReceived += delegate { };
					process.BeginErrorReadLine();
					string output = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					return output;
				}
			}
			catch
			{
				return "";
			}
		}
	}

	public class SpVoiceClass : SpVoice
	{
	}

	public class ISpeechPhraseElement
	{
		public string DisplayText;
	}

	public class ISpeechPhraseElements
	{
		private string[] words;

		public ISpeechPhraseElements(string[] words)
		{
			this.words = words;
		}

		public int Count
		{
			get { return words.Length; }
		}

		public ISpeechPhraseElement Item(int Index)
		{
			ISpeechPhraseElement element = new ISpeechPhraseElement();
			element.DisplayText = words[Index];
			return element;
		}
	}

	public class ISpeechPhraseInfo
	{
		public ISpeechPhraseElements Elements;
	}

	public class ISpeechRecoResult
	{
		public ISpeechPhraseInfo PhraseInfo = new ISpeechPhraseInfo();
	}

	/// <summary>
	/// Dictation: while active, each line read from standard input is recognized as its words.
	/// </summary>
	public class ISpeechRecoGrammar
	{
		private SpSharedRecoContext context;
		private Thread listener;
		private bool active;

		public ISpeechRecoGrammar(SpSharedRecoContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// This body is empty, so no dictation grammar is loaded, unlike SAPI. Only
		/// DictationSetState starts listening.
		/// </summary>
		public void DictationLoad(string TopicName, SpeechLoadOption LoadOption)
		{
		}

		public void DictationSetState(SpeechRuleState State)
		{
			active = State == SpeechRuleState.SGDSActive;
			if (active && listener == null)
			{
				listener = new Thread(listen);
				listener.IsBackground = true;
				listener.Start();
			}
		}

		private void listen()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (active && words.Length > 0)
				{
					ISpeechRecoResult result = new ISpeechRecoResult();
					result.PhraseInfo.Elements = new ISpeechPhraseElements(words);
					context.RaiseRecognition(result);
				}
			}
		}
	}

	/// <summary>
	/// Raises its events on the thread that made it, through that thread's SynchronizationContext.
	/// </summary>
	public class SpSharedRecoContext
	{
		public event _ISpeechRecoContextEvents_RecognitionEventHandler Recognition;
		private int streamNumber = 0;
		private SynchronizationContext owner = SynchronizationContext.Current ?? new SynchronizationContext();

		public ISpeechRecoGrammar CreateGrammar(object GrammarId)
		{
			return new ISpeechRecoGrammar(this);
		}

		internal void RaiseRecognition(ISpeechRecoResult result)
		{
			owner.Post(delegate {
				if (Recognition != null)
				{
					Recognition(++streamNumber, 0, SpeechRecognitionType.SRTStandard, result);
				}
			}, null);
		}
	}
}
