/*
 * Script trigger kinds: Start, Configure and Activate.
 */
namespace BravelandOnline
{
	public enum ScriptTriggerType
	{
		Start,
		Configure,
		Activate,
	}
}
