/// <summary>
/// Two distinct values: MainMenu is 0, and SubMenu is an alias of Game, so both are 1 and compare
/// equal.
/// </summary>
public enum UIPage
{
    MainMenu,
    Game,
    SubMenu = Game
}
