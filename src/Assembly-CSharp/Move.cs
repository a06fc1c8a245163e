/*
 * Represents one game message: sequence id, type, sender, payload and next-turn value. The JSON
 * property writes it as an object with one-letter keys, and FromJson reads that format back. The
 * INIT_* keys name fields inside an INITIALIZE payload, and MoveIDComparer sorts moves by id.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class Move
{
	public const string MOVE_ID = "i";
	public const string SENDER_ID = "s";
	public const string MOVE_TYPE = "t";
	public const string MOVE_DATA = "m";
	public const string NEXT_TURN = "n";

	[System.Obsolete ("Use INIT_ORDER instead")]
	public const string INIT_TEAMS = "ts";

	public const string INIT_DECK = "d";

	[System.Obsolete ("Use INIT_ORDER instead")]
	public const string INIT_TEAM_ID = "ti";

	[System.Obsolete ("Use INIT_ORDER instead")]
	public const string INIT_PLAYERS = "ps";

	public const string INIT_ORDER = "o";

	public int		    id;
	public Type		    type;
    public string       move = string.Empty;
	public string       next = string.Empty;
    public string       sender_id = string.Empty;

	public Move() {}

    public Move(int i, Type t, string s, string m, string n)
	{
        id = i;
        type = t;
		next = n;
        sender_id = s;
        move = m;
    }

    public JSONNode JSON
    {
        get
        {
            JSONClass outp = new JSONClass();
			// The type is stored as its enum name, so renaming an enum member changes the wire
			// format.
			outp[MOVE_ID].AsInt = id;
			outp[SENDER_ID] = sender_id;
			outp[MOVE_TYPE] = type.ToString();
			outp[MOVE_DATA] = move;
			outp[NEXT_TURN] = next;

            return outp;
        }
    }


	public enum Type
	{
		PLAY_CARD,
		INITIALIZE,
		END_MATCH,
		LAST_ROUND,
		BOT,
		CHAT_MESSAGE,
		ERROR,
		RECOVER,
		RECOVER_ANSWER,
		RESTART,
		TIMEOUT,
	};

	public override string ToString ()
	{
		return string.Format ("========== MOVE ==========\nType: {0, -15}\nID: {1, -15}\nSenderID: {2, -15}\nMove: {3, -20}\nNext: {4, -20}",
			type,
			id,
			sender_id,
			move,
			next
		);
	}

	/// <summary>
	/// Returns null instead of throwing on any failure, including an unknown type name, which makes
	/// Enum.Parse throw. A missing next-turn key gives an empty string.
	/// </summary>
	public static Move FromJson(string move)
    {
        try { 
			Move m = new Move();
			JSONNode t = SimpleJSON.JSON.Parse(move);
            m.move = t[Move.MOVE_DATA].Value;
            m.type = (Move.Type)Enum.Parse(typeof(Move.Type), t[Move.MOVE_TYPE].Value);
            m.id = t[Move.MOVE_ID].AsInt;
            m.sender_id = t[Move.SENDER_ID].Value;
            if (t[Move.NEXT_TURN] != null)
            {
                m.next = t[Move.NEXT_TURN].Value;
            }
            else {
                m.next = string.Empty;
            }
			return m;
		} catch {
            return null;
        }
	}

    /// <summary>
    /// Sorts moves by ascending id.
    /// </summary>
    public class MoveIDComparer : IComparer<Move>
    {
        public int Compare(Move x, Move y)
        {
            return x.id.CompareTo(y.id);
        }
    }
}
