/*
 * Item of a centred scroll list that caches its transform in Awake and reports clicks through
 * OnActivated.
 */
using System;
using UnityEngine;

public class CenteredScrollItem : MonoBehaviour
{
    #region Public interface

    public Action<CenteredScrollItem> OnActivated;

    public Transform CachedTransform
    {
        get { return m_transform; }
    }

    #endregion

    #region Private implementation

    Transform m_transform = null;

    void Awake()
    {
        m_transform = transform;
    }

    /// <summary>
    /// Raises OnActivated with this item, and does nothing when no handler is attached.
    /// </summary>
    void OnClick()
    {
        if (OnActivated != null)
        {
            OnActivated(this);
        }
    }

    #endregion
}
