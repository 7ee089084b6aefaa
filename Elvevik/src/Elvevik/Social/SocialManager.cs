using System;
using UnityEngine;

namespace Elvevik.Social
{
	/// <summary>
	/// Shares through a social network and reports each share's result to OnShareResult.
	/// </summary>
	public class SocialManager : MonoBehaviour
	{
		public Action<bool, SocialMethod, ShareData, object> OnShareResult;
		
		/// <summary>
		/// Logs in first when needed (a failed login is a failed share), then opens the feed
		/// dialog once the user's info is there, so [PLAYER_NAME] has the name. userData is
		/// handed back with the result.
		/// </summary>
		public void Share(SocialMethod method, ShareData data, object userData)
		{
			IxneFen.Facebook.Facebook facebook = IxneFen.Facebook.Facebook.Instance;
			Action<bool> done = result =>
			{
				if(OnShareResult != null) OnShareResult(result, method, data, userData);
			};
			Action open = () => facebook.OpenFacebookDialog(data.TitleID, data.BodyID, data.Link, data.Picture, done);
			
			if(facebook.IsLoggedIn)
			{
				open();
			}
			else
			{
				Action openWithInfo = null;
				openWithInfo = () =>
				{
					facebook.OnHasUserInfo -= openWithInfo;
					open();
				};
				facebook.Login(loggedIn =>
				{
					if(!loggedIn) done(false);
					else if(facebook.HasUserInfo) open();
					else facebook.OnHasUserInfo += openWithInfo;
				});
			}
		}
	}
}
