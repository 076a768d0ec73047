/*
 * Runs the client side of a networked round. Awake indexes the item prefabs and finds the goal
 * tile, and Start connects to Player.IO. A successful connect leads to joining the shared room and
 * sending the goal position. Incoming server messages are queued by the connection handler and
 * drained in FixedUpdate, which spawns or removes players and floor items, applies torch strength
 * and game-over state, and hands Action messages to players as queued actions. Update drives
 * retries after errors, periodic pings and the local respawn prompt. The public helpers convert
 * between tile and world positions and read floor types from the tile map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PlayerIOClient;
using UnityEngine;

public class GameManager : SingletonMonoBehaviour<GameManager>
{
	/// <summary>
	/// When true and running in the editor or a Windows player, JoinRoom points the multiplayer
	/// client at a local development server before joining.
	/// </summary>
	public bool useDevelopmentServer = true;
	public Player playerPrefab;
	public tk2dTileMap tileMap;
	public Item[] itemPrefabs;
	public TextMesh spawnText;
	public TextMesh errorText;
	public TextMesh gameOverText;
	public TextMesh restartTimeText;
	public TextMesh playerCount;
	/// <summary>
	/// Seconds between Ping messages, which are sent only while in a room.
	/// </summary>
	public float pingDelay = 0.5f;
	public string gameId = "YOUR_PLAYERIO_GAME_ID";
	public Color winColor = Color.yellow;
	public Color lostColor = Color.red;
	/// <summary>
	/// Seconds the local player must wait after being eaten before the spawn prompt returns.
	/// </summary>
	public float respawnDelay = 30.0f;
	[Multiline]
	public string respawnText;
	/// <summary>
	/// Format string whose {0} receives the whole seconds left on the respawn countdown.
	/// </summary>
	[Multiline]
	public string respawnTimeText;
	public Font fontLost;
	public Material fontLostMaterial;

	public TextMesh crunchPrefab;
	public float crunchDuration = 0.5f;
	public float crunchDelay = 1.0f;

	private bool joinedRoom = false;
	private Dictionary<string, Player> playersById;
	/// <summary>
	/// Built in Awake from itemPrefabs; if two prefabs share a type, the later one in the array
	/// wins.
	/// </summary>
	public Dictionary<ItemType, Item> itemPrefabsByType;
	private PersistentPlayerData persistentPlayerData;
	public PlayerIOClient.Client Client { get; set; }
	public PlayerIOClient.Connection Connection { get; private set; }
	private SfxManager sfxManager;
	private Countdown pingCountdown;
	/// <summary>
	/// Items currently shown on the floor, keyed by the server's item id.
	/// </summary>
	private Dictionary<int, Item> itemsOnFloor;
	/// <summary>
	/// Set when the server announces the local player's character, and cleared when that character
	/// is eaten.
	/// </summary>
	private bool spawned = false;
	/// <summary>
	/// Latest value from TorchStrength messages; ItemTorch reads it every frame through
	/// CurrentTorchStrength.
	/// </summary>
	public float TorchStrength { get; set; }
	public float CurrentTorchStrength 
	{ 
		get { return TorchStrength; }
	}
	/// <summary>
	/// Assigned by ItemTorch in each LateUpdate; Update uses it to find spawn tiles beside the
	/// torch.
	/// </summary>
	public ItemTorch Torch { get; set; }
	/// <summary>
	/// A TimeLeft of zero means no retry is pending; connection and join errors call Reset to start
	/// the five-second wait.
	/// </summary>
	private Countdown errorRetryCountdown;
	private Countdown respawnPossibleCountdown;
	
	private TilePosition goalPosition;
	public TextMesh helpText;
	[Multiline]
	public string helpTextShown;
	[Multiline]
	public string helpTextHidden;
	private Settings settings;
	
	/// <summary>
	/// Filled by the connection's message handler and emptied in FixedUpdate; both the Add and the
	/// RemoveAt are done under a lock on the list itself.
	/// </summary>
	private List<PlayerIOClient.Message> messageList = new List<PlayerIOClient.Message>();

	ArrayList entries = new ArrayList();
	private string inputField = string.Empty;
	Rect window = new Rect(10,10,300,150);
	private string infomsg = string.Empty;
	private Vector2 scrollPosition;
	private int toadspicked = 0;
	private bool gameOver;
	
	void Awake()
	{
		respawnPossibleCountdown = new Countdown(respawnDelay);
		// Zero time left lets the first spawn happen without waiting; EatenByGrue restarts the
		// full delay.
		respawnPossibleCountdown.TimeLeft = 0.0f;
		RenderSettings.ambientLight = new Color(0f,0f,0f,0f);
		sfxManager = SingletonMonoBehaviour<SfxManager>.Instance;
		settings = PersistentSingletonMonoBehaviour<Settings>.Instance;
		persistentPlayerData = PersistentSingletonMonoBehaviour<PersistentPlayerData>.Instance;
		playersById = new Dictionary<string, Player>();
		itemsOnFloor = new Dictionary<int, Item>();
		pingCountdown = new Countdown(pingDelay);
		itemPrefabsByType = new Dictionary<ItemType, Item>();
		foreach (Item itemPrefab in itemPrefabs)
		{
			itemPrefabsByType[itemPrefab.type] = itemPrefab;
		}
		spawnText.renderer.enabled = false;
		restartTimeText.text = String.Empty;
		gameOverText.text = String.Empty;
		errorText.text = String.Empty;
		errorRetryCountdown = new Countdown(5.0f);
		errorRetryCountdown.TimeLeft = 0.0f;
		
		FindGoalPosition();
	}
	
	/// <summary>
	/// Scans layer 0 column by column, with x outer and y inner, and keeps the first tile whose id
	/// is 8; if none matches, goalPosition stays unset.
	/// </summary>
	private void FindGoalPosition()
	{
		for (int i=0;i<tileMap.width;i++)
		{
			for (int j=0;j<tileMap.height;j++)
			{
				int tile = tileMap.GetTile(i,j,0);
				if (tile == 8)
				{
					goalPosition = new TilePosition(i,j);
					return;
				}
			}
		}
	}
	
	void Start ()
	{
		audio.mute = !settings.Music;
		audio.Play();
		int id;
		// A missing or non-numeric stored id is replaced by a random non-negative integer, which
		// Connect then uses as the Player.IO username.
		if (persistentPlayerData.PlayerId.Length == 0 || !int.TryParse(persistentPlayerData.PlayerId, out id))
		{
			persistentPlayerData.PlayerId = UnityEngine.Random.Range(0, int.MaxValue).ToString();
		}
		Debug.Log("Starting");
		Connect();
	}
	
	void OnDestroy()
	{
		joinedRoom = false;
		if (Connection != null)
		{
			Connection.Disconnect();
			Connection = null;
		}
		if (Client != null) {
			// Logout failures are swallowed so that Client is still cleared afterwards.
			try
			{
				Client.Logout();
			}
			catch (Exception)
			{
			}
			Client = null;
		}
	}
	
	private void OnSuccessConnecting(Client client)
	{
		Debug.Log("Successfully connected to Player.IO");
		infomsg = "Successfully connected to Player.IO";
		// Stops any pending retry and clears the error text before joining the room.
		errorRetryCountdown.TimeLeft = 0.0f;
		errorText.text = String.Empty;
		this.Client = client;
		JoinRoom();
	}
	
	private void Connect()
	{
		PlayerIO.Connect(
		                 gameId,							//Game id (Get your own at playerio.com/dashboard)
		                 "public",								//Connection id, default is public
		                 persistentPlayerData.PlayerId,			//Username
		                 null,									//User auth. Can be set to null for simple authentication
		                 null,									//Player Insight segments
		                 null,									//Provide a list of server endpoint ids (e.g. "EU", "US"
		                 new Callback<Client>(OnSuccessConnecting),	//Function executed on successful connect
		                 new Callback<PlayerIOError>(OnErrorConnecting)	//Function executed if we recive an error
		                 );
	}
	
	private void JoinRoom()
	{
		// Relies on the Client set by OnSuccessConnecting; Update calls this again instead of
		// reconnecting when a join fails but Client is already set.
		if (useDevelopmentServer)
		{
			if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
			{
				//When using PlayerIO from a UnityEditor we will always connect to the DevelopmentServer.
				Client.Multiplayer.DevelopmentServer = new ServerEndpoint("localhost", 8184);
			}
		}
		
		// Every client creates or joins the same room id, so all players share one room.
		Client.Multiplayer.CreateJoinRoom(
		                                  "Default",						//Unique room id
		                                  "Connected",					//Room type
		                                  true,								//Should the room be visible in the lobby?
		                                  null,								//Room data. This data is returned to lobby list. Variabels can be modifed at any time.
		                                  null,								//User join data
		                                  new Callback<Connection>(OnJoinedRoom),   //Function executed on successful joining of the room
		                                  new Callback<PlayerIOError>(OnErrorJoiningRoom) //Function executed if we recive an error
		                                  );
	}
	
	private void OnErrorConnecting(PlayerIOError error)
	{
		Debug.Log("Error connecting: " + error);
		infomsg = error.ToString();
		// Restarting the countdown makes Update call Connect again after the wait, because Client
		// is still null.
		errorRetryCountdown.Reset();
		errorText.text = "Error connecting:\n" + Split(error.Message, 50) + "\n\nTrying again...";
	}
	
	private void OnJoinedRoom(Connection connection)
	{
		errorRetryCountdown.TimeLeft = 0.0f;
		errorText.text = string.Empty;
		Debug.Log("Joined Room.");
		infomsg = "Joined Room.";

		//We successfully joined a room so set up the message handler
		this.Connection = connection;
		// Handlers are attached before joinedRoom is set, so messages arriving in between are
		// queued rather than missed.
		Connection.OnMessage += OnPlayerIOMessage;
		Connection.OnDisconnect += OnDisconnect;
		
		joinedRoom = true;
		// Sends the goal tile found in Awake to the server as two ints.
		Connection.Send("GoalPosition", goalPosition.X, goalPosition.Y);
	}
	
	private void OnErrorJoiningRoom(PlayerIOError error)
	{
		Debug.Log("Error Joining Room: " + error);
		infomsg = error.ToString();
		// Same retry path as a connect error, but because Client is already set, Update calls
		// JoinRoom again.
		errorRetryCountdown.Reset();
		errorText.text = "Error connecting:\n" + Split(error.Message, 50) + "\n\nTrying again...";
	}
	
	/// <summary>
	/// Greedy word wrap on spaces. A word that would push the line past maxLineLength starts a new
	/// line, and a single over-long word is never broken. With "a bb ccc" and a limit of 5, "a bb "
	/// reaches length 5, and 5 + 3 &gt; 5 wraps, giving "a bb \nccc", with the space kept before
	/// the newline.
	/// </summary>
	private string Split(string message, int maxLineLength)
	{
		string result = string.Empty;
		string[] split = message.Split(' ');
		int lineLength = 0;
		foreach (string word in split)
		{
			if (lineLength > 0)
			{
				result += " ";
				lineLength++;
			}
			int wordLength = word.Length;
			if (lineLength > 1 && lineLength + wordLength > maxLineLength)
			{
				result += "\n";
				lineLength = 0;
			}
			lineLength += wordLength;
			result += word;
		}
		return result;
	}
	
	/// <summary>
	/// Only queues the message; every game-state change happens later in FixedUpdate.
	/// </summary>
	void OnPlayerIOMessage(object sender, Message m) {
		lock (messageList)
		{
			messageList.Add(m);
		}
	}
	
	void OnDisconnect(object sender, string message)
	{
		// Any disconnect reloads the current scene.
		Application.LoadLevel(Application.loadedLevel);
	}
	
	void FixedUpdate()
	{
		// Messages are handled in arrival order, each taken off the list before it is handled.
		while (messageList.Count > 0) {
			Message m;
			lock (messageList)
			{
				m = messageList[0];
				messageList.RemoveAt(0);
			}
			if (!m.Type.Equals("TorchStrength"))
			{
				Debug.Log("Message: " + m.Type);
			}
			switch (m.Type)
			{
			// The payload is player id, tile x, tile y, a string, an item type as an int and an
			// int, passed to Player.Initialize in that order. The new player is the local
			// character only if its id matches the stored PlayerId and the room was joined;
			// otherwise a join sound plays.
			case "PlayerJoined":
				Player newPlayer = InstantiatePrefab<Player>(playerPrefab);
				string playerId = m.GetString(0);
				newPlayer.Initialize(playerId, new TilePosition(m.GetInt(1), m.GetInt(2)), m.GetString(3), (ItemType)m.GetInt(4), m.GetInt(5));
				newPlayer.PlayerCharacter = playerId == persistentPlayerData.PlayerId && joinedRoom;
				playersById[playerId] = newPlayer;
				if (newPlayer.PlayerCharacter)
				{
					spawned = true;
				}
				else
				{
					sfxManager.PlayJoined();
				}
				break;
			// Unknown ids are ignored, so a leave for a player already removed does nothing.
			case "PlayerLeft":
				if (playersById.ContainsKey(m.GetString(0)))
				{
					Player player = playersById[m.GetString(0)];
					Destroy(player.gameObject);
					playersById.Remove(m.GetString(0));
				}
				break;
			case "ItemOnFloor":
				AddItemOnFloor(m.GetInt(0), new TilePosition(m.GetInt(1), m.GetInt(2)), (ItemType)m.GetInt(3));
				break;
			case "RemoveItemFromFloor":
				RemoveItemFromFloor(m.GetInt(0));
				break;
			case "TorchStrength":
				TorchStrength = m.GetFloat(0);
				break;
			case "GameOver":
				// The second value is in milliseconds: 15000 becomes 15.0 seconds.
				SetGameOver(m.GetBoolean(0), m.GetInt(1) / 1000.0f);
				break;
			case "EatenByGrue":
				if (playersById.ContainsKey(m.GetString(0)))
				{
					Player player = playersById[m.GetString(0)];
					EatenByGrue(player);
				}
				break;
			// Any other type starting with Action goes to ExecuteAction; all remaining types are
			// dropped.
			default:
				if (m.Type.StartsWith("Action"))
				{
					ExecuteAction(m);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Turns an Action message into a PlayerAction queued on the acting player, with field 0 always
	/// holding the actor id. The local player's own actions are skipped except ActionGetItem, and
	/// messages for unknown actors are dropped. An Action type not listed below throws
	/// NotImplementedException out of FixedUpdate's loop.
	/// </summary>
	private void ExecuteAction(Message m)
	{
		String actorId = m.GetString(0);
		if (actorId == persistentPlayerData.PlayerId && !m.Type.Equals("ActionGetItem"))
		{
			return;
		}
		
		if (!playersById.ContainsKey(actorId))
		{
			return;
		}
		
		Player player = playersById[actorId];
		PlayerAction action;
		switch (m.Type)
		{
		case "ActionMove":
			action = new PlayerActionMove(new TilePosition(m.GetInt(1), m.GetInt(2)));
			break;
		case "ActionTextSet":
			action = new PlayerActionTextSet(m.GetString(1));
			break;
		case "ActionTextNewLine":
			action = new PlayerActionTextNewLine();
			break;
		case "ActionDig":
			action = new PlayerActionDig(new TilePosition(m.GetInt(1), m.GetInt(2)));
			break;
		case "ActionGetItem":
			action = new PlayerActionGetItem(m.GetInt(1));
			break;
		case "ActionDropItem":
			action = new PlayerActionDropItem(new TilePosition(m.GetInt(1), m.GetInt(2)));
			break;
		case "ActionBuildBridge":
			action = new PlayerActionBuildBridge(new TilePosition(m.GetInt(1), m.GetInt(2)));
			break;
		default:
			throw new NotImplementedException(m.Type);
		}
		player.QueueAction(action);
	}
	
	/// <summary>
	/// The type must have a prefab in itemPrefabsByType, or the lookup throws; the new object is
	/// placed at the tile's world position and indexed by its id.
	/// </summary>
	public void AddItemOnFloor(int itemId, TilePosition tilePosition, ItemType type)
	{
		Item newItem = InstantiatePrefab<Item>(itemPrefabsByType[type]);
		newItem.name = "Item " + type.ToString() + " #" + itemId;
		newItem.transform.position = TileToWorldPosition(tilePosition);
		newItem.TilePosition = tilePosition;
		itemsOnFloor[itemId] = newItem;
	}
	
	/// <summary>
	/// An unknown id throws from the dictionary lookup; the returned Item's GameObject has already
	/// been handed to Destroy.
	/// </summary>
	public Item RemoveItemFromFloor(int itemId)
	{
		Item item = itemsOnFloor[itemId];
		Destroy(item.gameObject);
		itemsOnFloor.Remove(itemId);
		return item;
	}
	
	public void RemoveWall(TilePosition target)
	{
		// Sets tile id 0 on layer 0 at the target; the Build call that follows regenerates the map
		// so the change appears.
		tileMap.SetTile(target.X, target.Y, 0, 0);
		tileMap.Build();
	}
	
	void Update()
	{
		audio.mute = !settings.Music;
		if (settings.HelpText)
		{
			helpText.text = helpTextShown;
		}
		else
		{
			helpText.text = helpTextHidden;
		}
		playerCount.text = "Players online: " + playersById.Count;
		// A retry fires only while the countdown is running; when it expires, Connect is called if
		// no client exists yet, otherwise JoinRoom.
		if (errorRetryCountdown.TimeLeft > 0.0f && errorRetryCountdown.Update())
		{
			if (Client == null)
			{
				Connect();
			}
			else
			{
				JoinRoom();
			}
		}
		DebugKeys();
		if (!joinedRoom)
		{
			return;
		}
		if (pingCountdown.Update())
		{
			Connection.Send("Ping");
		}
		// The spawn prompt is hidden every frame and only re-enabled below when it applies, so it
		// disappears on game over or once the player has spawned.
		spawnText.renderer.enabled = false;
		if (gameOver)
		{
			return;
		}
		if (!spawned)
		{
			if (respawnPossibleCountdown.TimeLeft > 0.0f)
			{
				spawnText.renderer.enabled = true;
				if (!respawnPossibleCountdown.Update())
				{
					// Shows the whole seconds left, rounded up: 12.3 seconds shows as 13.
					spawnText.text = String.Format(respawnTimeText, Mathf.CeilToInt(respawnPossibleCountdown.TimeLeft).ToString());
					spawnText.renderer.enabled = true;
					return;
				}
			}
			if (Torch != null)
			{
				TilePosition tilePosition = WorldToTilePosition(Torch.transform.position);
				if (tilePosition != null)
				{
					// Candidate spawn tiles are the four neighbours of the torch's tile, checked
					// in this order; pressing Space requests the first walkable one from the
					// server.
					TilePosition[] options = new TilePosition[]{
						tilePosition.Add(0, -1),
						tilePosition.Add(1, 0),
						tilePosition.Add(-1, 0),
						tilePosition.Add(0, 1)
					};
					List<TilePosition> walkableOptions = options.Where(position => TilePositionType(position) == FloorType.Walkable).ToList();
					if (walkableOptions.Count > 0)
					{
						spawnText.renderer.enabled = true;
						spawnText.text = respawnText;
						if (Input.GetKeyDown(KeyCode.Space))
						{
							TilePosition destination = walkableOptions[0];
							Connection.Send("SpawnRequest", destination.X, destination.Y);
						}
					}
				}
			}
		}
	}
	
	private void DebugKeys()
	{
		// Right Ctrl+F9 clears the stored id and reloads the scene, so Start generates a new
		// random id.
		if (!Input.GetKey(KeyCode.RightControl))
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.F9))
		{
			persistentPlayerData.PlayerId = string.Empty;
			Application.LoadLevel(Application.loadedLevel);
		}
	}
	
	/// <summary>
	/// Returns null when the world position is not over the map, so callers must check for it.
	/// </summary>
	public TilePosition WorldToTilePosition(Vector2 worldPosition)
	{
		int x;
		int y;
		if (tileMap.GetTileAtPosition(worldPosition, out x, out y))
		{
			return new TilePosition(x, y);
		}
		return null;
	}
	
	public Vector2 TileToWorldPosition(TilePosition tilePosition)
	{
		return tileMap.GetTilePosition(tilePosition.X, tilePosition.Y) - tileMap.data.tileOrigin;
	}
	
	public FloorType TilePositionType(TilePosition target)
	{
		// A negative tile id counts as Wall; otherwise the tile's intVal in the map data is read
		// as a FloorType.
		int tile = tileMap.GetTile(target.X, target.Y, 0);
		if (tile < 0)
		{
			return FloorType.Wall;
		}
		return (FloorType)tileMap.data.GetTileInfoForSprite(tile).intVal;
	}
	
	public string TileType(TilePosition target)
	{
		// Returns an empty string for negative ids, otherwise the tile's stringVal.
		int tile = tileMap.GetTile(target.X, target.Y, 0);
		if (tile < 0)
		{
			return string.Empty;
		}
		return tileMap.data.GetTileInfoForSprite(tile).stringVal;
	}
	
	public bool IsItemAtPosition(TilePosition position)
	{
		// Matches items by coordinates, not by TilePosition reference.
		return itemsOnFloor.Values.Any(item => item.TilePosition.X == position.X && item.TilePosition.Y == position.Y);
	}

	/// <summary>
	/// A restart time of zero means the round ended before this client arrived, so only a wait
	/// message is shown. Otherwise the win or loss text is styled and the restart time is rounded
	/// for display, so 14.6 shows as 15. Once gameOver is set, Update skips all spawn handling.
	/// </summary>
	private void SetGameOver(bool won, float restartTime)
	{
		gameOver = true;
		if (restartTime == 0)
		{
			gameOverText.text = "You joined a round that\nwas just " + (won? "won" : "lost");
			restartTimeText.text = "Please wait a few seconds until the next round starts.";
			return;
		}
		if (won)
		{
			gameOverText.text = "You won!\nCongratulations!";
			gameOverText.color = winColor;
		}
		else
		{
			gameOverText.text = "The flame died.\nAll is lost.";
			gameOverText.font = fontLost;
			gameOverText.renderer.material = fontLostMaterial;
		}
		restartTimeText.text = "Restarting in " + restartTime.ToString("0") + " seconds...";
		spawnText.renderer.enabled = false;
	}

	/// <summary>
	/// For the local character, this clears spawned and restarts the respawn delay. A crunch text
	/// appears at the player's position and fades to transparent over crunchDuration, starting
	/// after crunchDelay seconds.
	/// </summary>
	public void EatenByGrue(Player player)
	{
		if (player.PlayerCharacter)
		{
			spawned = false;
			respawnPossibleCountdown.Reset();
		}
		TextMesh crunch = InstantiatePrefab(crunchPrefab, player.transform.position, new Quaternion());
		DOTween.ToAlpha(() => crunch.color, value => crunch.color = value, 0.0f, crunchDuration).SetDelay(crunchDelay).Play();
		
		Destroy(player.gameObject);
		// The player is found by value. The break right after Remove matters, because continuing
		// to enumerate a Dictionary after changing it throws.
		foreach (KeyValuePair<string, Player> pair in playersById)
		{
			if (pair.Value == player)
			{
				playersById.Remove(pair.Key);
				break;
			}
		}
	}
}
