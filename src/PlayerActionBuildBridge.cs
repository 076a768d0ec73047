/// <summary>
/// Turns a wall tile into floor with the carried item, which is used up, in a single frame.
/// </summary>
public class PlayerActionBuildBridge : PlayerAction
{
	private TilePosition target;
	
	public PlayerActionBuildBridge(TilePosition target)
	{
		this.target = target;
	}
	
	public override bool Update()
	{
		SingletonMonoBehaviour<GameManager>.Instance.RemoveWall(target);
		Player.CarryItem(ItemType.None, 0);
		return true;
	}
}
