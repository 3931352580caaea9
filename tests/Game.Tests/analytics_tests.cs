// PFSAPI's session and events, flushed to the game server's stand-in; a failed flush keeps the last 30.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

public class analytics_tests
{
	/// <summary>
	/// Reads the events left on disk after a flush. The file is one length-prefixed string holding
	/// JSON whose events list is returned.
	/// </summary>
	static List<object> filed_events()
	{
		using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(host.save_folder, "PFEvents.bin"))))
		{
			return (List<object>)((Dictionary<string, object>)Json.decode(reader.ReadString()))["events"];
		}
	}

	/// <summary>
	/// Each decoded event is a JSON object, so its fields are read by name from a dictionary.
	/// </summary>
	static object field(object e, string name)
	{
		return ((Dictionary<string, object>)e)[name];
	}

	static void pause(bool paused)
	{
		// Sends OnApplicationPause to every object and runs one frame. A pause is what flushes the
		// events in these runs.
		EngineHost.SendToAll("OnApplicationPause", paused);
		host.frames(1);
	}

	[Fact]
	public void a_sessions_events_reach_the_game_server()
	{
		host.reset();
		GameServer.Install();
		bootstrap.start(host.save_folder);
		// Event times must fall within 5 seconds of this moment.
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		host.complete_tutorial();
		level battle = host.start_battle(2).get_level();
		battle.on_unit_passed(battle.hp);
		main.pfsapi.EventStart(2, 2, 5, 0, 0, 0); // the bank window's purchase
		Debug.LogError("boom");
		Debug.LogWarning("hmm");
		pause(true);

		// Expects exactly one device call and one event post for the whole session.
		Assert.Equal(new[] { "/device.php", "/event.php" }, GameServer.paths);
		Dictionary<string, string> form = GameServer.received.Single();
		Assert.Equal("English", form["language"]);
		Assert.Contains("\"currency2\":\"20\"", form["info"]);
		// Six events in order. The 1000 and 1002 events carry the logged error and warning, as
		// their error fields show below.
		Assert.Equal(new long[] { 1, 3, 30, 2, 1000, 1002 }, GameServer.events.Select(e => (long)field(e, "eventID")));
		Assert.All(GameServer.events, e => Assert.Equal(2L, field(e, "sessionID")));
		Assert.All(GameServer.events, e => Assert.InRange((double)field(e, "startTime"), now - 5, now + 5));
		Assert.InRange((double)field(GameServer.events[0], "finishTime"), now - 5, now + 5);
		Assert.Equal(new[] { "0 0", "2 0", "2 0", "2 5", "0 0", "0 0" }, GameServer.events.Select(e => field(e, "p1") + " " + field(e, "p2")));
		Assert.Equal("***ERROR*** boom", field(GameServer.events[4], "error"));
		Assert.Equal("*warning* hmm", field(GameServer.events[5], "error"));
		// A flush the server accepted leaves nothing on disk.
		Assert.Empty(filed_events());

		pause(false);
		// Resuming and pausing again posts one more event, tagged with the next session id, 3.
		pause(true);
		Assert.Equal(3L, field(GameServer.events.Last(), "sessionID"));
		Assert.Equal(7, GameServer.events.Count);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void a_failed_flush_keeps_the_last_30_events_for_the_next_start()
	{
		host.start();
		for (int i = 0; i < 40; i++)
		{
			Debug.LogWarning("w" + i);
		}
		pause(true);
		pause(false);
		Debug.LogError("late");
		pause(true);

		List<object> filed = filed_events();
		// 40 warnings (w0 to w39) plus what followed them make more than 30 events. Only the
		// newest 30 are filed, so the oldest kept is w12 and the last is the error logged after
		// resuming.
		Assert.Equal(30, filed.Count);
		Assert.Equal("*warning* w12", field(filed[0], "error"));
		Assert.Equal("***ERROR*** late", field(filed[29], "error"));

		host.reset(keep_saves: true);
		GameServer.Install();
		bootstrap.start(host.save_folder);
		host.frames(1);
		// On the next start, with the server installed, the filed events are sent first and in
		// their order, and the file is emptied.
		Assert.Equal(filed.Select(e => field(e, "error")), GameServer.events.Select(e => field(e, "error")));
		Assert.Empty(filed_events());
		// The session started while that flush waited for its answer goes with the next one, finished.
		pause(true);
		Assert.Equal(new[] { 1L }, GameServer.events.Skip(30).Select(e => (long)field(e, "eventID")));
		Assert.NotEqual(0.0, (double)field(GameServer.events.Last(), "finishTime"));
	}
}
