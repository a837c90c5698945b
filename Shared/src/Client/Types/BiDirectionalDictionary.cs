using System.Collections.Generic;

namespace Shared.Client.Types
{
    /// <summary>
    /// Objects by id and ids by object. Not thread-safe: callers lock on the instance.
    /// </summary>
    public class BiDirectionalDictionary<T>
    {
        private readonly Dictionary<string, T> _byId = new Dictionary<string, T>();
        private readonly Dictionary<T, string> _byObject = new Dictionary<T, string>();

        public void AddObject(T obj, string id)
        {
            DeleteObject(obj);
            _byId[id] = obj;
            _byObject[obj] = id;
        }

        public void DeleteObject(T obj)
        {
            if (_byObject.TryGetValue(obj, out var id))
            {
                _byObject.Remove(obj);
                _byId.Remove(id);
            }
        }

        public bool GetObjectFromId(string id, out T obj)
        {
            return _byId.TryGetValue(id, out obj);
        }

        public bool ObjectExists(T obj)
        {
            return _byObject.ContainsKey(obj);
        }

        public void Clear()
        {
            _byId.Clear();
            _byObject.Clear();
        }
    }
}
