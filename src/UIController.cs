using UnityEngine;

/// <summary>
/// A panel that callers open with Show; the ILazyLoadUI hooks of the object run on the change.
/// </summary>
public class UIController : MonoBehaviour
{
    public void Show()
    {
        LazyLoadUIUtil.SetVisible(gameObject, true);
    }
}
