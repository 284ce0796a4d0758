/// <summary>
/// Public enums for controller connection state, button bit values and controller hand.
/// </summary>
public enum GvrConnectionState
{
  Error = -1,
  Disconnected = 0,
  Scanning = 1,
  Connecting = 2,
  Connected = 3,
}

public enum GvrControllerButton
{
  TouchPadButton = (1 << 1),
  /// <summary>
  /// Bit 31 is the sign bit of int, so TouchPadTouch has a negative value.
  /// </summary>
  TouchPadTouch = (1 << 31),
  App = (1 << 3),
  System = (1 << 2),
  Trigger = (1 << 6),
  Grip = (1 << 7),
  Reserved2 = (1 << 8)
};

public enum GvrControllerHand
{
  Right = 0,
  Left = 1,
  Dominant = 2,
  NonDominant = 3
};
