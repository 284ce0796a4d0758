// Stand-in for Google VR's types that the scripts name: the video texture keeps its play state, the rest are empty.
using UnityEngine;

public class GvrVideoPlayerTexture : MonoBehaviour
{
    public bool IsPaused { get; set; } = true;
    public int CurrentVolume { get; set; }

    public void Play()
    {
        IsPaused = false;
    }
}

public class GvrBaseArmModel : MonoBehaviour { }

public class GvrControllerInputDevice { }

namespace Gvr.Internal
{
    public struct HeadsetState { }
}
