/*
 * Animates a player to one tile: the world target is computed once, and each Update steps toward
 * it at the player's movement speed, returning true on arrival.
 */
using UnityEngine;

public class PlayerActionMove : PlayerAction
{
    private TilePosition targetTilePosition;
    private Vector3 targetPositionWorld;
    
    public PlayerActionMove(TilePosition target)
    {
        this.targetTilePosition = target;
        this.targetPositionWorld = SingletonMonoBehaviour<GameManager>.Instance.TileToWorldPosition(target);
    }
    
    public override bool Update()
    {
        // The logical tile changes on the first frame, before the sprite arrives.
        this.Player.TilePosition = this.targetTilePosition;
        bool result = false;
        Vector3 toTarget = this.targetPositionWorld - this.Player.transform.position;
        float step = this.Player.movementSpeed * Time.deltaTime;
        // The last step is clamped to the remaining distance: a 0.3 step with 0.2 left moves 0.2
        // and finishes.
        if (step >= toTarget.magnitude)
        {
            step = toTarget.magnitude;
            result = true;
        }
        this.Player.transform.position = this.Player.transform.position + toTarget.normalized * step;
        return result;
    }
}
