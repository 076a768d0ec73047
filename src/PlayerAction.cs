/// <summary>
/// A step a player takes, run from the player's Update one frame at a time.
/// </summary>
public abstract class PlayerAction
{
	public Player Player { get; set; }
	
	/// <summary>
	/// True once the action is done.
	/// </summary>
	public abstract bool Update();
}
