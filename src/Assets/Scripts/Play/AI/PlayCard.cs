/*
 * Pairs a card to play with the table cards it takes.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayCard  {
    public Card card;
    public List<TableCard> toTake;
    public PlayCard(Card card, List<TableCard> toTake = null) 
    {
        this.card = card;
        // Left null, not empty, when no list is given.
        this.toTake = toTake;
    }
}
