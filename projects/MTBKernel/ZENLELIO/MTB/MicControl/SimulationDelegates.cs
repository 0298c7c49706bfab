namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Defines a delegate signature for the data available event.
	/// </summary>
	public delegate void OnDataAvailableHandler(string data);
}
