/*
 * Wraps the canvas and drives it from a SAPI voice through SpeechLib. Text given to SpeakText is
 * queued, and a background speak thread waits until the canvas reports CanSpeak. It then marks the
 * canvas Speaking and starts asynchronous speech. Viseme events pick the mouth image, and the
 * end-of-stream event clears Speaking, which releases the animation thread's waits. The canvas can
 * wake the speak thread's sleeps through an event when an animation holds its last frame for
 * speech.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

using SpeechLib;

using IxlerexCharacterStudioLibrary;

namespace JalriRex
{
	/// <summary>
	/// Summary description for IxlerexCharacterControl
	/// </summary>
	public class IxlerexCharacterControl : System.Windows.Forms.UserControl
	{
		public delegate void ClientResizeNeeded(int width, int height);
		public event ClientResizeNeeded OnClientResizeNeeded;

		public delegate void DebugInfoSend(string stDebug);
		public event DebugInfoSend OnDebugInfoSend;

		Queue speakQueue;

		Thread speakThread;

		SpVoice voice;

		private IxlerexCharacterCanvas canvas;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The canvas is created with its animation thread running, and all events are wired before
		/// the speak thread starts.
		/// </summary>
		public IxlerexCharacterControl()
		{
			InitializeComponent();

			canvas = new IxlerexCharacterCanvas(true);
			canvas.Dock = DockStyle.Fill;
			canvas.OnClientResizeNeeded += new IxlerexCharacterCanvas.ClientResizeNeeded(Canvas_OnClientResizeNeeded);
			canvas.OnDebugInfoSend += new IxlerexCharacterCanvas.DebugInfoSend(Canvas_OnDebugInfoSend);
			canvas.OnInterruptSpeakThreadRequest += new IxlerexCharacterCanvas.InterruptSpeakThreadRequest(canvas_OnInterruptSpeakThreadRequest);
			Controls.Add(canvas);

			speakQueue = Queue.Synchronized(new Queue());

			voice = new SpVoiceClass();
			voice.Viseme += new _ISpeechVoiceEvents_VisemeEventHandler(voice_Viseme);
			voice.Phoneme += new _ISpeechVoiceEvents_PhonemeEventHandler(voice_Phoneme);
			voice.Bookmark += new _ISpeechVoiceEvents_BookmarkEventHandler(voice_Bookmark);
			voice.EndStream += new _ISpeechVoiceEvents_EndStreamEventHandler(voice_EndStream);

			StartSpeakThread();
		}

		/// <summary>
		/// Null until a character has been loaded.
		/// </summary>
		public AnimationList AnimationList
		{
			get 
			{
				AnimationList animationList = null;

				if (canvas.CharacterCurrent != null)
				{
					animationList = canvas.CharacterCurrent.Animations;
				}

				return animationList;
			}
		}

		public Rectangle CharacterBounds
		{
			get { return canvas.CharacterBounds; }
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// IxlerexAgentControl
			// 
			this.Name = "IxlerexAgentControl";

		}
		#endregion

		/// <summary>
		/// Thread.Interrupt makes a sleeping speak thread throw ThreadInterruptedException, which
		/// both sleep loops catch. If the thread is not blocked, the interrupt lands at its next
		/// sleep.
		/// </summary>
		private void interruptSpeakThread()
		{
			speakThread.Interrupt();
		}

		public void StartSpeakThread()
		{
			speakThread = new Thread(new ThreadStart(this.speakThreadLoop));			
			speakThread.IsBackground = true;
			speakThread.Start();
		}

		public void PlayAnimation(string stAnimationName)
		{
			canvas.PlayAnimation(stAnimationName);
		}

		// Loads corresond character anim set and optional image resources
		public void LoadFaceXML(string stFullXmlFilePath)
		{
			canvas.LoadFaceXML(stFullXmlFilePath);
		}

		public void SetVisemeImage(int visemeId)
		{
			canvas.SetVisemeImage(visemeId);
		}

		public void SetVisemeImage(string stVisemeGroupName, int visemeId)
		{
			canvas.SetVisemeGroup(stVisemeGroupName);
			canvas.SetVisemeImage(visemeId);
		}

		private void Canvas_OnClientResizeNeeded(int width, int height)
		{
			if (OnClientResizeNeeded != null)
			{
				OnClientResizeNeeded(width, height);
			}
		}

		public ISpeechObjectTokens GetVoices()
		{
			return (voice.GetVoices("", ""));
		}

		/// <summary>
		/// Runs for the life of the process as a background thread. Because speech is asynchronous,
		/// the next queued text can be handed to the voice while earlier text is still playing.
		/// </summary>
		private void speakThreadLoop() 
		{
			while (true)
			{
				while (speakQueue.Count > 0)
				{
					sleepWhileAnimatingNonSpeechFrames();
					// Note, this introduces a potential delay (sleep) in the actual speaking.
					textToSpeech(speakQueue.Dequeue().ToString());
				}
				try
				{
					Thread.Sleep(100);
				}
				catch (ThreadInterruptedException) // Interruption allowed by animation (after no-speech frame begins)
				{ }
			}
		}

		/// <summary>
		/// Re-checks CanSpeak every 100 ms, or sooner when the canvas interrupts the sleep.
		/// </summary>
		private void sleepWhileAnimatingNonSpeechFrames()
		{
			while (!canvas.CanSpeak)
			{
				try 
				{
					Thread.Sleep(100);
				}
				catch (ThreadInterruptedException) // Interruption allowed by animation (after no-speech frame begins)
				{ }
			}
		}

		private void textToSpeech(string stTextToSpeak)
		{
			// Method is already in its own speak thread, so speech is started asynchronously here.
			try
			{
				// Speaking is set before Speak so that CanSpeak and the animation thread see
				// speech at once, before any viseme event arrives.
				canvas.SetSpeaking(true);

				try
				{
					voice.Speak(stTextToSpeak, SpeechVoiceSpeakFlags.SVSFlagsAsync );
				}
				catch (Exception exp)
				{
					// Nothing is spoken, so no end of stream will clear the flag.
					canvas.SetSpeaking(false);
					MessageBox.Show(exp.ToString());
				}
			} 
			catch (Exception exp)
			{
				MessageBox.Show("Speak error:\r\n" + exp.ToString(), "SimpleTTS", MessageBoxButtons.OK, MessageBoxIcon.Stop); 
			}
		}

		/// <summary>
		/// Picks a voice by its position in the list returned by GetVoices.
		/// </summary>
		public void SetSpeechObjectToken(int iVoice)
		{
			ISpeechObjectTokens voices = voice.GetVoices("","");
			SetSpeechObjectToken(voices.Item(iVoice));
		}

		public void SetSpeechObjectToken(SpObjectToken voice)
		{
			if( this.voice != null )
			{
				try
				{
					this.voice.Voice = voice;
				}
				catch ( Exception err )
				{
					MessageBox.Show("SetSpeechObjectToken Error: " + err.ToString());
				}
			}
		}

		public void SpeakText(string stTextToSpeak)
		{
			speakQueue.Enqueue(stTextToSpeak);
		}

		/// <summary>
		/// Turns the enum name into a number from the text after its last underscore, for example
		/// "SVP_7" becomes 7. A failed parse leaves 0. Speaking is set again here, so each viseme
		/// event reasserts Speaking for the canvas.
		/// </summary>
		private void voice_Viseme(int StreamNumber, object StreamPosition, int Duration, SpeechVisemeType NextVisemeId, SpeechVisemeFeature Feature, SpeechVisemeType CurrentVisemeId)
		{
			string stViseme = CurrentVisemeId.ToString();
			int iViseme = 0;
			canvas.SetSpeaking(true);

			try
			{
				int underscorePos = stViseme.LastIndexOf("_");
				string stTrimmedViseme = stViseme.Substring(underscorePos + 1);
				iViseme = Int32.Parse(stTrimmedViseme);
			}
			catch
			{}

			SetVisemeImage(iViseme);
		}

		private void voice_Phoneme(int StreamNumber, object StreamPosition, int Duration, short NextPhoneId, SpeechVisemeFeature Feature, short CurrentPhoneId)
		{
		}

		private void voice_Bookmark(int StreamNumber, object StreamPosition, string Bookmark, int BookmarkId)
		{
		}

		/// <summary>
		/// Clearing Speaking releases the animation loop's wait for speech and ends a held last
		/// frame.
		/// </summary>
		private void voice_EndStream(int StreamNumber, object StreamPosition)
		{
			canvas.SetSpeaking(false);
		}
      
		private void Canvas_OnDebugInfoSend(string stDebug)
		{
			sendDebugInfo(stDebug);
		}

		private void sendDebugInfo(string stDebug)
		{
			if (OnDebugInfoSend != null)
			{
				OnDebugInfoSend(stDebug);
			}
		}

		/// <summary>
		/// Raised on the canvas's animation thread, so the interrupt is issued from that thread.
		/// </summary>
		private void canvas_OnInterruptSpeakThreadRequest()
		{
			interruptSpeakThread();
		}
   }
}
