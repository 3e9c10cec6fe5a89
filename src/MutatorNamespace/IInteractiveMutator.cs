using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MutatorNamespace
{
    /// <summary>
    /// An interface used for mutators that require player action to do something.
    /// </summary>
    public interface IInteractiveMutator
    {
        /// <summary>
        /// Cached once for all implementers; it can be null if no tagged Game Manager exists yet,
        /// so the methods below look it up again when it is missing.
        /// </summary>
        private static GameManager gameManager = GameObject.FindGameObjectWithTag("Game Manager")?.GetComponent<GameManager>();
        private static Dictionary<string, AudioSource> mutatorAudioSources = new Dictionary<string, AudioSource>();

        #region Variables
        /// <summary>
        /// Used to organize mutators from one another.
        /// </summary>
        Mutator.InteractiveTypes InteractiveType { get; set; }
        /// <summary>
        /// The powerup index for this mutator. If power up functionality is not used, use -1.
        /// </summary>
        int PowerUpIndex { get; set; }
        Image CrossesPowerUpIcon { get; set; }
        Image CirclesPowerUpIcon { get; set; }
        /// <summary>
        /// A particle effect that is generated when this mutator is used.
        /// </summary> 
        GameObject OnUseParticleEffect { get; set; }
        #endregion Variables

        #region Methods
        /// <summary>
        /// Used to check whether interacting a mutator in a specific tile is valid.
        /// </summary>
        /// <returns>True if the placement is valid, false if not.</returns>
        bool IsPlacementValid(Cell pressedTile);

        /// <summary>
        /// Used when this mutator is used.
        /// </summary>
        /// <param name="pressedTile">Integer that represents the index of the interacted tile.</param>
        /// <param name="placePlayerIdentityCounter">Flag that tells systems whether they should place a player identity counter or not.</param>
        /// <returns>True if should place counter over tile, false if not.</returns>
        bool Use(int pressedTile, ref bool placePlayerIdentityCounter);

        void ToggleTiles();

        /// <summary>
        /// A method that is subscribed to an event when a power up changes state
        /// since some mutators might rely on power ups for their functionality.
        /// </summary>
        public void PowerUpStateChanged(int playerIndex, int powerUpIndex, bool collected)
        {
            // If powerup data doesn't relate to this interactive mutator, do nothing.

            if (!gameManager)
            {
                gameManager = GameObject.FindGameObjectWithTag("Game Manager")?.GetComponent<GameManager>();
            }

            if (!gameManager)
                return;

            // A collected power up shows its icon in white and an uncollected one in black.
            Color color = collected ? Color.white : Color.black;

            // A power up index of -1 matches every interactive mutator, so one event can update
            // all icons together.
            if (powerUpIndex != PowerUpIndex && powerUpIndex != -1)
            {
                return;
            }

            // An index matching neither player leaves both icons unchanged.
            if (playerIndex == gameManager.Cross.Index)
                CrossesPowerUpIcon.color = color;
            else if (playerIndex == gameManager.Circle.Index)
                CirclesPowerUpIcon.color = color;
        }

        /// <summary>
        /// A static method to remove the power up from both players,
        /// since power ups from mutators are shared and should, for simplicity sake,
        /// be used by both players to count as used.
        /// </summary>
        /// <param name="mutator">The interactive mutator power up to remove from both players.</param>
        static public void RemovePowerUpFromPlayers(IInteractiveMutator mutator, Button mutatorButton)
        {
            if (!gameManager)
            {
                gameManager = GameObject.FindGameObjectWithTag("Game Manager")?.GetComponent<GameManager>();
            }

            if (!gameManager)
                return;

            // Both players lose the power up, since the shared power up counts as used only after
            // both have used it.
            gameManager.Cross.RemovePowerUp(mutator.PowerUpIndex);
            gameManager.Circle.RemovePowerUp(mutator.PowerUpIndex);
        }

        public void Used() { }

        static public void PlayOnUseSound(string mutatorTag, AudioClip soundToPlay)
        {
            // The audio sources are collected on the first call only; any mutator created later is
            // never added until ResetStaticVariables clears the cache.
            if (mutatorAudioSources.Count == 0)
            {
                Mutator[] mutators = GameObject.FindObjectsByType<Mutator>(FindObjectsSortMode.None);

                for (int i = 0; i < mutators.Length; i++)
                {
                    if (mutators[i] is IInteractiveMutator)
                    {
                        // Keyed by game object tag, so two interactive mutators with the same tag
                        // make Add throw on the duplicate key.
                        mutatorAudioSources.Add(mutators[i].gameObject.tag, mutators[i].GetComponent<AudioSource>());
                    }
                }
            }

            // An unknown tag is ignored quietly instead of throwing.
            if (!mutatorAudioSources.ContainsKey(mutatorTag))
                return;

            AudioSource source = mutatorAudioSources[mutatorTag];
            source.clip = soundToPlay;
            // Volume is read from the options on every play, so changing the SFX setting affects
            // the next sound.
            source.volume = OptionsMenu.SFXVolume;
            source.Play();
        }

        /// <summary>
        /// The cached manager and audio sources point at scene objects, so this should be called
        /// when the scene is replaced to avoid keeping destroyed references.
        /// </summary>
        static public void ResetStaticVariables()
        {
            gameManager = null;
            mutatorAudioSources.Clear();
        }
        #endregion Methods
    }
}
