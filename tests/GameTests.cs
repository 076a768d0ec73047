/*
 * Tests that play the scene frame by frame while acting as the game's server over a loopback TCP
 * listener. Most tests load the scene and step frames until the game connects. They accept it,
 * learn the player id from its join line, then send tab-separated lines and step until the
 * expected effect appears. The frame counter, the line buffer and a single per-test deadline are
 * shared by every helper. StepUntil is the only way the tests wait.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The example's scene, stepped frame by frame; each test plays the development server on the port
// the game names. The engine's state is static, so the tests share one class and run one at a time.
public class GameTests : IDisposable
{
	/// <summary>
	/// Started in the constructor and stopped in Dispose; the refused-join test stops it before
	/// loading so the game's first connect fails.
	/// </summary>
	private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 8184);
	/// <summary>
	/// xUnit builds a new instance per test, so all StepUntil waits in one test share this single
	/// ten-second budget.
	/// </summary>
	private readonly DateTime end = DateTime.Now.AddSeconds(10);
	private TcpClient client;
	/// <summary>
	/// Holds bytes already read but not yet split into lines; Join clears it so leftovers from a
	/// closed connection are not read as the new join.
	/// </summary>
	private string received;
	private string id;
	/// <summary>
	/// Counts every stepped frame across Steps calls; at 0.02 s per frame, differences measure game
	/// time, e.g. 25 frames is 0.5 s.
	/// </summary>
	private int frames;

	public GameTests()
	{
		server.Start();
	}

	// Loading installs the engine's SynchronizationContext on this thread; the runner's goes back.
	public void Dispose()
	{
		SynchronizationContext runnerContext = SynchronizationContext.Current;
		Application.Load(() => { });
		SynchronizationContext.SetSynchronizationContext(runnerContext);
		server.Stop();
	}

	private static GameManager Game => SingletonMonoBehaviour<GameManager>.Instance;

	/// <summary>
	/// Returns null when no player has that name, which tests use to check that a player was
	/// removed.
	/// </summary>
	private static Player Find(string id) => Object.FindObjectsOfType<Player>().FirstOrDefault(player => player.name == "Player " + id);

	private static TilePosition Tile(int x, int y) => new TilePosition(x, y);

	private void Steps(int count, params KeyCode[] keys)
	{
		for (int i = 0; i < count; i++, frames++)
		{
			// The given keys are passed on every frame of this batch.
			Application.Step(0.02f, keys);
		}
	}

	private void StepUntil(Func<bool> condition)
	{
		while (!condition())
		{
			// Fails once the shared deadline passes, so a condition that never holds ends the test
			// instead of looping forever.
			Assert.True(DateTime.Now < end, "timed out");
			Steps(1);
			Thread.Sleep(1);
		}
	}

	private void Start()
	{
		Application.Load(Program.BuildScene);
		Join();
	}

	private void Join()
	{
		// Polls Pending as the condition, stepping frames until the game's connection attempt is
		// queued, so AcceptTcpClient below does not block.
		StepUntil(server.Pending);
		client = server.AcceptTcpClient();
		received = "";
		// The fourth tab field is the id, e.g. "CreateJoinRoom\tDefault\tConnected\t42" yields
		// "42".
		id = Receive("CreateJoinRoom\tDefault\tConnected\t").Split('\t')[3];
	}

	// Steps until the server reads a line of this type, skipping others.
	private string Receive(string type)
	{
		while (!received.Contains('\n'))
		{
			StepUntil(() => client.Available > 0);
			byte[] bytes = new byte[client.Available];
			// Only the count Read actually returned is decoded.
			received += Encoding.UTF8.GetString(bytes, 0, client.GetStream().Read(bytes));
		}
		string line = received.Substring(0, received.IndexOf('\n'));
		received = received.Substring(line.Length + 1);
		// A non-matching line is dropped and the next one read; an empty type matches any line,
		// since every string starts with "".
		return line.StartsWith(type) ? line : Receive(type);
	}

	// Lines of space-separated values, sent tab-separated.
	private void Send(string lines) => client.GetStream().Write(Encoding.UTF8.GetBytes(lines.Replace(' ', '\t') + "\n"));

	[Fact]
	public void JoinsDefaultSendsTheGoalAndPingsEveryHalfSecond()
	{
		Start();
		Assert.True(int.TryParse(id, out _));
		// Receive("") takes the very next line, so the goal must be the first line after joining.
		Assert.Equal("GoalPosition\t5\t2", Receive(""));
		Receive("Ping");
		int start = frames;
		Receive("Ping");
		// Half a second is 25 frames; the range leaves slack for when the ping lands between
		// frames.
		Assert.InRange(frames - start, 24, 30);
	}

	[Fact]
	public void RefusedJoinShowsTheErrorAndRetriesOnceAfterFiveSeconds()
	{
		server.Stop();
		Application.Load(Program.BuildScene);
		StepUntil(() => Game.errorText.text != "");
		Assert.Matches("^Error connecting:\nConnection refused.*\n\nTrying again...$", Game.errorText.text);
		server.Start();
		int start = frames;
		Join();
		// Five seconds is 250 frames, so the connection must come after the retry delay and not
		// long after it.
		Assert.InRange(frames - start, 245, 400);
		StepUntil(() => Game.errorText.text == "");
		Steps(300);
		// Three hundred more frames pass without a further connection, so the game makes no second
		// retry once joined.
		Assert.False(server.Pending());
	}

	[Fact]
	public void PlayersJoinAndLeave()
	{
		Start();
		System.IO.StringWriter output = new System.IO.StringWriter();
		// Console output is captured so the single "Sound: joined" line can be counted across both
		// joins.
		Console.SetOut(output);
		Send($"PlayerJoined 77 1 1 hello 0 0\nPlayerJoined {id} 3 3 me 0 0");
		StepUntil(() => Game.playerCount.text == "Players online: 2");
		Assert.Single(output.ToString().Split('\n'), line => line == "Sound: joined");
		Send("PlayerLeft 77");
		StepUntil(() => Game.playerCount.text == "Players online: 1");
		Assert.Null(Find("77"));
	}

	[Fact]
	public void ItemsLieOnTheFloorUntilRemoved()
	{
		Start();
		// Removing item 9, which was never placed, must leave item 1 in place.
		Send("ItemOnFloor 1 3 2 1\nRemoveItemFromFloor 9");
		StepUntil(() => Game.IsItemAtPosition(Tile(3, 2)));
		Send("RemoveItemFromFloor 1");
		StepUntil(() => !Game.IsItemAtPosition(Tile(3, 2)));
		Assert.DoesNotContain(Object.FindObjectsOfType<Item>(), item => item.name == "Item Torch #1");
	}

	[Fact]
	public void OthersActionsRunInTurnAndTheLocalPlayersOnlyPickUp()
	{
		Start();
		Send($"ItemOnFloor 1 2 1 1\nPlayerJoined 77 1 1 hello 0 0\nPlayerJoined {id} 3 3 me 0 0\nActionMove {id} 1 3");
		Send("ActionGetItem 77 9\nActionMove 77 3 1\nActionTextSet 77 hi\nActionTextNewLine 77\nActionTextSet 77 there\nActionDig 77 4 1\nActionGetItem 77 1\nActionDropItem 77 3 2");
		// The drop is the last queued action, so waiting for it means every earlier action of
		// player 77 has run.
		StepUntil(() => Game.IsItemAtPosition(Tile(3, 2)));
		Assert.Equal(new Vector2(3, 1), (Vector2)Find("77").transform.position);
		Assert.Equal("hi\nthere", Find("77").textMesh.text);
		Assert.Equal(FloorType.Walkable, Game.TilePositionType(Tile(4, 1)));
		// The move sent for the local id is not applied; the player stays where it joined.
		Assert.Equal(new Vector2(3, 3), (Vector2)Find(id).transform.position);
		Send("ActionGetItem 77 1\nActionBuildBridge 77 4 3");
		StepUntil(() => Game.TilePositionType(Tile(4, 3)) == FloorType.Walkable);
		// The carried item is gone after building the bridge.
		Assert.Equal(ItemType.None, Find("77").CarriedItemType);
		Send($"ItemOnFloor 2 1 2 1\nActionGetItem {id} 2");
		StepUntil(() => Find(id).CarriedItemType == ItemType.Torch);
	}

	[Fact]
	public void TorchStrengthSetsTheLightAndTheCameraFollows()
	{
		Start();
		Send("ItemOnFloor 1 3 2 1\nTorchStrength 0.5");
		StepUntil(() => Game.TorchStrength == 0.5f);
		Steps(150);
		Assert.Equal(2.0f, Game.Torch.light.range, 3);
		Assert.InRange(Game.Torch.light.intensity, 0.4f, 0.5f);
		Assert.InRange(Vector2.Distance(Camera.main.transform.position, new Vector2(3, 2)), 0.0f, 0.05f);
	}

	[Fact]
	public void SpaceAsksToSpawnOnTheFirstWalkableOfBelowRightLeftAboveTheTorchAndTheEatenWaitThirtySeconds()
	{
		Start();
		int item = 1;
		// Each entry is torch x y then expected spawn x y; Substring(0, 3) and Substring(4) rely
		// on single-digit coordinates.
		foreach (string torchAndSpawn in new[] { "3 2 3 1", "2 1 3 1", "3 1 2 1", "5 1 5 2" })
		{
			Send($"ItemOnFloor {item} {torchAndSpawn.Substring(0, 3)} 1");
			StepUntil(() => Game.Torch != null && Game.Torch.name == "Item Torch #" + item);
			Steps(1, KeyCode.Space);
			Assert.Equal("SpawnRequest " + torchAndSpawn.Substring(4), Receive("SpawnRequest").Replace('\t', ' '));
			// The id is used for the removal and then incremented, so each round places a fresh
			// torch.
			Send($"RemoveItemFromFloor {item++}");
		}
		Send($"ItemOnFloor 9 1 1 1\nPlayerJoined {id} 3 3 me 0 0");
		StepUntil(() => Find(id) != null);
		Assert.False(Game.spawnText.renderer.enabled);
		Send($"EatenByGrue {id}");
		StepUntil(() => Find(id) == null);
		TextMesh crunch = Object.FindObjectsOfType<TextMesh>().Single(text => text.name == "Crunch(Clone)");
		Assert.Equal("Back in 30 s", Game.spawnText.text);
		// 1510 frames is 30.2 s, just past the thirty-second wait shown above.
		Steps(1510);
		Assert.Equal(0.0f, crunch.color.a);
		Assert.Equal(Game.respawnText, Game.spawnText.text);
	}

	[Fact]
	public void GameOverShowsWonLostAndJustEnded()
	{
		Start();
		// The delay is in milliseconds, so 5000 shows as 5 seconds.
		Send("GameOver true 5000");
		StepUntil(() => Game.gameOverText.text == "You won!\nCongratulations!");
		Assert.Equal(Color.yellow, Game.gameOverText.color);
		Assert.Equal("Restarting in 5 seconds...", Game.restartTimeText.text);
		Send("GameOver false 3000");
		StepUntil(() => Game.gameOverText.text == "The flame died.\nAll is lost.");
		// A delay of 0 selects the just-ended message.
		Send("GameOver false 0");
		StepUntil(() => Game.gameOverText.text == "You joined a round that\nwas just lost");
	}

	[Fact]
	public void ServerClosingReloadsAndRightCtrlF9JoinsUnderANewId()
	{
		Start();
		string firstId = id;
		GameManager first = Game;
		// Closing from the server side makes the game reload with a new GameManager and reconnect
		// under the same id.
		client.Close();
		Join();
		Assert.NotSame(first, Game);
		Assert.Equal(firstId, id);
		// RightControl and F9 are held together for one frame to force a rejoin under a new id.
		Steps(1, KeyCode.RightControl, KeyCode.F9);
		Join();
		Assert.NotEqual(firstId, id);
		Steps(50);
		// The game makes no further connection after that rejoin.
		Assert.False(server.Pending());
	}

	[Fact]
	public void HelpTextAndMusicFollowSettings()
	{
		Start();
		Assert.Equal(Game.helpTextShown, Game.helpText.text);
		Assert.False(Game.audio.mute);
		Settings settings = PersistentSingletonMonoBehaviour<Settings>.Instance;
		settings.Music = false;
		settings.HelpText = false;
		// One frame is enough for the changed settings to reach the help text and the music.
		Steps(1);
		Assert.Equal(Game.helpTextHidden, Game.helpText.text);
		Assert.True(Game.audio.mute);
	}

	[Fact]
	public void TileQueries()
	{
		// No Join here; tile queries work on the loaded map without a connection.
		Application.Load(Program.BuildScene);
		Assert.Equal(FloorType.Wall, Game.TilePositionType(Tile(2, 2)));
		// Coordinates outside the map count as walls.
		Assert.Equal(FloorType.Wall, Game.TilePositionType(Tile(-1, 0)));
		Assert.Equal("goal", Game.TileType(Tile(5, 2)));
		Assert.Equal("", Game.TileType(Tile(7, 0)));
		// (4.4, 1.6) maps to tile (4, 2), and that tile maps back to world (4, 2).
		Assert.Equal(new Vector2(4, 2), Game.TileToWorldPosition(Game.WorldToTilePosition(new Vector2(4.4f, 1.6f))));
		// A point left of the map maps to no tile and gives null.
		Assert.Null(Game.WorldToTilePosition(new Vector2(-0.6f, 0)));
	}
}
