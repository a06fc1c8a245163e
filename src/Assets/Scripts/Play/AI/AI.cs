using System.Collections.Generic;

/// <summary>
/// Il giocatore del computer. Easy gioca a caso; Medium sceglie la presa migliore o lo scarto meno rischioso;
/// Hard in piu' ricorda le carte uscite e non lascia sul tavolo una somma che l'avversario puo' prendere
/// </summary>
public static class AI
{
    public enum AILevel { Easy, Medium, Hard }

    public static void SetLevel(int level)
    {
        BetterPrefs.SetInt("AILevel", level, true);
    }

    /// <summary>
    /// La carta da giocare e cosa prendere; con hint sceglie come il livello piu' alto (un suggerimento)
    /// </summary>
    public static PlayCard ChooseCard(Player player, Match match, bool hint)
    {
        AILevel level = hint ? AILevel.Hard : player.level;
        PlayCard best = null;
        float bestScore = float.MinValue;
        foreach (Card c in player.Hand)
        {
            List<List<TableCard>> options = Evaluation.GetPossibilities(c);
            if (options.Count == 0)
            {
                options.Add(null);
            }
            foreach (List<TableCard> take in options)
            {
                float score = level == AILevel.Easy ? UnityEngine.Random.value : Evaluate(player, match, c, take, level);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = new PlayCard(c, take);
                }
            }
        }
        return best;
    }

    static float Evaluate(Player player, Match match, Card c, List<TableCard> take, AILevel level)
    {
        int tableCount = match.GetTableCount();
        if (take != null)
        {
            float score = 100 + take.Count * 3 + Worth(c);
            foreach (TableCard t in take)
            {
                score += Worth(t.Card);
            }
            if (take.Count == tableCount)
            {
                score += 50;
            }
            return score;
        }
        int sum = c.value;
        foreach (TableCard t in match.Table)
        {
            if (t != null)
            {
                sum += t.Card.value;
            }
        }
        float risk = Worth(c) * 2 + c.value * 0.1f;
        if (sum <= 10 && (level != AILevel.Hard || Unseen(player, match, sum) > 0))
        {
            risk += 40;
        }
        return -risk;
    }

    /// <summary>
    /// Quanto vale prendere la carta: settebello, sette e sei per la primiera, denari
    /// </summary>
    static float Worth(Card c)
    {
        float w = c.points / 7f;
        if (c.suitID == Card.DENARI) w += 3;
        if (c.globalID == Card.DENARI * 10 + 6) w += 20;
        return w;
    }

    static int Unseen(Player player, Match match, int value)
    {
        int seen = 0;
        foreach (Card c in player.Memory) if (c.value == value) seen++;
        foreach (Card c in player.Hand) if (c.value == value) seen++;
        foreach (TableCard t in match.Table) if (t != null && t.Card.value == value) seen++;
        return 4 - seen;
    }
}
