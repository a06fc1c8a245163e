/*
 * Converts between Photon players and rooms and the game's MultiplayerUser and MultiplayerRoom,
 * storing each field under a one-letter custom property key. Player data uses "i", "f", "n", "p",
 * "v" and "s". Room data uses "n", "s", "t", "b", "h", "v", "o" and "m", with bot lists and match
 * order kept as JSON array strings. ToPhotonPlayer and RoomProperties write the keys that
 * ToMultiplayerUser and ToMultiplayerRoom read. CreateRoomProperties supplies the smaller set used
 * to create or match rooms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using SimpleJSON;
using Daltebex;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;
using PhotonPlayer = ExitGames.Client.Photon.LoadBalancing.Player;

public static class PhotonHelpers
{
    //users

    public static MultiplayerUser ToMultiplayerUser(this PhotonPlayer p)
    {
        // Returns null unless the player has both an id under "i" and a full id under "f"; the
        // social ids under "s" must form a three-element array, otherwise three nulls are used.
        Hashtable ht = p.CustomProperties;

        object id, fid;
        object name = "Errore";
        object pic = "-";
        object version = "0";
        object socials;
        string[] socialIDs = new string[] { null, null, null };
        if (ht.TryGetValue("i", out id) && ht.TryGetValue("f", out fid))
        {
            ht.TryGetValue("n", out name);
            ht.TryGetValue("p", out pic);
            ht.TryGetValue("v", out version);
            if (ht.TryGetValue("s", out socials))
            {
                socialIDs = (string[])socials;
                if (socialIDs == null || socialIDs.Length != 3)
                    socialIDs = new string[] { null, null, null };
            }

            return new MultiplayerUser(
                (string)id,
                -1,
                (string)fid,
                (string)name,
                (string)pic,
                socialIDs[0],
                socialIDs[1],
                socialIDs[2],
                (string)version);
        }

        return null;
    }

    /// <summary>
    /// Returns true with the stored value when the key exists; otherwise val ends as null and the
    /// result is false.
    /// </summary>
    public static bool TryGetValue(this System.Collections.Hashtable hashtable, object key, out object val)
    {
        val = null;
        if (hashtable.ContainsKey(key))
        {
            val = hashtable[key];
            return true;
        }

        if (val != null && val.GetType().IsValueType)
            val = Activator.CreateInstance(val.GetType());
        else val = null;

        return false;
    }

    /// <summary>
    /// Writes the same keys ToMultiplayerUser reads, with a random actor number from 0 to
    /// Int32.MaxValue - 1.
    /// </summary>
    public static PhotonPlayer ToPhotonPlayer(this MultiplayerUser user)
    {
        Hashtable ht = new Hashtable();

        ht.Add("i", user.ID);
        ht.Add("f", user.fullID);
        ht.Add("n", user.name);
        ht.Add("p", user.pic);
        ht.Add("v", user.appVersion);

        ht.Add("s", user.socialIDs);

        PhotonPlayer p = new PhotonPlayer(user.ID, UnityEngine.Random.Range(0, Int32.MaxValue), false, ht);
        return p;
    }

    //rooms

    public static MultiplayerRoom ToMultiplayerRoom(this Room room)
    {
		// A null room maps to an empty room with no id; any exception during conversion is logged
		// and null is returned.
		if (room == null) return new MultiplayerRoom(null, 0, false);
		
        try
        {
            Hashtable ht = room.CustomProperties;

            object n = Convert.ToInt32(room.MaxPlayers);
            object t = -1;
            object s = false;
            object b = null;
            object h = null;
            object v = null;
            object o = null;
            object m = 20;

            ht.TryGetValue("n", out n);
            ht.TryGetValue("s", out s);
            ht.TryGetValue("t", out t);
            ht.TryGetValue("b", out b);
            ht.TryGetValue("h", out h);
            ht.TryGetValue("v", out v);
            ht.TryGetValue("o", out o);
            object mv;
            if (ht.TryGetValue("m", out mv)) m = mv;

            MultiplayerRoom ret = new MultiplayerRoom(room.Name, (int)n, (bool)s);
            try
            {
                // A turn value that cannot be converted falls back to -1.
                ret.currentTurn = Convert.ToInt32(t);
            }
            catch
            {
                ret.currentTurn = -1;
            }

            if (b == null || b.ToString() == null)
            {
                b = new JSONArray().ToString();
            }

            JSONArray bots = JSON.Parse(b as String).AsArray;
            var ids = new List<string>();
			foreach (KeyValuePair<int, PhotonPlayer> p in room.Players) {
				MultiplayerUser user = p.Value.ToMultiplayerUser();
				// Each user seen is cached in MultiplayerManager.cachedUsers unless its ID is
				// already there.
				if (user != null && !MultiplayerManager.Instance.cachedUsers.ContainsKey(user.ID)) MultiplayerManager.Instance.cachedUsers[user.ID] = user;
				if (user != null)
                    if (p.Value.IsInactive)
                    {
                        ret.bots.AddOnce(user.ID);
                    }
                    else
                    {
                        ids.AddOnce(user.ID);
                        ret.AddUser(user);
                    }
            }

            if (bots != null)
            {
                foreach (JSONNode bNode in bots)
                {
                    if (!ids.Contains(bNode.Value))
                    {
                        // add bot just if not exist and room is not full
                        if (ret.ContainsUser(bNode.Value) || ret.users.Count + ret.bots.Count < ret.numberOfPlayers)
                        {
                            ret.bots.AddOnce(bNode.Value);
                        }
                    }
                }
            }

            // Host comes from "h", or is empty when there is none.
            ret.host = h != null ? h.ToString() : String.Empty;

            Invite i = null;
            // The invite is set only when "v" parses into an Invite.
            if (v != null && Invite.TryParseInvite(v as String, out i) == true && i != null)
            {
                ret.invite = i;
            }
            else ret.invite = null;

            if (o == null) { o = new JSONArray().ToString(); }
            JSONArray order = JSON.Parse(o as String).AsArray;
            // Match order codes from "o" are added once each, in stored order.
            if (order != null) foreach (JSONNode n_code in order) ret.matchOrder.AddOnce(n_code.Value);

            try
            {
                // Without "m" the default 20 stays, and a value that cannot be converted also
                // falls back to 20.
                ret.turnTimeout = Convert.ToInt32(m);
            }
            catch
            {
                ret.turnTimeout = 20;
            }

            return ret;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        return null;
    }

    public static Room ToPhotonRoom(this MultiplayerRoom room)
    {
        // Returns null when there is no room or no room id; otherwise builds a Room carrying the
        // full property table.
        if (room == null || room.ID == null)
            return null;

        RoomOptions options = new RoomOptions();

        options.CustomRoomProperties = room.RoomProperties();

        return new Room(room.ID, options);
    }

    public static MultiplayerUser MUserFromObject(object obj)
    {
        // Reads the same player keys as ToMultiplayerUser from a raw Hashtable and returns null
        // without both "i" and "f"; the social array from "s" is read at indexes 0 to 2.
        Hashtable ht = (Hashtable)obj;

        object id, fid;
        object name = "Errore";
        object pic = "-";
        object version = "1";
        object socials;
        string[] socialIDs = new string[] { null, null, null };
        if (ht.TryGetValue("i", out id) && ht.TryGetValue("f", out fid))
        {
            ht.TryGetValue("n", out name);
            ht.TryGetValue("p", out pic);
            ht.TryGetValue("v", out version);
            if (ht.TryGetValue("s", out socials)) socialIDs = (string[])socials;

            return new MultiplayerUser(
                (string)id,
                -1,
                (string)fid,
                (string)name,
                (string)pic,
                socialIDs[0],
                socialIDs[1],
                socialIDs[2],
                (string)version);
        }

        return null;
    }

    /// <summary>
    /// Writes the full room state, including the user list under "u" and the room id under "i"; a
    /// null room or id yields an empty table.
    /// </summary>
    public static Hashtable RoomProperties(this MultiplayerRoom room)
    {
        Hashtable ht = new Hashtable();

        if (room != null && room.ID != null)
        {
            ht.Add("n", room.numberOfPlayers);
            ht.Add("i", room.ID);
            ht.Add("t", room.currentTurn);
            JSONArray bots = new JSONArray();
            if (room.bots != null)
            {
                foreach (String s in room.bots)
                {
                    // Bots and match order are serialized as JSON array strings so
                    // ToMultiplayerRoom can parse them back.
                    bots[-1] = s;
                }
            }
            ht.Add("b", bots.ToString());
            ht.Add("h", room.host);
            JSONArray matchOrder = new JSONArray();
            if (room.matchOrder != null)
            {
                foreach (String s in room.matchOrder) matchOrder[-1] = s;
            }

            ht.Add("o", matchOrder.ToString());
            ht.Add("s", room.isScopone);
            ht.Add("m", room.turnTimeout);

            ht.Add("u", room.users);

            if (room.invite != null)
                ht.Add("v", room.invite.ToJSON());
        }

        return ht;
    }

    /// <summary>
    /// Minimal properties for creating or matching a room: player count, scopone flag and a turn of
    /// -1, plus the invite JSON under "v" when one is given.
    /// </summary>
    public static Hashtable CreateRoomProperties(int players, bool scopone, Invite i = null)
    {
        Hashtable ht = new Hashtable();

        ht.Add("n", players);
        ht.Add("s", scopone);
        ht.Add("t", -1);

        if (i != null)
        {
            ht.Add("v", i.ToJSON());
        }

        return ht;
    }
}
