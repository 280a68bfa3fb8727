/*
 * A tool that drops a teleport target on the tile under the player's feet once a placement delay
 * has passed. BeginUsing starts a separate placement coroutine next to the base use coroutine, and
 * Aborted stops it, so aborting before the delay ends places nothing. The tile type decides the
 * result. Water places nothing. A MechaItan field works only while MechaItan is spawned. Sand
 * plays its own sound and effect and places nothing. Hot lava places nothing when an active fire
 * basin is at that spot. Every other tile plays the floor sound, creates the target and gives it
 * to the player.
 */
using Core;
using Core.Utility;
using Coroutines;
using UnityEngine;

public class TeleportWandTarget : Tool
{
	[SerializeField]
    private TeleportTarget          _targetPrefab;
    [SerializeField]
    private AudioSource[]           _teleportHitFloor;
    [SerializeField]
    private AudioSource[]           _teleportHitSand;
    protected override PlayerAnimation UseAnimation { get	{ return PlayerAnimation.TeleportTargetUse; } }
    protected override float CooldownTime           { get	{ return Constants.TeleportWandTarget.Cooldown; } }
    protected override float CancelTime             { get	{ return Constants.TeleportWandTarget.CancelTime; } }
    protected override string UseSoundName          { get	{ return "Teleport Target Use"; } }

    private Player Player                           {get { return Services.Player; } }

    /// <summary>
    /// Kept so that Aborted can stop the placement started in BeginUsing.
    /// </summary>
    private ICoroutineID placingCoroutine;

    protected override void BeginUsing(Direction toolDirection)
    {
         // The base call records lastUseTime, which Cancelable and IsReady depend on.
         base.BeginUsing(toolDirection);

        placingCoroutine = Services.CoroutineManager.StartCoroutine(Using());
    }

    protected override void Aborted()
    {
        placingCoroutine.Stop();
    }

    protected override System.Collections.IEnumerator GetUsingCoroutine(Direction toolDirection)
    {
        // Tool.Using has already set the use animation before it yields this coroutine, so the
        // current settings are those of the teleport-target animation, and the tool stays in use
        // for that animation's length.
        IAnimationSettings animation = Animator.GetCurrentAnimationSettings();
        return Core.Utility.Coroutines.WaitForTime(animation.Length, UpdateLayer.Player);
    }

    private System.Collections.IEnumerator Using()
    {
        yield return Core.Utility.Coroutines.WaitForTime(Constants.TeleportWandTarget.PlacementDelay, UpdateLayer.Player);

        // Lowers the sample point by one ninety-sixth of a unit, so feet lying exactly on a tile
        // edge resolve to the tile below that edge.
        Vector2 targetPosition = Player.Character.FeetPosition + new Vector2(0f, -1f/96f);
        Point targetTile = Position.ToTilePosition(targetPosition);
        // Snaps the target to the world position of the tile it lands on, not to the exact feet
        // position.
        Vector2 position = Position.ToWorldPosition(targetTile);

        Vector2 soundPos = Services.Player.Character.FeetPosition + Constants.TeleportWandTarget.SandBlastOffset;
        // The sound position uses a y axis that is flipped compared with world positions.
        soundPos.y = -soundPos.y;

        switch (Services.World.GetTileTypeAt(targetTile))
        {
        case World.TileType.Water:
        case World.TileType.WaterDeep:
        	yield break;
        case World.TileType.MechaItanField:
        	// On a MechaItan field, placement goes ahead only while MechaItan is spawned;
        	// otherwise nothing is placed.
        	if (!MechaItan.IsSpawned) yield break;
        	break;
        case World.TileType.Sand:
            Services.AudioManager.PlayOneShot(_teleportHitSand, soundPos);
            Transform sandBlastFX = Services.ParticleSystemManager.CreateParticleSystem("SandBlast");
            Position2D.Set2DPositionAutoDepth(sandBlastFX, Services.Player.Character.FeetPosition + Constants.TeleportWandTarget.SandBlastOffset);
        	yield break;
        case World.TileType.HotLava:
            // Casts the active room to the concrete Room type to check for a fire basin; lava
            // without an active basin at this spot still gets a target.
            if (((Room)Services.World.ActiveRoom).CheckActiveFireBasin(position)) yield break;
            break;
        }

        Services.AudioManager.PlayOneShot(_teleportHitFloor, soundPos);
        // Reached only when no case above left early; the new target's position is the snapped
        // tile position.
        TeleportTarget newTarget = Instantiate(_targetPrefab);
        newTarget.Position = position;
        Player.SetActiveTeleportTarget(newTarget);
    }
}
