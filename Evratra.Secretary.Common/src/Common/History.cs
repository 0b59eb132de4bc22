namespace Evratra.Secretary.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A back/forward list of states. A new state cuts off the states ahead of the current one.
    /// With copyStates, each state is stored as a clone (the state must be ICloneable), so that a
    /// live object that keeps changing is recorded as it was.
    /// </summary>
    public class History<T>
    {
        private readonly bool copyStates;
        private readonly List<T> states = new List<T>();
        private int current = -1;

        public History(bool copyStates)
        {
            this.copyStates = copyStates;
        }

        public void AddState(T state)
        {
            states.RemoveRange(current + 1, states.Count - current - 1);
            states.Add(copyStates && state != null ? (T)((ICloneable)state).Clone() : state);
            current = states.Count - 1;
        }

        /// <summary>
        /// The current state; default(T) while there is none.
        /// </summary>
        public T CurrentItem
        {
            get { return current < 0 ? default(T) : states[current]; }
        }

        public bool HasNext()
        {
            return current < states.Count - 1;
        }

        public bool HasPrevious()
        {
            return current > 0;
        }

        public void Next()
        {
            if (HasNext()) current++;
        }

        public void Previous()
        {
            if (HasPrevious()) current--;
        }
    }
}
