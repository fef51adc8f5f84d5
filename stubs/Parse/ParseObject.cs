// Stand-in for Parse's ParseObject: a stored object's fields, which of them changed, and saving
// the changes to the server stand-in (which keeps users only, so every ParseObject is a ParseUser).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse {
    public class ParseObject {
        internal readonly Dictionary<string, object> Data = new Dictionary<string, object>();
        readonly HashSet<string> dirtyKeys = new HashSet<string>();

        protected ParseObject() { }

        public string ObjectId { get; internal set; }
        public DateTime? CreatedAt { get; internal set; }
        public DateTime? UpdatedAt { get; internal set; }

        public object this[string key] {
            get {
                object value;
                if (!Data.TryGetValue(key, out value))
                    throw new KeyNotFoundException("The given key '" + key + "' was not present in the ParseObject.");
                return value;
            }
            set {
                Data[key] = value;
                dirtyKeys.Add(key);
            }
        }

        public ICollection<string> Keys {
            get { return Data.Keys; }
        }

        public bool ContainsKey(string key) {
            return Data.ContainsKey(key);
        }

        // True for an object never saved, or after a field was set until it is saved.
        public bool IsDirty {
            get { return ObjectId == null || dirtyKeys.Count > 0; }
        }

        public Task SaveAsync() {
            try {
                Save();
                return Task.CompletedTask;
            } catch (Exception e) {
                return Task.FromException(e);
            }
        }

        // Writes the changed fields to the stored object; nothing is sent when none changed.
        internal virtual void Save() {
            if (ObjectId == null)
                throw new ParseException(ParseException.ErrorCode.MissingObjectId, "The object has not been stored yet.");
            if (dirtyKeys.Count == 0)
                return;
            var changes = new Dictionary<string, object>();
            foreach (var key in dirtyKeys)
                changes[key] = Data[key];
            UpdatedAt = ParseServer.ParseDate(ParseServer.SaveUser(ObjectId, changes));
            ClearDirty();
        }

        internal void ClearDirty() {
            dirtyKeys.Clear();
        }
    }
}
