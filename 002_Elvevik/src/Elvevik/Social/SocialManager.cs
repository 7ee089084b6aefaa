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
		/// dialog. userData is handed back with the result.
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
				facebook.Login(loggedIn =>
				{
					if(loggedIn) open();
					else done(false);
				});
			}
		}
	}
}
