/*
 * Each enabled hook is in the static hooks list, added in OnEnable and removed in OnDisable, and
 * its isOver flag follows the EventSystem's pointer enter and exit events alongside its
 * toolTipText.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipHook : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static List<TooltipHook> hooks = new List<TooltipHook>();
    public string toolTipText = "missing tip";
    internal bool isOver = false;
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        isOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isOver = false;
    }

    void OnEnable()
    {
        hooks.Add(this);
    }

    void OnDisable()
    {
        hooks.Remove(this);
    }

}
