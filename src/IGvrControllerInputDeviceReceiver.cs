/*
 * Lets a component receive a GvrControllerInputDevice through a set-only property.
 */
using UnityEngine;

public interface IGvrControllerInputDeviceReceiver
{
  GvrControllerInputDevice ControllerInputDevice { set; }
}
