namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces
{
	/// <summary>
	/// Loads the columnizer's script files; the columnizer takes it as its IWebJsFileLoader.
	/// </summary>
	public interface IWebColumnizerJsLoader : IWebJsFileLoader
	{
	}
}
