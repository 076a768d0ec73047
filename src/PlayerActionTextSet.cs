/// <summary>
/// Queued action that replaces the player's text with the constructor's string, then finishes
/// immediately.
/// </summary>
public class PlayerActionTextSet : PlayerAction
{
    private string text;
    
    public PlayerActionTextSet(string text)
    {
        this.text = text;
    }
    
    public override bool Update()
    {
        this.Player.Text = this.text;
        return true;
    }
}
