/// <summary>
/// What MultiplayerManager needs from its backend: its own ID and status checks.
/// </summary>
public interface IMultiplayerManager
{
    string MyID { get; }
    bool Recovering();
    bool NeedConnection();
}
