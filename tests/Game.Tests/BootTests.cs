using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BootTests
	{
		[Fact]
		public void BootReachesTheTitle()
		{
			Harness.Boot();
			Assert.True(MainManager.basicload);
			Assert.True(Object.FindObjectOfType<StartMenu>().enabled);
			Assert.NotNull(MainManager.events);
			Harness.NoErrors();
		}
	}
}
