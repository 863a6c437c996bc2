/*
 * Relays game-wide notifications through one shared instance: senders call an On method, which
 * invokes every handler currently subscribed to the matching event. It covers server connect and
 * disconnect, UI clicks carrying a string or an int, drag begin, move and end and pointer up and
 * down with PointerEventData, pointer enter and exit and image clicks carrying a GameObject, and
 * two generic action calls. No call order is required, and raising an event with no subscribers
 * does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventDispatcher
{
    /// <summary>
    /// Stays null until Instance is first read.
    /// </summary>
    private static EventDispatcher _mInstance;

    public static EventDispatcher Instance
    {
        get
        {
            // The first read builds the instance and later reads return that same object, so every
            // sender and subscriber shares one set of events.
            if (_mInstance == null)
            {
                _mInstance = new EventDispatcher();
            }

            return _mInstance;
        }
    }

    public delegate void EventConnectedServer();

    /// <summary>
    /// Only this class may invoke its events, so outside code raises them through the On methods;
    /// each handler stays referenced here until it is removed with -=.
    /// </summary>
    public event EventConnectedServer ConnectedServer;
    public void OnConnectedServer()
    {
        // Null means nobody is subscribed; invoking it then would throw NullReferenceException, so
        // the call is skipped.
        if (ConnectedServer != null)
        {
            // Handlers run synchronously, in subscription order, on the caller's thread; an
            // exception from one skips the rest and reaches the caller.
            ConnectedServer();
        }
    }

    public delegate void EventLostConnectServer();
    public event EventLostConnectServer LostConnectServer;
    public void OnLostConnectServer()
    {
        if (LostConnectServer != null)
        {
            LostConnectServer();
        }
    }


    //UI过程事件
    public delegate void EventUIEventOnClickS(string type);

    public event EventUIEventOnClickS UIOnClickS;
    public void OnUIOnClickS(string type)
    {
        if (UIOnClickS != null)
        {
            UIOnClickS(type);
        }
    }

    public delegate void EventUIEventOnClickI(int index);

    public event EventUIEventOnClickI UIOnClickI;
    public void OnUIOnClickI(int index)
    {
        if (UIOnClickI != null)
        {
            UIOnClickI(index);
        }
    }
    
    /// <summary>
    /// The same PointerEventData object goes to every handler, so a change one handler makes is
    /// seen by the handlers after it.
    /// </summary>
    public delegate void EventUIEventOnDragBegin(PointerEventData eventData);

    public event EventUIEventOnDragBegin UIOnDragBegin;
    public void OnUIOnDragBegin(PointerEventData eventData)
    {
        if (UIOnDragBegin != null)
        {
            UIOnDragBegin(eventData);
        }
    }
    
    public delegate void EventUIEventOnDrag(PointerEventData eventData);

    public event EventUIEventOnDrag UIOnDrag;
    public void OnUIOnDrag(PointerEventData eventData)
    {
        if (UIOnDrag != null)
        {
            UIOnDrag(eventData);
        }
    }
    
    public delegate void EventUIEventOnDragEnd(PointerEventData eventData);

    public event EventUIEventOnDragEnd UIOnDragEnd;
    public void OnUIOnDragEnd(PointerEventData eventData)
    {
        if (UIOnDragEnd != null)
        {
            UIOnDragEnd(eventData);
        }
    }

    public delegate void EventActionCallI(int index);

    public event EventActionCallI ActionCallI;
    public void OnActionCallI(int index)
    {
        if (ActionCallI != null)
        {
            ActionCallI(index);
        }
    }

    public delegate void EventActionCallS(string info);

    public event EventActionCallS ActionCallS;
    public void OnActionCallS(string info)
    {
        if (ActionCallS != null)
        {
            ActionCallS(info);
        }
    }
    
    public delegate void EventPointerEnter(GameObject obj);

    public event EventPointerEnter PointerEnter;
    
    public void OnPointerEnter(GameObject obj)
    {
        if (PointerEnter != null)
        {
            PointerEnter(obj);
        }
    }
    
    public delegate void EventPointerExit(GameObject obj);
    public event EventPointerExit PointerExit;
    public void OnPointerExit(GameObject obj)
    {
        if (PointerExit != null)
        {
            PointerExit(obj);
        }
    }
    
    
    public delegate void EventPointerUp(PointerEventData eventData);

    public event EventPointerUp PointerUp;
    
    public void OnPointerUp(PointerEventData eventData)
    {
        if (PointerUp != null)
        {
            PointerUp(eventData);
        }
    }

    
    public delegate void EventPointerDown(PointerEventData eventData);

    public event EventPointerDown PointerDown;
    public void OnPointerDown(PointerEventData eventData)
    {
        if (PointerDown != null)
        {
            PointerDown(eventData);
        }
    }

    public delegate void EventImageSingleClick(GameObject obj);
    public event EventImageSingleClick ImageSingleClick;
    public void OnImageSingleClick(GameObject obj)
    {
        if (ImageSingleClick != null)
        {
            ImageSingleClick(obj);
        }
    }

    public delegate void EventImageDoubleClick(GameObject obj);
    
    public event EventImageDoubleClick ImageDoubleClick;
    
    /// <summary>
    /// The GameObject is passed on as given, so a null obj reaches handlers unchanged.
    /// </summary>
    public void OnImageDoubleClick(GameObject obj)
    {
        if (ImageDoubleClick != null)
        {
            ImageDoubleClick(obj);
        }
    }
}
