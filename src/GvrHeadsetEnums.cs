/// <summary>
/// Public enums for headset error codes, event types, keyboard errors and input modes, recenter
/// event types, recenter flags and safety region types. Explicit values tie each name to a fixed
/// integer.
/// </summary>
public enum GvrErrorType
{
  None = 0,
  ControllerCreateFailed = 2,
  NoFrameAavilable = 3,
  /// <summary>
  /// The no-event and no-property codes sit at 1000000 and 1000001, far from the small error codes.
  /// </summary>
  NoEventAvailable = 1000000,
  NoPropertyAvailable = 1000001,
}

public enum GvrEventType
{
  Invalid = -1,
  Recenter = 1,
  SafetyRegionExit = 2,
  SafetyRegionEnter = 3,
}

public enum GvrKeyboardError
{
  UNKNOWN = 0,
  SERVICE_NOT_CONNECTED = 1,
  NO_LOCALES_FOUND = 2,
  SDK_LOAD_FAILED = 3,
}

public enum GvrKeyboardInputMode
{
  DEFAULT = 0,
  NUMERIC = 1,
}

public enum GvrRecenterEventType
{
  Invalid = -1,
  RecenterEventRestart = 1,
  RecenterEventAligned = 2,
}

public enum GvrRecenterFlags
{
  None = 0,
}

public enum GvrSafetyRegionType
{
  None = 0,
  Cylinder = 1,
}
