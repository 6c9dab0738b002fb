/*
 * Runs an optional onFire script, which can call Cancel to step the hero back. Otherwise the event
 * disables itself unless stayEnabled is set, and enables every non-null node and event in its
 * lists, each time it fires.
 */
using System.Collections;
using LitJson;
using UnityEngine;

namespace BravelandOnline
{
	public class CustomEvent : NodeEvent
	{
		[WorldMapEvent(typeof(CustomEvent))]
		public string onFire;

		public Node[] enableNodes;
		public NodeEvent[] enableEvents;
		public bool stayEnabled;
		
		private bool _cancel;

		public override IEnumerator Fire()
		{
			_cancel = false;
			
			if (!string.IsNullOrEmpty(onFire))
			{
				yield return WorldMap.current.script.StartCoroutine(onFire, this);
			}
			
			// Cancel must be called while onFire is still running for this check to see it.
			if (_cancel)
			{
				stopExecution = true;
				node.map.StepBack();
				yield break;
			}

			if (!stayEnabled)
				isEnabled = false;

			if (enableNodes != null)
			{
				foreach (var n in enableNodes)
				{
					if (n == null) continue;
					n.isEnabled = true;
				}
			}

			if (enableEvents != null)
			{
				foreach (NodeEvent e in enableEvents)
				{
					if (e == null) continue;
					e.isEnabled = true;
				}
			}
		}

		public void Cancel()
		{
			_cancel = true;
		}
	}
}
