/*
 * Stores a JSON array node's children in a list, in insertion order, and implements JSONNode's
 * indexers, add and remove operations, text output and binary serialization. Reads that are out of
 * range do not throw; they return a JSONLazyCreator bound to this array. Writes that are out of
 * range, and every string-keyed write or Add, append to the end.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;// To access Debug.Log
#endregion Using Directives

namespace SimpleJSON 
{
	#region JSONArray
	public class JSONArray : JSONNode, IEnumerable
	{
		#region Fields
		private List<JSONNode> m_List = new List<JSONNode>();
		#endregion Fields

		#region Constructors
		public JSONArray()
		{
		}
		#endregion Constructors

		#region Properties
		public override JSONNode this[int aIndex]
		{
            get 
            {
                if (aIndex<0 || aIndex >= m_List.Count)
                    return new JSONLazyCreator(this);
                return m_List[aIndex];
            }
			set
			{
				// Setting index 5 on a two-element array appends at index 2 rather than at 5;
				// negative indexes also append.
				if (aIndex < 0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}

		public override JSONNode this[string aKey]
		{
			// Arrays have no keys, so string-key reads always yield a lazy creator and string-key
			// writes append, ignoring the key.
			get { return new JSONLazyCreator(this); }
			set { m_List.Add(value); }
		}

		public override int Count
		{
			get { return m_List.Count; }
		}
		#endregion Properties

		#region Public Methods
		public override void Add(string aKey, JSONNode aItem)
		{
			m_List.Add(aItem);
		}

		public override JSONNode Remove(int aIndex)
		{
			// An out-of-range index returns null and leaves the list unchanged.
			if (aIndex < 0 || aIndex >= m_List.Count)
				return null;
			JSONNode tmp = m_List[aIndex];
			m_List.RemoveAt(aIndex);
			return tmp;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			// Returns the argument whether or not it was present in the list.
			m_List.Remove(aNode);
			return aNode;
		}
		#endregion Public Methods

		#region Iterators
		public override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach(JSONNode N in m_List)
					yield return N;
			}
		}
		public IEnumerator GetEnumerator()
		{
			foreach(JSONNode N in m_List)
				yield return N;
		}
		#endregion Iterators

		#region ToString
		public override string ToString()
		{
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				// tmp starts as "[ " (length 2) and only grows after an element is added, so a
				// comma precedes every element except the first.
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += N.ToString();
			}
			tmp += " ]";
			return tmp;
		}
		
		public override string ToString(string aPrefix)
		{
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += N.ToString(aPrefix+"   ");
			}
			tmp += "\n" + aPrefix + "]";
			return tmp;
		}

		public override string ToJSON (int prefix)
		{
			// Indent is (prefix+1)*2 spaces, e.g. 2 spaces at prefix 0. The closing bracket reuses
			// the same indent.
			string tmp = new string(' ' , (prefix + 1) * 2);
			string s = "[ ";
			foreach (JSONNode N in m_List)
			{
				if (s.Length > 3)
					s += ", ";
				s += "\n" + tmp;
				s += N.ToJSON (prefix + 1);
			}
			s += "\n" + tmp + "]";
			return s;
		}
		#endregion ToString

	    #region Serialization
        public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			// Layout is a tag byte, then the child count as a 4-byte int, then each child in
			// order. A reader must consume them in that same order.
			aWriter.Write ((byte)JSONBinaryTag.Array);
			aWriter.Write (m_List.Count);
			for (int i = 0; i < m_List.Count; i++)
			{
				m_List [i].Serialize (aWriter);
			}
		}
        #endregion Serialization
    }
    #endregion JSONArray
}
