/*
 * Converts URIs to and from localhost form for a configurable port.
 */
namespace Client.ContentServices.Portable.Interfaces
{
	public interface ILocalHostUriConverter
	{
		string ConvertToLocalHostUri(string uri);
		string ConvertFromLocalHostUri(string uri);
		int Port { get; set; }
	}
}
