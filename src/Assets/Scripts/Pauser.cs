/*
 * Static switches between game modes: world play, map, Tippsie, chest, pause menu, pre-cutscene
 * and cutscene. Each mode pauses every update, coroutine and sprite layer except its own and then
 * unpauses a few extra layers. Every mode leaves the Music coroutine layer running so track fades
 * continue, sets the input layer, calls Manager.Reset and sets Time.timeScale. Audio sources
 * paused on the way into a mode go into a shared static list that only Game plays again and
 * clears, so leaving any pausing mode should go through Game.
 */
using Coroutines;
using UnityEngine;
using Core;
using Input;
using Manager = Input.Manager;
using System.Collections.Generic;
using System;

public class Pauser
{
    /// <summary>
    /// Holds the sources paused by the two helpers; only Game plays them again and clears the list.
    /// A paused source no longer reports isPlaying, so a second pause mode before Game does not add
    /// it twice.
    /// </summary>
    private static List<AudioSource> pausedSources = new List<AudioSource>();
    #region Game Pause

    /// <summary>
    /// In world mode, every update and sprite layer except Zero is paused, and then PostZero and
    /// Two are unpaused too. Coroutines also keep the Music layer.
    /// </summary>
    public static void Game()
    {
        // Pause the updates
        UpdateManager.PauseAllExcept(UpdateLayer.Zero);
        UpdateManager.SetPause(UpdateLayer.PostZero, false);
        UpdateManager.SetPause(UpdateLayer.Two, false);

        // Pause the coroutines
		Services.CoroutineManager.PauseAllExcept(CoroutineLayer.Zero);
        Services.CoroutineManager.SetPause(CoroutineLayer.PostZero, false);
        Services.CoroutineManager.SetPause(CoroutineLayer.Two, false);
        Services.CoroutineManager.SetPause(CoroutineLayer.Music, false);

        //Pause the animations
        SpriteAnimationPump.PauseAllExcept(SpriteLayer.Zero);
        SpriteAnimationPump.SetPause(SpriteLayer.PostZero, false);
        SpriteAnimationPump.SetPause(SpriteLayer.Two, false);

        // Save the layer
        Services.AudioManager.SwitchLayer(AudioManager.AudioLayer.World);
        Manager.CurrentLayer = Layer.World;
        Manager.Reset();

        //Resume
        Time.timeScale = 1;

        // Sources destroyed while paused compare equal to null in Unity and are skipped.
        foreach (AudioSource source in pausedSources)
        {
            if (source != null)
                source.Play();
        }

        pausedSources.Clear();
    }

    public static void Map()
    {
        // Pause the updates
        UpdateManager.PauseAllExcept(UpdateLayer.One);
        Services.CoroutineManager.PauseAllExcept(CoroutineLayer.One);
        Services.CoroutineManager.SetPause(CoroutineLayer.Music, false);
        SpriteAnimationPump.PauseAllExcept(SpriteLayer.One);

        // save the layer
        Services.AudioManager.SwitchLayer(AudioManager.AudioLayer.Map);
        Manager.CurrentLayer = Layer.Map;
        Manager.Reset();

        // Pause the game and audio
        Time.timeScale = 0f;

        // Map, Tippsie and PreCutscene leave sources on objects named with the bg_ prefix playing.
        // PauseMenu pauses every playing source, while Chest and Cutscene pause none.
        pauseAllExceptBackground();
    }

    public static void Tippsie()
    {
        // Pause the updates
        UpdateManager.PauseAllExcept(UpdateLayer.PostFive);
        Services.CoroutineManager.PauseAllExcept(CoroutineLayer.PostFive);
        Services.CoroutineManager.SetPause(CoroutineLayer.Music, false);
        SpriteAnimationPump.PauseAllExcept(SpriteLayer.PostFive);

        // save the layer
        Services.AudioManager.SwitchLayer(AudioManager.AudioLayer.Tippsie);
        // Tippsie keeps time running and gives input to Layer.One rather than to a layer of its
        // own.
        Manager.CurrentLayer = Layer.One;
        Manager.Reset();

        // Pause the audio
        Time.timeScale = 1f;

        pauseAllExceptBackground();
    }

    public static void Chest()
    {
        // Pause the updates
        UpdateManager.PauseAllExcept(UpdateLayer.Two);
        UpdateManager.SetPause(UpdateLayer.PostZero, false);
        Services.CoroutineManager.PauseAllExcept(CoroutineLayer.Two);
        Services.CoroutineManager.SetPause(CoroutineLayer.PostZero, false);
        Services.CoroutineManager.SetPause(CoroutineLayer.Music, false);
        SpriteAnimationPump.PauseAllExcept(SpriteLayer.Two);
        SpriteAnimationPump.SetPause(SpriteLayer.PostZero, false);

        // save the layer
        Services.AudioManager.SwitchLayer(AudioManager.AudioLayer.Chest);
        Manager.CurrentLayer = Layer.Chest;
        Manager.Reset();

        // Pause the game
        Time.timeScale = 0;
    }

    #endregion

    #region Menu 

    public static void PauseMenu()
    {
        // Pause the updates
        UpdateManager.PauseAllExcept(UpdateLayer.Four);
        Services.CoroutineManager.PauseAllExcept(CoroutineLayer.Four);
        Services.CoroutineManager.SetPause(CoroutineLayer.Music, false);
        SpriteAnimationPump.PauseAllExcept(SpriteLayer.Four);

        // save the layer
        Services.AudioManager.SwitchLayer(AudioManager.AudioLayer.PauseMenu);
        Manager.CurrentLayer = Layer.PauseMenu;
        Manager.Reset();

        // Pause the game and audio
        Time.timeScale = 0f;
        pauseAllAudio();
    }

    public static void PreCutscene()
    {
        // Pause the updates
        UpdateManager.PauseAllExcept(UpdateLayer.Three);
        Services.CoroutineManager.PauseAllExcept(CoroutineLayer.Three);
        // Coroutine layer Zero keeps running here, along with Three and Music.
        Services.CoroutineManager.SetPause(CoroutineLayer.Zero, false);
        Services.CoroutineManager.SetPause(CoroutineLayer.Music, false);
        SpriteAnimationPump.PauseAllExcept(SpriteLayer.Three);

        // save the layer
        Manager.CurrentLayer = Layer.Zero;
        // The player is stopped while the input layer is Zero, and only then does input move to
        // PreCutscene. Unlike the other modes, this one leaves the audio layer unchanged.
        Services.Player.StopFingMoving();
        Manager.CurrentLayer = Layer.PreCutscene;
        Manager.Reset();

        // Pause the audio
        Time.timeScale = 1f;
        pauseAllExceptBackground();
    }

    public static void Cutscene()
    {
        // Pause the updates
        UpdateManager.PauseAllExcept(UpdateLayer.Three);
        Services.CoroutineManager.PauseAllExcept(CoroutineLayer.Three);
        Services.CoroutineManager.SetPause(CoroutineLayer.Music, false);
        SpriteAnimationPump.PauseAllExcept(SpriteLayer.Three);

        // save the layer
        Services.AudioManager.SwitchLayer(AudioManager.AudioLayer.Cutscene);
        Manager.CurrentLayer = Layer.Cutscene;
        Manager.Reset();

        // Pause the game
        Time.timeScale = 0f;
    }
    #endregion

    /// <summary>
    /// Records and pauses each enabled, playing source among the objects FindObjectsOfType returns.
    /// Sources that are already paused are not playing, so they are skipped.
    /// </summary>
    private static void pauseAllAudio()
    {
        UnityEngine.Object[] audioObject = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.AudioSource));

        for (int i = 0; i < audioObject.Length; i++)
        {
            AudioSource source = (UnityEngine.AudioSource)audioObject[i];

            if (source != null && source.enabled == true && source.isPlaying == true)
            {
                pausedSources.Add(source);
                source.Pause();
            }
        }
    }

    private static void pauseAllExceptBackground()
    {
        UnityEngine.Object[] audioObject = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.AudioSource));

        for (int i = 0; i < audioObject.Length; i++)
        {
            AudioSource source = (UnityEngine.AudioSource)audioObject[i];

            // Works the same as pauseAllAudio, except that sources whose GameObject name starts
            // with bg_ are left playing.
            if (source != null && source.enabled == true && source.isPlaying == true && source.gameObject.name.StartsWith("bg_") == false)
            {
                pausedSources.Add(source);
                source.Pause();
            }
        }
    }
}
