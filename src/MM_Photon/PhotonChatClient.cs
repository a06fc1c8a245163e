using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;

public class PhotonChatClient : IChatClientListener
{
    public static bool IsConnected;

    private ExitGames.Client.Photon.Chat.ChatClient client;

    public bool ackPaused;

    private List<string> acks = new List<string>();

    public void DebugReturn(DebugLevel level, string message)
    {
    }

    public void SetClients(ExitGames.Client.Photon.Chat.ChatClient c, PhotonGameClient g)
    {
        this.client = c;
        BetterMonoBehaviour<MultiplayerManager>.Instance.OnStateChangedEvent += this.OnStatusChanged;
    }

    public void OnStatusChanged(MultiplayerManager.State state)
    {
        switch (state)
        {
            case MultiplayerManager.State.InLobby:
                this.ackPaused = false;
                this.client.SetOnlineStatus(2, null);
                break;
            case MultiplayerManager.State.InvitingPlayer:
                BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[]
                {
                    "Sending online status waiting " + BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentInvite.toID
                });
                this.client.SetOnlineStatus(2, BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentInvite.toID);
                break;
            default:
                this.client.SetOnlineStatus(0, null);
                break;
        }
    }

    public void OnDisconnected()
    {
        IsConnected = false;
        BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[]
        {
            "Disconnected from chat as " + this.client.UserId
        });
    }

    public void OnConnected()
    {
        IsConnected = true;
        BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[]
        {
            "Connected to chat as " + this.client.UserId
        });
        this.OnStatusChanged(BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentState);
        this.ackPaused = false;
    }

    public void OnChatStateChange(ExitGames.Client.Photon.Chat.ChatState state)
    {
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        for (int i = 0; i < messages.Length; i++)
        {
            if (messages[i] != null)
            {
                if (senders[i] != null)
                {
                    BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[]
                    {
                        string.Concat(new object[] { "Got M ", channelName, "\n", senders[i], ": ", messages[i] })
                    });
                }
            }
        }
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        if (!sender.Equals(BetterMonoBehaviour<MultiplayerManager>.Instance.MyID))
        {
            if (message != null && sender != null)
            {
                BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "Got PM from " + sender + ": " + message });
                Invite invite = null;
                SimpleJSON.JSONNode jsonnode = null;
                if (((string)message).StartsWith("%P%") && ((string)message).Length > 3)
                {
                    string id = ((string)message).Substring(3);
                    if (!this.acks.Contains(id))
                    {
                        this.acks.Add(id);
                        BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "Got ack pause" });
                        this.ackPaused = true;
                    }
                }
                else if (Invite.TryParseInvite(message as string, out invite) && invite != null)
                {
                    BetterMonoBehaviour<MultiplayerManager>.Instance.OnInviteReceived(invite);
                }
                else if (VelteVio.Utils.TryParseJSON(message as string, out jsonnode) && jsonnode != null && jsonnode["r"] != null)
                {
                    string r = jsonnode["r"].Value;
                    if (r.Equals("REFUSE"))
                    {
                        BetterMonoBehaviour<MultiplayerManager>.Instance.OnInviteRefused();
                    }
                    else if (r.Equals("CANCEL"))
                    {
                        BetterMonoBehaviour<MultiplayerManager>.Instance.OnInviteCanceled(sender);
                    }
                    else
                    {
                        if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentInvite != null)
                        {
                            if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentInvite.toID.Equals(sender))
                            {
                                BetterMonoBehaviour<MultiplayerManager>.Instance.OnInviteAccepted(r);
                            }
                        }
                    }
                }
            }
        }
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
        for (int i = 0; i < channels.Length; i++)
        {
            BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[]
            {
                string.Concat(new object[] { "Chat subscribed to ", channels[i], " ", results[i] })
            });
        }
    }

    public void OnUnsubscribed(string[] channels)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        switch (status)
        {
            case 2:
                if (gotMessage && message != null)
                {
                    BetterMonoBehaviour<MultiplayerManager>.Instance.OnUserJoinedLobby(user, message as string);
                }
                else
                {
                    BetterMonoBehaviour<MultiplayerManager>.Instance.OnUserJoinedLobby(user, null);
                }
                break;
            case 0:
                BetterMonoBehaviour<MultiplayerManager>.Instance.OnUserLeftLobby(user);
                break;
        }
    }
}
