/*
 * Globals that expose UnityEngine.Time values to scripts, each read live on every Value access.
 * All are float except the frame counter, which is an int. Each has an empty setter that drops
 * writes, except Time.timeScale, which writes through to Unity and overrides IsReadOnly to false.
 * That makes it the only one of these that GlobalVariables.GetWithOutput returns.
 */
using UnityEngine;


namespace CytaZa.GlobalVars
{
    public class TimeGlobalVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            // Scaled time since play started, so it stops advancing while timeScale is 0.
            get { return Time.time; }
            set { }
        }


        private TimeGlobalVariable() : base("Time.time")
        {
        }
    }

    public class TimeUnscaledGlobalVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            // Keeps advancing even when timeScale is 0, unlike Time.time.
            get { return Time.unscaledTime; }
            set { }
        }


        private TimeUnscaledGlobalVariable() : base("Time.unscaledTime")
        {
        }
    }

    public class TimeDeltaGlobalVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            get { return Time.deltaTime; }
            set { }
        }


        private TimeDeltaGlobalVariable() : base("Time.deltaTime")
        {
        }
    }

    public class TimeUnscaledDeltaGlobalVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            get { return Time.unscaledDeltaTime; }
            set { }
        }


        private TimeUnscaledDeltaGlobalVariable() : base("Time.unscaledDeltaTime")
        {
        }
    }

    public class TimeSinceLoadGlobalVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            // Restarts from zero on each scene load.
            get { return Time.timeSinceLevelLoad; }
            set { }
        }


        private TimeSinceLoadGlobalVariable() : base("Time.timeSinceLevelLoad")
        {
        }
    }

    public class TimeScaleGlobalVariable : GlobalScriptVariable<float>
    {
        public override float Value
        {
            get { return Time.timeScale; }
            // Changes Unity's global time scale: 0 pauses scaled time and delta time, while the
            // unscaled globals keep advancing.
            set { Time.timeScale = value; }
        }

        /// <summary>
        /// Overrides the read-only default inherited from GlobalScriptVariable, so scripts can
        /// write this global.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return false; }
        }


        private TimeScaleGlobalVariable() : base("Time.timeScale")
        {
        }
    }

    public class TimeFrameCountGlobalVariable : GlobalScriptVariable<int>
    {
        public override int Value
        {
            // Counts frames since startup, which is why this global is an int and not a float.
            get { return Time.frameCount; }
            set { }
        }


        private TimeFrameCountGlobalVariable() : base("Time.frameCount")
        {
        }
    }
}
