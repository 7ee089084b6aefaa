// Stands in for NGUI's UIGrid: lays its active children out in a column, one cell apart, in child order.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public float cellHeight = 200f;
    public bool repositionNow = false;

    void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition()
    {
        int cell = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                float z = child.localPosition.z;
                child.localPosition = new Vector3(0f, -cellHeight * cell, z);
                cell++;
            }
        }
    }
}
