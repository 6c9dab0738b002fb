using System.Collections.Generic;

namespace RalteNex
{
	/// <summary>
	/// Releases, after the frame's updates, the objects given to Extensions.AutoRelease during it.
	/// </summary>
	public class AutoReleasePool : GlobalSingletonBehaviour<AutoReleasePool>
	{
		readonly List<IRefCountObject> _objects = new List<IRefCountObject>();

		public void Add(IRefCountObject obj)
		{
			_objects.Add(obj);
		}

		void LateUpdate()
		{
			var objects = _objects.ToArray();
			_objects.Clear();
			foreach (var obj in objects)
			{
				obj.Release();
			}
		}
	}
}
