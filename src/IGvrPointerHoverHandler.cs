/*
 * Because it extends IEventSystemHandler, the event system can dispatch this Gvr pointer hover
 * callback with PointerEventData.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IGvrPointerHoverHandler : IEventSystemHandler
{
  void OnGvrPointerHover(PointerEventData eventData);
}
