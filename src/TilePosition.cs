/// <summary>
/// A tile of the map by column and row.
/// </summary>
public class TilePosition
{
	public TilePosition(int x, int y)
	{
		X = x;
		Y = y;
	}
	
	public int X { get; private set; }
	public int Y { get; private set; }
	
	public TilePosition Add(int x, int y)
	{
		return new TilePosition(X + x, Y + y);
	}
}
