using System;
using UniRx;
using UnityEngine;

namespace Interactables
{
    /// <summary>
    /// canJoinTile tells whether the object can share a tile; alreadyInteracted guards against
    /// repeat use.
    /// </summary>
    public interface IInteractable
    {
        bool canJoinTile { get; }
        bool alreadyInteracted { get; }
        event Action OnInteracted;
        void ShowInteractIcon(bool state);
        /// <summary>
        /// The interaction runs when the returned stream is subscribed.
        /// </summary>
        IObservable<Unit> InteractObservable();
    }
}
