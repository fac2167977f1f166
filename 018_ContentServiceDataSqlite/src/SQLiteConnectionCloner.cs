using System.Data.SQLite;

namespace ContentService.Data.Sqlite
{
	internal static class SQLiteConnectionCloner
	{
		/// <summary>
		/// Returns a full clone of the given connection
		/// </summary>
		/// <param name="src">The connection to clone</param>
		/// <returns>The cloned connection</returns>
		public static SQLiteConnection Dup(this SQLiteConnection src)
		{
			return (SQLiteConnection)src.Clone();
		}
	}
}
