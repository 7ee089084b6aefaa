/// <summary>
/// A modal screen as shown: the data it was shown with, and the way to close it.
/// </summary>
public interface IScreenModalInstance
{
    object ProvidedShowData { get; }
    void Dismiss(object result);
}
