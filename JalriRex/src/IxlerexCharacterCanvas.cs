/*
 * Draws a character face from bitmaps, showing either a mouth image (viseme) from the current
 * viseme group or the frames of a queued animation. LoadFaceXML reads the character description
 * and builds two lookup tables: per-group viseme images and per-animation frame lists, which share
 * bitmaps loaded from the same resource name. A background thread takes animation names from a
 * synchronized queue, steps through their frames with timed sleeps, and coordinates with speech
 * through the characterState flags. It waits out speech before an animation that does not allow
 * it, and holds the last frame while speech goes on. Painting reads the fields the other threads
 * set (state, viseme index, group name, frame bitmap) and draws through an off-screen buffer when
 * one is usable.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Collections;

using SpeechLib;

using Ixlerex.General.Toolbox;
using Ixlerex.Verbot4;

using IxlerexCharacterStudioLibrary;

namespace JalriRex
{
	/// <summary>
	/// Used as bit flags: Speaking and Animating are combined with | and &amp; and can both be on
	/// (value 3); without a Flags attribute, ToString in the debug output prints that combination
	/// as "3".
	/// </summary>
	public enum CharacterState
	{
		Default   = 0, // No Speaking or Animating
		Speaking  = 1, // On if Speak or Speak Stream (including after animation with no return specified is called)
		Animating = 2, // On from beginning to end of Animation
	}

	/// <summary>
	/// Summary description for IxlerexCharacterCanvas.
	/// </summary>
	public partial class IxlerexCharacterCanvas : System.Windows.Forms.UserControl
	{
		public delegate void ClientResizeNeeded(int width, int height);
		public event ClientResizeNeeded OnClientResizeNeeded;

		public delegate void DebugInfoSend(string stDebug);
		public event DebugInfoSend OnDebugInfoSend;

		/// <summary>
		/// Raised on the animation thread when an animation that bars frame speaking starts holding
		/// its last frame, so a listener can wake a sleeping speak thread.
		/// </summary>
		public delegate void InterruptSpeakThreadRequest();
		public event InterruptSpeakThreadRequest OnInterruptSpeakThreadRequest;

		public XMLToolbox XmlToolbox;

		/// <summary>
		/// Model types handed to XMLToolbox together with Character in the constructor.
		/// </summary>
		Type[] types = new Type[] {	typeof(Character),
								   typeof(VisemeGroup),
								   typeof(VisemeGroupList),
								   typeof(VisemeImage),
								   typeof(VisemeImageList),
								   typeof(Animation),
								   typeof(IxlerexCharacterStudioLibrary.AnimationList),
								   typeof(Frame),
								   typeof(IxlerexCharacterStudioLibrary.FrameList)
		};

		/// <summary>
		/// -1 makes OnPaint draw the animation frame bitmap only; 0 or more selects an image from
		/// the current viseme group. The animation loop sets -1 at the start of each animation and
		/// 0 at its end.
		/// </summary>
		int iCurrentVisemeIndex = -1;
		bool bCurrentAnimationFirstFrameUnderlay = false;
		string stCurrentVisemeGroupName = "Default";
		bool bCurrentAnimationAllowsSpeak = false;
		/// <summary>
		/// True while the animation loop keeps an animation's last frame up for speech; CanSpeak
		/// reads it to let the speak thread start.
		/// </summary>
		bool bHoldingOnLastFrameForSpeak = false;

		bool bStrechToFit = false;
		public bool AnimationEnabled = false;

		CharacterState characterState;

		/// <summary>
		/// Synchronized because PlayAnimation callers and the animation thread, which also enqueues
		/// return animations, touch it from different threads.
		/// </summary>
		System.Collections.Queue animationQueue = System.Collections.Queue.Synchronized(new System.Collections.Queue());
		Bitmap animationUnderlayBitmap;
		string faceCurrentBasePath = "";
		Bitmap bitmapToShow;

		/// <summary>
		/// Maps viseme group name to a Hashtable of viseme index to Bitmap; faceAnimationIndex maps
		/// lower-cased animation name to its AnimationFrameImageList. loadImages replaces both on
		/// each load.
		/// </summary>
		Hashtable faceVisemeGroupImageIndex;
		Hashtable faceAnimationIndex;

		Thread animationThread;		
		Character characterCurrent;

		private bool bUseDoubleBuffer = true;

		Rectangle characterBounds;

		private GraphicsDoubleBuffer graphicsDoubleBuffer = null;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The buffer is first sized to the control's size at construction and recreated on resize
		/// or paint. characterBounds is captured only here.
		/// </summary>
		public IxlerexCharacterCanvas(bool bAnimationEnabled)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			graphicsDoubleBuffer = new GraphicsDoubleBuffer();

			graphicsDoubleBuffer.CreateDoubleBuffer(CreateGraphics(), Width, Height);

			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			XmlToolbox = new XMLToolbox(typeof(Character), types);           

			faceVisemeGroupImageIndex = new Hashtable();
			faceAnimationIndex = new Hashtable();

			this.AnimationEnabled = bAnimationEnabled;

			if (AnimationEnabled)
			{
				StartAnimationThread();
			}

			characterBounds = Bounds;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Ends the animation thread's loop.
			AnimationEnabled = false;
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
			components = new System.ComponentModel.Container();
		}
		#endregion

		private void raiseOnInterruptSpeakThreadRequestEvent()
		{
			if (OnInterruptSpeakThreadRequest != null)
			{
				OnInterruptSpeakThreadRequest();
			}
		}

		private void sendDebugInfo(string stDebug)
		{
			if (OnDebugInfoSend != null)
			{
				OnDebugInfoSend(stDebug);
			}
		}

		/// <summary>
		/// The ?: applies to the whole &amp;&amp; chain, so the result is false only when an
		/// animation is running, it bars frame speaking, and its last frame is not being held.
		/// Example: Animating on, allows-speak false, holding false gives false; once the loop sets
		/// holding, it gives true.
		/// </summary>
		public bool CanSpeak
		{
			get
			{
				bool canSpeak = !bCurrentAnimationAllowsSpeak && !bHoldingOnLastFrameForSpeak && (characterState & CharacterState.Animating) == CharacterState.Animating ? false : true;
				return canSpeak;
			}
		}

		/// <summary>
		/// An id missing from the current group's table leaves the index unchanged and causes no
		/// repaint.
		/// </summary>
		public void SetVisemeImage(int visemeId)
		{
			if(faceVisemeGroupImageIndex[stCurrentVisemeGroupName] != null)
			{
				Hashtable visemeGroupImageIndex = (Hashtable) faceVisemeGroupImageIndex[stCurrentVisemeGroupName];
				if( visemeGroupImageIndex[visemeId] != null)
				{
					iCurrentVisemeIndex = visemeId;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Null or empty falls back to "Default", the group used outside animations; the animation
		/// loop resets to it by passing "".
		/// </summary>
		public void SetVisemeGroup(string stVisemeGroupName)
		{
			if (stVisemeGroupName == null || stVisemeGroupName == "")
			{
				stVisemeGroupName = "Default";
			}
			stCurrentVisemeGroupName = stVisemeGroupName;
		}

		/// <summary>
		/// Background thread, so it does not keep the process alive; its loop runs until
		/// AnimationEnabled is cleared.
		/// </summary>
		public void StartAnimationThread()
		{
			animationThread = new Thread(new ThreadStart(this.animationThreadLoop));
			animationThread.IsBackground = true;
			animationThread.Start();
		}

		/// <summary>
		/// Turning speech off keeps only the Animating bit, leaving any running animation's state
		/// intact.
		/// </summary>
		public void SetSpeaking(bool bSpeakingOn)
		{
			if (bSpeakingOn)
			{
				characterState = characterState | CharacterState.Speaking;
			}
			else
			{
				characterState = characterState & CharacterState.Animating;
			}
		}

		public bool IsSpeaking()
		{
			return ((characterState & CharacterState.Speaking) == CharacterState.Speaking);
		}

		/// <summary>
		/// Lower-cased to match the keys loadImages stores.
		/// </summary>
		public void PlayAnimation(string stAnimationName)
		{
			animationQueue.Enqueue(stAnimationName.ToLower());
		}

		// Loads corresond character anim set and optional image resources
		public void LoadFaceXML(string stFullFaceXmlPath)
		{
			characterCurrent = (Character) XmlToolbox.LoadXML(stFullFaceXmlPath);
			updateFaceCurrentBasePath(stFullFaceXmlPath); // needed for image resources with relative paths

			// Must follow updateFaceCurrentBasePath, because loadImage prefixes every resource
			// name with that base path; SetVisemeImage(0) then works only once the tables exist.
			loadImages();
			SetVisemeImage(0);
		}


		/// <summary>
		/// Peeks so the name stays queued while waiting. If the animation bars frame speaking, it
		/// polls in 100 ms steps until Speaking is cleared (by the voice's end-of-stream handler).
		/// Unknown names are dequeued at once. It also sets bCurrentAnimationAllowsSpeak before the
		/// loop sets Animating, which CanSpeak depends on.
		/// </summary>
		private string PeekWaitIfNecessaryAndDequeue()
		{
			string animationName = animationQueue.Peek().ToString();

			AnimationFrameImageList animationFrameImageList = (AnimationFrameImageList) faceAnimationIndex[animationName];
			if (animationFrameImageList != null)
			{
				bCurrentAnimationAllowsSpeak = animationFrameImageList.BaseAnimationObject.EnableFrameSpeaking;
				if (!bCurrentAnimationAllowsSpeak)
				{
					if (IsSpeaking())
					{
						sendDebugInfo("Animation " + animationName + " in Queue Doesn't Allow Speach. Waiting.");
					}
					while (IsSpeaking())
					{
						Thread.Sleep(100);
					}
				}
			}

			return (animationQueue.Dequeue().ToString());
		}

		/// <summary>
		/// Polls the queue every 100 ms and plays entries in order until AnimationEnabled turns
		/// false.
		/// </summary>
		private void animationThreadLoop()
		{
			while (AnimationEnabled)
			{
				while (animationQueue.Count > 0)
				{
					// Peek name and wait for any non-frame speaking to stop speaking
					string animationName = PeekWaitIfNecessaryAndDequeue();

					AnimationFrameImageList animationFrameImageList = (AnimationFrameImageList) faceAnimationIndex[animationName];
					if(animationFrameImageList != null)
					{
						// With underlay on, the first frame is drawn beneath every later frame by
						// drawBitmapToShow.
						bCurrentAnimationFirstFrameUnderlay = animationFrameImageList.BaseAnimationObject.FirstFrameUnderlay;
						if (bCurrentAnimationFirstFrameUnderlay && animationFrameImageList.Count > 0) 
						{
							animationUnderlayBitmap = animationFrameImageList[0].ImageBitmap;
						}
						else
						{
							animationUnderlayBitmap = null;
						}

						characterState = characterState | CharacterState.Animating;
						sendDebugInfo("Animation State: " + characterState.ToString());

						// -1 routes OnPaint to drawBitmapToShow for each frame of the animation.
						iCurrentVisemeIndex = -1;

						bHoldingOnLastFrameForSpeak = false;

						foreach (FrameImage frameImage in animationFrameImageList) 
						{
							SetVisemeGroup(frameImage.BaseFrameObject.VisemeGroupName);
							bitmapToShow = frameImage.ImageBitmap;
							Invalidate();
							// Duration is in 10 ms units: a duration of 25 shows the frame for 250
							// ms.
							Thread.Sleep(frameImage.BaseFrameObject.Duration * 10);
						}

						// When an animation asks to hold its last frame and bars frame speaking,
						// holding is marked so CanSpeak turns true. The speak thread's sleep is
						// then interrupted so queued text can start. If Speaking is not yet set
						// after the 1 ms pause, no hold happens.
						if ((animationFrameImageList.Count > 0) && animationFrameImageList.BaseAnimationObject.HoldLastFrameForSpeak)
						{
							if (!animationFrameImageList.BaseAnimationObject.EnableFrameSpeaking && !IsSpeaking())
							{
								bHoldingOnLastFrameForSpeak = true;
								sendDebugInfo("Interrupting Speak Thread Sleep for speaking on last frame.");
								raiseOnInterruptSpeakThreadRequestEvent();
								// to stop thread.sleep() in the call in another thread
								Thread.Sleep(1);
							}
							if (IsSpeaking())
							{
								// Maintain display of last image frame until characterSpeakThread Sets Speaking to false
								sendDebugInfo("Holding Frame for speaking.");

								bHoldingOnLastFrameForSpeak = true;

								// Redraws the last frame and its viseme group, then waits in 10 ms
								// steps until the speak side clears Speaking.
								FrameImage frameImage = animationFrameImageList[animationFrameImageList.Count - 1];
								SetVisemeGroup(frameImage.BaseFrameObject.VisemeGroupName);
								bitmapToShow = frameImage.ImageBitmap;
								Invalidate();

								while (IsSpeaking())
								{
									Thread.Sleep(10);
								}
							}
						}

						bHoldingOnLastFrameForSpeak = false;

						// The return animation goes to the back of the queue, so names already
						// queued play before it.
						if(animationFrameImageList.BaseAnimationObject.ReturnAnimationName != null && 
							animationFrameImageList.BaseAnimationObject.ReturnAnimationName != "")
						{
							PlayAnimation(animationFrameImageList.BaseAnimationObject.ReturnAnimationName);
						}
					}

					// Back to viseme 0 of the Default group after every dequeued name, even one
					// with no matching animation.
					iCurrentVisemeIndex = 0;

					// Clears only the Animating bit; speech that goes on keeps Speaking until its
					// end-of-stream handler clears it.
					characterState = characterState & CharacterState.Speaking;

					SetVisemeGroup("");

					Invalidate();
				}
				Thread.Sleep(100);
			}
		}

		// This is all for file resource, so change to reflect full file model if req'd
		private void updateFaceCurrentBasePath(string stXmlFullFilePath)
		{
			// Keeps the trailing separator: "dir\face.xml" gives "dir\". With no separator, the
			// previous base path stays, and while it is empty loadImage loads nothing.
			int lastPathDelim = stXmlFullFilePath.LastIndexOf(Path.DirectorySeparatorChar);
			if (lastPathDelim != -1)
			{
				faceCurrentBasePath = stXmlFullFilePath.Substring(0, lastPathDelim + 1);
			}
		}

		/// <summary>
		/// When buffering, the background goes into the buffer's Graphics so it is composed with
		/// the face before Render copies it to the screen.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) 
		{
			if(UseDoubleBuffer && !graphicsDoubleBuffer.CanDoubleBuffer())
			{
				// in case paint comes in prior to resize event
				recreateDoubleBuffer();
			}
			Graphics g = null;
			if(UseDoubleBuffer)
			{ 
				g = graphicsDoubleBuffer.g;
			}
			else
			{
				g = pevent.Graphics;
			}

			PaintEventArgs myPaintEventArgs = new PaintEventArgs(g, pevent.ClipRectangle);
			// Draw the background with the operating system to maintain
			// the same color as the dialog. 
			base.OnPaintBackground(myPaintEventArgs);
		}

		/// <summary>
		/// Resets transform and clip to the whole client area before drawing. Unless stretching,
		/// the draw rectangle takes the size of the group's index-0 image. Exceptions are written
		/// to the console instead of propagating out of the paint handler.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				if(UseDoubleBuffer && !graphicsDoubleBuffer.CanDoubleBuffer())
				{
					// in case paint comes in prior to resize event
					recreateDoubleBuffer();
				}
				
				Graphics g = null;
				if(UseDoubleBuffer)
				{ 
					g = graphicsDoubleBuffer.g;
				}
				else
				{
					g = e.Graphics;
				}

				if(g != null)
				{
					g.Transform = new System.Drawing.Drawing2D.Matrix();
					g.Clip = new Region(ClientRectangle);
					RectangleF ourClipBounds = g.ClipBounds;
					if(iCurrentVisemeIndex >= 0)
					{
						if(faceVisemeGroupImageIndex[stCurrentVisemeGroupName] != null)
						{
							Hashtable visemeGroupImageIndex = (Hashtable) faceVisemeGroupImageIndex[stCurrentVisemeGroupName];
							if(visemeGroupImageIndex != null)
							{
								if(visemeGroupImageIndex.Count > 0)
								{
									if(!bStrechToFit)
									{
										ourClipBounds = new RectangleF(ourClipBounds.Location, ((Bitmap) visemeGroupImageIndex[0]).Size);
									}

									sendDebugInfo("Character State on Paint: " + characterState.ToString());

									// During an animation with a viseme index of 0 or more (speech
									// over a held frame), the frame is drawn and the current mouth
									// image is laid over it.
									if ( (characterState & CharacterState.Animating) == CharacterState.Animating)
									{
										drawBitmapToShow(g, ourClipBounds);
									}
									else
									{
										// Draw Viseme Image Zero
										if(iCurrentVisemeIndex != 0)
										{
											// Skipped for index 0 because the overlay step below
											// draws that same image.
											g.DrawImage((Bitmap) visemeGroupImageIndex[0], ourClipBounds);
										}
									}
			
									// Draw Current Viseme Image for Group
									if (visemeGroupImageIndex.Count > iCurrentVisemeIndex)
									{
										g.DrawImage((Bitmap) visemeGroupImageIndex[iCurrentVisemeIndex], ourClipBounds);
									}
								}
							}
						}
						else
						{
							sendDebugInfo("Invalid Viseme Group Name: " + stCurrentVisemeGroupName);
						}
					}
					else 
					{
						// Index -1: only the animation frame (and underlay) is drawn.
						drawBitmapToShow(g, ourClipBounds);
					}
					if(UseDoubleBuffer)
					{
						Graphics offscreenGraphics = CreateGraphics();
						// Copies the finished off-screen image to the control through a fresh
						// Graphics, which is disposed right after.
						graphicsDoubleBuffer.Render(offscreenGraphics);
						offscreenGraphics.Dispose();
					}
				}
			}
			catch ( Exception exp)
			{
				System.Console.WriteLine("Paint method exception: " + exp.ToString());
			}
		}

		/// <summary>
		/// Adds the Location of the control and each parent up to, but not including, the form.
		/// Example: a control at (5,5) inside a panel at (10,20) on the form gives (15,25), with
		/// the control's own size.
		/// </summary>
		public Rectangle GetFormRelativeBounds(Control control)
		{
			Control curControl = control;
			Control form = control.FindForm();
			int xLocation = 0;
			int yLocation = 0;
			while (curControl != form)
			{
				xLocation += curControl.Location.X;
				yLocation += curControl.Location.Y;
				curControl = curControl.Parent;
			}
			return new Rectangle(xLocation, yLocation, control.Bounds.Width, control.Bounds.Height);
		}

		/// <summary>
		/// Underlay first, then the current frame on top. Without stretching, each is drawn at its
		/// own bitmap size from the same origin.
		/// </summary>
		private void drawBitmapToShow(Graphics g, RectangleF rect)
		{
			if (bCurrentAnimationFirstFrameUnderlay && animationUnderlayBitmap != null) 
			{
				if (!bStrechToFit)
				{
					rect = new RectangleF(rect.Location, animationUnderlayBitmap.Size);
				}
				g.DrawImage(animationUnderlayBitmap, rect);
			}
			if (BitmapToShow != null)
			{
				if (!bStrechToFit)
				{
					rect = new RectangleF(rect.Location, BitmapToShow.Size);
				}
				g.DrawImage(BitmapToShow, rect);
			}
		}

		/// <summary>
		/// The setter repaints; the animation thread writes the field directly and calls Invalidate
		/// itself.
		/// </summary>
		public Bitmap BitmapToShow
		{
			get
			{
				return bitmapToShow;
			}
			set
			{
				bitmapToShow = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Builds fresh tables on each load. loadedBitmapsIndex lives only for this call, so
		/// bitmaps are shared by resource name within one character, not across loads. resizeCanvas
		/// is given the index-0 image of every group in turn.
		/// </summary>
		private void loadImages()
		{
			if (characterCurrent != null)
			{
				Hashtable loadedBitmapsIndex = new Hashtable();
				faceVisemeGroupImageIndex = new Hashtable();
				faceAnimationIndex = new Hashtable(); 

				// Setup Hashtable for select groups based on name in visemeImage
				// VisemeGroup and fill in Viseme Hashtable by viseme index

				foreach (VisemeGroup visemeGroup in characterCurrent.VisemeGroups)
				{
					Hashtable imageIndex = new Hashtable();
					foreach (VisemeImage visemeImage in visemeGroup.VisemeImages)
					{
						// Reuse any images by filename
						Bitmap remapFile = GetLoadedImage(loadedBitmapsIndex, visemeImage.ImageResource);
						imageIndex[visemeImage.VisemeIndex] = remapFile;
						// catch this on the first one after load, since it's the base size for all other sizes
						if (visemeImage.VisemeIndex == 0)
						{
							resizeCanvas(remapFile);
						}
					}
					faceVisemeGroupImageIndex[visemeGroup.Name] = imageIndex;
				}

				// Build index of frame images
				foreach (IxlerexCharacterStudioLibrary.Animation animation in characterCurrent.Animations)
				{
					AnimationFrameImageList frameImageIndex = new AnimationFrameImageList(animation, animation.AnimationFrames.Count);
					foreach (IxlerexCharacterStudioLibrary.Frame frame in animation.AnimationFrames)
					{
						// Reuse any images by filename
						Bitmap remapFile = GetLoadedImage(loadedBitmapsIndex, frame.ImageResource);
						FrameImage frameImage = new FrameImage(remapFile, frame);
						frameImageIndex.Add(frameImage);
					}
					// Keys are lower-cased to match PlayAnimation; names equal after lower-casing
					// overwrite earlier entries.
					faceAnimationIndex[animation.Name.ToLower()] = frameImageIndex;
				}
			}
		}

		/// <summary>
		/// Caches by resource string. A null result is not cached, so a missing file is tried again
		/// at each reference.
		/// </summary>
		private Bitmap GetLoadedImage(Hashtable loadedBitmapsIndex, string stFileName)
		{
			Bitmap loadResult = (Bitmap) loadedBitmapsIndex[stFileName];
			if (loadResult == null)
			{
				loadResult = loadImage(stFileName, 0, 0);
				if (loadResult != null)
				{
					loadedBitmapsIndex[stFileName] = loadResult; // dups hashtable data back into newly loaded list rather than reloding
				}
			}
			return loadResult;
		}

		/// <summary>
		/// Returns null when no base path is set or the file does not exist. Load exceptions are
		/// shown in a message box and also yield null. Callers pass 0, 0 for the sizes.
		/// </summary>
		private Bitmap loadImage(string fileName, int xSize, int ySize)
		{
			Bitmap result = null;
			try
			{
				string fullFileName = faceCurrentBasePath + fileName;
				if (faceCurrentBasePath != null && faceCurrentBasePath != "" && File.Exists(fullFileName))
				{
					result = (Bitmap) IxlerexCharacterStudioLibrary.Toolbox.GetImage(fullFileName, xSize, ySize);
				}
			}
			catch (Exception exp)
			{
				MessageBox.Show(exp.ToString());
			}			
			return result;
		}

		private void recreateDoubleBuffer()
		{
			graphicsDoubleBuffer.CreateDoubleBuffer(CreateGraphics(), Width, Height);
			Invalidate();
		}

		public bool UseDoubleBuffer
		{
			get
			{
				// True only when buffering is requested, a buffer object exists and it reports it
				// can double-buffer; otherwise painting goes straight to the control's Graphics.
				return bUseDoubleBuffer && graphicsDoubleBuffer != null && graphicsDoubleBuffer.CanDoubleBuffer();
			}
			set
			{
				bUseDoubleBuffer = value;
			}
		}
		/// <summary>
		/// Rebuilds the buffer at the new size before base handling so later paints use matching
		/// dimensions.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			// cause flicker, but shouldn't occur too often
			// to avoid corruption
			recreateDoubleBuffer();
			base.OnResize(e);
		}

		public IxlerexCharacterStudioLibrary.Character CharacterCurrent
		{
			get { return characterCurrent; }
		}

		public Rectangle CharacterBounds
		{
			get { return characterBounds; }
		}

	}

	/// <summary>
	/// ArrayList with a typed indexer; foreach in the animation loop casts each element to
	/// FrameImage. BaseAnimationObject supplies the flags the loop reads (underlay, speaking, hold,
	/// return name).
	/// </summary>
	public class AnimationFrameImageList : ArrayList
	{
		public IxlerexCharacterStudioLibrary.Animation BaseAnimationObject;

		public AnimationFrameImageList(IxlerexCharacterStudioLibrary.Animation baseAnimationObject, int initialSize) : base(initialSize)
		{
			BaseAnimationObject = baseAnimationObject;
		}

		public new FrameImage this[int index] 
		{
			get 
			{
				return (FrameImage) base[index];
			}

			set 
			{
				base[index] = value;
			}
		}
	}

	/// <summary>
	/// Pairs a loaded bitmap with its frame data, which supplies the frame's viseme group name and
	/// duration.
	/// </summary>
	public class FrameImage
	{
		public Bitmap ImageBitmap;
		public IxlerexCharacterStudioLibrary.Frame BaseFrameObject;

		public FrameImage(Bitmap srcBmp, IxlerexCharacterStudioLibrary.Frame baseObject)
		{
			ImageBitmap = srcBmp;
			BaseFrameObject = baseObject;
		}
	}
}
