/// <summary>
/// Analytics event: the device's audio, memory and storage.
/// </summary>
public class HOST_Config
{
	public string Device;
	public string AudioOff;
	public string AudioRouting;
	public string UserMusic;
	public string FreeRAM;
	public string MbFree;
	public string MbTotal;
	public string SubID;
}
