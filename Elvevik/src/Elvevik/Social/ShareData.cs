namespace Elvevik.Social
{
	/// <summary>
	/// What a share posts: the text IDs of its title and body, a link and a picture.
	/// </summary>
	public class ShareData
	{
		public string ID;
		public string TitleID;
		public string BodyID;
		public string Link;
		public string Picture;
	}
}
