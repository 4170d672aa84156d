/// <summary>
/// A connected player as the server records it: display name, network id and account id.
/// </summary>
public class PlayerData
{
	public string name;
	public string networkId;
	public string accountId;

	public PlayerData(string name, string networkId, string accountId)
	{
		this.name = name;
		this.networkId = networkId;
		this.accountId = accountId;
	}
}
