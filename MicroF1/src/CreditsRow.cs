/*
 * Write-only setters that push one credit line's name and job text into the two bound labels.
 */
using UnityEngine;

public class CreditsRow : MonoBehaviour 
{
    [SerializeField]
    UILabel m_personName;
    [SerializeField]
    UILabel m_jobTitle;
    
    public string PersonName
    {
        set { m_personName.text = value; }
    }
    public string JobTitle
    {
        set { m_jobTitle.text = value; }
    }
}
