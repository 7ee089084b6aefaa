namespace Elvevik.Social
{
	/// <summary>
	/// The network a share goes through.
	/// </summary>
	public enum SocialMethod
	{
		Facebook
	}
}
