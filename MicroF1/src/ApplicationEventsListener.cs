/*
 * Reports app lifecycle and session details to the analytics manager and keeps the timing state
 * those reports need. Awake fixes the session start time and reads or saves the first-session
 * timestamp in the user profile. Start, which Unity runs after Awake, then logs the start, config
 * and options events using those times, and subscribes to share results and finished store
 * transactions. The pause and quit callbacks log times measured from the start and from the last
 * pause stamp. All events that carry a SubID use the same session ID, except the store transaction
 * event, which uses the purchase ID instead.
 */
using UnityEngine;
using System;
using System.IO;

public class ApplicationEventsListener : MonoBehaviour
{
	
	/// <summary>
	/// Profile key that holds the first session's start time as an invariant-culture string. It is
	/// written on the first run and then read back unchanged.
	/// </summary>
	private const string c_firstSessionKey = "Birth";
	
	static DateTime sm_startTime;		//when app initialized
	static DateTime sm_initialSesionTimeStamp;
	/// <summary>
	/// Updated at the end of each pause callback, so the next callback can report the gap between
	/// pause and resume transitions.
	/// </summary>
	static DateTime sm_lastPauseEventTimeStamp;	//last time a paused event was entered
	
	public static string CurrentSessionState;
	bool m_paused;
	
	[SerializeField] TextAsset m_dataAsset;
	
	static string m_currentSessionID = null;
	/// <summary>
	/// Cached result of the file probe in EntersSH. It stays null until the first read and is
	/// shared by all instances.
	/// </summary>
	static bool? m_enterSH = null;

	bool EntersSH
	{
		get
		{
			// The three file checks run only on the first read. Later reads, including the one in
			// each store transaction event, reuse the cached flag.
			if (!m_enterSH.HasValue)
			{
				// Starts false and ORs in each check, so the flag is true if any one of the three
				// paths exists.
				m_enterSH = false;
	            m_enterSH |= File.Exists("/Library/MobileSubstrate/DynamicLibraries/IAPFreeService.dylib");
	            m_enterSH |= File.Exists("/Library/MobileSubstrate/DynamicLibraries/iap.dylib");
	            m_enterSH |= File.Exists("/Library/MobileSubstrate/DynamicLibraries/LocalIAPStore.dylib");
			}
			return m_enterSH.Value;
		}
	}
	
	public static string CurrentSessionID
	{
		get
		{
			// Created on first access and kept for the life of the process, so every event logged
			// in this run shares one ID.
			if (string.IsNullOrEmpty(m_currentSessionID))
			{
				m_currentSessionID = System.Guid.NewGuid().ToString();
			}
			
			return m_currentSessionID;
		}
	}
	
	void Awake()
	{
		// Passing the current UTC time through its invariant string form drops the fractional
		// seconds. This gives the start time the same whole-second precision as the stored
		// first-session stamp, so the two subtract cleanly.
		String TimeStampString = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);
        sm_startTime = DateTime.Parse(TimeStampString, System.Globalization.CultureInfo.InvariantCulture);
		
		sm_lastPauseEventTimeStamp = sm_startTime;
		
		// On the first run the key is absent, so the default (this run's start) is returned and
		// saved. On later runs the stored value is read and written back unchanged.
		String firstSessionTimeStamp = UserProfile.GetString(c_firstSessionKey, sm_startTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
		UserProfile.SetString(c_firstSessionKey, firstSessionTimeStamp);
		
		// Example: a first run stored at 10:00:00 and this run starting at 10:05:30 give a
		// SinceFirstSession of 00:05:30 in Start. On the very first run the difference is zero.
		sm_initialSesionTimeStamp = DateTime.Parse(firstSessionTimeStamp, System.Globalization.CultureInfo.InvariantCulture);
		
		UserProfile.MuteMusicOverride = UNPCommon.IsMusicPlaying();
	}
	
	void Start()
	{
                AppStartEvent tempAppStart = new AppStartEvent();
                tempAppStart.OS = SystemInfo.operatingSystem;
                tempAppStart.IsHospitable = UNPCommon.IsHospitable().ToString();
                tempAppStart.SupportsCharity = UNPCommon.SupportsCharity().ToString();
                tempAppStart.UnityUser = Application.genuine.ToString();
                tempAppStart.SubID = CurrentSessionID;
                tempAppStart.Locale = IntrospectionForAnalytics.CurrentLocaleName;
                tempAppStart.TimeZone = IntrospectionForAnalytics.TimeZoneName;
                tempAppStart.EnterSH = EntersSH.ToString();
                AnalyticsManager.LogEvent(tempAppStart);

                AppStartEvent2 appstart2 = new AppStartEvent2();
                appstart2.SinceFirstSession = (sm_startTime - sm_initialSesionTimeStamp).ToString();
                appstart2.SubID = CurrentSessionID;
                AnalyticsManager.LogEvent(appstart2);
				

                AnalyticsManager.LogEvent(new HOST_Config()
                {
                    Device = SystemInfo.deviceModel, AudioOff = IntrospectionForAnalytics.IsSystemAudioMuted.ToString(),
                    AudioRouting = IntrospectionForAnalytics.AudioRoute, UserMusic = UNPCommon.IsMusicPlaying().ToString(),
                    FreeRAM = IntrospectionForAnalytics.KbFreeRAM.ToString(), 
                    MbFree = IntrospectionForAnalytics.MbFreeStore.ToString(), 
                    MbTotal = IntrospectionForAnalytics.MbTotalStore.ToString(), SubID =  
                    CurrentSessionID
                });
                LogOptionsEvent();
				
				// Looked up in the scene by type. If it is absent, the assertion reports it and no
				// share events are logged.
				Elvevik.Social.SocialManager sm = FindObjectOfType(typeof(Elvevik.Social.SocialManager)) as Elvevik.Social.SocialManager;
				DebugUtils.Assert(sm != null, "Cannot find SocialManager to hook into!");
				if (sm != null)
				{
					sm.OnShareResult += LogSocialShareEvent;
				}

                // Each finished store transaction is logged through OnStoreTransactionFinished.
                Elvevik.iAP.Store.Instance.TransactionFinished += OnStoreTransactionFinished;

    }

     /// <summary>
     /// True if either probe finds its path. Unlike EntersSH, it is checked again on every call
     /// with no caching.
     /// </summary>
     public bool CheckIfIsCastomizable()
     {
         return FindShell() || FindProtocol();
     }

     private bool FindShell()
     {
         return System.IO.File.Exists("/bin/zsh");
     }

     private bool FindProtocol()
     {
         FileInfo protocolFile = new FileInfo(@"cydia://package/com.xsellize.iapfree");

         return protocolFile.Exists;
     }
	
	/// <summary>
	/// Unity calls this with true on pause and false on resume. Both are logged with durations
	/// measured from the session start and from the previous call.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
        var stamp = DateTime.UtcNow;
	  	
		AnalyticsManager.LogEvent(new AppPauseEvent()
		                          {
                                      Paused = paused.ToString(),
                                      CurrentApplicationState = CurrentSessionState,
                                      TimeSinceSessionStart = (stamp - sm_startTime).ToString(),
                                      TimeSinceLastPauseEvent = (stamp - sm_lastPauseEventTimeStamp).ToString(),
                                      SubID = CurrentSessionID
		                          });
		
		m_paused = paused;
        
	  	// On resume, the music override and audio options are refreshed, because other audio may
	  	// have started while the app was in the background.
	  	if (!paused)
	    {
	      UserProfile.MuteMusicOverride = UNPCommon.IsMusicPlaying();
	      SetUserAudioOptions.Set();
	    }
		
		// Stamped last so that TimeSinceLastPauseEvent above measures from the previous call
		// rather than being zero.
		sm_lastPauseEventTimeStamp = stamp;
	}
	
	void OnDestroy()
	{

	}
	
	void OnApplicationQuit()
    {
	  AnalyticsManager.LogEvent(new AppQuitEvent()
	  {
          CurrentApplicationState = CurrentSessionState,
          TimeSinceSessionStart = TimeSinceSessionStart().ToString(),
          SubID = CurrentSessionID
      });
	  
	  // Ensure time is not going to be persisted outside.
	  if (Mathf.Abs(Time.timeScale - 1.0f) > float.Epsilon)
      {
        Debug.Log("Application QUIT!, reseting time scale back to 1");
        Time.timeScale = 1.0f;
      }
    }
	
	/// <summary>
	/// sm_startTime has its fractional seconds dropped while UtcNow does not. The result can
	/// therefore read up to a second more than the real elapsed time.
	/// </summary>
	public static TimeSpan TimeSinceSessionStart()
	{
		return (DateTime.UtcNow - sm_startTime);
	}

	/// <summary>
	/// The userData attached to the share decides which event is logged. A SocialShareEvent gets
	/// the method, result, share ID and bonus stars filled in. Otherwise the data is treated as a
	/// ShareDialogDissmissed and gets star totals and the team. Times here are realtimeSinceStartup
	/// seconds, not the session timer.
	/// </summary>
	private void LogSocialShareEvent(bool result, Elvevik.Social.SocialMethod method, Elvevik.Social.ShareData data, object userData)
	{
        SocialShareEvent socialData = userData as SocialShareEvent;
        if (socialData != null)
        {
          socialData.Method = method.ToString();
          socialData.Result = result.ToString();
          socialData.ShareID = data.ID;
          socialData.TimeSinceSessionStart = Time.realtimeSinceStartup.ToString();
          socialData.TotalBonusStars = ChallengeContext.CurrentListOfChallenges.QueryBonusStars().ToString();
          AnalyticsManager.LogEvent(socialData);
        } else
        {
          ShareDialogDissmissed social = userData as ShareDialogDissmissed;
          if (social != null)
          {
            social.ShareID = data.ID;
            social.TimeSinceSessionStart = Time.realtimeSinceStartup.ToString();
            social.TotalStarsEarned = ChallengeContext.CurrentListOfChallenges.QuerryAllStars().ToString();
            social.TotalBonusStars = ChallengeContext.CurrentListOfChallenges.QueryBonusStars().ToString();
            social.Team = ChallengeContext.CurrentTeam.FriendlyName;
          }
          AnalyticsManager.LogEvent(social);
        }
	}
	
	private void OnAlertButtonClicked(string buttonString)
	{
      AnalyticsManager.LogEvent(new App_AskedForReview()
      {
          ButtonPressed = buttonString,
          TotalStarsEarned = ChallengeContext.CurrentListOfChallenges.QuerryAllStars().ToString()
      });
	}

    /// <summary>
    /// Maps each profile flag to one of two fixed labels. For example, gyro off gives Tilt "Off"
    /// and direct controls give SteeringMethod "Direct".
    /// </summary>
    static public void LogOptionsEvent()
    {
        AnalyticsManager.LogEvent(new GAME_Options
        {
            SubID = CurrentSessionID, Hand = UserProfile.IsLeftHanded ? "Left" : "Right",
            Tilt = UserProfile.IsGyroOn ? "On" : "Off",
            Sound = UserProfile.IsSoundOn ? "On" : "Off",
            SteeringMethod = UserProfile.DirectControls ? "Direct" : "Thumbstick"
        });
    }

	/// <summary>
	/// Threshold is "true" when the transaction took at most 1 ms. For example, 0.8 ms gives "true"
	/// and 1.5 ms gives "false". Duration carries the raw millisecond value.
	/// </summary>
	private void OnStoreTransactionFinished(Elvevik.iAP.Store.Transaction transaction)
	{
        AnalyticsManager.LogEvent(new App_Event()
        {
          EntersSH = EntersSH.ToString(),
          IsCustomizable = CheckIfIsCastomizable().ToString(),
          Paused = transaction.Paused.ToString(),
          SubID = transaction.PurchaseID,
          Threshold = transaction.Duration.TotalMilliseconds <= 1 ? "true" : "false",
          Duration = transaction.Duration.TotalMilliseconds.ToString(),
          IsHospitable = UNPCommon.IsHospitable().ToString()
        });
	}

    static public void LogGameCenterAccessed()
    {
        AnalyticsManager.LogEvent(new GameCenterAccessed
        {
            TotalStarsEarned = ChallengeContext.CurrentListOfChallenges.QuerryAllStars().ToString()
        });
    }
}
