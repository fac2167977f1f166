/*
 * Buffers ContentUsagePeriod records as JSON rows and hands them out in claimed batches. A row
 * whose batch id is NULL is free. GetBatch stamps up to a given number of free rows with the
 * caller's batch id and returns every row carrying that id. DeleteBatch then removes those rows,
 * or ReturnBatch frees them again. One process-wide instance runs each call on its own clone of
 * the connection, outside the lock used by the entity tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;

using Client.CacheService.Portable.Interfaces;
using Models.Portable;

using Newtonsoft.Json;

namespace ContentService.Data.Sqlite
{
	internal class SqliteStatCacheTable : IStatisticsCache, IBatchCache<ContentUsagePeriod>
	{
		public const string TableName = "stat_cache";
		private readonly SQLiteConnection _connection;
		private static object InstanceLock = new object();
		private static SqliteStatCacheTable _instance;
		public SqliteStatCacheTable(SQLiteConnection connection)
		{
			_connection = connection;
		}
		internal static void Create(SQLiteConnection connection)
		{
			using (var connectionClone = connection.Dup())
			{
				var command = connectionClone.CreateCommand();
				// There is no key column, so rows are told apart only by SQLite's implicit rowid.
				// The column is declared batchid; the BatchId spelling in queries names the same
				// column because SQLite identifiers are case-insensitive.
				command.CommandText = "CREATE TABLE stat_cache (batchid text, json text)";
				command.ExecuteNonQuery();
			}
		}
		internal static IStatisticsCache GetInstance(SQLiteConnection _connection)
		{
			if (_instance != null)
			{
				return _instance;
			}

			lock (InstanceLock)
			{
				if (_instance != null)
				{
					return _instance;
				}

				_instance = new SqliteStatCacheTable(_connection);
				return _instance;
			}
		}
		/// <summary>
		/// The newest EndDate of the cached periods, read from their JSON (the table has no EndDate column).
		/// </summary>
		public DateTime GetLastEndDate()
		{
			using (var connectionClone = _connection.Dup())
			{
				var command = connectionClone.CreateCommand();
				command.CommandText = "SELECT json FROM stat_cache";
				var endDates = new List<DateTime>();
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						endDates.Add(JsonConvert.DeserializeObject<ContentUsagePeriod>(reader.GetString(0)).EndDate);
					}
				}
				// Every row is deserialized to compute this, and with an empty table Max throws
				// InvalidOperationException.
				return endDates.Max();
			}
		}
		public void DeleteBatch(string batchId)
		{
			using (var connectionClone = _connection.Dup())
			{
				var command = connectionClone.CreateCommand();
				command.CommandText = "DELETE FROM stat_cache WHERE BatchId = @batchId";
				command.Parameters.Add("@batchId", DbType.String).Value = batchId;
				command.ExecuteNonQuery();
			}
		}
		public void ReturnBatch(string batchId)
		{
			using (var connectionClone = _connection.Dup())
			{
				var command = connectionClone.CreateCommand();
				// Returns claimed rows to the free pool so that a later GetBatch can hand them out
				// again.
				command.CommandText = "UPDATE stat_cache SET BatchId = NULL WHERE BatchId = @batchId";
				command.Parameters.Add("@batchId", DbType.String).Value = batchId;
				command.ExecuteNonQuery();
			}
		}
		public IEnumerable<ContentUsagePeriod> GetBatch(string batchId, int count)
		{
			using (var connectionClone = _connection.Dup())
			using (var transaction = connectionClone.BeginTransaction())
			{
				try
				{
					var command = connectionClone.CreateCommand();
					command.Transaction = transaction;
					// count is interpolated into LIMIT; with 120 free rows and count 50, 50 rows
					// get the id. A negative count makes SQLite apply no limit, so every free row
					// is claimed.
					var cmd1 = $"UPDATE stat_cache SET BatchId = @batchId WHERE rowid IN (SELECT rowid FROM stat_cache WHERE BatchId IS NULL LIMIT {count})";
					command.CommandText = cmd1;
					command.Parameters.Add("@batchId", DbType.String).Value = batchId;
					command.ExecuteNonQuery();
					var result = new List<ContentUsagePeriod>();
					command.Parameters.Clear();
					// This also returns rows stamped with the same id by an earlier call whose
					// batch was never deleted or returned.
					command.CommandText = "SELECT json FROM stat_cache WHERE batchId = @batchId";
					command.Parameters.Add("@batchId", DbType.String).Value = batchId;
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var item = JsonConvert.DeserializeObject<ContentUsagePeriod>(reader.GetString(0));
							result.Add(item);
						}
					}
					transaction.Commit();
					return result;
				}
				catch (Exception)
				{
					// Unlike the entity tables, failures here are rolled back and rethrown to the
					// caller.
					transaction.Rollback();
					throw;
				}
			}
		}
		public void SaveBatch(IEnumerable<ContentUsagePeriod> records)
		{
			using (var connectionClone = _connection.Dup())
			using (var transaction = connectionClone.BeginTransaction())
			{
				foreach (var record in records)
				{
					var command = connectionClone.CreateCommand();
					command.Transaction = transaction;
					// With no unique constraint, OR REPLACE never replaces anything, so each
					// record adds a new free row, duplicates included.
					command.CommandText = "INSERT OR REPLACE INTO stat_cache (batchID, json) VALUES (NULL, @json) ";
					var json = JsonConvert.SerializeObject(record);
					command.Parameters.Add("@json", DbType.String).Value = json;
					command.ExecuteNonQuery();
				}

				// All records commit together; if one insert throws, the uncommitted transaction
				// is rolled back when it is disposed.
				transaction.Commit();
			}
		}
		public void Save(ContentUsagePeriod record)
		{
			using (var connectionClone = _connection.Dup())
			using (var transaction = connectionClone.BeginTransaction())
			{
				var command = connectionClone.CreateCommand();
				command.Transaction = transaction;
				command.CommandText = "INSERT OR REPLACE INTO stat_cache (batchID, json) VALUES (NULL, @json) ";
				var json = JsonConvert.SerializeObject(record);
				command.Parameters.Add("@json", DbType.String).Value = json;
				command.ExecuteNonQuery();

				transaction.Commit();
			}
		}
		public long GetCount()
		{
			using (var connectionClone = _connection.Dup())
			{
				var command = connectionClone.CreateCommand();
				command.CommandText = "SELECT COUNT(*) FROM stat_cache";
				// COUNT(*) comes back as a 64-bit integer and includes claimed rows as well as
				// free ones.
				var count = (long) command.ExecuteScalar();
				return count;
			}
		}
	}
}
