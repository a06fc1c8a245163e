/*
 * Static rules helpers for a card game: they pick the winning card of a hand by suit and trump,
 * total card points, list which table cards a played card can capture, and decide series, match
 * and end-of-cards outcomes. GetPossibilities reads the live table from MatchManager.CurrentMatch.
 * It tries single same-value cards first, then a capture-all option behind a preference, then
 * value sums built recursively by GetSummables and deduplicated with ContainsList. The winner
 * checks scan team points or MultiMatchData and return null on a tie for the lead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class  Evaluation
{    
    
    /// <summary>
    /// The list must be non-empty. A later card replaces the current winner only if it beats that
    /// winner, so on a tie the earlier card keeps the hand.
    /// </summary>
    public static TableCard GetHandWinner(List<TableCard> table, int trump)
    {
        TableCard winner = table[0];
        
        for(int i=1; i<table.Count;i++)
        {
            
            if(table[i].Card.WinsAgainst(winner.Card, trump))
            {
                winner = table[i];
            }
            
        }
        
        return winner;
    }
    
    /// <summary>
    /// Null slots are skipped, so a partly filled array sums only the cards present; an empty array
    /// gives 0.
    /// </summary>
    public static int GetTableValue(TableCard[] table)
    {
        
        int result = 0;
        foreach(TableCard card in table)
        {
            if(card==null)
             continue;
            result += card.Card.points;
        }

        return result;
        
    } 
        
    /// <summary>
    /// Comparers for List.Sort; GetPossibilities uses the cardID one on the table before searching
    /// sums.
    /// </summary>
    public class CardSorterID : IComparer<Card>
    {
        
        public int Compare(Card x, Card y)
        {
            return x.cardID.CompareTo(y.cardID);
        }
        
    }
    
    public class TableCardSorterID : IComparer<TableCard>
    {
        
        public int Compare(TableCard x, TableCard y)
        {
            return x.Card.globalID.CompareTo(y.Card.globalID);
        }
        
    }

    public class TableCardSorterCardID : IComparer<TableCard>
    {
        
        public int Compare(TableCard x, TableCard y)
        {
            return x.Card.cardID.CompareTo(y.Card.cardID);
        }
        
    }
    
    /// <summary>
    /// Each inner list is one capture option. Any same-value card ends the search: with a 7 played
    /// on a table of 3, 4 and 7, only [7] is returned and sums are never tried.
    /// </summary>
    public static List<List<TableCard>> GetPossibilities(Card c)
    {
        List<List<TableCard>> returnList = new List<List<TableCard>>(); 
        if(MatchManager.CurrentMatch==null)
            return returnList;
        bool specialRule = (BetterPrefs.GetBool("AssoPigliatutto", false)
             && MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer
            && c.card == Card.Value.ASSO);

        foreach(TableCard table in MatchManager.CurrentMatch.Table)
        {
            
            if(table == null)
             continue;
            if(table.Card.value == c.value)
            {
				returnList.Add(new List<TableCard> { table });
            }
            
        }

        if (returnList.Count > 0)
            return returnList;
        
        // The capture-all option is one list of every non-null table card; on an empty table it is
        // a single empty list.
        if (specialRule)
        {
            var list = new List<TableCard>();
            foreach (var tableCard in MatchManager.CurrentMatch.Table)
            {
                if (tableCard == null)
                 continue;
                list.Add(tableCard);
            }
            returnList.Add(list);
            return returnList;
        }

        List<List<TableCard>> summables = new List<List<TableCard>>();        
        List<TableCard> orderedTable = new List<TableCard>();
        
        foreach (TableCard tcard in MatchManager.CurrentMatch.Table)
        {
            if(tcard == null)
             continue;
            orderedTable.Add(tcard);
        }
        
        orderedTable.Sort(new TableCardSorterCardID());
        
        // GetSummables stops at the first card over the remaining target, so its results depend on
        // this cardID order.
        summables = GetSummables(c.value, orderedTable, new List<TableCard>());
        
        List<List<TableCard>> filtered = new List<List<TableCard>>();
        foreach (var slist in summables)
        {
            if (!filtered.ContainsList(slist))
            {
                filtered.Add(slist);
            }
        }
        
        return filtered;
        
    }
    
    /// <summary>
    /// Recursively collects combinations whose values add up to v. Each card below the target is
    /// prepended to the path, and the search continues on the remaining cards with the reduced
    /// target. The same set can appear in several orders: v=7 over values [3,4] yields [4,3]
    /// through 3 first and [3,4] through 4 first, which GetPossibilities then filters down to one.
    /// </summary>
    private static List<List<TableCard>> GetSummables(int v, List<TableCard> tableList, List<TableCard> currentList)
    {
        
        List<List<TableCard>> result = new List<List<TableCard>>();

        if (currentList == null)
        {
            currentList = new List<TableCard>();  
        }
        
        foreach (TableCard tCard in tableList)
        {
            int intVal = tCard.Card.value;
            
            if (intVal==v)
            {
				List<TableCard> newList = new List<TableCard> { tCard };
				
                newList.AddRange(currentList);
                result.Add(newList);
            }
            else if (intVal < v)
            {
                // Removes only this card, compared by reference, so another card with equal value
                // can still be used deeper in the search.
                List<TableCard> minusC = new List<TableCard>();
                
                foreach (TableCard c in tableList)
                {
                    if (c!=tCard)
                    {
                        minusC.Add(c);
                    }
                }
				
				List<TableCard> theRestList = new List<TableCard> { tCard };
			

                if (currentList != null && currentList.Count > 0)
                    theRestList.AddRange(currentList);
                result.AddRange(GetSummables(v - intVal, minusC, theRestList));
            }
            else
            {
                // Ends the scan for this level at the first card above the remaining target.
                break;
            }
        }
        
        return result;
        
    }
    
    /// <summary>
    /// Order-insensitive comparison by globalID: a stored list matches when it has the same length
    /// as a and every one of its cards appears in a.
    /// </summary>
    public static bool ContainsList(this List<List<TableCard>> list, List<TableCard> a)
    {
        
        foreach (List<TableCard> tList in list)
        {
            int value = 0;
            foreach (TableCard t in tList)
            {
                if (a.Exists(x => x.Card.globalID == t.Card.globalID))
                    value++;
            }
            
            
            if(value == a.Count && tList.Count == a.Count )
                return true;
        }
        return false;
        
    }
    
    /// <summary>
    /// Unlike ContainsList, this comparison is position by position, so the same cards in a
    /// different order are not equal.
    /// </summary>
    public static bool EqualsList(this List<TableCard> a, List<TableCard> b)
    {
        
        if(a.Count != b.Count)
            return false;
        
        for(int i = 0; i<a.Count; i++){
            if(a[i].Card.globalID != b[i].Card.globalID)
                return false;
        }
        
        return true;
        
    }

    /// <summary>
    /// The target is 11, or 21 for the Points21 length. MultiMatchData indexes are used directly as
    /// indexes into match.Teams. A tie with the current leader sets draw, and a strictly higher
    /// score clears it. Scores [12,12] return null; [21,15] under Points21 return team 0.
    /// </summary>
    public static Team GetTotalWinnerTeam(Match match)
    {
        
        if(match == null || match.Teams == null || match.Teams.Length == 0)
            return null;
        int targetScore = 11;
        if (MatchManager.SelectedMatchLength == MatchLength.Points21)
        {
            targetScore = 21;
        }
        bool draw = false;
        int winningIndex = -1;
        
        for(int i = 0; i < MatchManager.MultiMatchData.Length; i++)
        {
            
            if(winningIndex == -1 || MatchManager.MultiMatchData[i] > MatchManager.MultiMatchData[winningIndex])
            {
                winningIndex = i;
                draw = false;
            }
            else if(MatchManager.MultiMatchData[i] == MatchManager.MultiMatchData[winningIndex])
            {
                draw = true;
            }
            
        }

        
        if(!draw && MatchManager.MultiMatchData[winningIndex] >= targetScore)
        {
            return match.Teams[winningIndex];
        }
        
        return null;
        
    }
    
    /// <summary>
    /// Uses the same tie rule on Points with no target score, so any unique leader wins and a
    /// shared top score gives null.
    /// </summary>
    public static Team GetMatchWinnerTeam(Match match)
    {
        
        if(match == null || match.Teams == null || match.Teams.Length == 0)
            return null;
        bool draw = false;
        Team winningTeam = null;
        
        for(int i = 0; i < match.Teams.Length; i++)
        {
            
            if(winningTeam == null || match.Teams[i].Points > winningTeam.Points)
            {
                winningTeam = match.Teams[i];
                draw = false;
            }
            else if(match.Teams[i].Points == winningTeam.Points)
            {
                draw = true;
            }
            
        }
        
        if(!draw)
        {            
            return winningTeam;
        }
        
        return null;
        
    }
    
    /// <summary>
    /// Cards are over only when the deck is empty and every player's hand is empty; a null player
    /// or hand counts as not over.
    /// </summary>
    public static bool CardsOver(Match match)
    {
        
        if(match == null || match.Deck == null || match.Players == null)
            return false;
        
        if(match.Deck.CardsLeft > 0)
            return false;
        
        for(int i = 0; i < match.Players.Length; i++)
        {
            
            if(match.Players[i] == null || match.Players[i].Hand == null)
                return false;
            
            if(match.Players[i].Hand.Count > 0)
                return false;
            
        }
        
        return true;
        
    }
        
    /// <summary>
    /// Also requires the teams' taken piles to total at least 40 cards: with 18 and 20 taken it
    /// returns false even after all cards are played.
    /// </summary>
    public static bool MatchOver(Match match)
    {
        
        if(!CardsOver(match))
            return false;
        
        int sum = 0;
        
		for(int i=0; i<match.Teams.Length; i++){
	        sum += match.Teams[i].Taken.Count;
		}
        
        if(sum < 40)
            return false;
        
        return true;
        
    }
    
    /// <summary>
    /// A trump beats any non-trump. Otherwise c1 wins only with the same suit and a higher value,
    /// so a card of another non-trump suit never beats c2. With trump 2, suit 2 value 1 beats suit
    /// 0 value 10.
    /// </summary>
    public static bool WinsAgainst(this Card c1, Card c2, int trump)
    {
        
        if(c1==null)
            return false;

        if(c2==null)
            return true;
        
        if (c2.suitID != trump && c1.suitID == trump) {
            return true;
        }
        
        if(c1.suitID==c2.suitID && c1.value > c2.value)
            return true;
        
        return false;
        
    }

    /// <summary>
    /// An illegal card is logged as an error but not blocked here; the caller gets false.
    /// </summary>
    public static bool CanPlayCard(Player p, Card c)
    {
        if (!p.Hand.Contains(c))
        {
            Debug.LogError("not legal " + c.cardID + " " + c.suitID);
        }
        return p.Hand.Contains(c);
    }
    
}
