using System;
using UnityEngine;

/// <summary>
/// Shows a modal's GameObject and sends it BindModalInstance; Dismiss hides it and hands the result
/// to whoever opened it.
/// </summary>
public class ScreenModal : IScreenModalInstance
{
    #region members

    GameObject m_modal;
    object m_showData;
    Action<object> m_onDismissed;

    #endregion

    #region public interface

    public object ProvidedShowData
    {
        get { return m_showData; }
    }

    public static ScreenModal Show(GameObject modal, object showData, Action<object> onDismissed)
    {
        ScreenModal instance = new ScreenModal { m_modal = modal, m_showData = showData, m_onDismissed = onDismissed };
        modal.SetActive(true);
        modal.SendMessage("BindModalInstance", instance, SendMessageOptions.DontRequireReceiver);
        return instance;
    }

    public void Dismiss(object result)
    {
        m_modal.SetActive(false);
        if (m_onDismissed != null)
        {
            m_onDismissed(result);
        }
    }

    #endregion
}
