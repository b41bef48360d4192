/// <summary>
/// The level window (lwLevel) that LevelHelper looks up.
/// </summary>
public class ucWnd_Level : mitevex.ucWnd
{
}
