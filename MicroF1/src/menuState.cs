/// <summary>
/// Menu screens the back-key handling switches between: options and credits.
/// </summary>
public enum menuState
{
    OPTIONS,
    CREDITS,
}
