/// <summary>
/// Removes a wall tile in a single frame.
/// </summary>
public class PlayerActionDig : PlayerAction
{
	private TilePosition target;
	
	public PlayerActionDig(TilePosition target)
	{
		this.target = target;
	}
	
	public override bool Update()
	{
		SingletonMonoBehaviour<GameManager>.Instance.RemoveWall(target);
		return true;
	}
}
