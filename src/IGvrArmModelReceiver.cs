/*
 * Lets a component expose a GvrBaseArmModel that can be read and set.
 */
using UnityEngine;

public interface IGvrArmModelReceiver
{
  GvrBaseArmModel ArmModel { get; set; }
}
