using UnityEngine;

/// <summary>
/// Marks an Android back key (Escape) press for the screen showing; the screen clears the mark.
/// </summary>
public class BackKeyListener : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackKeyEnums.m_activeBackKey = true;
        }
    }
}
