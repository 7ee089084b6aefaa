// Stands in for NGUI's SpringPanel: springs a panel's localPosition towards a target.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPanel>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    /// <summary>
    /// Moves localPosition only; NGUI's also offsets the panel's clipping by the same step.
    /// </summary>
    void Update()
    {
        Vector3 pos = Vector3.Lerp(transform.localPosition, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
        if ((pos - target).magnitude < 0.01f)
        {
            pos = target;
            enabled = false;
        }
        transform.localPosition = pos;
    }
}
