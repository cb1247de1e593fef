/*
 * Serializable argument and property base types shared by game events, conditions and actions. A
 * GameProperty holds a type name and an args array that subclasses rebuild in ResetArgs. Values
 * are stored as strings and parsed on read by the typed getters; a failed int or bool parse falls
 * back to 0 or false.
 */
using UnityEngine;
using System;
using System.Linq;

namespace SELVARIA.Toolkit
{
	[System.Serializable]
	public class GamePropertyArg
	{
		public string name;
		public string className;
		public string defaultValue;
		public string value;

		/// <summary>
		/// className falls back to name, and value starts as defaultValue; for example, new
		/// GamePropertyArg("itemName") has className "itemName" and a null value.
		/// </summary>
		public GamePropertyArg (string name, string defaultValue = null, string className = null)
		{
			this.name = name;
			this.defaultValue = defaultValue;
			
			if (className == null)
				this.className = name;
			else
				this.className = className;

			value = defaultValue;
		}

		public override string ToString ()
		{
			return string.Format("[Arg] {0} : {1} ({2})", this.name, this.value, this.className);
		}
	}
	
	
	public abstract class GameProperty
	{
		public GamePropertyArg[] args;	// column for multi-column inspector
		public string type;				// column for multi-column inspector
		
		public override string ToString()
		{		
			if (args != null && args.Length > 0) {
				return string.Format("[{0} {1}]" , type, PrintArgs());
			} else {
				return string.Format("[{0}]" , type);
			}
		}
		
		public string GetTypeName()
		{
			return type;
		}

		/// <summary>
		/// Setting a type always rebuilds args through ResetArgs, so any earlier values are lost.
		/// </summary>
		public void SetTypeName(string type)
		{
			this.type = type;
			this.ResetArgs();	// let's agree that you don't change a game event's type dynamically
		}

		public virtual void ResetArgs() { /* meant to be overriden */ }

		public GamePropertyArg[] GetArgs()
		{
			return args;
		}

		// it doesn't seem particularly bad to pay the iteration cost for simplicity 
		// especially with so few args in these various conditions and events
		public GamePropertyArg GetArg(string name)
		{
			// Linear search that returns the first arg with that name, or null. GetArgValue and
			// the typed getters dereference the result, so an unknown name throws
			// NullReferenceException.
			foreach (GamePropertyArg epa in args) {
				if (epa.name == name)
					return epa;
			}

			return null;
		}

		public string GetArgValue(string name)
		{
			return GetArg(name).value;
		}

		public string GetStringValue(string name)
		{
			return GetArg(name).value;
		}

		public int GetIntValue(string name)
		{
			return StringToInt(GetStringValue(name));
		}

		public static int StringToInt (string strVal)
		{
			int val;

			// A string that cannot be parsed, including null, logs an error and yields 0; for
			// example, "abc" gives 0.
			if (!Int32.TryParse(strVal, out val)) {
				Debug.LogError(string.Format("Failed to deserialize string {0} to int!", strVal));
				return 0;
			}

			return val;
		}

		// Bool type serialized as a int for TUIO
		// (Bools do not seem to serialize at all)
		public static bool StringToBool (string val)
		{
			// "true" and "false" match in any letter case. Any other text goes through StringToInt
			// and counts as true only when it is above zero, so "1" is true while "0", "-1" and
			// "yes" are false. A null value throws on ToLower.
			if (val.ToLower() == "true") {
				return true;
			} else if (val.ToLower() == "false") {
				return false;
			}

			int i = StringToInt(val);

			return i > 0;
		}

		public static string BoolToString (bool val)
		{
			// Produces the int form that StringToBool reads back.
			return (val ? "1" : "0");
		}

		public bool GetBoolValue(string name)
		{
			return StringToBool(GetStringValue(name));
		}

		public float GetFloatValue(string name)
		{
			// Unlike the int getter, Single.Parse throws on bad text and uses the current
			// culture's decimal separator.
			return Single.Parse(GetArg(name).value);
		}

		public void SetArg(string name, string value)
		{
			GamePropertyArg arg = GetArg(name);

			// Unlike GetArg, an unknown name throws a UnityException that names the property type.
			if (arg == null) {
				throw new UnityException(string.Format("Unknown argument for {0}: {1}", type, name));
			}
			
			arg.value = value;
		}
		
		public virtual string Validate ()
		{
			if (args == null || args.Length == 0) {
				return null;	
			}
			
			for (int i = 0; i < args.Length; ++i) {
				GamePropertyArg arg = args[i];
				
				// Returns a message for the first arg whose value is null or empty, or null when
				// every arg is set or there are no args.
				if (arg.value == null || arg.value == string.Empty) {
					return string.Format("{0} value is null.", arg.name);
				}
			}
			
			return null;
		}
		
		public virtual string[] GetClassTypes ()
		{
			throw new UnityException("Unimplemented!");
		}
		
		public string PrintArgs ()
		{
			if (args == null || args.Length == 0) {
				return string.Empty;
			}
			
			// Joins only the values, for example "key,2", which ToString then wraps as
			// "[HasItemState key,2]".
			return string.Join(",", args.Select(arg => arg.value).ToArray());
		}
	}
}
