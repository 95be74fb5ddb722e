using UnityEngine;

namespace ScriptLib {
    /// <summary>
    /// A custom timer class that allows multiple Process() calls per frame to
    /// operate without issue. Timing resolution is directly dependent on
    /// calling Process() in your update loop.
    /// </summary>
	public class SoftTimer {
		public float lastEvent { get; private set; }
		public float period { get; set; }
		public int ticks { get; private set; }
		public float countDown {
			get { return Mathf.Max(0f, this.period - (Time.time - this.lastEvent)); }
			private set { }
		}

		public SoftTimer(float timer_period = 1.0f) {
			Reset(timer_period);
		}
		public SoftTimer(double timer_period = 1.0) {
			Reset(timer_period);
		}
		public void Reset(float timer_period) {
			this.lastEvent = Time.time;
			this.period = timer_period;
			this.ticks = 0;
		}
		public void Reset(double timer_period) {
			this.lastEvent = Time.time;
			this.period = (float)timer_period;
			this.ticks = 0;
		}
		public void Reset() {
			this.lastEvent = Time.time;
			this.ticks = 0;
		}
        /// <summary>
        /// Updates the internal timer
        /// </summary>
        /// <returns>Will return true for as many ticks as has elapsed on the timer.</returns>
		public bool Process() {
			// lastEvent moves forward by whole periods instead of jumping to now, so leftover time
			// carries into the next tick. For example, with period 0.5 and 1.3 s elapsed, ticks is
			// 2 and 0.3 s remains.
			float timeleft = Time.time - this.lastEvent;
			if(timeleft >= this.period) { //timer has elapsed!
				this.ticks = Mathf.FloorToInt(timeleft / this.period);
				this.lastEvent += this.period * this.ticks;
			} else {
				this.ticks = 0;
			}
			return (ticks != 0);
		}
	}
}
