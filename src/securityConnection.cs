/// <summary>
/// Holds an IP address string and a port number as one value.
/// </summary>
public struct securityConnection
{
	public string ip;
	public int port;
}
