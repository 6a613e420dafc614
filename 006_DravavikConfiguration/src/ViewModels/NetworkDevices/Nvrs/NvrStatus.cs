namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
	/// <summary>
	/// Connection state of an NVR in the NVR list, as its online events report it.
	/// </summary>
	public enum NvrStatus
	{
		Offline,
		Online
	}
}
