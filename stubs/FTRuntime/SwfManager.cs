// Stand-in for FTRuntime's SwfManager: one object kept across scenes that steps every enabled clip controller in
// LateUpdate by the frame's time, then raises OnAfterLateUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FTRuntime
{
    public class SwfManager : MonoBehaviour
    {
        static SwfManager s_instance;
        readonly List<SwfClipController> _controllers = new List<SwfClipController>();

        public static event Action<SwfManager> OnAfterLateUpdate;

        internal static void Add(SwfClipController controller)
        {
            if (!s_instance)
            {
                var go = new GameObject("SwfManager");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<SwfManager>();
            }
            s_instance._controllers.Add(controller);
        }

        internal static void Remove(SwfClipController controller)
        {
            if (s_instance)
                s_instance._controllers.Remove(controller);
        }

        void LateUpdate()
        {
            foreach (var c in _controllers.ToArray())
                c.Step(Time.deltaTime);
            if (OnAfterLateUpdate != null)
                OnAfterLateUpdate(this);
        }
    }
}
