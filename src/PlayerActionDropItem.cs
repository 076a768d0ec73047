/// <summary>
/// Puts the carried item on a floor tile and empties the hand in a single frame.
/// </summary>
public class PlayerActionDropItem : PlayerAction
{
	private TilePosition target;
	
	public PlayerActionDropItem(TilePosition target)
	{
		this.target = target;
	}
	
	public override bool Update()
	{
		SingletonMonoBehaviour<GameManager>.Instance.AddItemOnFloor(Player.CarriedItemId, target, Player.CarriedItemType);
		Player.CarryItem(ItemType.None, 0);
		return true;
	}
}
