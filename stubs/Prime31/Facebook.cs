// Stands in for Prime31's Facebook graph client: answers from the open session's account.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public enum HTTPVerb
	{
		GET
	}
	
	public class Facebook
	{
		public static readonly Facebook instance = new Facebook();
		
		/// <summary>Answers "me" and "me/friends..." decoded as Dictionary and List; an account that
		/// took back every permission answers with an error payload.</summary>
		public void graphRequest(string path, HTTPVerb verb, Action<string, object> completion)
		{
			// The verb is ignored, and only the open session's data is answered, a frame later;
			// Prime31's client sends the request to the Graph API.
			Host.Later(() =>
			{
				FacebookAccount account = FacebookAndroid.Session;
				if(account == null)
					completion("No session", null);
				else if(account.Permissions.Count == 0)
					completion(null, Error("Error validating access token"));
				else if(path == "me")
					completion(null, new Dictionary<string, object> { { "id", account.Id }, { "name", account.Name } });
				else if(path.StartsWith("me/friends"))
					completion(null, new Dictionary<string, object> { { "data", account.Friends.ConvertAll(Decoded) } });
				else
					completion("Unknown path " + path, null);
			});
		}
		
		/// <summary>Keeps the post; without publish_stream it answers with an error payload.</summary>
		public void post(string path, Dictionary<string, object> parameters, Action<string, object> completion)
		{
			// The path is ignored; the post only lands in the account's Posts.
			Host.Later(() =>
			{
				FacebookAccount account = FacebookAndroid.Session;
				if(account == null)
					completion("No session", null);
				else if(!account.Permissions.Contains("publish_stream"))
					completion(null, Error("Requires extended permission: publish_stream"));
				else
					completion(null, new Dictionary<string, object> { { "id", account.Keep(parameters) } });
			});
		}
		
		public void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption, Action<string, object> completion)
		{
			post("me/feed", new Dictionary<string, object> { { "message", message }, { "link", link }, { "name", linkName }, { "picture", linkToImage }, { "caption", caption } }, completion);
		}
		
		static Dictionary<string, object> Error(string message)
		{
			return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message } } } };
		}
		
		static object Decoded(FacebookAccount.Friend friend)
		{
			var decoded = new Dictionary<string, object> { { "id", friend.Id }, { "name", friend.Name } };
			if(friend.Installed) decoded["installed"] = true;
			if(friend.PictureUrl != null)
				decoded["picture"] = new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", friend.PictureUrl } } } };
			return decoded;
		}
	}
}
