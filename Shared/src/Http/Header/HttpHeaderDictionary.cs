/*
 * Stores HTTP headers by name with case-insensitive lookup, and adding an existing name replaces
 * its value. The copy constructor gives an independent dictionary, while Headers exposes the live
 * inner dictionary.
 */
using System.Collections.Generic;
using Shared.Debug;

namespace Shared.Http.Header
{
	public class HttpHeaderDictionary
	{
		private readonly Dictionary<string,string> _headers = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

		public HttpHeaderDictionary()
		{
		}

		public HttpHeaderDictionary(HttpHeaderDictionary dictionary)
		{
			_headers = new Dictionary<string, string>(dictionary._headers, System.StringComparer.OrdinalIgnoreCase);
		}

		public void Add(string name, string value)
		{
            // Removing first keeps Dictionary.Add from throwing on a duplicate. Because keys are
            // case-insensitive, adding "content-length" after "Content-Length" replaces the entry
            // and keeps the new casing.
            if (_headers.TryGetValue(name, out _))
			{
				Log.Debug("We already have a key for " + name + " overwriting...");
				_headers.Remove(name);
			}
			_headers.Add(name,value);
		}

		public void Add(string name, int value)
		{
			Add(name,value.ToString());
		}

		public Dictionary<string, string> Headers
		{
			get
			{
				return _headers;
			}
		}


		public bool Exists(string name)
		{
			return _headers.ContainsKey(name);
		}

		public string Get(string name)
		{
			// Throws KeyNotFoundException when the header is absent; GetString returns null
			// instead.
			return _headers[name];
		}

		public bool GetInt(string name, out int intValue)
		{
            if (!_headers.TryGetValue(name, out var value))
			{
				intValue = -1;
				return false;
			}
			// int.Parse throws on a non-numeric value, so a false return means only that the
			// header is missing.
			intValue = int.Parse(value);
			return true;
		}

		public string GetString(string name)
		{
            if (!_headers.TryGetValue(name, out var value))
			{
				return null;
			}
			return value;
		}
	}
}
