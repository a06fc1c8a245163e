// Stands in for the BDArena connector's enum missing from its C# layer in src; the game names no value of it.
public enum BDArenaAdvAdClipCountdownLabelPosition
{
}
