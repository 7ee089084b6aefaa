namespace IxneFen.Facebook
{
	/// <summary>
	/// Login state of the Facebook wrapper.
	/// </summary>
	public enum FacebookState
	{
		Invalid,
		Initialised,
		LoggingIn,
		LoggedIn
	}
}
