/*
 * Removes particles that come within a radius of a vehicle. Each physics step it reads the
 * particles of every registered ParticleSystem, calls OnParticleInRange for those inside
 * CurrentRadius and writes them back; the handler added in OnEnable zeroes their remaining
 * lifetime. The radius follows the vehicle's combined health ratio and is recomputed in Start and
 * whenever the vehicle gains or loses health. Awake must find the VehicleControl before OnEnable
 * subscribes to it.
 */
using System.Collections.Generic;
using SelsaRio.Schlicht.Tools;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{

  public class PlayerStreamCollsion : iTweenable
  {
    public event OnParticleInRange OnParticleInRange;

    protected Schlicht.Level.VehicleControl Vehicle;

    public List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();
    [Range(0.0f, 20f)]
    public float Strength = 5.0f;
    protected float CurrentRadius = 1.0f;
    private float tempDist;
    /// <summary>
    /// With the Lerp in UpdateRadius, a health ratio of 0 gives 0.35, 0.5 gives 0.9 and 1 gives
    /// 1.45.
    /// </summary>
    private float maximumRadius = 1.45f;
    private float minimumRadius = 0.35f;

    private int _temp_i;
    private int _temp_j;
    private int _tempSize;
    /// <summary>
    /// Shared buffer reused across systems and frames; Init only grows it, so it may be longer than
    /// the current system's particle count.
    /// </summary>
    private ParticleSystem.Particle[] parts;

    /// <summary>
    /// Removes the handlers that OnEnable added, so a disabled object no longer gets health events
    /// or particle callbacks.
    /// </summary>
    public void OnDisable()
    {
      Vehicle.onGainHealth -= UpdateRadius;
      Vehicle.onLoseHealth -= UpdateRadius;
      OnParticleInRange -= SetLifeTimeToZero;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps one registration of each handler per
    /// enable.
    /// </summary>
    public void OnEnable()
    {
      Vehicle.onGainHealth += UpdateRadius;
      Vehicle.onLoseHealth += UpdateRadius;
      OnParticleInRange += SetLifeTimeToZero;
    }

    /// <summary>
    /// Registering the same system twice is ignored, so it is not processed twice per step.
    /// </summary>
    public void RegisterParticleSys(ParticleSystem sys)
    {
      if (!ParticleSystems.Contains(sys))
      {
        ParticleSystems.Add(sys);
      }
    }

    public void UnregisterParticleSys(ParticleSystem sys)
    {
      if (ParticleSystems.Contains(sys))
      {
        ParticleSystems.Remove(sys);
      }
    }


    /// <summary>
    /// The component must sit on the same object as a VehicleControl, otherwise Vehicle is null and
    /// the subscriptions in OnEnable fail.
    /// </summary>
    protected void Awake()
    {
      Vehicle = gameObject.GetComponent<Schlicht.Level.VehicleControl>();
    }

    protected void Start()
    {
      // Sets the starting radius from the current health; UpdateRadius does not read the zero
      // difference.
      UpdateRadius(Vehicle, 0);
    }

    protected void UpdateRadius(Schlicht.Level.HealthInteractable interactableHealth,
      float healthDifference)
    {
      // Mathf.Lerp clamps its ratio to 0..1, so the result stays between minimumRadius and
      // maximumRadius.
      CurrentRadius = Mathf.Lerp(minimumRadius, maximumRadius,
        interactableHealth.BothPlayerHealthRatio);

      if (CurrentRadius < minimumRadius)
      {
        CurrentRadius = minimumRadius;
      }
    }

    private void FixedUpdate()
    {
      ManipulateSystems();
    }

    private void Init(ParticleSystem sys)
    {
      if (parts == null || parts.Length < sys.particleCount)
      {
        parts = new ParticleSystem.Particle[sys.particleCount];
      }
    }

    private void ManipulateParticles(ParticleSystem sys)
    {
      Init(sys);
      // GetParticles returns the number of live particles copied, and that count is what
      // SetParticles writes back.
      _tempSize = sys.GetParticles(parts);

      for (_temp_i = 0; _temp_i < parts.Length; _temp_i++)
      {
        // dist is the squared distance!
        tempDist = Vector3.SqrMagnitude(transform.position - parts[_temp_i].position);

        // Comparing against the squared radius avoids a square root per particle, e.g. radius 0.9
        // gives 0.81. The null check skips the call when no handler is attached, as while
        // disabled.
        if (tempDist < Mathf.Pow(CurrentRadius, 2) && OnParticleInRange != null)
        {
          OnParticleInRange(ref parts[_temp_i]);
        }
      }

      sys.SetParticles(parts, _tempSize);
    }

    private void ManipulateSystems()
    {
      for (_temp_j = 0; _temp_j < ParticleSystems.Count; _temp_j++)
      {
        ManipulateParticles(ParticleSystems[_temp_j]);
      }
    }

    private void OnDrawGizmos()
    {
      Gizmos.color = Color.green;
      Gizmos.DrawWireSphere(transform.position, CurrentRadius);
    }

    /// <summary>
    /// A particle whose remaining lifetime reaches zero is removed by the particle system.
    /// </summary>
    private void SetLifeTimeToZero(ref ParticleSystem.Particle part)
    {
      part.remainingLifetime = 0;
    }
  }
}
