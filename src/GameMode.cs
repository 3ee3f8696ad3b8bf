/// <summary>
/// History comes first, so a default-valued GameMode means story mode.
/// </summary>
public enum GameMode
{
    History,
    Hardcore
}
