/*
 * Keeps a scrolling panel centred on one child item by collecting the CenteredScrollItem children,
 * listening to their activation and springing the draggable panel so the chosen item sits at the
 * panel origin. Awake collects the items with selection 0, and Update makes one animated move to
 * the initial item unless Initialise has already jumped there and set m_initialised.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CenteredScrollPanel : MonoBehaviour
{
    #region Public interface

    public void RefreshItems()
    {
        RefreshItems(0);
    }

    public void Initialise(int initialSelection)
    {
        RefreshItems(initialSelection);
        m_initialised = true;
        // The initial selection must be a valid index into the refreshed list, or the indexer
        // throws.
        MoveToItem(m_scrollItems[m_initialSelection], MOVE_TO_ITEM_INSTANTLY);
    }

    public void RefreshItems(int initialSelection)
    {
        m_initialSelection = initialSelection;
        
        // empty the list
        for (int index = 0; index < m_scrollItems.Count; index++)
        {
            // Unsubscribing before clearing stops an item that is collected again from calling
            // OnScrollItemActivated twice per click.
            m_scrollItems[index].OnActivated -= OnScrollItemActivated;
        }
        m_scrollItems.Clear();
        
        // refresh the list
        CenteredScrollItem[] childItems = GetComponentsInChildren<CenteredScrollItem>();
        for (int i = 0; i < childItems.Length; i++)
        {
            childItems[i].OnActivated += OnScrollItemActivated;
            m_scrollItems.Add(childItems[i]);
        }
    }

    #endregion

    #region Private implementation

    const float MOVE_TO_ITEM_INSTANTLY = 1000f;

    [SerializeField]
    UIDraggablePanel m_draggablePanel = null;

    [SerializeField]
    List<CenteredScrollItem> m_scrollItems = null;

    Transform m_dragPanelTransform = null;
    int m_initialSelection = 0;
    bool m_initialised = false;

    [SerializeField] float m_pressSnapSpeed = 8f;

    void Awake()
    {
        m_dragPanelTransform = m_draggablePanel.transform;
        RefreshItems();
    }

    void Update()
    {
        if(!m_initialised && m_scrollItems.Count > 0)
        {
            m_initialised = true;
            MoveToItem(m_scrollItems[m_initialSelection], m_pressSnapSpeed);
        }
    }

    void OnScrollItemActivated(CenteredScrollItem scrollItem)
    {
        if(m_scrollItems.Contains(scrollItem))
        {
            MoveToItem(scrollItem, m_pressSnapSpeed);
        }
    }

    void MoveToItem(CenteredScrollItem scrollItem, float speed)
    {
        // Gives the item's world position in the drag panel's local space, and y is zeroed so only
        // x and z change. For example, an item at local x 300 gives a spring target of x -300,
        // which brings the item to the origin.
        Vector3 targetPos = m_dragPanelTransform.worldToLocalMatrix.MultiplyPoint3x4(scrollItem.CachedTransform.position);
        targetPos.y = 0;

        // the panel is the item's move target
        SpringPanel.Begin(m_draggablePanel.gameObject, -targetPos, speed);
    }

    #endregion
}
