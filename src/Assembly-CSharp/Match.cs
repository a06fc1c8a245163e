/*
 * Builds and holds the state of one card match: the seated players, their teams, the 40-slot
 * table, the dealer and per-match flags. Three constructors build it: one for a local game against
 * AI, an obsolete one that reads a JSON team list for online or Bluetooth play, and one that reads
 * a room plus an initialization move. Each constructor also resets shared MatchManager state (move
 * queue, move history, turn-processing flag) and hides the timer labels, so a new Match drops any
 * moves queued for the previous one. The table helpers at the end scan Table for free or occupied
 * slots.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Match
{
	/// <summary>
	/// The local player. The networked constructors always rotate this player to seat 0; the local
	/// constructor uses seat `me`.
	/// </summary>
	public Player			Me;

	public bool				SwitchedToSingle;
	public Player[]			Players;
	public MatchManager.Type Type;
	
	/// <summary>
	/// Copied from MatchManager.IsScopone, which the first two constructors reset to false after
	/// reading it, so the flag applies to one match only.
	/// </summary>
	public bool				Scopone;
	public Deck				Deck;
	/// <summary>
	/// Forty slots where null means empty; the helpers below scan it in index order rather than
	/// keeping a count.
	/// </summary>
	public TableCard[] 		Table;
	public Team[] 			Teams;

	public bool ExchangedCards;

	public Team Winners;
	public bool MatchEnded;
	/// <summary>
	/// One flag per player, sized from NumberOfPlayers and cleared in every constructor.
	/// </summary>
	public bool[] SentCustomData;

	public int LastMoveID = -1;
	public bool botsSet;
    public List<string> Bots;
	/// <summary>
	/// Index the local player had in the server order before being rotated to seat 0; 0 in local
	/// games.
	/// </summary>
	public int ServerOffset;

    public bool HasStarted;

    /// <summary>
    /// Only the local constructor assigns a dealer; the networked ones leave it at -1.
    /// </summary>
    public int Dealer = -1;
    public int NumberOfPlayers = -1;

    /// <summary>
    /// One-shot dealer override for the next local match, cleared once used. A value n &gt; 0
    /// selects seat n-1 and 0 selects the last seat: with 4 players, 3 gives dealer 2 and 0 gives
    /// dealer 3.
    /// </summary>
    public static int forceLastDealer = -1;
    public string MultiplayerHost = string.Empty;
		
    /// <summary>
    /// Filled from the invited friend's name: a coop invite sets MatchFriend, any other invite sets
    /// MatchHuman, and the other field is set to null.
    /// </summary>
    public string MatchHuman;
    public string MatchFriend;
    public bool coop;

	/// <summary>
	/// Local match: `players` seats, the requested dealer seat and the local player's seat; every
	/// other seat is an AI.
	/// </summary>
	public Match(int players, int dealer, int me)
    {
		//CambioTesto1_2_0: svuoto le variabili per bluetooth
		BetterMonoBehaviour<MatchManager>.Instance.lastBots = string.Empty;
		foreach (UILabel l in UIElements.Timers)
			l.gameObject.SetActive (false);
		GameInput.WaitingForCard = false;
		
        this.NumberOfPlayers = players;
		SentCustomData = new bool[this.NumberOfPlayers];

        Scopone = false;

        // Consume the global Scopone request so the next match does not inherit it.
        if (MatchManager.IsScopone)
        {
            MatchManager.IsScopone = false;
            Scopone = true;
        }

        SwitchedToSingle = false;
        
		Players	= new Player[players];
		MatchManager.MoveQueue = new List<MatchManager.MoveQ> ();
		MatchManager.AllMoves = new List<Move>();
		Type = MatchManager.Type.SinglePlayer;
        
		// An out-of-range dealer falls back to a random seat; Random.Range with ints excludes the
		// upper bound, so the result is 0..players-1.
		Dealer = dealer >= 0 && dealer < players ? dealer : Random.Range(0, players);
		string botIds = string.Empty;
		for (int i=0; i<players; i++){
			SentCustomData[i] = false;
			// The ID is two random numbers from 0 to 4999 concatenated as text, for example 123
			// and 45 give "12345".
			Players[i]	= new Player (i==me? Player.Type.Me : Player.Type.AI, i, Random.Range(0,5000).ToString()+Random.Range(0,5000).ToString(), "provaa", string.Empty, string.Empty);
			// AI IDs are joined with commas; the trailing comma is trimmed before
			// MatchManager.SetBots receives the list.
			if (i!=me) botIds += Players[i].ID + ",";
		}
		// Applied after the random or requested dealer, so the override always wins.
		if (Match.forceLastDealer != -1) {
			Dealer = Match.forceLastDealer > 0 ? Match.forceLastDealer - 1 : Players.Length - 1;
			Match.forceLastDealer = -1;
		}
		
		botIds = botIds.TrimEnd (',');
		LastMoveID = -1;
		ServerOffset = 0;
		Winners 	= null;
		
		Me			= Players[me];
		HasStarted = false;
		
		// With four players the partners sit opposite each other: seats 0 and 2 against seats 1
		// and 3.
		if (players == 4) {
			Teams 	= new Team[2];
			Teams [0] = new Team ("Team 1", new Player[]{ Players [0], Players [2] });
			Teams [1] = new Team ("Team 2", new Player[]{ Players [1], Players [3] });
			// The AI partner at seat 2 is strengthened: Easy becomes Medium and any other level
			// becomes Hard.
			Players [2].level = Players [2].level == AI.AILevel.Easy ? AI.AILevel.Medium : AI.AILevel.Hard;
		} else if (players == 2) {
			Teams 	= new Team[2];
			Teams [0] = new Team ("Team 1", new Player[]{ Players [0] });
			Teams [1] = new Team ("Team 2", new Player[]{ Players [1] });
		} else if (players == 3) {
            Teams = new Team[3];
			Teams [0] = new Team ("Team 1", new Player[]{ Players [0] });
			Teams [1] = new Team ("Team 2", new Player[]{ Players [1] });
			Teams [2] = new Team ("Team 3", new Player[]{ Players [2] });
		}
		botsSet = false;
        Bots = new List<string>();
		// Bots and botsSet are reset first because SetBots receives this match.
		MatchManager.SetBots (botIds, this);
		MatchManager.ProcessingTurn = false;
		
		ExchangedCards	= false;
		
		MatchEnded =false;
		Table = new TableCard[40];
		for (int i=0; i<Table.Length; i++)
			Table [i] = null;
	}

    /// <summary>
    /// Each entry of `teams` has a "ps" array of players. Online entries use keys i, n, v, p and an
    /// optional s social list; Bluetooth entries use id, name and image.
    /// </summary>
    [System.Obsolete]
	public Match(JSONArray teams, bool coop = false, string friend = null, MatchManager.Type type = MatchManager.Type.MultiPlayer){
		//CambioTesto1_2_0: svuoto le variabili per bluetooth
		BetterMonoBehaviour<MatchManager>.Instance.lastBots = string.Empty;
		foreach (UILabel l in UIElements.Timers)
			l.gameObject.SetActive (false);
		GameInput.WaitingForCard = false;
		
		Type = type;
		LastMoveID = -1;
		List<Player> tmpPlayers = new List<Player>();
		
        Scopone = false;

        if (MatchManager.IsScopone)
        {
            MatchManager.IsScopone = false;
			// The flag is still consumed for Bluetooth, but Scopone stays off.
			if (type != MatchManager.Type.Bluetooth)
            	Scopone = true;
        }
		MatchManager.MoveQueue = new List<MatchManager.MoveQ> ();
		MatchManager.AllMoves = new List<Move> ();
		bool meFound = false;

		//Per ogni team
		for (int i=0; i < teams.Count; i++){
			JSONArray tmp = teams[i]["ps"].AsArray;
			//Per ogni giocatore in ogni team
			for (int k=0; k<tmp.Count; k++){
				JSONNode t = tmp[k];
				if (type == MatchManager.Type.MultiPlayer) {
					// The local player is recognised by the online implementation's MyID and is
					// added with index 0; others get -1 until seated.
					if (t["i"].Value.Equals(BetterMonoBehaviour<MultiplayerManager>.Instance.implementation.MyID)){
						meFound = true;
						tmpPlayers.Add(new Player(Player.Type.Me, 0, t["i"].Value, t["n"].Value, t["v"].Value, t["p"].Value));
						// The first social entry whose "st" is "google" supplies the Google ID;
						// later entries are ignored.
						if (t["s"] != null)
                        {
                            JSONArray s = t["s"].AsArray;
                            foreach (JSONNode e in s)
                            {
                                if (e["st"].Value.Equals("google"))
                                {
                                    tmpPlayers[tmpPlayers.Count - 1].googleID = e["si"].Value;
                                    break;
                                }
                            }
                        }
					}else {
						// Names starting with "server" are replaced by "Player " followed by two
						// random four-digit numbers.
						string _name = t["n"].Value.StartsWith("server") ? "Player " + 
                                		Random.Range (1000, 9999) + "" + Random.Range(1000, 9999) : t["n"].Value;
						tmpPlayers.Add(new Player(Player.Type.Human, -1, t["i"].Value, _name, t["v"].Value, t["p"].Value));
						if (t["s"] != null)
                        {
                            JSONArray s = t["s"].AsArray;
                            foreach (JSONNode e in s)
                            {
                                if (e["st"].Value.Equals("google"))
                                {
                                    tmpPlayers[tmpPlayers.Count - 1].googleID = e["si"].Value;
                                    break;
                                }
                            }
                        }
                    }
				} else if (type == MatchManager.Type.Bluetooth) {
					
					if (t["id"].Value.Equals(Network.player.guid)){
						meFound = true;
						// The image falls back to "-" when the key cannot be read.
						tmpPlayers.Add(new Player(Player.Type.Me, 0, t["id"].Value, t["name"].Value, VelteVio.Utils.TryReadJSON(t["image"],"-"), string.Empty));
					}else{
						tmpPlayers.Add(new Player(Player.Type.Human, -1, t["id"].Value, t["name"].Value, VelteVio.Utils.TryReadJSON(t["image"],"-"), string.Empty));
					}
				}
			} 
		}
		
		SwitchedToSingle = false;

        NumberOfPlayers = tmpPlayers.Count;
		SentCustomData = new bool[NumberOfPlayers];
		for (int i=0; i<NumberOfPlayers; i++)
					SentCustomData[i] = false;
		// Without the local player the constructor stops here, leaving Players, Me, Teams and
		// Table unassigned; only NumberOfPlayers and SentCustomData are set.
		if (!meFound){
			Debug.LogError("ERROR ME NOT FOUND");
			return;
		}
		
        if (friend != null)
        {
            if (coop)
            {
                MatchHuman = null;
                MatchFriend = friend;
            }
            else
            {
                MatchHuman = friend;
                MatchFriend = null;
            }
        }

        Player[] players = new Player[NumberOfPlayers];
        Players = new Player[tmpPlayers.Count];
		//ordino i giocatori
		if (NumberOfPlayers==2){
			players [0] = tmpPlayers [0];
			players [1] = tmpPlayers [1];
		}else if (NumberOfPlayers==3){
			players [0] = tmpPlayers [0];
			players [1] = tmpPlayers [1];
			players [2] = tmpPlayers [2];
		}else if (NumberOfPlayers==4) {
			players [0] = tmpPlayers [0];
			players [1] = tmpPlayers [2];
			players [2] = tmpPlayers [1];
			players [3] = tmpPlayers [3];
        }
		
		HasStarted = false;
        int myIndex = -1;
        if (type == MatchManager.Type.MultiPlayer) {
            //Porta me al posto 0
            for (int i = 0; i<players.Length; i++)
            {
                if (players[i].ID.Equals(BetterMonoBehaviour<MultiplayerManager>.Instance.implementation.MyID))
                {
                    myIndex = i;
                    break;
                }
            }
		} else if (type == MatchManager.Type.Bluetooth) {
            for ( int i = 0; i<players.Length; i++)
            {
                if (players[i].ID.Equals(Network.player.guid))
                {
                    myIndex = i;
                    break;
                }
            }
		}

		Players [0] = players [myIndex];
		Players [0].index = 0;

		// Seats rotate so the local player is first while keeping the cyclic order. Example: 4
		// players with myIndex 2 gives seats 0..3 = players[2], [3], [0], [1]. Every other seat is
		// set to Hard.
		for (int i=1; i<Players.Length; i++) {
			Players [i] = players [(i + myIndex) % Players.Length];
			Players [i].index = i;
			Players [i].level = AI.AILevel.Hard;
		}
		ServerOffset = myIndex;
		Me	= Players[0];
		// The team array is sized from the JSON team count, not from the number of players.
		Teams = new Team[teams.Count];
		
		if (NumberOfPlayers==2){
			Teams[0] = new Team("Team 1", new Player[]{Players[0]});
			Teams[1] = new Team("Team 2", new Player[]{Players[1]});
		}else if (NumberOfPlayers==3){
			Teams[0] = new Team("Team 1", new Player[]{Players[0]});
			Teams[1] = new Team("Team 2", new Player[]{Players[1]});
			Teams[2] = new Team("Team 3", new Player[]{Players[2]});
		}else if (NumberOfPlayers==4){
			Teams[0] = new Team("Team 1", new Player[]{Players[0], Players[2]});
			Teams[1] = new Team("Team 2", new Player[]{Players[1], Players[3]});
		}
		
		Winners = null;
		
		
		botsSet	= false;
        Bots = new List<string>();
		
		ExchangedCards	= false;
		MatchManager.ProcessingTurn = false;
		
		MatchEnded =false;
		Table = new TableCard[40];
		for (int i=0; i<Table.Length; i++)
			Table [i] = null;
		             				
	}

    /// <summary>
    /// `init` carries a JSON payload whose INIT_ORDER array lists user IDs in server seating order;
    /// room supplies each user's details.
    /// </summary>
    public Match(MultiplayerRoom room, Move init)
    {
        BetterMonoBehaviour<MatchManager>.Instance.lastBots = string.Empty;
        foreach (UILabel l in UIElements.Timers)
            l.gameObject.SetActive(false);
        GameInput.WaitingForCard = false;

        Type = MatchManager.Type.MultiPlayer;
        LastMoveID = -1;
        List<Player> tmpPlayers = new List<Player>();

        Scopone = room.isScopone;

        MatchManager.MoveQueue = new List<MatchManager.MoveQ>();
        MatchManager.AllMoves = new List<Move>();
        bool meFound = false;
        JSONNode temp_json = JSON.Parse(init.move);

        JSONArray sorted_players = temp_json[Move.INIT_ORDER].AsArray;
        int offset = 0;
        // offset becomes the local player's position in that order, or the array length when the
        // local ID is absent.
        foreach (JSONNode id in sorted_players)
        {
            MultiplayerUser u = room.GetUserByID(id.Value);
            if (u != null && u.ID.Equals(BetterMonoBehaviour<MultiplayerManager>.Instance.MyID))
            {
                break;
            }
            offset++;
        }
        // Walking from offset with wrap-around puts the local player first and keeps the rest in
        // server order; IDs with no user in the room are skipped.
        for (int i = 0; i < sorted_players.Count; i++)
        {
            JSONNode id = sorted_players[(offset + i) % sorted_players.Count];
            MultiplayerUser u = room.GetUserByID(id.Value);
            if (u != null)
            {
                Player.Type type = Player.Type.Human;
                int index = -1;
                if (u.ID.Equals(BetterMonoBehaviour<MultiplayerManager>.Instance.MyID))
                {
                    meFound = true;
                    type = Player.Type.Me;
                    index = 0;
                }
                Player p = new Player(type, index, u.ID, u.name, u.appVersion, u.pic);

                string google = u.GetSocial(SocialNetwork.GooglePlus);
                // "-" counts as no Google ID.
                if (!string.IsNullOrEmpty(google) && !google.Equals("-"))
                {
                    p.googleID = google;
                }
                tmpPlayers.Add(p);
            }
        }

        SwitchedToSingle = false;

        NumberOfPlayers = tmpPlayers.Count;
        SentCustomData = new bool[NumberOfPlayers];
        for (int i = 0; i < NumberOfPlayers; i++)
            SentCustomData[i] = false;
        if (!meFound)
        {
            Debug.LogError("ERROR ME NOT FOUND");
            return;
        }
        if (room.invite != null)
        {
            coop = room.invite.friends;
            MultiplayerUser friend = room.GetUserByID(room.invite.friendID);
            if (friend != null)
            {
                string name = friend.name;
                if (coop)
                {
                    MatchHuman = null;
                    MatchFriend = name;
                }
                else
                {
                    MatchHuman = name;
                    MatchFriend = null;
                }
            }
        }
        Players = new Player[tmpPlayers.Count];

        HasStarted = false;
        int myIndex = -1;

        // The rotation above already put the local player at tmpPlayers[0], so myIndex comes out 0
        // and the copy below keeps the list order unchanged.
        for (int i = 0; i < tmpPlayers.Count; i++)
        {
            if (tmpPlayers[i].ID.Equals(BetterMonoBehaviour<MultiplayerManager>.Instance.MyID))
            {
                myIndex = i;
                break;
            }
        }

        Players[0] = tmpPlayers[myIndex];
        Players[0].index = 0;

        for (int i = 1; i < Players.Length; i++)
        {
            Players[i] = tmpPlayers[i];
            Players[i].index = i;
            Players[i].level = AI.AILevel.Hard;
        }

        ServerOffset = myIndex;
        Me = Players[0];

        // Two teams for 2 or 4 players, otherwise three.
        Teams = new Team[NumberOfPlayers == 2 || NumberOfPlayers == 4 ? 2 : 3];

        if (NumberOfPlayers == 2)
        {
            Teams[0] = new Team("Team 1", new Player[] { Players[0] });
            Teams[1] = new Team("Team 2", new Player[] { Players[1] });
        }
        else if (NumberOfPlayers == 3)
        {
            Teams[0] = new Team("Team 1", new Player[] { Players[0] });
            Teams[1] = new Team("Team 2", new Player[] { Players[1] });
            Teams[2] = new Team("Team 3", new Player[] { Players[2] });
        }
        else if (NumberOfPlayers == 4)
        {
            Teams[0] = new Team("Team 1", new Player[] { Players[0], Players[2] });
            Teams[1] = new Team("Team 2", new Player[] { Players[1], Players[3] });
        }

        Winners = null;

        Bots = new List<string>();
        botsSet = false;

        ExchangedCards = false;
        MatchManager.ProcessingTurn = false;

        MatchEnded = false;
        Table = new TableCard[40];
        for (int i = 0; i < Table.Length; i++)
            Table[i] = null;
    }
	
	/*** PUBLIC FUNCTIONS ***/
	public int GetFirstTablePosition(){
		for (int i=0;i<Table.Length; i++)
			if (Table[i] == null) return i;
		
		return 0;
	}
	/// <summary>
	/// Returns 0 both when slot 0 is occupied and when the table is empty; GetTableCount tells the
	/// two apart.
	/// </summary>
	public int GetFirstTableOccupied(){
		for (int i=0; i<Table.Length; i++)
			if (Table[i] != null)
					return i;
		
		return 0;
	}
	
	public int GetTableCount(){
		int t = 0;
		for (int i=0; i<Table.Length; i++)
			if (Table[i] != null)
				t++;
		
		return t;
	}
	
	/// <summary>
	/// Linear search by ID that skips empty seats; returns null before seating or when no player
	/// matches.
	/// </summary>
	public Player GetPlayerByID(string ID){
		if (Players == null) return null;
		for (int i=0;i<Players.Length;i++)
			if (Players[i] != null && Players[i].ID.Equals(ID))
				return Players[i];
		
		return null;
	}
	
}

/// <summary>
/// A card on the table together with the seat index of the player who played it.
/// </summary>
public class TableCard
{
	public Card Card;
	public int PlayedBy;
	
	public TableCard(Card c, int p){
		Card = c;
		PlayedBy = p;
	}
}
