/// <summary>
/// Turns a wall tile into floor as digging does, using up the carried item, in a single frame.
/// </summary>
public class PlayerActionBuildBridge : PlayerActionDig
{
	public PlayerActionBuildBridge(TilePosition target) : base(target)
	{
	}
	
	public override bool Update()
	{
		Player.CarryItem(ItemType.None, 0);
		return base.Update();
	}
}
