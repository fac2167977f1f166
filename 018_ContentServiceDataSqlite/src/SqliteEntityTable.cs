/*
 * Stores entities of one type as JSON in a table with id, owner and json columns, and reads them
 * back by deserializing that column. Each operation takes the lock object handed in by
 * SqliteDatabase and runs in a transaction on the shared connection. When the owner is not Any,
 * reads, Remove and the owner-wide ReplaceWith add an owner condition. Clear, RemoveIf and the
 * predicate ReplaceWith instead delete by id or empty the whole table without one. Failures are
 * counted by MetricsAggregator and rolled back, then reported as an empty list, a default value,
 * false or a completed task instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

using ContentService.AppMetrics;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace ContentService.Data.Sqlite
{
	internal class SqliteEntityTable<T> : IEntityTable<T> where T : IEntity
	{
		private readonly object _sync;
		private readonly SQLiteConnection _connection;
		private readonly string _tableName;
		private readonly EntityOwner _owner;

		public SqliteEntityTable(SQLiteConnection connection, string tableName, EntityOwner owner, object sync)
		{
			_owner = owner;
			_sync = sync;
			_connection = connection;
			// Quoted once here, because an identifier cannot be a command parameter and every
			// query concatenates it.
			_tableName = SqliteDatabase.QuoteIdentifier(tableName);
		}
		
		public async Task<IEnumerable<T>> SelectAll()
		{
			lock (_sync)
			{
				var result = new List<T>();

				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						command.CommandText = "SELECT id, json FROM " + _tableName ?? string.Empty;

						// With owner Any no filter is added, so rows of every owner are returned.
						if (!_owner.IsAny)
						{
							command.CommandText += " WHERE owner = @owner";
							command.Parameters.Add("@owner", DbType.String).Value = _owner.Id;
						}

						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								// Column 1 is json; the id column is selected but not used.
								var item = JsonConvert.DeserializeObject<T>(reader.GetString(1));
								result.Add(item);
							}
						}

						transaction.Commit();
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
					}

					// On failure the list holds whatever rows were read before the error, possibly
					// none.
					return result;
				}
			}
		}

		public async Task<IEnumerable<T>> Select(ItemSpecificationTestAction<T> specification)
		{
			var items = await SelectAll();
			// Loads every row visible to this owner and filters in memory. Where is deferred, so
			// the specification runs only when the result is enumerated.
			return items.Where(i => specification.Invoke(i));
		}

		public async Task<T> Select(string id)
		{
			lock (_sync)
			{
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						command.CommandText = "SELECT id, json FROM " + _tableName + " WHERE id = @id";
						command.Parameters.Add("@id", DbType.String).Value = id;

						if (!_owner.IsAny)
						{
							command.CommandText += " AND owner = @owner";
							command.Parameters.Add("@owner", DbType.String).Value = _owner.Id;
						}

						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								// id is the primary key, so at most one row can match; the first
								// row read is the result.
								return JsonConvert.DeserializeObject<T>(reader.GetString(1));
							}
						}
						
						transaction.Commit();
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
					}
					// Reached when no row matches or the query failed.
					return default(T);
				}
			}
		}

		public async Task Insert(T obj, bool replace = true)
		{
			lock (_sync)
			{
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;

						if (replace)
						{
							// Values follow the column order id, owner, json. Because id alone is
							// the key, a row with the same id is overwritten even if it belonged
							// to another owner, and the row then takes this table's owner.
							command.CommandText = "INSERT OR REPLACE INTO " + _tableName + " VALUES (@id, @owner, @json) ";
						}
						else
						{
							// This exception is caught below like any other, so a caller asking
							// for replace false gets a completed task and no row.
							throw new NotSupportedException();
						}
						
						command.Parameters.Add("@id", DbType.String).Value = obj.Id;
						command.Parameters.Add("@owner", DbType.String).Value = _owner.Id;
						command.Parameters.Add("@json", DbType.String).Value = JsonConvert.SerializeObject(obj);
						command.ExecuteNonQuery();
						transaction.Commit();
						return;
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
						return;
					}
				}
			}
		}

		public async Task<bool> IsExists(string id)
		{
			lock (_sync)
			{
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						command.CommandText = "SELECT id, json FROM " + _tableName + " WHERE id = @id";
						command.Parameters.Add("@id", DbType.String).Value = id;

						if (!_owner.IsAny)
						{
							command.CommandText += " AND owner = @owner";
							command.Parameters.Add("@owner", DbType.String).Value = _owner.Id;
						}
						
						// ExecuteScalar returns the id of the first match, or null when none
						// exists.
						var result = command.ExecuteScalar();
						transaction.Commit();
						return result != null;
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
					}
					return false;
				}
			}
		}

		public async Task Remove(string id)
		{
			lock (_sync)
			{
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						command.CommandText = "DELETE FROM " + _tableName + " WHERE id = @id";
						command.Parameters.Add("@id", DbType.String).Value = id;

						if (!_owner.IsAny)
						{
							command.CommandText += " AND owner = @owner";
							command.Parameters.Add("@owner", DbType.String).Value = _owner.Id;
						}
						
						// Deleting an id that is absent or owned by someone else affects no rows
						// and is not an error.
						command.ExecuteNonQuery();
						transaction.Commit();
						return;
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
						return;
					}
				}
			}
		}

		public async Task RemoveIf(ItemSpecificationTestAction<T> specification)
		{
			lock (_sync)
			{
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						// Matching items come from the owner-filtered, in-memory Select; the
						// deletes below match on id only.
						var items = Select(specification).Result;
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						
						foreach (var item in items)
						{
							command.CommandText = "DELETE FROM " + _tableName + " WHERE id = @id";
							command.Parameters.Add("@id", DbType.String).Value = item.Id;
							command.ExecuteNonQuery();
						}

						transaction.Commit();
						return;
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
						return;
					}
				}
			}
		}

		public async Task ReplaceWith(IEnumerable<T> source, ItemSpecificationTestAction<T> specification)
		{
			lock (_sync)
			{
				// The rows to drop are chosen before the transaction begins, using the
				// owner-filtered predicate Select.
				var all = Select(specification).Result;
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;

						foreach (var item in all)
						{
							command.CommandText = "DELETE FROM " + _tableName + " WHERE id = @id";
							command.Parameters.Add("@id", DbType.String).Value = item.Id;
							command.ExecuteNonQuery();
						}

						foreach (var item in source)
						{
							// Each item goes through Insert, which takes the lock again and
							// replaces any row with the same id.
							Insert(item);
						}

						transaction.Commit();
						return;
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
						return;
					}
				}
			}
		}

		public async Task ReplaceWith(IEnumerable<T> source)
		{
			lock (_sync)
			{
			using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						// Deletes only this owner's rows unless the owner is Any, then inserts the
						// new set.
						command.CommandText = "DELETE FROM " + _tableName;

						if (!_owner.IsAny)
						{
							command.CommandText += " WHERE owner = @owner";
							command.Parameters.Add("@owner", DbType.String).Value = _owner.Id;
						}

						command.ExecuteNonQuery();

						foreach (var item in source)
						{
							Insert(item);
						}

						transaction.Commit();
						return;
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
						return;
					}
				}
			}
		}

		public async Task Clear()
		{
			lock (_sync)
			{
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						var command = _connection.CreateCommand();
						command.Transaction = transaction;
						// There is no owner condition here, so every row in the table is deleted
						// whatever its owner.
						command.CommandText = "DELETE FROM " + _tableName;
						command.ExecuteNonQuery();

						transaction.Commit();
						return;
					}
					catch (Exception exception)
					{
						MetricsAggregator.Increment(exception);
						transaction.Rollback();
						return;
					}
				}
			}
		}
	}
}
