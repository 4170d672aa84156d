/// <summary>
/// A pen that OIDManager holds a connection to, by the name it advertises.
/// </summary>
public class ConnectedDevice
{
	public enum ConnectionState
	{
		Paired,
		Reconnecting,
	}

	public string name;
	public string pin;
	public ConnectionState connectionState;

	public ConnectedDevice(string name)
	{
		this.name = name;
		pin = string.Empty;
		connectionState = ConnectionState.Paired;
	}

	public override string ToString()
	{
		return string.Format("[ConnectedDevice: name={0}, connectionState={1}]", name, connectionState);
	}
}
