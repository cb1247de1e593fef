/*
 * Declares two empty attributes that can only be placed on methods and carry no data.
 */
using System;

namespace UberLogger
{
	[AttributeUsage(AttributeTargets.Method)]
	public class StackTraceIgnore : Attribute
	{
		public StackTraceIgnore() { }
	}



	[AttributeUsage(AttributeTargets.Method)]
	public class LogUnityOnly : Attribute
	{
		public LogUnityOnly() { }
	}
}
