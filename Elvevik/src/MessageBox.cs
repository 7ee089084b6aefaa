/*
 * Modal message dialog that sets its title, body and dismiss labels from the MessageBoxData handed
 * to the modal instance, falling back to serialized default text IDs. It dismisses that instance
 * when the dismiss button is clicked.
 */
using UnityEngine;

public class MessageBox : MonoBehaviour
{
    #region Public interface
    
    [SerializeField]
    UILabelLocalised m_title;

    [SerializeField]
    UILabelLocalised m_body;

    [SerializeField]
    UILabelLocalised m_dismiss;
    
    [SerializeField]
    string m_defaultTitle = "id_error_title";

    [SerializeField]
    string m_defaultBody = "id_error_body";

    [SerializeField]
    string m_defaultDismiss = "id_dismiss";

    public class MessageBoxData
    {
        public string Title;
        public string Body;
        public string Dismiss;
    }
    #endregion    
    
    #region Private implementation
    private IScreenModalInstance m_modalInstance;

    void BindModalInstance(IScreenModalInstance instance)
    {
        m_modalInstance = instance;

        var data = instance.ProvidedShowData as MessageBoxData;
        DebugUtils.Assert(data != null, "Invalid dialog data passed!");
        if (data != null)
        {
            if (m_title != null)
            {
                // Only a null field takes the default, and an empty string is kept as given.
                m_title.TextID = data.Title ?? m_defaultTitle;
            }
            if (m_body != null)
            {
                m_body.TextID = data.Body ?? m_defaultBody;
            }
            if (m_dismiss != null)
            {
                m_dismiss.TextID = data.Dismiss ?? m_defaultDismiss;
                // The dismiss label is hidden when its ID ends up empty. For example, setting
                // Dismiss to "" shows the dialog without a dismiss button.
                if (string.IsNullOrEmpty(m_dismiss.TextID))
                {
                    m_dismiss.gameObject.SetActive(false);
                }
                else
                {
                    m_dismiss.gameObject.SetActive(true);
                }
            }
        }
    }
    void OnDismissClicked()
    {
        // Does nothing until BindModalInstance has stored an instance.
        if (m_modalInstance != null)
        {
            m_modalInstance.Dismiss(null);
        }
    }
    #endregion
}
