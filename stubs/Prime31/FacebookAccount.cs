// Stands in for the Facebook user behind Prime31's plugin: the account the host logs in as.
using System.Collections;
using System.Collections.Generic;

namespace Prime31
{
	public class FacebookAccount
	{
		public class Friend
		{
			public string Id;
			public string Name;
			public bool Installed;
			public string PictureUrl;
		}
		
		public string Id;
		public string Name;
		public List<Friend> Friends = new List<Friend>();
		/// <summary>Permissions granted to the game, kept across sessions.</summary>
		public List<string> Permissions = new List<string>();
		/// <summary>Every dialog's and post's parameters, in order.</summary>
		public List<IDictionary> Posts = new List<IDictionary>();
		
		/// <summary>Keeps a dialog or post and returns its id.</summary>
		internal string Keep(IDictionary parameters)
		{
			Posts.Add(parameters);
			return Id + "_" + Posts.Count;
		}
	}
}
