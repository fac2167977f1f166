/*
 * Opens one SQLite file under the root from IServicePathBuilder, creating the file when absent,
 * and hands out typed tables that all share that single connection. Entity tables are created on
 * first request, named after the entity type, cached per instance and scoped by EntityOwner.
 * WithOwner makes a sibling that shares the connection but keeps its own cache and owner. All work
 * is serialized through one static lock, which the entity tables also receive. The statistics and
 * key-value tables are process-wide singletons that create their own tables on first use.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

using ContentService.AppMetrics;
using Client.AppServices.Portable.Interfaces;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using Client.CacheService.Portable.Interfaces;

namespace ContentService.Data.Sqlite
{
	public class SqliteDatabase : IDataContext
	{
		/// <summary>
		/// Stored on every startup by WriteCurrentVersion and read back by GetVersion.
		/// </summary>
		private const int DatabaseVersion = 4;
		private const string DatabaseName = "content-service.data";
		/// <summary>
		/// Id that GetVersion looks up; if no row has this id, GetVersion returns 0.
		/// </summary>
		private const string VersionItemId = "{FEE98216-55A4-4A25-B0E4-F7BC71518D48}";
		private SQLiteConnection _connection;
		/// <summary>
		/// Cache of tables built by GetTableOf, keyed by table name. It is per instance, so an
		/// owner-scoped sibling from WithOwner builds its own table objects with its own owner.
		/// </summary>
		private readonly IDictionary<string, object> _tables = new Dictionary<string, object>();
		private readonly EntityOwner _owner = EntityOwner.Any;

		public SqliteDatabase(IServicePathBuilder pathBuilder)
		{
			var path = Path.Combine(pathBuilder.GetSqliteDatabaseRoot(), DatabaseName);

			if (!File.Exists(path))
			{
				SQLiteConnection.CreateFile(path);
			}
			
			var connectionString = string.Format("Data Source={0};Version=3;", path);

			_connection = new SQLiteConnection(connectionString);
			_connection.Open();
			
			// Runs after Open because it creates the version table when missing and writes through
			// the shared connection.
			WriteCurrentVersion();
		}

		public IDataContext WithOwner(EntityOwner owner)
		{
			// The sibling shares the connection, so disposing either instance closes it for both;
			// the private constructor does not write the version again.
			return new SqliteDatabase(owner, _connection);
		}

		private SqliteDatabase(EntityOwner owner, SQLiteConnection connection)
		{
			_owner = owner;
			_connection = connection;
		}

		public void Dispose()
		{
			_connection.Close();
		}

		internal static string QuoteIdentifier(string name)
		{
			// Null or empty names are returned as they are; other names are wrapped in double
			// quotes with inner quotes doubled, so my"tbl becomes "my""tbl".
			if (string.IsNullOrEmpty(name))
			{
				return name;
			}

			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		public bool IsTableExist(string tableName)
		{
			// Monitor locks are re-entrant, so GetTableOf and the table getters can call this
			// while already holding _sync.
			lock (_sync)
			{
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						const string sql = "SELECT * FROM sqlite_master WHERE type = 'table' AND name = @name";
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						command.CommandText = sql;
						command.Parameters.Add("@name", DbType.String).Value = tableName;
						// ExecuteScalar yields null when no row matches, which makes the result
						// false; a failed query is counted and also reported as false.
						var result = command.ExecuteScalar();
						transaction.Commit();
						return result != null;
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
					}
				}
				return false;
			}	
		}

		public void CreateTable(string tableName)
		{
			lock (_sync)
			{
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						// Every entity table gets the same three-column layout: id is the primary
						// key, owner tags the row for filtering, and the entity itself is stored
						// as JSON.
						command.CommandText = "CREATE TABLE " + QuoteIdentifier(tableName) + " (id text primary key, owner text, json text) ";
						command.ExecuteNonQuery();
						transaction.Commit();
						return;
					}
					catch (Exception exception)
					{
						// Errors are counted and rolled back rather than thrown, so GetTableOf
						// goes on to build a table object even if creation failed.
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Static, so every SqliteDatabase instance, and every table those instances create,
		/// serializes on the same object.
		/// </summary>
		private static object _sync = new object();

		private IEntityTable<T> GetTableOf<T>(string name = null) where T : IEntity
		{
			lock (_sync)
			{
				// The default name is the entity type name, e.g. LeaseItem; GetGrantedLeasesTable
				// passes grantedLeases to keep a second LeaseItem table.
				if (string.IsNullOrEmpty(name))
				{
					name = typeof(T).Name;
				}

				if (_tables.ContainsKey(name))
				{
					return _tables[name] as IEntityTable<T>;
				}

				if (!IsTableExist(name))
				{
					CreateTable(name);
				}

				// The table receives the shared lock so that its own operations serialize with
				// this class.
				var sqliteEntityTable = new SqliteEntityTable<T>(_connection, name, _owner, _sync);
				_tables.Add(name, sqliteEntityTable);
				return sqliteEntityTable;
			}
		}

		public int GetVersion()
		{
			lock (_sync)
			{
				var table = GetTableOf<DatabaseVersionItem>();

				// 0 means no version row exists yet or it could not be read.
				if (!table.IsExists(VersionItemId).Result)
				{
					return 0;
				}

				var result = table.Select(VersionItemId).Result;

				if (result == null)
				{
					return 0;
				}

				return result.Version;
			}
		}

		public void WriteCurrentVersion()
		{
			lock (_sync)
			{
				var table = GetTableOf<DatabaseVersionItem>();
				// Insert is called with replace set to true, the only mode the entity table
				// accepts.
				table.Insert(new DatabaseVersionItem { Version = DatabaseVersion }, true);
			}
		}

		public IEntityTable<SessionContext> GetSessionsTable()
		{
			return GetTableOf<SessionContext>();
		}

		public IEntityTable<ProfileItem> GetProfilesTable()
		{
			return GetTableOf<ProfileItem>();
		}

		public IEntityTable<CatalogItem> GetCatalogTable()
		{
			return GetTableOf<CatalogItem>();
		}

		public IEntityTable<SignatureItem> GetSignaturesTable()
		{
			return GetTableOf<SignatureItem>();
		}

		public IEntityTable<LeaseLicenseItem> GetLicensesTable()
		{
			return GetTableOf<LeaseLicenseItem>();
		}

		public IEntityTable<SoftwareKeyItem> GetSoftwareKeysTable()
		{
			return GetTableOf<SoftwareKeyItem>();
		}

		public IEntityTable<ServiceSettings> GetSettingsTable()
		{
			return GetTableOf<ServiceSettings>();
		}

		public IEntityTable<LeaseItem> GetGrantedLeasesTable()
		{
			return GetTableOf<LeaseItem>("grantedLeases");
		}

		public IEntityTable<LeaseItem> GetLeasesTable()
		{
			return GetTableOf<LeaseItem>();
		}

		public IEntityTable<BundleItem> GetBundlesTable()
		{
			return GetTableOf<BundleItem>();
		}

		public IEntityTable<StorageFileItem> GetStorageFileTable()
		{
			return GetTableOf<StorageFileItem>();
		}

		public IEntityTable<ChatChannelItem> GetChatChannelsTable()
		{
			return GetTableOf<ChatChannelItem>();
		}

		public IEntityTable<ChatMessageItem> GetChatChannelMessageTable()
		{
			return GetTableOf<ChatMessageItem>();
		}
		
		public IEntityTable<ChatChannelTrackingItem> GetChatChannelTrackingTable()
		{
			return GetTableOf<ChatChannelTrackingItem>();
		}

		public IStatisticsCache GetStatisticsCacheTable()
		{
			lock (_sync)
			{
				// Creation happens under _sync, but the singleton returned afterwards does its own
				// work on cloned connections without this lock.
				if (!IsTableExist(SqliteStatCacheTable.TableName))
				{
					SqliteStatCacheTable.Create(_connection);
				}

				return SqliteStatCacheTable.GetInstance(_connection);
			}
		}

		public IKeyValueStorage GetKeyValueTable()
		{
			lock (_sync)
			{
				if (!IsTableExist(SqliteKeyValueTable.TableName))
				{
					SqliteKeyValueTable.Create(_connection);
				}

				return SqliteKeyValueTable.GetInstance(_connection);
			}
		}
	}
}
