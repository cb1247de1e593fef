/*
 * JSON object node that stores members in a string-keyed dictionary and serves them by key, by
 * position, as children, or as text and binary output. Reading a missing key returns a lazy
 * placeholder tied to this object instead of null. Positional access follows the dictionary's
 * enumeration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;

namespace SimpleJSON
{
	public class JSONClass : JSONNode, IEnumerable
	{
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode> ();

		public override JSONNode this [string aKey] {
			get {
				if (m_Dict.ContainsKey (aKey))
					return m_Dict [aKey];
				else
					return new JSONLazyCreator (this, aKey);
			}
			set {
				if (m_Dict.ContainsKey (aKey))
					m_Dict [aKey] = value;
				else
					m_Dict.Add (aKey, value);
			}
		}

		public override JSONNode this [int aIndex] {
			get {
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return null;
				// ElementAt walks the dictionary on each call, so index order is enumeration order
				// and the cost grows with the member count.
				return m_Dict.ElementAt (aIndex).Value;
			}
			set {
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return;
				string key = m_Dict.ElementAt (aIndex).Key;
				m_Dict [key] = value;
			}
		}

		public override int Count {
			get {
				return m_Dict.Count;
			}
		}

		public override void Add (string aKey, JSONNode aItem)
		{
			if (!string.IsNullOrEmpty(aKey))
			{
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = aItem;
				else
					m_Dict.Add(aKey, aItem);
			}
			else
				m_Dict.Add(Guid.NewGuid().ToString(), aItem);
		}

		public override JSONNode Remove (string aKey)
		{
			if (!m_Dict.ContainsKey (aKey))
				return null;
			JSONNode tmp = m_Dict [aKey];
			m_Dict.Remove (aKey);
			return tmp;
		}

		public override JSONNode Remove (int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_Dict.Count)
				return null;
			var item = m_Dict.ElementAt (aIndex);
			m_Dict.Remove (item.Key);
			return item.Value;
		}

		public override JSONNode Remove (JSONNode aNode)
		{
			try {
				// This finds the first member equal to aNode under the == operator; when none
				// matches, First throws and null is returned.
				var item = m_Dict.Where (k => k.Value == aNode).First ();
				m_Dict.Remove (item.Key);
				return aNode;
			} catch {
				return null;
			}
		}

		public override IEnumerable<JSONNode> Children {
			get {
				foreach (KeyValuePair<string, JSONNode> N in m_Dict)
					yield return N.Value;
			}
		}

		public IEnumerator GetEnumerator ()
		{
			return m_Dict.GetEnumerator ();
		}

		public override string ToString ()
		{
			string tmp = "{";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict) {
				// After "{" the length exceeds 2 only once a member has been written, so commas go
				// only between members.
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += "\"" + JSONNode.Escape (N.Key) + "\":" + N.Value.ToString ();
			}
			tmp += "}";
			return tmp;
		}

		public override string ToString (string aPrefix)
		{
			string tmp = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict) {
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += "\"" + JSONNode.Escape (N.Key) + "\" : " + N.Value.ToString (aPrefix + "   ");
			}
			tmp += "\n" + aPrefix + "}";
			return tmp;
		}

		public override string ToJSON (int prefix)
		{            
			// The indent is two spaces for each level plus one, so prefix 0 gives two spaces, and
			// the closing brace uses the same indent.
			string s = new string(' ', (prefix+1) *2);
			string tmp = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + s;
				tmp += string.Format("\"{0}\": {1}",JSONNode.Escape(N.Key), N.Value.ToJSON(prefix+1));
			}
			tmp += "\n" + s + "}";
			return tmp;
		}

		public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			// The binary form is the class tag, then the member count, then each key followed by
			// its value's own serialized form.
			aWriter.Write ((byte) JSONBinaryTag.Class);
			aWriter.Write (m_Dict.Count);
			foreach (string K in m_Dict.Keys) {
				aWriter.Write (K);
				m_Dict [K].Serialize (aWriter);
			}
		}
	}
}
