/// <summary>
/// Queued action that calls the player's TextNewLine once and finishes immediately.
/// </summary>
public class PlayerActionTextNewLine : PlayerAction
{
    private string text;
    
    public override bool Update()
    {
        this.Player.TextNewLine();
        return true;
    }
}
