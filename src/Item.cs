/// <summary>
/// Floor item holding its item type and tile position, set by GameManager on spawn.
/// </summary>
public class Item : MonoBehaviourBase
{
	public ItemType type;
	public TilePosition TilePosition;
}
