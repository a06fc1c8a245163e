/// <summary>
/// Identifiers for each achievement the game tracks, listed in related groups. Members take
/// implicit integer values from 0 in declaration order, so inserting or reordering one shifts the
/// value of every later member.
/// </summary>
public enum Achievement
{
    Win10, Win50, Win100, Win300, WinH, Win10H, Win50H, Win100H, Win500H, Win1000H, Win5000H, Win3Row, Win5Row, Win10Row,
    Play5, Play50, Play100, Play500, Scopa, Scopa10, Scopa50, Scopa100, Scopa3H, Scopa5H,
    WinEasy, WinEasy3, WinEasy10, WinEasy50, WinEasy100, WinMedium, WinMedium3, WinMedium10, WinMedium50, WinMedium100,
    WinHard, WinHard3, WinHard10, WinHard50, WinHard100, Sette, Sette3, Sette10, Sette50, Sette100,
    Primiera, Primiera3, Primiera10, Primiera50, Primiera100, Denari, Denari3, Denari10, Denari50, Denari100,
    Re, Re3, Re10, Re50, Re100, Napola3, Napola4, Napola5, Napoleone, Draw, Draw10, Draw50, Draw100,
    Tournament, Play10T, Play50T, Play100T, Play21, Win10Multi, Win50Multi, Win100Multi, Socialize, Chat, Ruffiano, FollowSocial
}
