/*
 * Drives the Prime31 Android Facebook plugin from one persistent component that tracks login
 * state, publish permissions, the user's id and name, and a friend list. Login requests read
 * permissions and waits for SessionOpenedEvent. That event may ask once for publish permissions, a
 * choice remembered in PlayerPrefs, before SetLogedInState completes the login and calls
 * GetUserInfo. When GetUserInfo succeeds it sets HasUserInfo, which raises OnHasUserInfo. The
 * feed, friend-post and invite dialogs share one stored result callback that the dialog events
 * answer. Graph requests, by contrast, pass their own callbacks to Prime31.Facebook.instance.
 */
using UnityEngine;
using Prime31;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

namespace IxneFen.Facebook
{
	public class Facebook : MonoBehaviour
	{
		/// <summary>
		/// Goes from Invalid to Initialised in Init, to LoggingIn in Login, to LoggedIn or back to
		/// Initialised in SetLogedInState, and to Invalid again in Logout.
		/// </summary>
		FacebookState m_state = FacebookState.Invalid;
		public FacebookState State
		{
			get{return m_state;}
			set
			{
				// Only a real change acts. Leaving LoggedIn clears HasUserInfo, so the next
				// successful login raises OnHasUserInfo again when the info is fetched anew.
				if(m_state != value)
				{
					m_state = value;
					if(m_state != FacebookState.LoggedIn)
					{
						HasUserInfo = false;
					}
				}
			}
		}
		
		bool m_publishPermissions = false;
		public bool HasPublishPermissions
		{
			get{return m_publishPermissions;}
			set{m_publishPermissions = value;}
		}
		
		/// <summary>
		/// The read list is sent on login and by RequestReadPermissions. GetPublishPermissions
		/// checks the publish list against the session's granted permissions.
		/// </summary>
		private string[] c_readPermissions = new string[] {"basic_info", "email", "user_likes"};
		private string[] c_publishPermissions = new string[] {"publish_stream"};
		
		/// <summary>
		/// Every dialog method overwrites m_resultCallback, so only the latest caller hears dialog
		/// results, and it is not reset after being called. m_loginCallback is called once and then
		/// cleared in SetLogedInState.
		/// </summary>
		System.Action<bool> m_resultCallback = null;
		System.Action<bool> m_loginCallback = null;
		
		string m_userID = string.Empty;
		string m_name = string.Empty;
		
		List<FacebookFriend> m_friends = null;
		
		/// <summary>
		/// The first component to wake becomes Instance. Later ones still subscribe and persist
		/// across scenes, but Instance does not return them.
		/// </summary>
		static Facebook m_instance = null;
		public static Facebook Instance
		{
			get{return m_instance;}
		}
		
		private bool m_requestedPublishPermissions = false;
		/// <summary>
		/// PlayerPrefs key that holds 1 once GetPublishPermissions has asked for publish
		/// permissions. Logout resets it to 0, so the request can be made again after the next
		/// login.
		/// </summary>
		[SerializeField] private string c_requestedPublishPermissiosKey = "Config/FB/RequestedPublishPermisions";
		
		/// <summary>
		/// Raised only when HasUserInfo turns from false to true, never when it is cleared.
		/// </summary>
		public System.Action OnHasUserInfo = null;
		bool m_hasUserInfo = false;
		public bool HasUserInfo
		{
			get{return m_hasUserInfo;}
			set
			{
				if(value != m_hasUserInfo)
				{
					m_hasUserInfo = value;
					if(m_hasUserInfo)
					{
						if(OnHasUserInfo != null) OnHasUserInfo();
					}
				}
			}
		}
		
		public string UserName
		{
			get{return m_name;}
		}
		
		public string UserID
		{
			get{return m_userID;}
		}
		
		public List<FacebookFriend> Friends
		{
			get{return m_friends;}
			set{m_friends = value;}
		}
		
		/// <summary>
		/// Asks the native session each time, independent of State.
		/// </summary>
		public bool IsSessionValid 
		{
			get 
			{
				if(Debug.isDebugBuild)
				{
					Debug.Log("FacebookAccess.isSessionValid()::" + FacebookAndroid.isSessionValid());
				}
				return FacebookAndroid.isSessionValid();
			}
		}
		
		public bool IsLoggedIn
		{
			get{return State == FacebookState.LoggedIn;}
		}
		
		void Awake()
		{
			if(m_instance == null)
			{
				m_instance = this;
			}
				
			// The FacebookManager events are static and so outlive this component. OnDestroy must
			// remove each handler added here.
			FacebookManager.loginFailedEvent += LoginFailedEvent;
			FacebookManager.sessionOpenedEvent += SessionOpenedEvent;
			FacebookManager.dialogCompletedWithUrlEvent += DialogCompletedWithUrlEvent;
			FacebookManager.dialogFailedEvent += DialogFailedEvent;
		
			FacebookManager.reauthorizationFailedEvent += ReauthorizationFailedEvent;
			FacebookManager.reauthorizationSucceededEvent += ReauthorizationSucceededEvent;
			// Share-dialog failures reuse the feed-dialog failure handler, so both report false to
			// m_resultCallback.
			FacebookManager.shareDialogFailedEvent += DialogFailedEvent;
			FacebookManager.shareDialogSucceededEvent += DialogCompletedWithShareEvent;
			
			// Restores whether publish permissions were already requested, so a restart does not
			// ask again.
			m_requestedPublishPermissions = PlayerPrefs.GetInt(c_requestedPublishPermissiosKey, 0) == 1;

			GameObject.DontDestroyOnLoad(gameObject);
		}
		
		void OnDestroy()
		{
			FacebookManager.loginFailedEvent -= LoginFailedEvent;
			FacebookManager.sessionOpenedEvent -= SessionOpenedEvent;
			FacebookManager.dialogCompletedWithUrlEvent -= DialogCompletedWithUrlEvent;
			FacebookManager.dialogFailedEvent -= DialogFailedEvent;
		
			FacebookManager.reauthorizationFailedEvent -= ReauthorizationFailedEvent;
			FacebookManager.reauthorizationSucceededEvent -= ReauthorizationSucceededEvent;
			FacebookManager.shareDialogFailedEvent -= DialogFailedEvent;
			FacebookManager.shareDialogSucceededEvent -= DialogCompletedWithShareEvent;
		}
		
		public void Init()
		{
			// Acts only from Invalid, so repeated calls do nothing. After Logout, the next Init
			// runs again.
			if(State == FacebookState.Invalid)
			{
				if(Debug.isDebugBuild)
				{
					Debug.Log("INIT FACEBOOK");	
				}
				
				FacebookAndroid.init(true);
				
				if(Debug.isDebugBuild)
				{
					Debug.Log("INIT FACEBOOK ENDS");	
				}
				State = FacebookState.Initialised;
			}
		}
		
		public void Login()
		{
			Login(null);
		}
		
		public void Login(System.Action<bool> callback)
		{
			Init();
			
			// A Login made while logging in or logged in is ignored. Its callback is not stored
			// and is never called.
			if(State != FacebookState.LoggedIn && State != FacebookState.LoggingIn)
			{
				State = FacebookState.LoggingIn;
				
				m_loginCallback = callback;
				
				FacebookAndroid.loginWithReadPermissions(c_readPermissions);
			}
		}
		
		public void Logout() 
		{
			// Drops State to Invalid and forgets the earlier publish request, so the next login
			// may ask for publish permissions again.
			FacebookAndroid.logout();
			State = FacebookState.Invalid;
			PlayerPrefs.SetInt(c_requestedPublishPermissiosKey, 0);
			m_requestedPublishPermissions = false;
		}
		
		/// <summary>
		/// Opens the facebook feed dialog.
		/// </summary>
		/// <param name='titleID'>The key/id for the title text.</param>
		/// <param name='bodyID'>The key/id for the body text.</param>
		/// <param name='url'>The url.</param>
		/// <param name='imgLink'>The image link.</param>
		/// <param name='resultCallback'>The callback called when the user has posted the feed, cancelled or an error occured.</param>
		public void OpenFacebookDialog(string titleID, string bodyID, string url, string imgLink, System.Action<bool> resultCallback)
		{
			// The localized texts get [PLAYER_NAME] replaced by m_name, which stays empty until
			// GetUserInfo succeeds. For example, "Hi [PLAYER_NAME]" becomes "Hi Sam" once the name
			// is known, but "Hi " before that.
			Dictionary<string, string> feedData = new Dictionary<string, string>(){
				{"name", Localization.instance.Get(titleID).Replace("[PLAYER_NAME]", m_name)},
				{"description", Localization.instance.Get(bodyID).Replace("[PLAYER_NAME]", m_name)}};
			
			// The link and picture keys are sent only when their values are non-empty.
			if(!string.IsNullOrEmpty(url)) feedData.Add("link", url);
			if(!string.IsNullOrEmpty(imgLink)) feedData.Add("picture", imgLink);
			
			FacebookAndroid.showDialog("stream.publish", feedData);
			// The outcome arrives later through DialogCompletedWithUrlEvent or DialogFailedEvent,
			// which call this callback.
			m_resultCallback = resultCallback;
		}
		
		/// <summary>
		/// Posts to a facebook friend new.
		/// </summary>
		/// <param name='facebookFriendID'>The Facebook friend Id.</param>
		/// <param name='titleID'>The key/id for the title text.</param>
		/// <param name='bodyID'>The key/id for the body text.</param>
		/// <param name='url'>The url.</param>
		/// <param name='imgLink'>The image link.</param>
		/// <param name='resultCallback'>The callback called when the user has posted the feed, cancelled or an error occured.</param>
		public void PostToFriend(string facebookFriendID, string titleID, string bodyID, string url, string imgLink, System.Action<bool> resultCallback)
		{
			// Same feed dialog as OpenFacebookDialog, plus a "to" entry that addresses one
			// friend's wall.
			Dictionary<string, string> feedData = new Dictionary<string, string>(){
				{"name", Localization.instance.Get(titleID).Replace("[PLAYER_NAME]", m_name)},
				{"description", Localization.instance.Get(bodyID).Replace("[PLAYER_NAME]", m_name)},
				{"to", facebookFriendID}
			};
			
			if(url.Length > 0) feedData.Add("link", url);
			if(imgLink.Length > 0) feedData.Add("picture", imgLink);
			
			FacebookAndroid.showDialog("stream.publish", feedData);
			m_resultCallback = resultCallback;
		}
		
		/// <summary>
		/// Invites a friend to the app / game.
		/// </summary>
		/// <param name='titleID'>The key/id for the title text.</param>
		/// <param name='bodyID'>The key/id for the body text.</param>
		/// <param name='resultCallback'>The callback called when the user has posted the feed, cancelled or an error occured.</param>
		public void InviteFriends(string titleID, string bodyID, System.Action<bool> resultCallback)
		{
			// The apprequests dialog takes "title" and "message" keys instead of the feed's "name"
			// and "description".
			Dictionary<string, string> feedData = new Dictionary<string, string>(){
				{"title", Localization.instance.Get(titleID).Replace("[PLAYER_NAME]", m_name)},
				{"message", Localization.instance.Get(bodyID).Replace("[PLAYER_NAME]", m_name)},
			};
			
			FacebookAndroid.showDialog("apprequests", feedData);
			m_resultCallback = resultCallback;
		}
		
		public void PostImageToWall(string messageID, byte[] image, System.Action<bool> resultCallback)
		{
			// The image bytes go as a graph post to me/photos, and the callback runs when the
			// request returns. This path does not use m_resultCallback.
			var parameters = new Dictionary<string, object>(){
				{"picture", image},
				{"message", Localization.instance.Get(messageID).Replace("[PLAYER_NAME]", m_name)}
				};
			
			// A transport error or an error payload in the response is reported to resultCallback
			// as a failure.
			Prime31.Facebook.instance.post("me/photos",	parameters, (error, obj) =>{
				
				var response = obj as Dictionary<string,object>;
			
				// Failure covers three cases: a transport error, a reply that is not a dictionary,
				// or a reply that carries an "error" entry.
				if (error != null || response == null || response.ContainsKey("error"))
				{
					
					// The error payload is logged key by key only when the transport itself
					// succeeded.
					if(error == null && response != null && response.ContainsKey("error"))
					{
						var err = response["error"] as Dictionary<string, object>;
						var dictionary = err.toDictionary();
						foreach(var item in dictionary)
							Debug.Log("Key : "+ item.Key + ", Value : "+ item.Value);
					}
					
					if(error != null)
					{
						DebugUtils.LogError("Error getting user info! MSG:" + error);
					}
					if(resultCallback != null)
						resultCallback(false);
				}
				else
				{
					if(resultCallback != null)
						resultCallback(true);
				}
			});	
		}
		
		public void PostMessageToWall(string titleID, string bodyID, string url, string imgPath)
		{
			// The result goes to completionHandler, which only logs it, so callers get no success
			// or failure report.
			Prime31.Facebook.instance.postMessageWithLinkAndLinkToImage(	
				Localization.instance.Get(titleID).Replace("[PLAYER_NAME]", m_name), 
				url, 
				Localization.instance.Get(bodyID).Replace("[PLAYER_NAME]", m_name), 
				imgPath, 
				"A Logo ??",
				completionHandler
			);
		}
		
		public void OpenFacebookComposer(string titleID, string bodyID, string url, string imgPath)
		{
			string path = Application.persistentDataPath + "/" + imgPath;
			if(!File.Exists(path))
				path = null;
		}
		
		public void RequestPublishPermissions()
		{
			// Asks for publish permissions with audience Everyone. The answer comes back through
			// ReauthorizationSucceededEvent or ReauthorizationFailedEvent.
			FacebookAndroid.reauthorizeWithPublishPermissions(c_publishPermissions, FacebookSessionDefaultAudience.Everyone);
		}
		
		public void RequestReadPermissions()
		{
			FacebookAndroid.reauthorizeWithReadPermissions(c_readPermissions);
		}
		
		public void GetFriends()
		{
 			// The requested fields are the ones GetFriendsCallback reads: name, installed and
 			// picture.
 			Prime31.Facebook.instance.graphRequest("me/friends?fields=name,installed,picture", Prime31.HTTPVerb.GET, GetFriendsCallback);
		}

		public bool ComposerAllowed()
		{
 			return false;
		}
		
		/// <summary>
		/// Returns true only if every entry of c_publishPermissions appears among the session
		/// permissions, compared as trimmed strings. When some are missing and none were requested
		/// before, it sends one request and persists the flag, but still returns false.
		/// </summary>
		bool GetPublishPermissions()
		{
			m_publishPermissions = false;
			List<object> permissions = FacebookAndroid.getSessionPermissions();
			
			if (permissions != null) 
			{
				m_publishPermissions = true;
				
				for(int i = 0; i < c_publishPermissions.Length; i++)
				{
					// The list holds objects, so Find yields null when no entry matches.
					if(permissions.Find(p => p.ToString().Trim() == c_publishPermissions[i].Trim()) == null)
					{
						m_publishPermissions = false;
						break;
					}
				}
				
				if(m_publishPermissions == false && m_requestedPublishPermissions == false) 
				{	
						RequestPublishPermissions();
						PlayerPrefs.SetInt(c_requestedPublishPermissiosKey, 1);
						m_requestedPublishPermissions = true;
				}
			}
			else
			{
				// A null permission list counts as a lost session. SetLogedInState first answers
				// the login callback with false and sets Initialised, and Logout then drops State
				// to Invalid.
				SetLogedInState(false);
				Logout();
			}
			return m_publishPermissions;
		}
		
		public void GetUserInfo()
		{
			// Without network the request is skipped, and HasUserInfo and the stored name stay as
			// they were.
			if(Application.internetReachability != NetworkReachability.NotReachable)
			{
				Prime31.Facebook.instance.graphRequest("me", Prime31.HTTPVerb.GET, delegate(string error, object obj)
	            {
	                var response = obj as Dictionary<string,object>;
	                if (error != null || response == null || response.ContainsKey("error"))
	                {
						if(error == null && response != null && response.ContainsKey("error"))
						{
							var err = response["error"] as Dictionary<string, object>;
							var dictionary = err.toDictionary();
							foreach(var item in dictionary)
								DebugUtils.LogDebug("Key : "+ item.Key + ", Value : "+ item.Value);
						}
						
						//if we were logged in but the session was invalid - logout!
						if(State == FacebookState.LoggedIn)
						{
							Logout();
						}
						HasUserInfo = false;
	                    return;
	                }
					
				    // A reply lacking id or name leaves the stored id, name and HasUserInfo
				    // unchanged.
				    if(response.ContainsKey("id") && response.ContainsKey("name"))
				    {
						m_userID = response["id"].ToString();
						m_name = response["name"].ToString();	
						HasUserInfo = true;
					}else if(Debug.isDebugBuild)
					{
						Debug.Log("Get User Info callback called with no errors but empty info! - ignoring!!!");
					}
				});	
			}
		}
		
		void OnApplicationPause(bool paused)
		{
			// On resume the user info is refreshed only if it was fetched before. A failed refresh
			// then logs out through GetUserInfo.
			if(!paused)
			{
				if(Application.internetReachability != NetworkReachability.NotReachable &&
					FacebookAndroid.isSessionValid() && State == FacebookState.LoggedIn && HasUserInfo)
				{
					GetUserInfo();
				}
			}
		}
		
		private void ReauthorizationSucceededEvent()
		{
			SetLogedInState(true);
		}
	
		private void ReauthorizationFailedEvent(P31Error error)
		{
			// A logged-in user who declines the request keeps the session that is still open.
			if(!IsLoggedIn || !FacebookAndroid.isSessionValid())
			{
				// Treated as a failed login, so State becomes Initialised and any pending login
				// callback receives false.
				LoginFailedEvent(error);
			}
		}
		
		private void LoginFailedEvent(P31Error error)
		{
			SetLogedInState(false);
		}

		private void SetLogedInState(bool state)
		{
			// The login callback runs before State changes, so inside it State still shows the old
			// value.
			if(m_loginCallback != null)
			{
				m_loginCallback(state);
				m_loginCallback = null;
			}
			
			bool wasLoggedIn = State == FacebookState.LoggedIn;
			State = state ? FacebookState.LoggedIn : FacebookState.Initialised;
			
			// User info is fetched only on entering LoggedIn. For example, a reauthorization
			// success while already logged in has wasLoggedIn true, so no new fetch is made.
			if(state == true && state != wasLoggedIn)
			{
				GetUserInfo();
			}
		}
		
		private void SessionOpenedEvent()
		{
			bool session = FacebookAndroid.isSessionValid();
			
			if(session)
			{
				// Once publish permissions have been asked for, login completes whether or not
				// they were granted.
				if(m_requestedPublishPermissions)
				{
					SetLogedInState(true);
				}
				else if(GetPublishPermissions())
				{
					SetLogedInState(true);
				}
			}
			else
			{
				SetLogedInState(false);
			}
		}
		
		private void DialogFailedEvent(P31Error obj)
		{
			// The callback is kept after this call, so a later dialog event can reach it again.
			if(m_resultCallback != null)
				m_resultCallback(false);
		}
		
		private void DialogCompletedWithUrlEvent(string obj)
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("ROBIN::DialogCompletedWithUrlEventANDRIOD" + obj);
			}
			
			if(m_resultCallback != null)
			{
				// A null URL, or one of length 0 or 1, counts as cancelled and reports false.
				if(obj != null && obj.Length > 1)
					m_resultCallback(true);
				else
					m_resultCallback(false);
			}
		}
		
		private void DialogCompletedWithShareEvent(Dictionary<string, object> result)
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("ROBIN:!!!!!!!!!!!!!!!!!!!!!!!DialogCompletedWithShareEvent0000 result COUNT:" + (result != null ? result.Count : 0));
			}
			
			// A null share result counts as failure.
			if(result == null) 
			{
				if(m_resultCallback != null)
					m_resultCallback(false);
				return;
			}
		
        	if(Debug.isDebugBuild)
			{
				Debug.Log("ROBIN:!!!!!!!!!!!!!!!!!!!!!!!DialogCompletedWithShareEvent Keys:" + result.Keys);
			}
			
			Prime31.Utils.logObject(result);
			if(m_resultCallback != null)
				m_resultCallback(true);
		}
		
		/// <summary>
		/// Completion handler for PostMessageToWall; it only logs the error or the result.
		/// </summary>
		void completionHandler( string error, object result )
		{
			if( error != null )
			{
				DebugUtils.LogError( error );
			}
			else
			{
				Prime31.Utils.logObject( result );
			}
		}
		
		#region conversion
		
		/// <summary>
		/// Rebuilds m_friends from the "data" list of the graph reply, decoded as Dictionary<string, object>
		/// and List<object> like the other graph replies. An error or null reply
		/// leaves the list untouched. m_friends must be assigned through Friends before this runs,
		/// since Clear is called on it.
		/// </summary>
		void GetFriendsCallback( string error, object obj )
		{
			if(error != null || obj == null)
			{
				DebugUtils.LogDebug( "Could not get Facebook friends: " + error );
				return;
			}
			
			Dictionary<string, object> table = obj as Dictionary<string, object>;
			if(table != null)
			{
				// A reply that is not a dictionary, or one without a "data" list, leaves m_friends
				// as it was.
				List<object> results = table.GetValueOrDefault("data") as List<object>;
				if(results != null)
				{
					m_friends.Clear();
					// Each entry is cast to a dictionary as it is iterated. HasGame is true
					// whenever an "installed" key is present, whatever its value.
					foreach(Dictionary<string, object> h in results)
					{
						FacebookFriend f = new FacebookFriend();
						// A missing id or name becomes an empty string.
						f.Id = h.ContainsKey("id") ? h["id"].ToString() : string.Empty;
						f.Name = h.ContainsKey("name") ? h["name"].ToString() : string.Empty;
						f.HasGame = h.ContainsKey("installed");
						
						// The URL is read from picture.data.url. If any level is absent,
						// PictureUrl stays null.
						if(h.ContainsKey("picture"))
						{
							var data = h["picture"] as Dictionary<string, object>;
							if(data != null)
							{
								data = data.GetValueOrDefault("data") as Dictionary<string, object>;
								if(data != null)
								{
									f.PictureUrl = data.ContainsKey("url") ? data["url"].ToString() : string.Empty;
								}
							}
						}
						
						m_friends.Add(f);						
					}
				}
			}
			
			// Runs even when the reply had no usable list, and then logs the previous friends.
			foreach(var friend in m_friends)
			{
				if(Debug.isDebugBuild)
				{
					Debug.Log(friend.ToString());
				}
			}
		}
		
		#endregion
	}
	
	/// <summary>
	/// Holds one friend entry built by GetFriendsCallback. ProfilePicture is not set anywhere in
	/// this class.
	/// </summary>
	public class FacebookFriend
	{
		public string Name;
		public string Id;
		public string PictureUrl;
		public bool HasGame;
		public Texture2D ProfilePicture;
		
		public override string ToString()
		{
 			// Gives one field per line, for the debug log in GetFriendsCallback.
 			return string.Format ("Name: {0}\nId: {1}\nPictureUrl: {2}\nInstalled: {3}\n", Name, Id, PictureUrl, HasGame);
		}
	}
}
