/*
 * Keeps chat message models in two parallel stores: a dictionary keyed by Id for lookup, and an
 * observable collection for binding. Add, both RemoveBy overloads and Clear update both stores.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Client.Windows.Common.Services.ChatService
{
	public abstract class ChatMessageModelCollection<T>
        where T: IChatMessageModel
	{
		private readonly Dictionary<string, T> _descriptionDictionary;

		protected ChatMessageModelCollection()
		{
			_descriptionDictionary = new Dictionary<string, T>();
			ObservableCollection = new ObservableCollection<T>();
		}


		public ObservableCollection<T> ObservableCollection { get; }

		/// <summary>
		/// The order follows the dictionary, not the order of ObservableCollection.
		/// </summary>
		public IEnumerable<T> ModelList => _descriptionDictionary.Values;

		public bool HasElements => _descriptionDictionary.Count > 0;

		public bool Contains(string id)
		{
			return _descriptionDictionary.ContainsKey(id);
		}

		public void Add(T value)
		{
			ObservableCollection.Add(value);
			_descriptionDictionary.Add(value.Id, value);
		}

		public T GetBy(string id, T defaultIfFail = default(T))
		{
			T result;
			if (!_descriptionDictionary.TryGetValue(id, out result))
			{
				return defaultIfFail;
			}
			return result;
		}

		public void RemoveBy(string id)
		{
			// The observable collection is searched by value, so the model is looked up by id
			// first. An unknown id gives default, and nothing is removed from the collection.
			var value = this.GetBy(id);
			if (value != null)
			{
				ObservableCollection.Remove(value);
			}

			_descriptionDictionary.Remove(id);
		}

		public void RemoveBy(T value)
		{
			var id = value.Id;
			ObservableCollection.Remove(value);
			_descriptionDictionary.Remove(id);
		}

		public void Clear()
		{
			_descriptionDictionary.Clear();
			ObservableCollection.Clear();
		}
	}
}
