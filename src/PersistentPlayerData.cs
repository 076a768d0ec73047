/// <summary>
/// The player's id, kept across level loads; empty until one is made.
/// </summary>
public class PersistentPlayerData : PersistentSingletonMonoBehaviour<PersistentPlayerData>
{
	public string PlayerId = string.Empty;
}
