// Stand-in for Unity's UnityEngine.UI.ToggleGroup (Unity is not on this machine): of its toggles at
// most one is on; unless allowSwitchOff, one stays on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        [System.NonSerialized]
        readonly List<Toggle> toggles = new List<Toggle>();

        /// <summary>Whether all the toggles of the group may be off at once.</summary>
        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle))
                toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);

        /// <summary>Whether a toggle of the group other than except is on.</summary>
        internal bool AnyTogglesOn(Toggle except = null) => toggles.Any(t => t != null && t != except && t.isOn);

        /// <summary>Turns every other toggle of the group off, raising their events when sendCallback.</summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (Toggle other in toggles.ToArray())
            {
                if (other == toggle || other == null)
                    continue;
                if (sendCallback)
                    other.isOn = false;
                else
                    other.SetIsOnWithoutNotify(false);
            }
        }

        /// <summary>Leaves at most one toggle on, and one on when the group may not be all off.</summary>
        void EnsureValidState()
        {
            toggles.RemoveAll(t => t == null);
            if (!allowSwitchOff && !AnyTogglesOn() && toggles.Count != 0)
                toggles[0].isOn = true;
            Toggle firstOn = toggles.FirstOrDefault(t => t.isOn);
            if (firstOn != null)
                NotifyToggleOn(firstOn, true);
        }

        protected override void Start() => EnsureValidState();

        protected override void OnEnable() => EnsureValidState();
    }
}
