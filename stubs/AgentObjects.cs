// Stand-in for Microsoft Agent (AgentObjects and the AxAgentObjects ActiveX control), a host
// program that isn't here. Characters load from any existing .acs file; the character keeps
// its position, size, visibility, speed, pitch and TTS mode, and prints what it is told to
// say, play, move to or gesture at on standard output.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace AgentObjects
{
	public class IAgentCtlBalloon
	{
		public int Style;
	}

	public class IAgentCtlAudioObject
	{
		/// <summary>
		/// 0: idle. Speech is only printed, so it never stays busy.
		/// </summary>
		public short Status = 0;
	}

	public class IAgentCtlCharacter
	{
		public string Name;
		public bool Visible;
		public short Left;
		public short Top;
		public short Width = 128;
		public short Height = 128;
		public int Speed = -1;
		public int Pitch = -1;
		public string TTSModeID = "";
		public IAgentCtlBalloon Balloon = new IAgentCtlBalloon();

		public IAgentCtlCharacter(string name)
		{
			Name = name;
		}

		private object say(string what)
		{
			Console.WriteLine("[agent " + Name + "] " + what);
			return null;
		}

		public object Show(object Fast) { Visible = true; return null; }
		public object Hide(object Fast) { Visible = false; return null; }
		public object Activate(object State) { return null; }
		public void StopAll(object Types) { say("stop all"); }
		public object Play(string Animation) { return say("play " + Animation); }
		public object GestureAt(short x, short y) { return say("gesture at " + x + " " + y); }

		public object Speak(object Text, object Url)
		{
			if (Speed == -1)
			{
				Speed = 150;
				Pitch = 225;
			}
			return say("speak " + Text);
		}

		public object MoveTo(short x, short y, object Speed)
		{
			Left = x;
			Top = y;
			return say("move to " + x + " " + y);
		}
	}

	public class IAgentCtlCharacters
	{
		private Hashtable characters = new Hashtable();

		public IAgentCtlCharacter this[string CharacterID]
		{
			get { return (IAgentCtlCharacter)characters[CharacterID]; }
		}

		public object Load(string CharacterID, object LoadKey)
		{
			string path = LoadKey.ToString();
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("No agent character file: " + path, path);
			}
			characters[CharacterID] = new IAgentCtlCharacter(CharacterID);
			return null;
		}

		public void Unload(string CharacterID)
		{
			characters.Remove(CharacterID);
		}
	}
}

namespace AxAgentObjects
{
	public class _AgentEvents_ClickEvent
	{
	}

	public class _AgentEvents_DragCompleteEvent
	{
	}

	public delegate void _AgentEvents_ClickEventHandler(object sender, _AgentEvents_ClickEvent e);
	public delegate void _AgentEvents_DragCompleteEventHandler(object sender, _AgentEvents_DragCompleteEvent e);

	/// <summary>
	/// The agent control. Character files are looked for in the folder msagent/chars beside the
	/// program.
	/// </summary>
	public class AxAgent : Control, ISupportInitialize
	{
		public event _AgentEvents_ClickEventHandler ClickEvent;
		public event _AgentEvents_DragCompleteEventHandler DragComplete;

		public AgentObjects.IAgentCtlCharacters Characters = new AgentObjects.IAgentCtlCharacters();
		public AgentObjects.IAgentCtlAudioObject AudioOutput = new AgentObjects.IAgentCtlAudioObject();
		public AxHost.State OcxState;
		public ContainerControl ContainingControl;

		public object GetOcx()
		{
			return this;
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
