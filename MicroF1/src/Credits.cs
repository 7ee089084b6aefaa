/*
 * Builds a scrolling credits list from an XML text asset and returns to the options menu when
 * dismissed. Awake deserializes the sections, then instantiates a title per section and a row per
 * line under the grid, with an empty spacer between sections. It then flags the grid for layout.
 * Update moves the row parent upward each frame and snaps it back to the start position once its
 * bounds pass the wrap limit. Dismissal needs the modal instance stored by BindModalInstance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

public class Credits : MonoBehaviour 
{
    #region types

    /// <summary>
    /// Filled by XmlSerializer through its public properties. LeftString becomes the row's person
    /// name and RightString its job title.
    /// </summary>
    [System.Serializable]
    public class CreditsLine
    {
        public string LeftString { get; set; }
        public string RightString { get; set; }
    }

    [System.Serializable]
    public class CreditSection
    {
        public string Name { get; set; }

        /// <summary>
        /// Initialized so that a section with no lines element deserializes to an empty list rather
        /// than null.
        /// </summary>
        List<CreditsLine> m_lines = new List<CreditsLine>();
        public List<CreditsLine> Lines 
        {
            get { return m_lines; }
            set { m_lines = value; }
        }
    }
    #endregion

    #region editor fields

    [SerializeField]
    float               m_scrollSpeed = 1.0f;
    [SerializeField]
    TextAsset           m_creditsText;

    [SerializeField]
    float               m_creditsStartPosition = 0.0f;
    /// <summary>
    /// Compared against the lowest y of the content's absolute bounds. Once that y reaches this
    /// value, the scroll restarts.
    /// </summary>
    [SerializeField]
    float               m_creditsWrapBounds = 1.0f;
    [SerializeField]
    CreditsRow          m_creditsRowPrefab;
    [SerializeField]
    CreditsSection      m_titlePrefab;

    [SerializeField]
    Transform           m_rowParent;
    [SerializeField]
    UIGrid              m_creditsGrid;
    
    #endregion

    #region members

    IScreenModalInstance m_modalInstance;
    List<CreditSection> m_creditsSections = new List<CreditSection>();
    
    // MF1-337
    [SerializeField]
    string m_TOSUrl = @"http://terms.example/#privacy";

    #endregion

    #region private methods

    void ResetScrollPosition()
    {
        Vector3 pos = m_rowParent.localPosition;
        pos.y = m_creditsStartPosition;
        m_rowParent.localPosition = pos;    
    }

    // MF1-337
    void OnTOSClicked()
    {
        Application.OpenURL(m_TOSUrl);
    }

    /// <summary>
    /// Stores the modal that shows this screen for OnClick, and resets the scroll so each showing
    /// starts from the top.
    /// </summary>
    void BindModalInstance (IScreenModalInstance instance)
    {
        m_modalInstance = instance;
        ResetScrollPosition();
    }    
    
    /// <summary>
    /// Sets the menu state before dismissing. This requires BindModalInstance to have run first.
    /// </summary>
    void OnClick()
    {
        //MF1-215 - UP button: go back to 'Options'
        BackKeyEnums.m_menuState = menuState.OPTIONS;
        m_modalInstance.Dismiss(null);
    }

    void Awake()
    {
        // initialise the deserializer
        XmlSerializer deserializer = new XmlSerializer(typeof(List<CreditSection>));

        // open the credits file and deserialize it
        Stream creditsStream = new MemoryStream(m_creditsText.bytes);

        m_creditsSections = deserializer.Deserialize(creditsStream) as List<CreditSection>;

        // start child naming
        int childNameCount = 0;

        // loop through credit sections
        foreach (CreditSection section in m_creditsSections)
        {
            // don't add a spacer for the first value
            if (childNameCount > 0)
            {
                // An empty object placed under the grid among the rows, giving a blank slot
                // between sections.
                GameObject spacer = new GameObject(childNameCount.ToString());
                spacer.transform.parent = m_creditsGrid.transform;
                childNameCount++;
            }

            // create the section title
            CreditsSection newTitle = Instantiate(m_titlePrefab);
            newTitle.gameObject.name = childNameCount.ToString();
            childNameCount++;

            // add the section title
            newTitle.Title = section.Name;
            // Scale is saved and restored because assigning transform.parent keeps world scale,
            // which would otherwise change the local scale under the grid.
            Vector3 titleScale = newTitle.transform.localScale;
            newTitle.transform.parent = m_creditsGrid.transform;
            newTitle.transform.localScale = titleScale;


            foreach (CreditsLine line in section.Lines)
			{
                // create row
                CreditsRow row = Instantiate(m_creditsRowPrefab);
                row.PersonName = line.LeftString;
                row.JobTitle = line.RightString;
                row.gameObject.name = childNameCount.ToString();
                childNameCount++;

                // add row to the grid.
                Vector3 scale = row.transform.localScale;
                row.transform.parent = m_creditsGrid.transform;
                row.transform.localScale = scale;
			}    
        }

        ResetScrollPosition();

        // Asks the grid to lay out the new children on its next update rather than immediately.
        m_creditsGrid.repositionNow = true;
    }
    
    void Update()
    {
        // Increment the rows position by _scrollSpeed pixels.
        m_rowParent.Translate(Vector3.up * m_scrollSpeed * Time.deltaTime);

        // if the container has just reached the y threshold.
        // set it back to the start threshold - this is to create a wrap effect.
        Bounds widgetBounds = NGUIMath.CalculateAbsoluteWidgetBounds(m_rowParent.transform);
        // Example: with a wrap bound of 1.0, once the content's lowest edge reaches y 1.0, the
        // parent jumps back to the start y and the scroll repeats.
        if (widgetBounds.min.y >= m_creditsWrapBounds)
        {
            Vector3 pos = m_rowParent.localPosition;
            pos.y = m_creditsStartPosition;
            m_rowParent.localPosition = pos;
        }         
        // Acts on the back key only while the credits screen is the current menu and a modal is
        // bound. The flag is cleared first so one press is consumed once.
        if (BackKeyEnums.m_menuState == menuState.CREDITS)
        {
            if (BackKeyEnums.m_activeBackKey && m_modalInstance != null)
            {
                BackKeyEnums.m_activeBackKey = false;
                OnClick();
            }
        }
    }
#endregion
}
