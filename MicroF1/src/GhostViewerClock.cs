using UnityEngine;

/// <summary>
/// The ghost viewer's replay clock, in milliseconds. It only moves in Update, while running.
/// </summary>
public class GhostViewerClock
{
   private float m_time = 0.0f;
   private bool m_isRunning = false;
   private float m_clockFactor = 1.0f;

   #region properties

   public int CurrentTime
   {
      get
      {
         return (int)m_time;
      }
   }

   public bool IsRunning
   {
      get
      {
         return m_isRunning;
      }
   }

   /// <summary>
   /// Replay speed: 2 is double speed, a negative factor plays backwards.
   /// </summary>
   public float ClockFactor
   {
      get
      {
         return m_clockFactor;
      }
      set
      {
         m_clockFactor = value;
      }
   }

   #endregion

   public void Start()
   {
      m_isRunning = true;
   }

   public void TogglePause()
   {
      m_isRunning = !m_isRunning;
   }

   public void Stop()
   {
      m_isRunning = false;
      m_time = 0.0f;
   }

   public void Reset()
   {
      m_time = 0.0f;
      m_clockFactor = 1.0f;
   }

   public void GoTo(int timeMS)
   {
      m_time = timeMS;
   }

   public void Update(int lastTimestamp)
   {
      if (m_isRunning == true)
      {
         m_time = Mathf.Max(0.0f, Mathf.Min(m_time + Time.deltaTime * 1000.0f * m_clockFactor, lastTimestamp));
      }
   }
}
