/*
 * Builds paths for resources, their torrent files, the SQLite database root and the service log.
 */
namespace ContentService.Interfaces
{
	using System.Collections.Generic;

	public interface IServicePathBuilder
	{
		string FormatPathTo(string resourceId);

		string GetSqliteDatabaseRoot();

		IEnumerable<string> EnumerateRoots();

		string FormatTorrentPath(string resourceId);

		string FormatServiceLogName();
	}
}
