// Stand-in for UnityEngine.Events (Unity engine not available here): UnityAction delegates and a UnityEvent holding runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> listeners;

        public void AddListener(UnityAction call) => (listeners ??= new List<UnityAction>()).Add(call);

        /// <summary>Calls the listeners in the order they were added (the start invokes a clicked button's onClick).</summary>
        public void Invoke()
        {
            if (listeners == null) return;
            foreach (var call in listeners.ToArray()) call();
        }
    }
}
