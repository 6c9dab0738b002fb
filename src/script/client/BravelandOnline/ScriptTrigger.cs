/*
 * Serializable binding of a trigger name and type to a script string.
 */
using System;

namespace BravelandOnline
{
	[Serializable]
	public struct ScriptTrigger
	{
		public string trigger;
		public ScriptTriggerType type;
		
		[WorldMapEvent( typeof(string) )]
		public string script;
	}
}
