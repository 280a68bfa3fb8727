/*
 * Holds the world, player, post-process and HUD cameras and answers the world's transition hooks.
 * Of those hooks, only the zone transition changes anything on screen: it drives the curtains
 * owned by the world camera. Called in the order Begin, FadeOutTick, FadeOutEnd, FadeInBegin,
 * FadeInTick and End, the curtains go open, closing, closed, opening and open again. The room and
 * pre-room hooks do nothing.
 */
using UnityEngine;
using World;
using World.Interfaces;

public class CameraEffects : IWorldObject {
    private WorldCamera worldCamera;
    private PlayerCamera playerCamera;
    private PostProcessCamera postProcessCamera;
    private HUDCamera hudCamera;

    public CameraEffects(WorldCamera worldCamera, PlayerCamera playerCamera, PostProcessCamera postProcessCamera, HUDCamera hudCamera) {
        this.worldCamera = worldCamera;
        this.playerCamera = playerCamera;
        this.postProcessCamera = postProcessCamera;
        this.hudCamera = hudCamera;
    }

    public WorldCamera WorldCamera {
        get { return worldCamera; }
    }

    public PlayerCamera PlayerCamera {
        get { return playerCamera; }
    }

    public PostProcessCamera PostProcessCamera {
        get { return postProcessCamera; }
    }

    public HUDCamera HUDCamera {
        get { return hudCamera; }
    }

    /// <summary>
    /// Read on every use rather than cached, so it always reaches the Curtains the world camera
    /// holds at that moment.
    /// </summary>
    private Curtains Curtains {
        get { return worldCamera.Curtains; }
    }

    public bool AreCurtainsOpen {
        get; private set;
    }

    #region Local Effects
    public void Impact(float strength, float negation) {
        Services.WorldCamera.Impact(strength, negation);
    }

    public void FadeOut(float fadeTime) {
        
    }

    public void FadeIn(float fadeTime) {
    }

    #endregion

    #region World Transitions
    public void RoomTransitionBegin(ITransportationObject triggeredObject) { }

    public void RoomTransitionTick(float f) { }

    public void RoomTransitionEnd() { }

    public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) {
        // Begins from fully open, whatever stage an earlier transition left the curtains in.
        this.Curtains.ForceOpen();
    }

    public void ZoneTransitionFadeOutTick(float f) {
        // The curtains close as f rises from 0 to 1. At f = 0.25 the smoothstep in SetCurtainStage
        // gives 0.15625 of the full width.
        this.Curtains.SetCurtainStage(f);
    }

    public void ZoneTransitionFadeOutEnd() {
        this.Curtains.ForceClose();
    }

    public void ZoneTransitionFadeInBegin() {
        this.Curtains.ForceClose();
    }

    public void ZoneTransitionFadeInTick(float f) {
        // Inverting f lets the same rising 0-to-1 tick reopen the curtains. At f = 0.25 the stage
        // is 0.75, which gives about 0.84 of the full width.
        this.Curtains.SetCurtainStage(1 - f);
    }

    public void ZoneTransitionEnd() {
        this.Curtains.ForceOpen();
    }

    public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) { }

    public void PreRoomTransitionTick(float f) { }

    public void PreRoomTransitionEnd() { }
    #endregion
}
