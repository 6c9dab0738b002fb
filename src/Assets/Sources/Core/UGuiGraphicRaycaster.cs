/*
 * Graphic raycaster that hits its canvas only when the input layer under the pointer is the layer
 * this canvas belongs to, or when no layer claims that point.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using RalteNex;

public class UGuiGraphicRaycaster : GraphicRaycaster
{
    private PPInputLayer _touchLayer;

    public PPInputLayer touchLayer
    {
        get
        {
            if(_touchLayer == null)
            {
                var area = TouchLayerArea.FindLayer(this);
                // Resolved once and cached: the layer of the enclosing TouchLayerArea, or the
                // input manager's ground layer when there is none.
                _touchLayer = area ? area.Layer : GlobalSingleton<PPInputManager>.current.groundLayer;
            }
            return _touchLayer;
        }
    }

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        var layer = GlobalSingleton<PPInputManager>.current.GetLayer(eventData.position);
        // A point owned by another layer is skipped, so this canvas reports no hits there.
        if(layer != null && layer != touchLayer)
        {
            return;
        }

        base.Raycast(eventData, resultAppendList);
    }
}
