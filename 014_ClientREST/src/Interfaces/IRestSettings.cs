/*
 * Holds the service URI setting, which implementations can both read and write.
 */
namespace Client.REST.Interfaces
{
	public interface IRestSettings
	{
		string ServiceUri { get; set; }
	}
}
