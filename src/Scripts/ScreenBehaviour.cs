/// <summary>
/// Orientation preference; values are fixed explicitly, so reordering keeps them.
/// </summary>
public enum ScreenBehaviour
{
    Portrait = 0,
    Landscape = 1,
    Automatic = 2
}
