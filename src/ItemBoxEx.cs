/*
 * Tells apart press-and-hold, single click and double click on one item from press and release
 * counts, and forwards drag events unless mNoDrag is set.
 */
using UnityEngine;
using MyBaseDll;
using UnityEngine.EventSystems;

/// <summary>
/// 物品盒子
/// </summary>
public class ItemBoxEx : MonoBehaviour,IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    private int mClickedCount = 0;

    public bool mNoDrag = false;
    public bool mNoClick = false;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (mNoDrag)
            return;
        // Clearing the count makes the pending CheckDoubleClick find 0 and raise nothing, so a
        // drag does not also count as a click.
        mClickedCount = 0;
        EventDispatcher.Instance.OnUIOnDragBegin(eventData);  
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (mNoDrag)
            return;
        EventDispatcher.Instance.OnUIOnDrag( eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (mNoDrag)
            return;
        EventDispatcher.Instance.OnUIOnDragEnd(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (mNoClick)
            return;
        // The first press opens a 0.3 second window, and each press and release inside it adds
        // one. A count of 1 (held down) raises OnPointerEnter, 2 (one click) raises
        // OnImageSingleClick, and 3 or more (a second press) raises OnImageDoubleClick.
        if (mClickedCount == 0)
            Invoke("CheckDoubleClick", 0.3f);
        mClickedCount++;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (mNoClick)
            return;

        if (mClickedCount > 0)
        {
            mClickedCount++;
            return;
        }
        
        // With no window open, for example after a hold has already raised OnPointerEnter, the
        // release raises OnPointerExit.
        EventDispatcher.Instance.OnPointerExit(gameObject);

    }

    void CheckDoubleClick()
    {
        if (mClickedCount == 1)
            EventDispatcher.Instance.OnPointerEnter(gameObject);
        else if (mClickedCount == 2)
            EventDispatcher.Instance.OnImageSingleClick(gameObject);
        else if (mClickedCount > 2)
            EventDispatcher.Instance.OnImageDoubleClick(gameObject);
        mClickedCount = 0;
    }
}
