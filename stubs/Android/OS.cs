// Stands in for Xamarin.Android's Android.OS: Bundle and IBinder. Only the members the app calls.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        /// <summary>
        /// Null when the key is missing or holds no string, as on Android.
        /// </summary>
        public string GetString(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value as string : null;
        }

        /// <summary>
        /// 0 when the key is missing or holds no int, as on Android.
        /// </summary>
        public int GetInt(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) && value is int ? (int)value : 0;
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }
    }

    public interface IBinder
    {
    }
}
