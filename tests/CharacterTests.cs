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
			control.LoadFaceXML(LibraryTests.RepoPath("004_Verbot4/Verbot4/IxlerexCharacters/Plain.ccs"));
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

		[Fact]
		public void SpeakingSetsVisemesAndEnds()
		{
			IxlerexCharacterControl control = loadShippedFace();
			IxlerexCharacterCanvas canvas = (IxlerexCharacterCanvas)LibraryTests.Field(control, "canvas");
			ArrayList seen = new ArrayList();
			control.SpeakText("Hello, Bob.");
			DateTime until = DateTime.Now.AddSeconds(10);
			while (DateTime.Now < until && (seen.Count == 0 || canvas.IsSpeaking()))
			{
				if (canvas.IsSpeaking() && !seen.Contains(shownViseme(control)))
				{
					seen.Add(shownViseme(control));
				}
				Thread.Sleep(5);
			}
			Assert.False(canvas.IsSpeaking());
			Assert.True(seen.Count >= 3);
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
			Assert.Equal(2, started);
		}

		[Fact]
		public void VisemeWithoutImageLeavesTheShownOne()
		{
			IxlerexCharacterControl control = loadShippedFace();
			control.SetVisemeImage(3);
			control.SetVisemeImage(99);
			Assert.Equal(3, shownViseme(control));
		}
	}
}
