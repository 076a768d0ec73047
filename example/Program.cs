// The start, playing the engine's part: builds the game's scene, then runs a frame every 20 ms with
// the keys named on the line read for that frame and prints each object whose line changed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
	public static void BuildScene()
	{
		new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0.0f, 0.0f, -10.0f);

		// Walls round a floor, three inside, the goal (8) at 5, 2; a tile's world position is its centre.
		tk2dTileMap tileMap = new GameObject("TileMap").AddComponent<tk2dTileMap>();
		tileMap.width = 7;
		tileMap.height = 5;
		// Dropping the spaces leaves 35 digits, one per tile, and tk2dTileMap reads them bottom
		// row first, so the goal lands at tiles[5 + 2 * 7] = 19.
		tileMap.tiles = "1111111 1000101 1010081 1000101 1111111".Where(char.IsDigit).Select(c => c - '0').ToArray();
		tileMap.data = new tk2dTileMapData
		{
			tileOrigin = new Vector3(-0.5f, -0.5f, 0.0f),
			tileSize = new Vector3(1.0f, 1.0f, 0.0f),
			tileInfo = Enumerable.Range(0, 9).Select(tile => new TileInfo { intVal = tile == 1 ? 1 : 0, stringVal = tile == 1 ? "wall" : tile == 8 ? "goal" : "floor" }).ToArray()
		};
		tileMap.Build();

		GameObject sfx = new GameObject("SfxManager");
		sfx.AddComponent<AudioSource>();
		// SfxManager plays through its audio property, which looks up an AudioSource on the same
		// object, so that source must be added here too.
		sfx.AddComponent<SfxManager>().joinedClip = new AudioClip { name = "joined" };

		GameObject game = new GameObject("GameManager");
		game.AddComponent<AudioSource>().clip = new AudioClip { name = "music" };
		GameManager gameManager = game.AddComponent<GameManager>();
		gameManager.tileMap = tileMap;
		gameManager.spawnText = Text("SpawnText");
		gameManager.errorText = Text("ErrorText");
		gameManager.gameOverText = Text("GameOverText");
		gameManager.restartTimeText = Text("RestartTimeText");
		gameManager.playerCount = Text("PlayerCount");
		gameManager.helpText = Text("HelpText");
		gameManager.respawnText = "Press Space to light up";
		gameManager.respawnTimeText = "Back in {0} s";
		gameManager.helpTextShown = "Help shown";
		gameManager.helpTextHidden = "Help hidden";

		// The prefabs are inactive, but Instantiate makes active copies.
		gameManager.crunchPrefab = Prefab("Crunch").AddComponent<TextMesh>();
		gameManager.crunchPrefab.text = "Crunch!";
		gameManager.playerPrefab = Prefab("Player").AddComponent<Player>();
		// On Instantiate, this reference is remapped to the copy's own TextMesh, since it points
		// at a component of the prefab itself.
		gameManager.playerPrefab.textMesh = gameManager.playerPrefab.gameObject.AddComponent<TextMesh>();

		GameObject torch = Prefab("Torch");
		Item item = torch.AddComponent<Item>();
		item.type = ItemType.Torch;
		ItemTorch itemTorch = torch.AddComponent<ItemTorch>();
		itemTorch.light = torch.AddComponent<Light>();
		itemTorch.light.range = 4.0f;
		itemTorch.valueSwitcher = new RandomValueSwitcher { minValue = 0.8f, maxValue = 1.0f, minInterval = 0.05f, maxInterval = 0.2f };
		gameManager.itemPrefabs = new[] { item };
	}

	private static TextMesh Text(string name)
	{
		GameObject gameObject = new GameObject(name);
		// Describe prints the text only while this Renderer is enabled.
		gameObject.AddComponent<Renderer>();
		return gameObject.AddComponent<TextMesh>();
	}

	private static GameObject Prefab(string name)
	{
		GameObject gameObject = new GameObject(name);
		gameObject.SetActive(false);
		return gameObject;
	}

	public static void Main()
	{
		// Keeps decimals printed with a dot whatever the machine's culture.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Application.Load(BuildScene);
		ConcurrentQueue<string> input = new ConcurrentQueue<string>();
		// The console is read on its own thread, so frames keep running while no line is typed.
		Task.Run(() =>
		{
			for (string line; (line = Console.ReadLine()) != null;)
			{
				input.Enqueue(line);
			}
		});
		Dictionary<GameObject, string> shown = new Dictionary<GameObject, string>();
		while (true)
		{
			// At most one line is taken per frame. With none waiting, keys stays null and the
			// frame runs with no keys. A line such as "Space F9" presses both keys; any name that
			// is not a KeyCode member makes Enum.Parse throw.
			input.TryDequeue(out string keys);
			Application.Step(0.02f, (keys ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>).ToArray());
			// Only active objects are found, so the prefabs are never printed.
			foreach (GameObject gameObject in Object.FindObjectsOfType<GameObject>())
			{
				string line = Describe(gameObject);
				// A new object gives null here, so its first line is always printed.
				if (shown.GetValueOrDefault(gameObject) != line)
				{
					Console.WriteLine(line);
				}
				shown[gameObject] = line;
			}
			// A destroyed object compares equal to null yet still works as a dictionary key and
			// keeps its name. ToList lets the entries be removed while looping.
			foreach (GameObject gone in shown.Keys.Where(gameObject => gameObject == null).ToList())
			{
				Console.WriteLine("gone: " + gone.name);
				shown.Remove(gone);
			}
			// The sleep matches the 0.02 s step, so game time roughly keeps pace with real time.
			Thread.Sleep(20);
		}
	}

	// Name, position to a tenth, a shown text and its colour, a light's range.
	private static string Describe(GameObject gameObject)
	{
		Vector3 position = gameObject.transform.position;
		string line = $"{gameObject.name} ({position.x:0.0}, {position.y:0.0})";
		TextMesh text = gameObject.GetComponent<TextMesh>();
		Renderer renderer = gameObject.GetComponent<Renderer>();
		if (!string.IsNullOrEmpty(text?.text) && renderer?.enabled != false)
		{
			Color color = text.color;
			// Newlines, such as those between a player's earlier lines, become " / " so each
			// object stays on one output line.
			line += $" \"{text.text.Replace("\n", " / ")}\" RGBA({color.r:0.00}, {color.g:0.00}, {color.b:0.00}, {color.a:0.00})";
		}
		Light light = gameObject.GetComponent<Light>();
		return light == null ? line : line + $" light range {light.range:0.0}";
	}
}
