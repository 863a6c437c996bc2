/*
 * Gives inspector-bound UI events methods that pass strings, indices and pointer data on to
 * EventDispatcher.
 */
using UnityEngine;
using MyBaseDll;
using UnityEngine.EventSystems;

public class UIEvent : MonoBehaviour
{
    /// <summary>
    /// The string or int that the UI event is set up with is passed on unchanged, and LuanchScene
    /// receives it through UIOnClickS and UIOnClickI.
    /// </summary>
    public void OnClickS(string type)
    {
        EventDispatcher.Instance.OnUIOnClickS(type);
    }

    public void OnClickI(int index)
    {
        EventDispatcher.Instance.OnUIOnClickI(index);
    }

    public void OnDragBegin(BaseEventData eventData)
    {
        // The cast needs PointerEventData. Any other BaseEventData throws InvalidCastException
        // here and in the handlers below.
        EventDispatcher.Instance.OnUIOnDragBegin((PointerEventData)eventData);
    }


    public void OnDrag(BaseEventData eventData)
    {
        EventDispatcher.Instance.OnUIOnDrag((PointerEventData)eventData);
    }
    public void OnDragEnd(BaseEventData eventData)
    {
        EventDispatcher.Instance.OnUIOnDragEnd((PointerEventData)eventData);
    }
    public void OnPointerUp(BaseEventData eventData)
    {
        EventDispatcher.Instance.OnPointerUp((PointerEventData)eventData);
    }
    public void OnPointerDown(BaseEventData eventData)
    {
        EventDispatcher.Instance.OnPointerDown((PointerEventData)eventData);
    }

}
