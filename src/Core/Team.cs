using System.Collections.Generic;
using Daltebex;

/// <summary>
/// Una squadra: le carte prese e cio' che vale punti (denari, primiera, settebello, re bello, napola, scope)
/// </summary>
public class Team
{
    public List<Player> Players;
    public List<Card> Taken = new List<Card>();
    public List<Card> Denari = new List<Card>();
    public List<Card> Primiera = new List<Card>();
    public List<Card> Scope = new List<Card>();
    public List<Card> Napola = new List<Card>();
    public bool SetteBello;
    public bool ReBello;
    public int Points { get; set; }

    public Team(string name, Player[] players)
    {
        Players = new List<Player>(players);
    }

    public bool Contains(Player p)
    {
        return Players.Contains(p);
    }

    /// <summary>
    /// Aggiunge le carte prese (la carta giocata e' l'ultima) e ricalcola; una lista vuota ricalcola soltanto
    /// </summary>
    public void UpdatePoints(List<Card> cards)
    {
        foreach (Card c in cards)
        {
            Taken.AddOnce(c);
        }

        Denari = Taken.FindAll(c => c.suitID == Card.DENARI);
        Primiera = new List<Card>();
        for (int suit = 0; suit < 4; suit++)
        {
            Card best = null;
            foreach (Card c in Taken)
            {
                if (c.suitID == suit && (best == null || c.points > best.points))
                {
                    best = c;
                }
            }
            if (best != null)
            {
                Primiera.Add(best);
            }
        }
        SetteBello = Card.ListContainsID(Taken, Card.DENARI * 10 + 6);
        ReBello = Card.ListContainsID(Taken, Card.DENARI * 10 + 9);
        Napola = new List<Card>();
        for (int id = Card.DENARI * 10; Card.ListContainsID(Denari, id); id++)
        {
            Napola.Add(Denari.Find(c => c.globalID == id));
        }
        if (Napola.Count < 3)
        {
            Napola.Clear();
        }

        if (cards.Count > 1 && IsScopa(cards[cards.Count - 1]))
        {
            Scope.Add(cards[cards.Count - 1]);
        }
    }

    /// <summary>
    /// Il tavolo e' rimasto vuoto: non vale con l'ultima giocata della smazzata ne' con l'asso pigliatutto
    /// </summary>
    static bool IsScopa(Card played)
    {
        Match match = MatchManager.CurrentMatch;
        if (match == null || match.GetTableCount() > 0)
        {
            return false;
        }
        if (BetterPrefs.GetBool("AssoPigliatutto", false) && match.Type == MatchManager.Type.SinglePlayer && played.card == Card.Value.ASSO)
        {
            return false;
        }
        if (match.Deck.CardsLeft > 0)
        {
            return true;
        }
        foreach (Player p in match.Players)
        {
            if (p.Hand.Count > 0)
            {
                return true;
            }
        }
        return false;
    }
}
