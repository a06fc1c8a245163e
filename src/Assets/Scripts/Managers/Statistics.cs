/*
 * Keeps a set of integer counters in BetterPrefs, one key per counter, and moves them between that
 * store and several shapes: a named-key JSON object, a boxed dictionary, and a compressed form
 * keyed by the numeric strings "0" to "49" held in the INDEX constants. Compressed JSON built from
 * a dictionary omits non-positive counters, and parsing it back fills in every index, so the
 * dictionary is complete again. The class also acts as a DynamoDB property converter that stores
 * the compressed dictionary as one escaped JSON string. Several methods compare stat sets by their
 * total of 2-player and 4-player single and multi games and keep the larger one.
 */
using System;
using System.Collections.Generic;

using Daltebex.Dynamo;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using SimpleJSON;

/// <summary>
/// The class declares no instance fields. Every counter property reads or writes BetterPrefs
/// directly, so two instances see the same values and a setter's write is visible to any later
/// read. ToEntry and FromEntry are the converter hooks, and the index-keyed members in the AppWarp
/// region serve the compressed format.
/// </summary>
public class Statistics: IPropertyConverter, AppWarpStatistics {

    // INDICI USATI PER COSTRUIRE L'ARRAY DEI PLAYER STATS

    public const string INDEX_SinglePlayed2p = "0";
    public const string INDEX_SinglePlayed4p = "1";
    public const string INDEX_SingleScoponePlayed = "2";
    public const string INDEX_MultiPlayed2p = "3";
    public const string INDEX_MultiPlayed4p = "4";
    public const string INDEX_MultiScoponePlayed = "5";
    public const string INDEX_BTPlayed2p = "6";
    public const string INDEX_BTPlayed4p = "7";

    public const string INDEX_SingleWins2p = "8";
    public const string INDEX_SingleWins4p = "9";
    public const string INDEX_SingleScoponeWins = "10";
    public const string INDEX_MultiWins2p = "11";
    public const string INDEX_MultiWins4p = "12";
    public const string INDEX_MultiScoponeWins = "13";
    public const string INDEX_BTWins2p = "14";
    public const string INDEX_BTWins4p = "15";

    public const string INDEX_SingleScope = "16";
    public const string INDEX_MultiScope = "17";
    public const string INDEX_BTScope = "18";

    public const string INDEX_SingleDenari = "19";
    public const string INDEX_MultiDenari = "20";
    public const string INDEX_BTDenari = "21";

    public const string INDEX_SinglePrimiera = "22";
    public const string INDEX_MultiPrimiera = "23";
    public const string INDEX_BTPrimiera = "24";

    public const string INDEX_SingleCarte = "25";
    public const string INDEX_MultiCarte = "26";
    public const string INDEX_BTCarte = "27";

    public const string INDEX_SingleSette = "28";
    public const string INDEX_MultiSette = "29";
    public const string INDEX_BTSette = "30";

    public const string INDEX_SingleRe = "31";
    public const string INDEX_MultiRe = "32";

    public const string INDEX_SingleDrawn = "33";
    public const string INDEX_MultiDrawn = "34";

    public const string INDEX_SingleWonHard = "35";

    /// <summary>
    /// PlayedT and ChatSent take the two slots after the game and scoring counters. The hand
    /// counters, whose names end in H, follow from 38.
    /// </summary>
    public const string INDEX_PlayedT = "36";
    public const string INDEX_ChatSent = "37";

    /// <summary>
    /// The twelve hand counters at 38..49 appear only in the compressed formats; CreateStatsJSON,
    /// CreateStatsDictionary and OverWriteStatsFromJSON carry none of them. INDEX_BTWins4pH is the
    /// highest index, and INDEX_MAX is parsed from it.
    /// </summary>
    public const string INDEX_SinglePlayed2pH = "38";
    public const string INDEX_SinglePlayed4pH = "39";
    public const string INDEX_SingleWins2pH = "40";
    public const string INDEX_SingleWins4pH = "41";
    public const string INDEX_MultiPlayed2pH = "42";
    public const string INDEX_MultiPlayed4pH = "43";
    public const string INDEX_MultiWins2pH = "44";
    public const string INDEX_MultiWins4pH = "45";
    public const string INDEX_BTPlayed2pH = "46";
    public const string INDEX_BTPlayed4pH = "47";
    public const string INDEX_BTWins2pH = "48";
    public const string INDEX_BTWins4pH = "49";


    // PROPERTIES
    public int SingleHandsPlayed {
        // Sums the 2-player and 4-player counters; scopone counts are kept apart and are not
        // included. With SingleHandsPlayed2p at 12 and SingleHandsPlayed4p at 5, this returns 17.
        // Each aggregate below follows the same pattern and has no setter.
        get {
            return SingleHandsPlayed2p + SingleHandsPlayed4p;
        }
        
    }

    /// <summary>
    /// SinglePlayed and MultiPlayed are the local totals used by IsLocalBetterThanJSON and
    /// IsLocalBetterThanDynamo. Each access reads two prefs keys.
    /// </summary>
    public int SinglePlayed {
        get {
            return SinglePlayed2p + SinglePlayed4p;
        }
    }

    public int MultiHandsPlayed {
        get {
            return MultiHandsPlayed2p + MultiHandsPlayed4p;
        }
    }

    public int MultiPlayed {
        get {
            return MultiPlayed2p + MultiPlayed4p;
        }
    }

    public int SingleHandsWon {
        get {
            return SingleHandsWon2p + SingleHandsWon4p;
        }
    }

    public int SingleWon {
        get {
            return SingleWins2p + SingleWins4p;
        }
    }

    public int MultiHandsWon {
        get {
            return MultiHandsWon2p + MultiHandsWon4p;
        }
    }

    public int MultiWon {
        get {
            return MultiWins2p + MultiWins4p;
        }
    }

    public int BTHandsPlayed {
        get {
            return BTHandsPlayed2p + BTHandsPlayed4p;
        }
    }

    public int BTPlayed {
        get {
            return BTPlayed2p + BTPlayed4p;
        }
    }

    public int BTHandsWon {
        get {
            return BTHandsWon2p + BTHandsWon4p;
        }
    }

    public int BTWon {
        get {
            return BTWins2p + BTWins4p;
        }
    }


    // PROPERTIES
    public int BTHandsPlayed2p {
        // Each counter below passes straight through to BetterPrefs under its own key, and nothing
        // is cached, so every get reads the store. The prefs keys of the Hands counters end in H
        // and match the names of the H index constants, while the property names say Hands
        // instead.
        get {
            return BetterPrefs.GetInt("BTPlayed2pH");
        }
        set {
            // Setters accept any int, including negative values, with no clamping here. Every
            // SetInt call in this class passes false as its third argument.
            BetterPrefs.SetInt("BTPlayed2pH", value, false);
        }
    }
    public int BTPlayed2p {
        get {
            return BetterPrefs.GetInt("BTPlayed2p");
        }
        set {
            BetterPrefs.SetInt("BTPlayed2p", value, false);
        }
    }
    public int BTHandsPlayed4p {
        get {
            return BetterPrefs.GetInt("BTPlayed4pH");
        }
        set {
            BetterPrefs.SetInt("BTPlayed4pH", value, false);
        }
    }
    public int BTPlayed4p {
        get {
            return BetterPrefs.GetInt("BTPlayed4p");
        }
        set {
            BetterPrefs.SetInt("BTPlayed4p", value, false);
        }
    }
    public int BTHandsWon2p {
        get {
            return BetterPrefs.GetInt("BTWins2pH");
        }
        set {
            BetterPrefs.SetInt("BTWins2pH", value, false);
        }
    }
    public int BTWins2p {
        get {
            return BetterPrefs.GetInt("BTWins2p");
        }
        set {
            BetterPrefs.SetInt("BTWins2p", value, false);
        }
    }
    public int BTHandsWon4p {
        get {
            return BetterPrefs.GetInt("BTWins4pH");
        }
        set {
            BetterPrefs.SetInt("BTWins4pH", value, false);
        }
    }
    public int BTWins4p {
        get {
            return BetterPrefs.GetInt("BTWins4p");
        }
        set {
            BetterPrefs.SetInt("BTWins4p", value, false);
        }
    }

    public int SingleHandsPlayed2p {
        get {
            return BetterPrefs.GetInt("SinglePlayed2pH");
        }
        set {
            BetterPrefs.SetInt("SinglePlayed2pH", value, false);
        }
    }
    public int SinglePlayed2p {
        get {
            return BetterPrefs.GetInt("SinglePlayed2p");
        }
        set {
            BetterPrefs.SetInt("SinglePlayed2p", value, false);
        }
    }
    public int SingleHandsPlayed4p {
        get {
            return BetterPrefs.GetInt("SinglePlayed4pH");
        }
        set {
            BetterPrefs.SetInt("SinglePlayed4pH", value, false);
        }
    }
    public int SinglePlayed4p {
        get {
            return BetterPrefs.GetInt("SinglePlayed4p");
        }
        set {
            BetterPrefs.SetInt("SinglePlayed4p", value, false);
        }
    }
    /// <summary>
    /// Scopone counters have no 2p or 4p split. They are left out of the aggregate totals and out
    /// of every games-played comparison.
    /// </summary>
    public int SingleScoponePlayed {
        get {
            return BetterPrefs.GetInt("SingleScoponePlayed");
        }
        set {
            BetterPrefs.SetInt("SingleScoponePlayed", value, false);
        }
    }

    public int MultiHandsPlayed2p {
        get {
            return BetterPrefs.GetInt("MultiPlayed2pH");
        }
        set {
            BetterPrefs.SetInt("MultiPlayed2pH", value, false);
        }
    }
    public int MultiPlayed2p {
        get {
            return BetterPrefs.GetInt("MultiPlayed2p");
        }
        set {
            BetterPrefs.SetInt("MultiPlayed2p", value, false);
        }
    }
    public int MultiHandsPlayed4p {
        get {
            return BetterPrefs.GetInt("MultiPlayed4pH");
        }
        set {
            BetterPrefs.SetInt("MultiPlayed4pH", value, false);
        }
    }
    public int MultiPlayed4p {
        get {
            return BetterPrefs.GetInt("MultiPlayed4p");
        }
        set {
            BetterPrefs.SetInt("MultiPlayed4p", value, false);
        }
    }
    public int MultiScoponePlayed {
        get {
            return BetterPrefs.GetInt("MultiScoponePlayed");
        }
        set {
            BetterPrefs.SetInt("MultiScoponePlayed", value, false);
        }
    }

    public int SingleHandsWon2p {
        get {
            return BetterPrefs.GetInt("SingleWins2pH");
        }
        set {
            BetterPrefs.SetInt("SingleWins2pH", value, false);
        }
    }
    public int SingleWins2p {
        get {
            return BetterPrefs.GetInt("SingleWins2p");
        }
        set {
            BetterPrefs.SetInt("SingleWins2p", value, false);
        }
    }
    public int SingleHandsWon4p {
        get {
            return BetterPrefs.GetInt("SingleWins4pH");
        }
        set {
            BetterPrefs.SetInt("SingleWins4pH", value, false);
        }
    }
    public int SingleWins4p {
        get {
            return BetterPrefs.GetInt("SingleWins4p");
        }
        set {
            BetterPrefs.SetInt("SingleWins4p", value, false);
        }
    }
    public int SingleScoponeWins {
        get {
            return BetterPrefs.GetInt("SingleScoponeWins");
        }
        set {
            BetterPrefs.SetInt("SingleScoponeWins", value, false);
        }
    }

    public int MultiHandsWon2p {
        get {
            return BetterPrefs.GetInt("MultiWins2pH");
        }
        set {
            BetterPrefs.SetInt("MultiWins2pH", value, false);
        }
    }
    public int MultiWins2p {
        get {
            return BetterPrefs.GetInt("MultiWins2p");
        }
        set {
            BetterPrefs.SetInt("MultiWins2p", value, false);
        }
    }
    public int MultiHandsWon4p {
        get {
            return BetterPrefs.GetInt("MultiWins4pH");
        }
        set {
            BetterPrefs.SetInt("MultiWins4pH", value, false);
        }
    }
    public int MultiWins4p {
        get {
            return BetterPrefs.GetInt("MultiWins4p");
        }
        set {
            BetterPrefs.SetInt("MultiWins4p", value, false);
        }
    }
    public int MultiScoponeWins {
        get {
            return BetterPrefs.GetInt("MultiScoponeWins");
        }
        set {
            BetterPrefs.SetInt("MultiScoponeWins", value, false);
        }
    }

    public int SingleScope {
        get {
            return BetterPrefs.GetInt("SingleScope");
        }
        set {
            BetterPrefs.SetInt("SingleScope", value, false);
        }
    }
    public int MultiScope {
        get {
            return BetterPrefs.GetInt("MultiScope");
        }
        set {
            BetterPrefs.SetInt("MultiScope", value, false);
        }
    }
    public int BTScope {
        get {
            return BetterPrefs.GetInt("BTScope");
        }
        set {
            BetterPrefs.SetInt("BTScope", value, false);
        }
    }

    public int SingleDenari {
        get {
            return BetterPrefs.GetInt("SingleDenari");
        }
        set {
            BetterPrefs.SetInt("SingleDenari", value, false);
        }
    }
    public int MultiDenari {
        get {
            return BetterPrefs.GetInt("MultiDenari");
        }
        set {
            BetterPrefs.SetInt("MultiDenari", value, false);
        }
    }
    public int BTDenari {
        get {
            return BetterPrefs.GetInt("BTDenari");
        }
        set {
            BetterPrefs.SetInt("BTDenari", value, false);
        }
    }

    public int SingleRe {
        get {
            return BetterPrefs.GetInt("SingleRe");
        }
        set {
            BetterPrefs.SetInt("SingleRe", value, false);
        }
    }
    public int MultiRe {
        get {
            return BetterPrefs.GetInt("MultiRe");
        }
        set {
            BetterPrefs.SetInt("MultiRe", value, false);
        }
    }

    public int SinglePrimiera {
        get {
            return BetterPrefs.GetInt("SinglePrimiera");
        }
        set {
            BetterPrefs.SetInt("SinglePrimiera", value, false);
        }
    }
    public int MultiPrimiera {
        get {
            return BetterPrefs.GetInt("MultiPrimiera");
        }
        set {
            BetterPrefs.SetInt("MultiPrimiera", value, false);
        }
    }
    public int BTPrimiera {
        get {
            return BetterPrefs.GetInt("BTPrimiera");
        }
        set {
            BetterPrefs.SetInt("BTPrimiera", value, false);
        }
    }

    public int SingleSette {
        get {
            return BetterPrefs.GetInt("SingleSette");
        }
        set {
            BetterPrefs.SetInt("SingleSette", value, false);
        }
    }
    public int MultiSette {
        get {
            return BetterPrefs.GetInt("MultiSette");
        }
        set {
            BetterPrefs.SetInt("MultiSette", value, false);
        }
    }
    public int BTSette {
        get {
            return BetterPrefs.GetInt("BTSette");
        }
        set {
            BetterPrefs.SetInt("BTSette", value, false);
        }
    }

    public int SingleCarte {
        get {
            return BetterPrefs.GetInt("SingleCarte");
        }
        set {
            BetterPrefs.SetInt("SingleCarte", value, false);
        }
    }
    public int MultiCarte {
        get {
            return BetterPrefs.GetInt("MultiCarte");
        }
        set {
            BetterPrefs.SetInt("MultiCarte", value, false);
        }
    }
    public int BTCarte {
        get {
            return BetterPrefs.GetInt("BTCarte");
        }
        set {
            BetterPrefs.SetInt("BTCarte", value, false);
        }
    }

    public int SingleDrawn {
        get {
            return BetterPrefs.GetInt("SingleDrawn");
        }
        set {
            BetterPrefs.SetInt("SingleDrawn", value, false);
        }
    }
    public int MultiDrawn {
        get {
            return BetterPrefs.GetInt("MultiDrawn");
        }
        set {
            BetterPrefs.SetInt("MultiDrawn", value, false);
        }
    }

    public int SingleWonHard {
        get {
            return BetterPrefs.GetInt("SingleWonHard");
        }
        set {
            BetterPrefs.SetInt("SingleWonHard", value, false);
        }
    }

    /// <summary>
    /// PlayedT and ChatSent sit in the same store as the game counters and appear in all four
    /// export methods.
    /// </summary>
    public int PlayedT {
        get {
            return BetterPrefs.GetInt("PlayedT");
        }
        set {
            BetterPrefs.SetInt("PlayedT", value, false);
        }
    }
    public int ChatSent {
        get {
            return BetterPrefs.GetInt("ChatSent");
        }
        set {
            BetterPrefs.SetInt("ChatSent", value, false);
        }
    }

    /// <summary>
    /// Builds a JSON object whose keys are the prefs key names and which holds the 38 game,
    /// scoring, PlayedT and ChatSent counters; the 12 hand counters are not written. Zero values
    /// are written too, unlike the compressed JSON built from a dictionary. OverWriteStatsFromJSON
    /// and GamesPlayed(JSONNode) read this shape.
    /// </summary>
    public JSONClass CreateStatsJSON() {
        JSONClass json = new JSONClass();
        json["SinglePlayed2p"].AsInt = SinglePlayed2p;
        json["SinglePlayed4p"].AsInt = SinglePlayed4p;
        json["SingleScoponePlayed"].AsInt = SingleScoponePlayed;
        json["MultiPlayed2p"].AsInt = MultiPlayed2p;
        json["MultiPlayed4p"].AsInt = MultiPlayed4p;
        json["MultiScoponePlayed"].AsInt = MultiScoponePlayed;
        json["BTPlayed2p"].AsInt = BTPlayed2p;
        json["BTPlayed4p"].AsInt = BTPlayed4p;

        json["SingleWins2p"].AsInt = SingleWins2p;
        json["SingleWins4p"].AsInt = SingleWins4p;
        json["SingleScoponeWins"].AsInt = SingleScoponeWins;
        json["MultiWins2p"].AsInt = MultiWins2p;
        json["MultiWins4p"].AsInt = MultiWins4p;
        json["MultiScoponeWins"].AsInt = MultiScoponeWins;
        json["BTWins2p"].AsInt = BTWins2p;
        json["BTWins4p"].AsInt = BTWins4p;

        json["SingleScope"].AsInt = SingleScope;
        json["MultiScope"].AsInt = MultiScope;
        json["BTScope"].AsInt = BTScope;

        json["SingleDenari"].AsInt = SingleDenari;
        json["MultiDenari"].AsInt = MultiDenari;
        json["BTDenari"].AsInt = BTDenari;

        json["SinglePrimiera"].AsInt = SinglePrimiera;
        json["MultiPrimiera"].AsInt = MultiPrimiera;
        json["BTPrimiera"].AsInt = BTPrimiera;

        json["SingleCarte"].AsInt = SingleCarte;
        json["MultiCarte"].AsInt = MultiCarte;
        json["BTCarte"].AsInt = BTCarte;

        json["SingleSette"].AsInt = SingleSette;
        json["MultiSette"].AsInt = MultiSette;
        json["BTSette"].AsInt = BTSette;

        json["SingleRe"].AsInt = SingleRe;
        json["MultiRe"].AsInt = MultiRe;

        json["SingleDrawn"].AsInt = SingleDrawn;
        json["MultiDrawn"].AsInt = MultiDrawn;

        json["SingleWonHard"].AsInt = SingleWonHard;

        json["PlayedT"].AsInt = PlayedT;
        json["ChatSent"].AsInt = ChatSent;

        return json;
    }

    /// <summary>
    /// Holds the same 38 named counters as CreateStatsJSON, each boxed as an int. Dictionary.Add
    /// throws on a repeated key, so each name may appear only once in this list.
    /// </summary>
    public Dictionary<string, object> CreateStatsDictionary() {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("SinglePlayed2p", SinglePlayed2p);
        dictionary.Add("SinglePlayed4p", SinglePlayed4p);
        dictionary.Add("SingleScoponePlayed", SingleScoponePlayed);
        dictionary.Add("MultiPlayed2p", MultiPlayed2p);
        dictionary.Add("MultiPlayed4p", MultiPlayed4p);
        dictionary.Add("MultiScoponePlayed", MultiScoponePlayed);
        dictionary.Add("BTPlayed2p", BTPlayed2p);
        dictionary.Add("BTPlayed4p", BTPlayed4p);

        dictionary.Add("SingleWins2p", SingleWins2p);
        dictionary.Add("SingleWins4p", SingleWins4p);
        dictionary.Add("SingleScoponeWins", SingleScoponeWins);
        dictionary.Add("MultiWins2p", MultiWins2p);
        dictionary.Add("MultiWins4p", MultiWins4p);
        dictionary.Add("MultiScoponeWins", MultiScoponeWins);
        dictionary.Add("BTWins2p", BTWins2p);
        dictionary.Add("BTWins4p", BTWins4p);

        dictionary.Add("SingleScope", SingleScope);
        dictionary.Add("MultiScope", MultiScope);
        dictionary.Add("BTScope", BTScope);

        dictionary.Add("SingleDenari", SingleDenari);
        dictionary.Add("MultiDenari", MultiDenari);
        dictionary.Add("BTDenari", BTDenari);

        dictionary.Add("SinglePrimiera", SinglePrimiera);
        dictionary.Add("MultiPrimiera", MultiPrimiera);
        dictionary.Add("BTPrimiera", BTPrimiera);

        dictionary.Add("SingleCarte", SingleCarte);
        dictionary.Add("MultiCarte", MultiCarte);
        dictionary.Add("BTCarte", BTCarte);

        dictionary.Add("SingleSette", SingleSette);
        dictionary.Add("MultiSette", MultiSette);
        dictionary.Add("BTSette", BTSette);

        dictionary.Add("SingleRe", SingleRe);
        dictionary.Add("MultiRe", MultiRe);

        dictionary.Add("SingleDrawn", SingleDrawn);
        dictionary.Add("MultiDrawn", MultiDrawn);

        dictionary.Add("SingleWonHard", SingleWonHard);

        dictionary.Add("PlayedT", PlayedT);
        dictionary.Add("ChatSent", ChatSent);

        return dictionary;
    }

    /// <summary>
    /// Replaces the same 38 counters from a named-key JSON with no fallback to the current value:
    /// whatever AsInt yields for an absent key is written to prefs. Hand counters are left
    /// untouched. OverWriteStatsFromCompressedDictionary differs here, since it keeps the current
    /// value when a key is missing.
    /// </summary>
    public void OverWriteStatsFromJSON(JSONNode json) {

        SinglePlayed2p = json["SinglePlayed2p"].AsInt;
        SinglePlayed4p = json["SinglePlayed4p"].AsInt;
        SingleScoponePlayed = json["SingleScoponePlayed"].AsInt;
        BTPlayed2p = json["BTPlayed2p"].AsInt;
        BTPlayed4p = json["BTPlayed4p"].AsInt;
        MultiPlayed2p = json["MultiPlayed2p"].AsInt;
        MultiPlayed4p = json["MultiPlayed4p"].AsInt;
        MultiScoponePlayed = json["MultiScoponePlayed"].AsInt;

        SingleWins2p = json["SingleWins2p"].AsInt;
        SingleWins4p = json["SingleWins4p"].AsInt;
        SingleScoponeWins = json["SingleScoponeWins"].AsInt;
        BTWins2p = json["BTWins2p"].AsInt;
        BTWins4p = json["BTWins4p"].AsInt;
        MultiWins2p = json["MultiWins2p"].AsInt;
        MultiWins4p = json["MultiWins4p"].AsInt;
        MultiScoponeWins = json["MultiScoponeWins"].AsInt;

        SingleScope = json["SingleScope"].AsInt;
        MultiScope = json["MultiScope"].AsInt;
        BTScope = json["BTScope"].AsInt;

        SingleDenari = json["SingleDenari"].AsInt;
        MultiDenari = json["MultiDenari"].AsInt;
        BTDenari = json["BTDenari"].AsInt;

        SinglePrimiera = json["SinglePrimiera"].AsInt;
        MultiPrimiera = json["MultiPrimiera"].AsInt;
        BTPrimiera = json["BTPrimiera"].AsInt;

        SingleCarte = json["SingleCarte"].AsInt;
        MultiCarte = json["MultiCarte"].AsInt;
        BTCarte = json["BTCarte"].AsInt;

        SingleSette = json["SingleSette"].AsInt;
        MultiSette = json["MultiSette"].AsInt;
        BTSette = json["BTSette"].AsInt;

        SingleRe = json["SingleRe"].AsInt;
        MultiRe = json["MultiRe"].AsInt;

        SingleDrawn = json["SingleDrawn"].AsInt;
        MultiDrawn = json["MultiDrawn"].AsInt;

        SingleWonHard = json["SingleWonHard"].AsInt;

        PlayedT = json["PlayedT"].AsInt;
        ChatSent = json["ChatSent"].AsInt;
    }

    public bool IsLocalBetterThanJSON(JSONNode json) {

        // Only 2-player and 4-player single and multi games count; scopone and BT games play no
        // part in the comparison.
        int totalSingleJSON = json["SinglePlayed2p"].AsInt + json["SinglePlayed4p"].AsInt;
        int totalMultiJSON = json["MultiPlayed2p"].AsInt + json["MultiPlayed4p"].AsInt;

        SyncManager.Instance.Log("Check if local is better than json " + SinglePlayed + " > " + totalSingleJSON + "? && " + MultiPlayed + " > " + totalMultiJSON + "?");

        // The comparison is strictly greater, so a tie favours the JSON side. Example: local 10
        // single plus 5 multi gives 15 against JSON 8 plus 6 giving 14, so it returns true; at 14
        // against 14 it returns false.
        return SinglePlayed + MultiPlayed > totalSingleJSON + totalMultiJSON;
    }

    /// <summary>
    /// Picks, from several named-key JSON stat sets, the one with the most 2-player and 4-player
    /// single and multi games. Returns null when the argument is null or empty.
    /// </summary>
    public JSONNode GetBestStats(params JSONNode[] stats) {


        if (stats == null || stats.Length == 0)
            return null;

        // The first element is the starting candidate and is returned unchanged when it is the
        // only one.
        JSONNode bestStat = stats[0];

        SyncManager.Instance.Log("get best stats " + stats.Length);


        if (stats.Length > 1) {

            for (int i = 1; i < stats.Length; i++) {

                int totalSingle = stats[i]["SinglePlayed2p"].AsInt + stats[i]["SinglePlayed4p"].AsInt;
                int totalMulti = stats[i]["MultiPlayed2p"].AsInt + stats[i]["MultiPlayed4p"].AsInt;

                int totalSingleJSON = bestStat["SinglePlayed2p"].AsInt + bestStat["SinglePlayed4p"].AsInt;
                int totalMultiJSON = bestStat["MultiPlayed2p"].AsInt + bestStat["MultiPlayed4p"].AsInt;

                // Only a strictly larger total replaces the candidate, so among equal totals the
                // earliest wins. Example: totals 20, 25, 25 return the second element.
                if (totalSingle + totalMulti > totalSingleJSON + totalMultiJSON) {
                    SyncManager.Instance.Log("IS BETTER");
                    bestStat = stats[i];
                }
            }
        }

        return bestStat;
    }

    #region AppWarp
    /// <summary>
    /// Parses the highest index constant, giving 49, or 0 if TryParse failed. The compressed loops
    /// run from 0 to this value inclusive, so they visit 50 keys, and a constant numbered above
    /// INDEX_BTWins4pH would not be visited by them.
    /// </summary>
    public static int INDEX_MAX
    {
        get
        {
            int rtn = 0;
            int.TryParse(INDEX_BTWins4pH, out rtn);
            return rtn;
        }
    }

    /// <summary>
    /// Writes all 50 counters, hand counters included, from a compressed dictionary. A missing key
    /// falls back to the counter's current value, so a partial dictionary changes only the keys it
    /// carries. A present key overwrites even when its value is 0.
    /// </summary>
    public void OverWriteStatsFromCompressedDictionary(Dictionary<string, int> d)
    {

        SinglePlayed2p = TryGetValue(d, INDEX_SinglePlayed2p, SinglePlayed2p);
        SinglePlayed4p = TryGetValue(d, INDEX_SinglePlayed4p, SinglePlayed4p);
        SingleScoponePlayed = TryGetValue(d, INDEX_SingleScoponePlayed, SingleScoponePlayed);
        MultiPlayed2p = TryGetValue(d, INDEX_MultiPlayed2p, MultiPlayed2p);
        MultiPlayed4p = TryGetValue(d, INDEX_MultiPlayed4p, MultiPlayed4p);
        MultiScoponePlayed = TryGetValue(d, INDEX_MultiScoponePlayed, MultiScoponePlayed);
        BTPlayed2p = TryGetValue(d, INDEX_BTPlayed2p, BTPlayed2p);
        BTPlayed4p = TryGetValue(d, INDEX_BTPlayed4p, BTPlayed4p);

        SingleWins2p = TryGetValue(d, INDEX_SingleWins2p, SingleWins2p);
        SingleWins4p = TryGetValue(d, INDEX_SingleWins4p, SingleWins4p);
        SingleScoponeWins = TryGetValue(d, INDEX_SingleScoponeWins, SingleScoponeWins);
        MultiWins2p = TryGetValue(d, INDEX_MultiWins2p, MultiWins2p);
        MultiWins4p = TryGetValue(d, INDEX_MultiWins4p, MultiWins4p);
        MultiScoponeWins = TryGetValue(d, INDEX_MultiScoponeWins, MultiScoponeWins);
        BTWins2p = TryGetValue(d, INDEX_BTWins2p, BTWins2p);
        BTWins4p = TryGetValue(d, INDEX_BTWins4p, BTWins4p);

        SingleScope = TryGetValue(d, INDEX_SingleScope, SingleScope);
        MultiScope = TryGetValue(d, INDEX_MultiScope, MultiScope);
        BTScope = TryGetValue(d, INDEX_BTScope, BTScope);

        SingleDenari = TryGetValue(d, INDEX_SingleDenari, SingleDenari);
        MultiDenari = TryGetValue(d, INDEX_MultiDenari, MultiDenari);
        BTDenari = TryGetValue(d, INDEX_BTDenari, BTDenari);

        SinglePrimiera = TryGetValue(d, INDEX_SinglePrimiera, SinglePrimiera);
        MultiPrimiera = TryGetValue(d, INDEX_MultiPrimiera, MultiPrimiera);
        BTPrimiera = TryGetValue(d, INDEX_BTPrimiera, BTPrimiera);

        SingleCarte = TryGetValue(d, INDEX_SingleCarte, SingleCarte);
        MultiCarte = TryGetValue(d, INDEX_MultiCarte, MultiCarte);
        BTCarte = TryGetValue(d, INDEX_BTCarte, BTCarte);

        SingleSette = TryGetValue(d, INDEX_SingleSette, SingleSette);
        MultiSette = TryGetValue(d, INDEX_MultiSette, MultiSette);
        BTSette = TryGetValue(d, INDEX_BTSette, BTSette);

        SingleRe = TryGetValue(d, INDEX_SingleRe, SingleRe);
        MultiRe = TryGetValue(d, INDEX_MultiRe, MultiRe);

        SingleDrawn = TryGetValue(d, INDEX_SingleDrawn, SingleDrawn);
        MultiDrawn = TryGetValue(d, INDEX_MultiDrawn, MultiDrawn);

        SingleWonHard = TryGetValue(d, INDEX_SingleWonHard, SingleWonHard);

        PlayedT = TryGetValue(d, INDEX_PlayedT, PlayedT);
        ChatSent = TryGetValue(d, INDEX_ChatSent, ChatSent);

        // Of the two overwrite methods in this class, only this one restores the hand counters, at
        // indices 38 to 49.
        SingleHandsPlayed2p = TryGetValue(d, INDEX_SinglePlayed2pH, SingleHandsPlayed2p);
        SingleHandsPlayed4p = TryGetValue(d, INDEX_SinglePlayed4pH, SingleHandsPlayed4p);
        SingleHandsWon2p = TryGetValue(d, INDEX_SingleWins2pH, SingleHandsWon2p);
        SingleHandsWon4p = TryGetValue(d, INDEX_SingleWins4pH, SingleHandsWon4p);
        MultiHandsPlayed2p = TryGetValue(d, INDEX_MultiPlayed2pH, MultiHandsPlayed2p);
        MultiHandsPlayed4p = TryGetValue(d, INDEX_MultiPlayed4pH, MultiHandsPlayed4p);
        MultiHandsWon2p = TryGetValue(d, INDEX_MultiWins2pH, MultiHandsWon2p);
        MultiHandsWon4p = TryGetValue(d, INDEX_MultiWins4pH, MultiHandsWon4p);
        BTHandsPlayed2p = TryGetValue(d, INDEX_BTPlayed2pH, BTHandsPlayed2p);
        BTHandsPlayed4p = TryGetValue(d, INDEX_BTPlayed4pH, BTHandsPlayed4p);
        BTHandsWon2p = TryGetValue(d, INDEX_BTWins2pH, BTHandsWon2p);
        BTHandsWon4p = TryGetValue(d, INDEX_BTWins4pH, BTHandsWon4p);
    }

    /// <summary>
    /// Builds a full 50-entry compressed dictionary in which every key is present, even when its
    /// value is 0. The values come from StatisticsManager.MyStatistics rather than through this
    /// instance's getters.
    /// </summary>
    public Dictionary<string, int> CreateCompressedLocalDictionary()
    {
        Dictionary<string, int> d = new Dictionary<string, int>();

        d[INDEX_SinglePlayed2p] = StatisticsManager.MyStatistics.SinglePlayed2p;
        d[INDEX_SinglePlayed4p] = StatisticsManager.MyStatistics.SinglePlayed4p;
        d[INDEX_SingleScoponePlayed] = StatisticsManager.MyStatistics.SingleScoponePlayed;
        d[INDEX_MultiPlayed2p] = StatisticsManager.MyStatistics.MultiPlayed2p;
        d[INDEX_MultiPlayed4p] = StatisticsManager.MyStatistics.MultiPlayed4p;
        d[INDEX_MultiScoponePlayed] = StatisticsManager.MyStatistics.MultiScoponePlayed;
        d[INDEX_BTPlayed2p] = StatisticsManager.MyStatistics.BTPlayed2p;
        d[INDEX_BTPlayed4p] = StatisticsManager.MyStatistics.BTPlayed4p;

        d[INDEX_SingleWins2p] = StatisticsManager.MyStatistics.SingleWins2p;
        d[INDEX_SingleWins4p] = StatisticsManager.MyStatistics.SingleWins4p;
        d[INDEX_SingleScoponeWins] = StatisticsManager.MyStatistics.SingleScoponeWins;
        d[INDEX_MultiWins2p] = StatisticsManager.MyStatistics.MultiWins2p;
        d[INDEX_MultiWins4p] = StatisticsManager.MyStatistics.MultiWins4p;
        d[INDEX_MultiScoponeWins] = StatisticsManager.MyStatistics.MultiScoponeWins;
        d[INDEX_BTWins2p] = StatisticsManager.MyStatistics.BTWins2p;
        d[INDEX_BTWins4p] = StatisticsManager.MyStatistics.BTWins4p;

        d[INDEX_SingleScope] = StatisticsManager.MyStatistics.SingleScope;
        d[INDEX_MultiScope] = StatisticsManager.MyStatistics.MultiScope;
        d[INDEX_BTScope] = StatisticsManager.MyStatistics.BTScope;

        d[INDEX_SingleDenari] = StatisticsManager.MyStatistics.SingleDenari;
        d[INDEX_MultiDenari] = StatisticsManager.MyStatistics.MultiDenari;
        d[INDEX_BTDenari] = StatisticsManager.MyStatistics.BTDenari;

        d[INDEX_SinglePrimiera] = StatisticsManager.MyStatistics.SinglePrimiera;
        d[INDEX_MultiPrimiera] = StatisticsManager.MyStatistics.MultiPrimiera;
        d[INDEX_BTPrimiera] = StatisticsManager.MyStatistics.BTPrimiera;

        d[INDEX_SingleCarte] = StatisticsManager.MyStatistics.SingleCarte;
        d[INDEX_MultiCarte] = StatisticsManager.MyStatistics.MultiCarte;
        d[INDEX_BTCarte] = StatisticsManager.MyStatistics.BTCarte;

        d[INDEX_SingleSette] = StatisticsManager.MyStatistics.SingleSette;
        d[INDEX_MultiSette] = StatisticsManager.MyStatistics.MultiSette;
        d[INDEX_BTSette] = StatisticsManager.MyStatistics.BTSette;

        d[INDEX_SingleRe] = StatisticsManager.MyStatistics.SingleRe;
        d[INDEX_MultiRe] = StatisticsManager.MyStatistics.MultiRe;

        d[INDEX_SingleDrawn] = StatisticsManager.MyStatistics.SingleDrawn;
        d[INDEX_MultiDrawn] = StatisticsManager.MyStatistics.MultiDrawn;

        d[INDEX_SingleWonHard] = StatisticsManager.MyStatistics.SingleWonHard;

        d[INDEX_PlayedT] = StatisticsManager.MyStatistics.PlayedT;
        d[INDEX_ChatSent] = StatisticsManager.MyStatistics.ChatSent;

        d[INDEX_SinglePlayed2pH] = StatisticsManager.MyStatistics.SingleHandsPlayed2p;
        d[INDEX_SinglePlayed4pH] = StatisticsManager.MyStatistics.SingleHandsPlayed4p;
        d[INDEX_SingleWins2pH] = StatisticsManager.MyStatistics.SingleHandsWon2p;
        d[INDEX_SingleWins4pH] = StatisticsManager.MyStatistics.SingleHandsWon4p;
        d[INDEX_MultiPlayed2pH] = StatisticsManager.MyStatistics.MultiHandsPlayed2p;
        d[INDEX_MultiPlayed4pH] = StatisticsManager.MyStatistics.MultiHandsPlayed4p;
        d[INDEX_MultiWins2pH] = StatisticsManager.MyStatistics.MultiHandsWon2p;
        d[INDEX_MultiWins4pH] = StatisticsManager.MyStatistics.MultiHandsWon4p;
        d[INDEX_BTPlayed2pH] = StatisticsManager.MyStatistics.BTHandsPlayed2p;
        d[INDEX_BTPlayed4pH] = StatisticsManager.MyStatistics.BTHandsPlayed4p;
        d[INDEX_BTWins2pH] = StatisticsManager.MyStatistics.BTHandsWon2p;
        d[INDEX_BTWins4pH] = StatisticsManager.MyStatistics.BTHandsWon4p;

        return d;
    }

    /// <summary>
    /// Writes all 50 counters of this instance under their index keys, zeros included. The overload
    /// that takes a dictionary omits zero and negative entries instead. ParseCompressedJSON reads
    /// both outputs.
    /// </summary>
    public JSONClass CreateCompressedJSON()
    {
        JSONClass json = new JSONClass();

        json[INDEX_SinglePlayed2p].AsInt = SinglePlayed2p;
        json[INDEX_SinglePlayed4p].AsInt = SinglePlayed4p;
        json[INDEX_SingleScoponePlayed].AsInt = SingleScoponePlayed;
        json[INDEX_MultiPlayed2p].AsInt = MultiPlayed2p;
        json[INDEX_MultiPlayed4p].AsInt = MultiPlayed4p;
        json[INDEX_MultiScoponePlayed].AsInt = MultiScoponePlayed;
        json[INDEX_BTPlayed2p].AsInt = BTPlayed2p;
        json[INDEX_BTPlayed4p].AsInt = BTPlayed4p;

        json[INDEX_SingleWins2p].AsInt = SingleWins2p;
        json[INDEX_SingleWins4p].AsInt = SingleWins4p;
        json[INDEX_SingleScoponeWins].AsInt = SingleScoponeWins;
        json[INDEX_MultiWins2p].AsInt  = MultiWins2p;
        json[INDEX_MultiWins4p].AsInt  = MultiWins4p;
        json[INDEX_MultiScoponeWins].AsInt  = MultiScoponeWins;
        json[INDEX_BTWins2p].AsInt  = BTWins2p;
        json[INDEX_BTWins4p].AsInt  = BTWins4p;

        json[INDEX_SingleScope].AsInt = SingleScope;
        json[INDEX_MultiScope].AsInt = MultiScope;
        json[INDEX_BTScope].AsInt = BTScope;

        json[INDEX_SingleDenari].AsInt = SingleDenari;
        json[INDEX_MultiDenari].AsInt = MultiDenari;
        json[INDEX_BTDenari].AsInt = BTDenari;

        json[INDEX_SinglePrimiera].AsInt = SinglePrimiera;
        json[INDEX_MultiPrimiera].AsInt = MultiPrimiera;
        json[INDEX_BTPrimiera].AsInt = BTPrimiera;

        json[INDEX_SingleCarte].AsInt = SingleCarte;
        json[INDEX_MultiCarte].AsInt = MultiCarte;
        json[INDEX_BTCarte].AsInt = BTCarte;

        json[INDEX_SingleSette].AsInt = SingleSette;
        json[INDEX_MultiSette].AsInt = MultiSette;
        json[INDEX_BTSette].AsInt = BTSette;

        json[INDEX_SingleRe].AsInt = SingleRe;
        json[INDEX_MultiRe].AsInt = MultiRe;

        json[INDEX_SingleDrawn].AsInt = SingleDrawn;
        json[INDEX_MultiDrawn].AsInt = MultiDrawn;

        json[INDEX_SingleWonHard].AsInt = SingleWonHard;

        json[INDEX_PlayedT].AsInt = PlayedT;
        json[INDEX_ChatSent].AsInt = ChatSent;

        json[INDEX_SinglePlayed2pH].AsInt = SingleHandsPlayed2p;
        json[INDEX_SinglePlayed4pH].AsInt = SingleHandsPlayed4p;
        json[INDEX_SingleWins2pH].AsInt = SingleHandsWon2p;
        json[INDEX_SingleWins4pH].AsInt = SingleHandsWon4p;
        json[INDEX_MultiPlayed2pH].AsInt = MultiHandsPlayed2p;
        json[INDEX_MultiPlayed4pH].AsInt = MultiHandsPlayed4p;
        json[INDEX_MultiWins2pH].AsInt = MultiHandsWon2p;
        json[INDEX_MultiWins4pH].AsInt = MultiHandsWon4p;
        json[INDEX_BTPlayed2pH].AsInt = BTHandsPlayed2p;
        json[INDEX_BTPlayed4pH].AsInt = BTHandsPlayed4p;
        json[INDEX_BTWins2pH].AsInt = BTHandsWon2p;
        json[INDEX_BTWins4pH].AsInt = BTHandsWon4p;

        return json;
    }

    /// <summary>
    /// Reads the value at the given index from data, treating a missing key as 0, and adds it to
    /// json only when it is above zero, so zero and negative counters are left out. Returns the
    /// same json object it was given.
    /// </summary>
    private JSONClass AddNonZero(JSONClass json, string index, Dictionary<string, int> data)
    {
        int value = TryGetValue(data,index,0);
        if (value > 0)
        {
            json[index].AsInt = value;
        }
        return json;
    }

    public JSONClass CreateCompressedJSON(Dictionary<string, int> data)
    {
        JSONClass json = new JSONClass();

        // Visits the keys "0" to "49", so any dictionary key outside that range, or not written as
        // a plain decimal, is dropped. Example: {"3": 7, "4": 0, "60": 2} yields JSON holding only
        // "3": 7.
        for (int i = 0; i <= INDEX_MAX; i++)
        {
            json = AddNonZero(json, i.ToString(), data);
        }

        return json;
    }

    /// <summary>
    /// Reverses the compressed JSON. The fallback is 0 whenever a node is null or AsInt throws, so
    /// the result always holds all 50 index keys. Keys in j outside 0..49 are ignored.
    /// </summary>
    public Dictionary<string, int> ParseCompressedJSON(JSONNode j)
    {
        Dictionary<string, int> data = new Dictionary<string, int>() ;

        for (int i = 0; i <= INDEX_MAX; i++)
        {
            data[i.ToString()] = TryGetValue(j[i.ToString()],0);
        }

        return data;
    }

    /// <summary>
    /// Compares the local total of 2-player and 4-player single and multi games with the same total
    /// taken from a compressed dictionary. GamesPlayed returns -1 for a null dictionary, so any
    /// local total, even 0, beats it. With an empty dictionary the remote total is 0, so the local
    /// total must be at least 1 to win.
    /// </summary>
    public bool IsLocalBetterThanDynamo(Dictionary<string, int> d)
    {
        return SinglePlayed + MultiPlayed > GamesPlayed(d);
    }

    /// <summary>
    /// Makes the same selection as the JSON overload, but over StorageUser records whose Statistics
    /// is a compressed, index-keyed dictionary. Entries that are null or have null Statistics are
    /// skipped, and missing index keys count as 0.
    /// </summary>
    public StorageUser GetBestStats(params StorageUser[] stats)
    {


        if (stats == null || stats.Length == 0)
            return null;

        // The first element may be null or lack statistics; it is returned as is when no later
        // entry is usable, including when it is the only element.
        var bestStat = stats[0];

        SyncManager.Instance.Log("get best stats " + stats.Length);

        if (stats.Length > 1)
        {

            for (int i = 1; i < stats.Length; i++)
            {

                if (stats[i] != null && stats[i].Statistics != null)
                {
                    // A later usable entry always displaces a null or statistics-less candidate
                    // without a comparison, so the result has statistics whenever any element has
                    // them.
                    if (bestStat == null || bestStat.Statistics == null)
                    {
                        bestStat = stats[i];
                        continue;
                    }
                    int totalSingle = TryGetValue(stats[i].Statistics, INDEX_SinglePlayed2p, 0) + TryGetValue(stats[i].Statistics, INDEX_SinglePlayed4p, 0);
                    int totalMultis = TryGetValue(stats[i].Statistics, INDEX_MultiPlayed2p, 0) + TryGetValue(stats[i].Statistics, INDEX_MultiPlayed4p, 0);

                    int totalThis = TryGetValue(bestStat.Statistics, INDEX_SinglePlayed2p, 0) + TryGetValue(bestStat.Statistics, INDEX_SinglePlayed4p, 0);
                    int totalMulti = TryGetValue(bestStat.Statistics, INDEX_MultiPlayed2p, 0) + TryGetValue(bestStat.Statistics, INDEX_MultiPlayed4p, 0);

                    // The comparison is strict, so among equal totals the earliest usable entry is
                    // kept.
                    if (totalSingle + totalMultis > totalThis + totalMulti)
                    {
                        SyncManager.Instance.Log("IS BETTER");
                        bestStat = stats[i];
                    }
                }
            }
        }

        return bestStat;
    }



    /// <summary>
    /// Reads a node as an int and returns the fallback for a null node. If AsInt throws, the
    /// message goes to BetterLog and the fallback is returned, so the exception does not propagate.
    /// </summary>
    public static int TryGetValue(JSONNode j, int fallback)
    {
        if (j != null)
        {
            try
            {
                return j.AsInt;
            }
            catch (Exception e)
            {
                BetterLog.LogError(e.Message);
                return fallback;
            }
        } else
        {
            return fallback;
        }
    }

    /// <summary>
    /// An absent key yields the fallback, while a present key returns its stored value even when
    /// that value is 0 or negative. Callers pass the current property value as the fallback to keep
    /// a counter unchanged, or 0 to treat it as empty.
    /// </summary>
    public static int TryGetValue(Dictionary<string, int> d, string key, int fallback) {
        if (!d.ContainsKey(key)) return fallback;
        return d[key];
    }

    /// <summary>
    /// Sums the four 2-player and 4-player single and multi counters from a compressed dictionary,
    /// skipping absent keys. Returns -1 for a null dictionary so callers can tell no data from an
    /// empty dictionary, which gives 0. Example: {"0": 4, "3": 2} gives 6.
    /// </summary>
    public static int GamesPlayed(Dictionary<string, int> stats)
    {
        if (stats == null) return -1;
        int totalGames = 0;

        if (stats.ContainsKey(INDEX_SinglePlayed2p))
        {
            totalGames += stats[INDEX_SinglePlayed2p];
        }

        if (stats.ContainsKey(INDEX_SinglePlayed4p))
        {
            totalGames += stats[INDEX_SinglePlayed4p];
        }
        
        if (stats.ContainsKey(INDEX_MultiPlayed2p))
        {
            totalGames += stats[INDEX_MultiPlayed2p];
        }

        if (stats.ContainsKey(INDEX_MultiPlayed4p))
        {
            totalGames += stats[INDEX_MultiPlayed4p];
        }

        return totalGames;
    }

    /// <summary>
    /// Named-key counterpart of the dictionary overload that reads the keys CreateStatsJSON writes.
    /// A key whose node compares equal to null adds nothing, and unlike the dictionary overload it
    /// has no -1 result.
    /// </summary>
    public static int GamesPlayed(JSONNode json)
    {
        int totalGames = 0;

        if (json["SinglePlayed2p"] != null)
        {
            totalGames += json["SinglePlayed2p"].AsInt;
        }

        if (json["SinglePlayed4p"] != null)
        {
            totalGames += json["SinglePlayed4p"].AsInt;
        }

        if (json["MultiPlayed2p"] != null)
        {
            totalGames += json["MultiPlayed2p"].AsInt;
        }

        if (json["MultiPlayed4p"] != null)
        {
            totalGames += json["MultiPlayed4p"].AsInt;
        }

        return totalGames;
    }


    /// <summary>
    /// Converter hook used when saving. The value must be a Dictionary&lt;string, int&gt;, and
    /// anything else, null included, raises ArgumentOutOfRangeException. The dictionary becomes
    /// compressed JSON, which drops zero and negative entries, is escaped by Common.EscapeJSON, has
    /// every space removed, and is stored as a string Primitive.
    /// </summary>
    public DynamoDBEntry ToEntry(object value)
    {
        Dictionary<string, int> uncomD = value as Dictionary<string, int>;
        if (uncomD == null) throw new ArgumentOutOfRangeException();
        JSONClass json = DBToJSON(uncomD);
        DynamoDBEntry entry = new Primitive { Value = Common.EscapeJSON(json.ToString()).Replace(" ", string.Empty) };
        return entry;
    }

    /// <summary>
    /// Converter hook used when loading; it reverses ToEntry. The entry must be a Primitive whose
    /// Value is a non-empty string, or ArgumentOutOfRangeException is thrown. Unescaping comes
    /// before parsing, the reverse of ToEntry's order. A parse exception is logged and rethrown as
    /// ArgumentOutOfRangeException, and a null parse result is rejected the same way.
    /// </summary>
    public object FromEntry(DynamoDBEntry entry)
    {

        Primitive primitive = entry as Primitive;
        if (primitive == null || !(primitive.Value is string) || string.IsNullOrEmpty((string)primitive.Value)) throw new ArgumentOutOfRangeException();
        JSONNode json = null;
        try
        {
            json = JSON.Parse(Common.UnEscapeJSON(primitive.StringValue));
        }
        catch (Exception e)
        {
            BetterLog.LogError(e.Message);
            throw new ArgumentOutOfRangeException();
        }

        if (json == null) throw new ArgumentOutOfRangeException();
        // The result is a full 50-key dictionary with 0 for every index the stored JSON left out.
        // A dictionary saved through ToEntry therefore comes back with its zero entries restored,
        // and any negative values it held come back as 0.
        return JSONToDB(json);
    }


    


    /// <summary>
    /// Delegates to the dictionary overload of CreateCompressedJSON, so non-positive entries and
    /// keys outside 0..49 are dropped.
    /// </summary>
    public JSONClass DBToJSON(Dictionary<string, int> aData)
    {  
        return CreateCompressedJSON(aData);
    }

    /// <summary>
    /// Delegates to ParseCompressedJSON and returns all 50 index keys.
    /// </summary>
    public Dictionary<string, int> JSONToDB(JSONNode json)
    {
        return ParseCompressedJSON(json);
    }

    #endregion

}
