using UnityEngine;

/// <summary>
/// Sulle carte della tua mano: al tocco, se e' il tuo turno, gioca la carta
/// </summary>
public class GameInput : MonoBehaviour
{
    public static bool WaitingForCard = false;

    Card card;

    public void LinkToCard(Card card)
    {
        this.card = card;
        enabled = true;
    }

    public void Remove()
    {
        card = null;
        enabled = false;
    }

    void OnClick()
    {
        Match match = MatchManager.CurrentMatch;
        if (card == null || match == null || !WaitingForCard || MatchManager.CurrentTurn != match.Me.index || !match.Me.Hand.Contains(card))
        {
            return;
        }
        WaitingForCard = false;
        match.Me.SendPlayerMove(card);
    }
}
