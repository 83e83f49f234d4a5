using System;
using SelsaRio.Schlicht.Audio;
using SelsaRio.Schlicht.Mechanics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelsaRio.Schlicht.Level
{
    /// <summary>
    /// Besides the interactable, this passes timeUntilLeftDetected as a float.
    /// </summary>
    public delegate void OnInStreamLeft(StreamInteractable interactable, float timeUntilLeftDetected);

    public delegate void OnInStream(StreamInteractable interactable);

    /// <summary>
    /// Loss and gain share one signature; healthDifference carries the amount of the change.
    /// </summary>
    public delegate void OnLoseHealth(HealthInteractable interactableHealth, float healthDifference);

    public delegate void OnGainHealth(HealthInteractable interactableHealth, float healthDifference);

    public delegate void OnDeath(HealthInteractable interactableHealth);
}
