using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player in the maze: its lines of text, the item it carries and its queued actions.
/// </summary>
public class Player : MonoBehaviourBase
{
	public float movementSpeed = 4.0f;
	public TextMesh textMesh;
	private Queue<PlayerAction> actions = new Queue<PlayerAction>();
	private string earlierLines = string.Empty;
	private string text = string.Empty;
	private Item carriedItem;
	
	public bool PlayerCharacter { get; set; }
	public TilePosition TilePosition { get; set; }
	public ItemType CarriedItemType { get { return carriedItem == null ? ItemType.None : carriedItem.type; } }
	public int CarriedItemId { get; private set; }
	
	/// <summary>
	/// The line being written; earlier lines stay shown above it.
	/// </summary>
	public string Text
	{
		get { return text; }
		set
		{
			text = value;
			textMesh.text = earlierLines + text;
		}
	}
	
	public void TextNewLine()
	{
		earlierLines += text + "\n";
		Text = string.Empty;
	}
	
	public void QueueAction(PlayerAction action)
	{
		action.Player = this;
		actions.Enqueue(action);
	}
	
	public void Initialize(string id, TilePosition tilePosition, string text, ItemType itemType, int itemId)
	{
		name = "Player " + id;
		TilePosition = tilePosition;
		transform.position = SingletonMonoBehaviour<GameManager>.Instance.TileToWorldPosition(tilePosition);
		Text = text;
		CarryItem(itemType, itemId);
	}
	
	/// <summary>
	/// Carries a copy of the item's prefab as a child, so a carried torch lights and leads the
	/// camera; None empties the hand.
	/// </summary>
	public void CarryItem(ItemType itemType, int itemId)
	{
		if (carriedItem != null)
		{
			Destroy(carriedItem.gameObject);
		}
		CarriedItemId = itemId;
		if (itemType != ItemType.None)
		{
			carriedItem = InstantiatePrefab(SingletonMonoBehaviour<GameManager>.Instance.itemPrefabsByType[itemType], transform.position, new Quaternion());
			carriedItem.transform.parent = transform;
		}
	}
	
	void Update()
	{
		// One action at a time, one step a frame, until it is done or throws.
		bool done = true;
		try
		{
			done = actions.Count > 0 && actions.Peek().Update();
		}
		finally
		{
			if (done)
			{
				actions.Dequeue();
			}
		}
	}
}
