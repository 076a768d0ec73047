/// <summary>
/// What a tile is, as a tile info's intVal.
/// </summary>
public enum FloorType
{
	Walkable,
	Wall
}
