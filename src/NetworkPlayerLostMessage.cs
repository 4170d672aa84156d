/// <summary>
/// Reports a lost network player by network id and display name; only the constructor sets them.
/// </summary>
public class NetworkPlayerLostMessage : UIMessage
{
    public NetworkPlayerLostMessage(string playerNetworkId, string playerName)
    {
        this.PlayerNetworkId = playerNetworkId;
        this.PlayerName = playerName;
    }

    public string PlayerNetworkId { get; private set; }
    public string PlayerName { get; private set; }
}
