/// <summary>
/// The menu screen showing, and whether an Android back key press waits to be handled.
/// </summary>
public static class BackKeyEnums
{
    public static menuState m_menuState;
    public static bool m_activeBackKey;
}
