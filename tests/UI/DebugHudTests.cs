using System.Collections.Generic;
using System.Linq;
using leash.core.debug;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 10: the debug HUD pages, their debug menu switches, and the runtime stats they show.
	public class DebugHudTests
	{
		[Fact]
		public void UIGlobalGivesEachHudPageADebugMenuSwitchThatStartsOff()
		{
			UIRig.Start();

			List<DebugMenuItem> items = new List<DebugMenuItem>();
			Dictionary<string, string> folders = new Dictionary<string, string>();
			DebugMenu.GetDebugMenuItems("Debug HUD", ref items, ref folders);
			Assert.Equal(new[] { "Achievement HUD", "GameObject Count HUD", "Prefabber HUD", "Synergy ID", "Time HUD" },
				items.Select(i => i.Key.Substring("Debug HUD/".Length)).OrderBy(s => s));
			Assert.All(items, i => Assert.False(i.GetBool()));

			DebugMenuItem prefabber = items.Find(i => i.Key == "Debug HUD/Prefabber HUD");
			prefabber.UpdateBoolValue(true);
			Assert.True(DebugMenu.GetBool("Debug HUD/Prefabber HUD"));
			prefabber.UpdateBoolValue(false);
			Assert.False(DebugMenu.GetBool("Debug HUD/Prefabber HUD"));
		}

		[Fact]
		public void TheRuntimeStatsTrackerSamplesFrameTimeAndMemoryEachSecond()
		{
			UIRig.Start();
			RuntimeStatsTracker tracker = new GameObject("Stats").AddComponent<RuntimeStatsTracker>();
			tracker.EnableFPSTracking();
			tracker.EnableMemoryReportTracking();

			StandIn.RunFrames(95);
			Assert.Equal(3, tracker.FrameTime.Count);
			Assert.Equal(1000.0 / 30.0, tracker.FrameTime.Mean, 3);
			Assert.Equal(3, tracker.DirtyMemory.Count);
			Assert.True(tracker.DirtyMemory.LatestSample > 0);
			Assert.True(tracker.UsedManagedMemory.LatestSample > 0);
			Assert.True(SystemMemory.GetSystemMemoryStats().Dirty > 0);
		}
	}
}
