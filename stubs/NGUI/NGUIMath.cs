// Stands in for NGUI's NGUIMath: world bounds of the widgets under a transform, each taken as a point.
using UnityEngine;

public static class NGUIMath
{
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        Bounds bounds = new Bounds(widgets[0].transform.position, Vector3.zero);
        foreach (UIWidget widget in widgets)
        {
            bounds.Encapsulate(widget.transform.position);
        }
        return bounds;
    }
}
