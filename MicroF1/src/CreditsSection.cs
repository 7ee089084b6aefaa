/*
 * Holds the label for a credits section heading and an optional grid. Title writes the label text,
 * and RepositionNow lays out the grid only when one is assigned.
 */
using UnityEngine;

public class CreditsSection : MonoBehaviour
{
    #region unity hooked

    [SerializeField]
    UILabel m_title;

    #endregion

    [SerializeField]
    UIGrid m_grid;

    #region public properties

    public string Title { set { m_title.text = value; } }
    public void RepositionNow() 
    { 
        if (m_grid != null)
        {
            m_grid.Reposition();
        }
    }
    #endregion
}
