using UnityEngine;

/// <summary>
/// A label set by text ID: the text comes from Localization, the ID is kept.
/// </summary>
public class UILabelLocalised : UILabel
{
    [SerializeField]
    string m_textID;

    public string TextID
    {
        get { return m_textID; }
        set
        {
            m_textID = value;
            text = Localization.instance.Get(value);
        }
    }
}
