/*
 * Checks that an unknown command or button caption yields an error line and leaves both the frame
 * count and the screen untouched.
 */
using UnityEngine;
using Xunit;

namespace ShipBuilder.Tests {
	public class HostCommandTests : HostTest {
		[Fact]
		public void AnUnknownCommandOrCaptionSaysSoAndChangesNothing() {
			int frame = Time.frameCount;
			Assert.Equal("unknown command 'fly'\n", Run("fly"));
			Assert.Equal("no button 'Launch'\n", Run("click Launch"));
			Assert.Equal(frame, Time.frameCount);
			Assert.StartsWith("[MainMenu]", Run("frames 0"));
		}
	}
}
