/// <summary>
/// Takes an item from the floor into the player's hand in a single frame.
/// </summary>
public class PlayerActionGetItem : PlayerAction
{
	private int itemId;
	
	public PlayerActionGetItem(int itemId)
	{
		this.itemId = itemId;
	}
	
	public override bool Update()
	{
		Item item = SingletonMonoBehaviour<GameManager>.Instance.RemoveItemFromFloor(itemId);
		Player.CarryItem(item.type, itemId);
		return true;
	}
}
