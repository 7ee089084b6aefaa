// Stands in for Prime31's P31Error: a plugin error's message.
namespace Prime31
{
	public class P31Error
	{
		public string message;
		
		public P31Error(string message)
		{
			this.message = message;
		}
	}
}
