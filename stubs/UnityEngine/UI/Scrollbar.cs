// Stand-in for the engine's UI Scrollbar: its value kept in 0..1 and snapped to its steps, the change
// event, and the direction that decides which navigation it keeps for itself (nothing is drawn).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        enum Axis { Horizontal = 0, Vertical = 1 }
        public class ScrollEvent : UnityEvent<float> { }

        float valueRaw, sizeValue = 0.2f;
        int steps;

        /// <summary>
        /// handleRect is never moved here; Unity sets its anchors from value and size whenever
        /// either changes.
        /// </summary>
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        Axis axis { get { return direction == Direction.LeftToRight || direction == Direction.RightToLeft ? Axis.Horizontal : Axis.Vertical; } }
        bool reverseValue { get { return direction == Direction.RightToLeft || direction == Direction.TopToBottom; } }

        public float value
        {
            get { return steps > 1 ? Mathf.Round(valueRaw * (steps - 1)) / (steps - 1) : valueRaw; }
            set { Set(value); }
        }
        public float size { get { return sizeValue; } set { sizeValue = Mathf.Clamp01(value); } }
        public int numberOfSteps { get { return steps; } set { steps = value; Set(valueRaw); } }

        void Set(float input)
        {
            float currentValue = this.value;
            valueRaw = Mathf.Clamp01(input);
            if (currentValue == this.value) return;
            onValueChanged.Invoke(this.value);
        }

        /// <summary>Sets the direction; with includeRectLayouts the rect is flipped to match, as the engine does.</summary>
        public void SetDirection(Direction direction, bool includeRectLayouts)
        {
            Axis oldAxis = axis;
            bool oldReverse = reverseValue;
            this.direction = direction;
            RectTransform rect = transform as RectTransform;
            if (!includeRectLayouts || rect == null) return;
            if (axis != oldAxis)
            {
                rect.anchorMin = Swap(rect.anchorMin); rect.anchorMax = Swap(rect.anchorMax); rect.pivot = Swap(rect.pivot);
                rect.sizeDelta = Swap(rect.sizeDelta); rect.anchoredPosition = Swap(rect.anchoredPosition);
            }
            if (reverseValue != oldReverse)
            {
                int i = (int)axis;
                Vector2 pivot = rect.pivot, pos = rect.anchoredPosition, min = rect.anchorMin, max = rect.anchorMax;
                pivot[i] = 1f - pivot[i]; pos[i] = -pos[i];
                float minI = min[i]; min[i] = 1f - max[i]; max[i] = 1f - minI;
                rect.pivot = pivot; rect.anchoredPosition = pos; rect.anchorMin = min; rect.anchorMax = max;
            }
        }
        static Vector2 Swap(Vector2 v) { return new Vector2(v.y, v.x); }

        // Automatic navigation along the scrollbar's own axis moves its value, so it leads nowhere.
        public override Selectable FindSelectableOnLeft() { return navigation.mode == Navigation.Mode.Automatic && axis == Axis.Horizontal ? null : base.FindSelectableOnLeft(); }
        public override Selectable FindSelectableOnRight() { return navigation.mode == Navigation.Mode.Automatic && axis == Axis.Horizontal ? null : base.FindSelectableOnRight(); }
        public override Selectable FindSelectableOnUp() { return navigation.mode == Navigation.Mode.Automatic && axis == Axis.Vertical ? null : base.FindSelectableOnUp(); }
        public override Selectable FindSelectableOnDown() { return navigation.mode == Navigation.Mode.Automatic && axis == Axis.Vertical ? null : base.FindSelectableOnDown(); }
    }
}
