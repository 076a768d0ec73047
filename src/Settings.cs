/// <summary>
/// The player's choices, kept across level loads.
/// </summary>
public class Settings : PersistentSingletonMonoBehaviour<Settings>
{
	public bool Music = true;
	public bool HelpText = true;
}
