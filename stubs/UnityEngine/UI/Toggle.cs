// Stand-in for the engine's UI Toggle and ToggleGroup: the on state, the change event, and a group that
// keeps one toggle on (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool isOnValue = true;
        ToggleGroup groupValue;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group { get { return groupValue; } set { SetToggleGroup(value, true); } }

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (isOnValue == value) return;
                isOnValue = value;
                // In a group, a toggle turned on turns the others off; the last one on stays on
                // unless the group allows all off.
                if (groupValue != null && IsActive() && (isOnValue || (!groupValue.AnyTogglesOn() && !groupValue.allowSwitchOff)))
                {
                    isOnValue = true;
                    groupValue.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(isOnValue);
            }
        }

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(groupValue, false); }
        protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            ToggleGroup oldGroup = groupValue;
            if (groupValue != null) groupValue.UnregisterToggle(this);
            if (setMemberValue) groupValue = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && newGroup != oldGroup && isOn && IsActive()) newGroup.NotifyToggleOn(this);
        }
    }

    public partial class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in toggles.ToArray()) if (t != toggle) t.isOn = false;
        }
        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }
        public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
    }
}
