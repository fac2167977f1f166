/*
 * Keeps JSON-serialized values under string keys in the key_value table. One process-wide instance
 * serves all callers and runs each call on its own clone of the connection, without the database
 * lock.
 */
using System.Data;
using System.Data.SQLite;
using Client.AppServices.Portable.Interfaces;
using Newtonsoft.Json;

namespace ContentService.Data.Sqlite
{
	internal class SqliteKeyValueTable : IKeyValueStorage
	{
		private static object InstanceLock = new object();
		private readonly SQLiteConnection _connection;
		public const string TableName = "key_value";
		private static SqliteKeyValueTable _instance;
		
		public SqliteKeyValueTable(SQLiteConnection connection)
		{
			_connection = connection;
		}

		internal static void Create(SQLiteConnection connection)
		{
			using (var connectionClone = connection.Dup())
			{
				var command = connectionClone.CreateCommand();
				// Called by SqliteDatabase after IsTableExist finds no key_value table; the
				// statement has no IF NOT EXISTS, so it fails if the table already exists.
				command.CommandText = "CREATE TABLE key_value (key text primary key, value text)";
				command.ExecuteNonQuery();
			}
		}

		internal static IKeyValueStorage GetInstance(SQLiteConnection _connection)
		{
			// Double-checked creation: once the instance is set, it is returned and the connection
			// passed on later calls is not used.
			if (_instance != null)
			{
				return _instance;
			}

			lock(InstanceLock)
			{
				if (_instance != null)
				{
					return _instance;
				}

				_instance = new SqliteKeyValueTable(_connection);
				return _instance;
			}
		}

		public void Set<T>(string key, T obj)
		{
			using (var connectionClone = _connection.Dup())
			{
				var command = connectionClone.CreateCommand();
				// key is the primary key, so setting an existing key replaces its value.
				command.CommandText = "INSERT OR REPLACE INTO key_value (key, value) VALUES (@key, @value) ";
				
				var data = JsonConvert.SerializeObject(obj);
				command.Parameters.Add("@key", DbType.String).Value = key;
				command.Parameters.Add("@value", DbType.String).Value = data;

				command.ExecuteNonQuery();
			}
		}

		public T Get<T>(string key) where T : new()
		{
			using (var connectionClone = _connection.Dup())
			{
				var command = connectionClone.CreateCommand();
				command.CommandText = "SELECT value FROM key_value WHERE key = @key";
				command.Parameters.Add("@key", DbType.String).Value = key;
				var json = (string)command.ExecuteScalar();

				// A missing key gives default(T), e.g. null for a class, not a new T.
				if (json == null)
				{
					return default(T);
				}
				
				return JsonConvert.DeserializeObject<T>(json);
			}
		}
	}
}
