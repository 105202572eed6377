/*
 * Steps through a list of points one at a time and raises NextPointSelected for each point it
 * reaches. Load replaces the list and rewinds; before any Load the list is empty, so MoveNext
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport
{
    public class ReviewPlayer<T> where T : PointBase
    {
        /// <summary>
        /// -1 means before the first point, so the first MoveNext selects index 0.
        /// </summary>
        private int index = -1;
        private int interval = 1000;
        private List<T> points = new List<T>();

        public event Action<T> NextPointSelected;


        protected void RaiseNextPointSelected(T p)
        {
            NextPointSelected?.Invoke(p);
        }
        /// <summary>
        /// Advances only while a next point exists; at the last point it returns false and raises
        /// no event.
        /// </summary>
        public bool MoveNext()
        {
            if (points != null && index < points.Count - 1)
            {
                index++;
                RaiseNextPointSelected(points[index]);
                return true;

            }
            else
            {
                return false;
            }
        }

        public int Index
        {
            get => index;
            set
            {
                // Values at or past Count are ignored, while negative values are stored, so
                // setting -1 rewinds.
                if (points != null && value < points.Count)
                {
                    index = value;
                }
            }
        }

        public int Interval
        {
            get => interval;
            set
            {
                if (value < 10) value = 10;
                interval = value;
            }
        }


        public void Load(IPointBaseSequence<T> sequence)
        {
            points = sequence.ToList();
            index = -1;
        }
    }
}
