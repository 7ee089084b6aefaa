// Stands in for Prime31's FacebookAndroid: a session on the account the host sets.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public enum FacebookSessionDefaultAudience
	{
		Everyone
	}
	
	public static class FacebookAndroid
	{
		static FacebookAccount s_account;
		static bool s_session;
		
		/// <summary>The user who logs in (null: login fails). Setting it closes the session.</summary>
		public static FacebookAccount Account
		{
			get { return s_account; }
			set { s_account = value; s_session = false; }
		}
		
		/// <summary>The account while a session is open, else null.</summary>
		internal static FacebookAccount Session
		{
			get { return s_session ? s_account : null; }
		}
		
		/// <summary>
		/// Empty here; Prime31's init starts the native Facebook SDK.
		/// </summary>
		public static void init(bool printDebugOutput)
		{
		}
		
		public static bool isSessionValid()
		{
			return s_session;
		}
		
		public static void loginWithReadPermissions(string[] permissions)
		{
			// No dialog appears: a set Account always logs in with every permission asked for.
			Host.Later(() =>
			{
				if(s_account == null)
				{
					FacebookManager.loginFailedEvent?.Invoke(new P31Error("No account"));
					return;
				}
				s_session = true;
				Grant(permissions);
				FacebookManager.sessionOpenedEvent?.Invoke();
			});
		}
		
		public static void logout()
		{
			s_session = false;
		}
		
		public static List<object> getSessionPermissions()
		{
			return s_session ? new List<object>(s_account.Permissions) : null;
		}
		
		/// <summary>
		/// The audience is ignored; publish permissions are granted the same way as read ones.
		/// </summary>
		public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience audience)
		{
			reauthorizeWithReadPermissions(permissions);
		}
		
		public static void reauthorizeWithReadPermissions(string[] permissions)
		{
			Host.Later(() =>
			{
				if(!s_session)
				{
					FacebookManager.reauthorizationFailedEvent?.Invoke(new P31Error("No session"));
					return;
				}
				Grant(permissions);
				FacebookManager.reauthorizationSucceededEvent?.Invoke();
			});
		}
		
		/// <summary>Completes with a url holding the kept post's id.</summary>
		public static void showDialog(string method, Dictionary<string, string> parameters)
		{
			Host.Later(() =>
			{
				if(!s_session)
					FacebookManager.dialogFailedEvent?.Invoke(new P31Error("No session"));
				else
					FacebookManager.dialogCompletedWithUrlEvent?.Invoke("fbconnect://success?post_id=" + s_account.Keep(parameters));
			});
		}
		
		static void Grant(string[] permissions)
		{
			foreach(string p in permissions)
			{
				if(!s_account.Permissions.Contains(p)) s_account.Permissions.Add(p);
			}
		}
	}
}
