using System.Collections;

namespace IxlerexCharacterStudioLibrary
{
	/// <summary>
	/// An Ixlerex character (.ccs): groups of mouth (viseme) images and animations of frames.
	/// Image names are relative to the .ccs file.
	/// </summary>
	public class Character
	{
		public string Name = "";
		public VisemeGroupList VisemeGroups = new VisemeGroupList();
		public AnimationList Animations = new AnimationList();
	}

	public class VisemeGroup
	{
		public string Name = "";
		public VisemeImageList VisemeImages = new VisemeImageList();
	}

	/// <summary>
	/// The image shown for one SAPI viseme id (0 is the closed mouth, and the base size).
	/// </summary>
	public class VisemeImage
	{
		public int VisemeIndex;
		public string ImageResource = "";
	}

	public class Animation
	{
		public string Name = "";
		public FrameList AnimationFrames = new FrameList();
		public bool EnableFrameSpeaking;
		public bool FirstFrameUnderlay;
		public bool HoldLastFrameForSpeak;
		public string ReturnAnimationName = "";
	}

	/// <summary>
	/// One frame: its image, how long it shows in tens of milliseconds, and the viseme group
	/// used for speaking over it.
	/// </summary>
	public class Frame
	{
		public string ImageResource = "";
		public int Duration = 10;
		public string VisemeGroupName = "";
	}

	public class VisemeGroupList : CollectionBase
	{
		public VisemeGroup this[int index] { get { return (VisemeGroup)List[index]; } }
		public int Add(VisemeGroup item) { return List.Add(item); }
	}

	public class VisemeImageList : CollectionBase
	{
		public VisemeImage this[int index] { get { return (VisemeImage)List[index]; } }
		public int Add(VisemeImage item) { return List.Add(item); }
	}

	public class AnimationList : CollectionBase
	{
		public Animation this[int index] { get { return (Animation)List[index]; } }
		public int Add(Animation item) { return List.Add(item); }
	}

	public class FrameList : CollectionBase
	{
		public Frame this[int index] { get { return (Frame)List[index]; } }
		public int Add(Frame item) { return List.Add(item); }
	}
}
