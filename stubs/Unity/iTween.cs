// Stand-in for the iTween animation library: MoveTo only.
using UnityEngine;

public class iTween : MonoBehaviour
{
    Vector3 from, to;
    float seconds, elapsed;

    /// <summary>Moves the object to the position over that many seconds; a new move replaces a running one.</summary>
    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        var tween = target.GetComponent<iTween>() ?? target.AddComponent<iTween>();
        tween.from = target.transform.position;
        tween.to = position;
        tween.seconds = time;
        tween.elapsed = 0;
    }

    void Update()
    {
        if (elapsed >= seconds) return;
        elapsed += Time.deltaTime;
        var t = elapsed >= seconds ? 1f : elapsed / seconds;
        transform.position = from + (to - from) * t;
    }
}
