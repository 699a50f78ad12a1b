/*
 * Moves a float toward a target in fixed steps on a 15 ms Windows Forms timer and repaints the
 * owning control on each tick. SetTarget starts the timer only when the value is off target, and
 * SnapTo jumps straight there. The timer is disposed along with the control.
 */
using System;
using System.Windows.Forms;

namespace App.Widgets
{
    internal sealed class AnimatedValue
    {
        private readonly Timer timer;
        private readonly Control control;
        private float target;
        private float current;

        public AnimatedValue(Control control, float step = 0.16f)
        {
            timer = new Timer { Interval = 15 };
            timer.Tick += (sender, e) =>
            {
                float delta = Math.Sign(target - CurrentValue) * step;
                // With step 0.16 going from 0 to 0.4, the value becomes 0.16, then 0.32. The
                // remaining 0.08 is within one step, so it lands exactly on 0.4 and the timer
                // stops.
                CurrentValue = Math.Abs(target - CurrentValue) <= step ? target : CurrentValue + delta;
                if (Math.Abs(CurrentValue - target) < 0.001f)
                    timer.Stop();
                this.control.Invalidate();
            };
            this.control = control;
            control.Disposed += (sender, e) => timer.Dispose();
        }

        public float CurrentValue
        {
            get => current;
            private set => current = value;
        }

        public void SetTarget(float value)
        {
            target = value;
            if (Math.Abs(CurrentValue - target) > 0.001f)
                timer.Start();
        }

        public void SnapTo(float value)
        {
            // If the timer is still running, its next tick finds no gap and stops it.
            CurrentValue = target = value;
            control.Invalidate();
        }
    }
}
