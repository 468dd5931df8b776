// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParseObject, a row of a server class
// (the game's "PlayerData" cloud save). Values set locally are kept as pending operations until
// SaveAsync sends them to the server stand-in; answers from the server are merged back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Parse.Server;

namespace Parse
{
    public class ParseObject
    {
        internal class Operation
        {
            public bool isAdd;
            public object value;
            public List<object> objects;
        }

        internal readonly object mutex = new object();
        private readonly object saveLock = new object();
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private readonly Dictionary<string, Operation> operations = new Dictionary<string, Operation>();

        public ParseObject(string className)
        {
            if (string.IsNullOrEmpty(className))
                throw new ArgumentException("A ParseObject needs a class name");
            ClassName = className;
        }

        internal static ParseObject Create(string className)
        {
            return className == "_User" ? new ParseUser() : new ParseObject(className);
        }

        public string ClassName { get; private set; }

        public string ObjectId { get; set; }

        public DateTime? CreatedAt { get; private set; }

        public DateTime? UpdatedAt { get; private set; }

        public virtual object this[string key]
        {
            get
            {
                lock (mutex)
                {
                    object value;
                    if (!data.TryGetValue(key, out value))
                        throw new KeyNotFoundException("The given key was not present in the dictionary.");
                    return value;
                }
            }
            set
            {
                lock (mutex)
                {
                    // The value is stored without any check of its type, unlike the Parse SDK,
                    // whose setter throws an ArgumentException for a value it cannot encode.
                    data[key] = value;
                    operations[key] = new Operation { value = value };
                }
            }
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            lock (mutex)
            {
                return ParseCodec.TryGetValue(data, key, out result);
            }
        }

        public void AddToList(string key, object value)
        {
            lock (mutex)
            {
                object current;
                var list = new List<object>();
                if (data.TryGetValue(key, out current) && current is IEnumerable existing && !(current is string))
                    foreach (object item in existing)
                        list.Add(item);
                var added = new List<object> { value };
                list.AddRange(added);
                data[key] = list;

                Operation pending;
                if (operations.TryGetValue(key, out pending))
                {
                    if (pending.isAdd)
                        pending.objects.AddRange(added);
                    else
                        pending.value = list;
                }
                else
                {
                    operations[key] = new Operation { isAdd = true, objects = added };
                }
            }
        }

        public virtual Task SaveAsync()
        {
            Dictionary<string, Operation> sent = TakeOperations();
            return ParseClient.Run(token =>
            {
                try
                {
                    lock (saveLock)
                    {
                        JObject body = EncodeOperations(sent);
                        AddToSaveBody(body);
                        JObject answer = LocalServer.SaveObject(ClassName, ObjectId, body, token);
                        MergeFromServer(answer);
                    }
                }
                catch
                {
                    RestoreOperations(sent);
                    throw;
                }
                OnSaved();
            });
        }

        internal virtual void AddToSaveBody(JObject body)
        {
        }

        internal virtual void OnSaved()
        {
        }

        internal virtual void OnFetched()
        {
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className);
        }

        internal Dictionary<string, Operation> TakeOperations()
        {
            lock (mutex)
            {
                var taken = new Dictionary<string, Operation>(operations);
                operations.Clear();
                return taken;
            }
        }

        internal void RestoreOperations(Dictionary<string, Operation> taken)
        {
            lock (mutex)
            {
                // When a key was set or added to again while the failed save ran, only the newer
                // operation is kept here, so the objects of the failed AddToList are not sent
                // again. The Parse SDK instead merges the newer operation onto the failed one, so
                // both adds are kept.
                foreach (var pair in taken)
                    if (!operations.ContainsKey(pair.Key))
                        operations[pair.Key] = pair.Value;
            }
        }

        internal static JObject EncodeOperations(Dictionary<string, Operation> taken)
        {
            var body = new JObject();
            foreach (var pair in taken)
            {
                if (pair.Value.isAdd)
                    body[pair.Key] = new JObject { ["__op"] = "Add", ["objects"] = ParseCodec.Encode(pair.Value.objects) };
                else
                    body[pair.Key] = ParseCodec.Encode(pair.Value.value);
            }
            return body;
        }

        internal JObject EncodePendingOperations()
        {
            lock (mutex)
                return EncodeOperations(operations);
        }

        internal void ClearOperations()
        {
            lock (mutex)
                operations.Clear();
        }

        /// <summary>
        /// Merges an answer of the server. With <paramref name="complete"/> (a fetch) keys the
        /// server does not have are dropped, unless they are changed locally and not saved yet.
        /// </summary>
        internal void MergeFromServer(JObject answer, bool complete = false)
        {
            lock (mutex)
            {
                if (complete)
                {
                    foreach (string key in new List<string>(data.Keys))
                        if (answer[key] == null && !operations.ContainsKey(key))
                            data.Remove(key);
                }
                foreach (var property in answer.Properties())
                {
                    switch (property.Name)
                    {
                        case "__type":
                        case "className":
                            break;
                        case "objectId":
                            ObjectId = (string)property.Value;
                            break;
                        case "createdAt":
                            CreatedAt = ParseCodec.Decode(property.Value) as DateTime?;
                            break;
                        case "updatedAt":
                            UpdatedAt = ParseCodec.Decode(property.Value) as DateTime?;
                            break;
                        default:
                            if (!MergeSpecialKey(property.Name, property.Value) && !operations.ContainsKey(property.Name))
                                data[property.Name] = ParseCodec.Decode(property.Value);
                            break;
                    }
                }
            }
        }

        internal virtual bool MergeSpecialKey(string key, JToken value)
        {
            return false;
        }

        /// <summary>The object as the SDK keeps it on disk: its values, id and dates.</summary>
        internal JObject ToDiskJson()
        {
            lock (mutex)
            {
                var o = new JObject { ["__type"] = "Object", ["className"] = ClassName, ["objectId"] = ObjectId };
                if (CreatedAt.HasValue)
                    o["createdAt"] = ParseCodec.Encode(CreatedAt.Value);
                if (UpdatedAt.HasValue)
                    o["updatedAt"] = ParseCodec.Encode(UpdatedAt.Value);
                foreach (var pair in data)
                    o[pair.Key] = ParseCodec.Encode(pair.Value);
                AddSpecialKeys(o);
                return o;
            }
        }

        internal virtual void AddSpecialKeys(JObject o)
        {
        }
    }

    public static class ParseExtensions
    {
        public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject
        {
            return ParseClient.Run(token =>
            {
                if (obj.ObjectId == null)
                    throw new InvalidOperationException("FetchAsync: this object has no ObjectId yet, as it was never saved");
                JObject answer = LocalServer.GetObject(obj.ClassName, obj.ObjectId, token);
                obj.MergeFromServer(answer, true);
                obj.OnFetched();
                return obj;
            });
        }
    }
}
