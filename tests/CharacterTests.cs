/*
 * Exercises the character control against the shipped Plain.ccs face. It covers the face's size
 * and animation list, speaking through the speech voice, animation queueing and refused viseme
 * indices. Private state (the canvas, its current viseme, its animation queue and its thread) is
 * read by reflection through LibraryTests.Field, so renaming those fields breaks these tests.
 * Timing is checked by polling with short sleeps against deadlines.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using JalriRex;
using Xunit;

namespace Verbot4Tests
{
	public class CharacterTests
	{
		private static IxlerexCharacterControl loadShippedFace()
		{
			IxlerexCharacterControl control = new IxlerexCharacterControl();
			control.LoadFaceXML(LibraryTests.RepoPath("Verbot4/Verbot4/IxlerexCharacters/Plain.ccs"));
			return control;
		}

		private static int shownViseme(IxlerexCharacterControl control)
		{
			return (int)LibraryTests.Field(LibraryTests.Field(control, "canvas"), "iCurrentVisemeIndex");
		}

		[Fact]
		public void ShippedFaceSizesTheControlToItsBaseImage()
		{
			IxlerexCharacterControl control = loadShippedFace();
			Assert.Equal(new Size(120, 150), control.CharacterBounds.Size);
			Assert.Equal(new[] { "Greet", "Rest" }, new[] { control.AnimationList[0].Name, control.AnimationList[1].Name });
		}

		/// <summary>
		/// Queues the texts and returns how long the face spoke, from the first viseme shown to the
		/// last time it was speaking, adding the visemes it showed to seen.
		/// </summary>
		private static TimeSpan speak(IxlerexCharacterControl control, ArrayList seen, params string[] texts)
		{
			IxlerexCharacterCanvas canvas = (IxlerexCharacterCanvas)LibraryTests.Field(control, "canvas");
			foreach (string text in texts)
			{
				control.SpeakText(text);
			}
			DateTime first = DateTime.MinValue, last = DateTime.MinValue, until = DateTime.Now.AddSeconds(15);
			// The loop stops after 15 seconds, or once speech has started and then not been seen
			// for 500 ms. Until the first viseme appears, it waits the full deadline for speech to
			// begin.
			while (DateTime.Now < until && (first == DateTime.MinValue || DateTime.Now - last < TimeSpan.FromMilliseconds(500)))
			{
				if (canvas.IsSpeaking())
				{
					last = DateTime.Now;
					first = first == DateTime.MinValue ? last : first;
					if (!seen.Contains(shownViseme(control)))
					{
						seen.Add(shownViseme(control));
					}
				}
				Thread.Sleep(5);
			}
			// This fails if the deadline ended the loop while the canvas was still speaking.
			Assert.False(canvas.IsSpeaking());
			return last - first;
		}

		[Fact]
		public void SpeakingSetsVisemesAndEndsAfterTheLastQueuedText()
		{
			IxlerexCharacterControl control = loadShippedFace();
			ArrayList seen = new ArrayList();
			TimeSpan once = speak(control, seen, "Hello, Bob.");
			Assert.True(seen.Count >= 3);
			TimeSpan twice = speak(control, seen, "Hello, Bob.", "Hello, Bob.");
			// The second text must wait for the first to finish. If the two texts overlapped, or
			// speech ended after the first, the time would stay near once and fail the 1.5 factor.
			Assert.True(twice.TotalMilliseconds > 1.5 * once.TotalMilliseconds, once + " then " + twice);
		}

		[Fact]
		public void PlayedAnimationQueuesItsReturnAnimation()
		{
			IxlerexCharacterControl control = loadShippedFace();
			int started = 0;
			control.OnDebugInfoSend += text => { if (text.StartsWith("Animation State")) started++; };
			control.PlayAnimation("Greet");
			DateTime until = DateTime.Now.AddSeconds(5);
			while (DateTime.Now < until && started < 2)
			{
				Thread.Sleep(20);
			}
			// Two "Animation State" debug messages are expected: one for Greet, and one for the
			// animation it queues to return to.
			Assert.Equal(2, started);
		}

		[Fact]
		public void AnimationWithoutACharacterIsSkipped()
		{
			IxlerexCharacterControl control = new IxlerexCharacterControl();
			object canvas = LibraryTests.Field(control, "canvas");
			control.PlayAnimation("Greet");
			Thread.Sleep(500);
			// With no face loaded, the request must not stay queued, and the animation thread must
			// survive it.
			Assert.Empty((Queue)LibraryTests.Field(canvas, "animationQueue"));
			Assert.True(((Thread)LibraryTests.Field(canvas, "animationThread")).IsAlive);
		}

		[Fact]
		public void VisemeWithoutImageLeavesTheShownOne()
		{
			IxlerexCharacterControl control = loadShippedFace();
			control.SetVisemeImage(3);
			control.SetVisemeImage(99);
			// Index 99 has no image, so the index shown stays at 3.
			Assert.Equal(3, shownViseme(control));
		}
	}
}
