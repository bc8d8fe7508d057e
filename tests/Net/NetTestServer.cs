using System;
using GameServer;
using leash.core.config;
using UnityEngine;

namespace Pets.Tests.Net
{
	// The game server stand-in, started once for the net tests, and the game's settings pointed at it.
	public static class NetTestServer
	{
		private static GameServerStandIn s_Server;

		public static GameServerStandIn Start()
		{
			Pets.Tests.TestEngine.Fresh();
			s_Server = Pets.Tests.TestEngine.Server;
			return s_Server;
		}

		public static void PointGameAt(GameServerStandIn server)
		{
			Pets.Tests.TestEngine.PointGameAt(server);
		}

		// Runs frames (and lets the network answer) until the condition holds, or fails after a few seconds.
		public static void RunUntil(Func<bool> condition)
		{
			Pets.Tests.TestEngine.RunUntil(condition, 10);
		}
	}
}
