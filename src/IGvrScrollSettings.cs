/*
 * Exposes read-only inertia and deceleration-rate override values for scrolling.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IGvrScrollSettings
{
  bool InertiaOverride { get; }
  float DecelerationRateOverride { get; }
}
