/*
 * Holds time-stamped logger samples and converts a chosen x-axis time step into seconds, both for
 * one step and for the gridline spacing. GraphPoint bundles one time value with three arrays of
 * status, value and differential flags. GraphInterval keeps the current step in Increment and
 * builds two lookup arrays in its constructor. Its getters use the step's ordinal as an index into
 * those arrays, so their order must match the GraphXIncrement declaration.
 */
using System.Windows;

namespace LoggerGraphControl
{
    public class GraphPoint
    {
        public uint PointTime;
        public string[] Status;
        public float[] PointValue;
        public bool[] IsDifferential;

        /// <summary>
        /// The constructor does not check the arrays for null or for equal length.
        /// </summary>
        public GraphPoint(uint pointtime, string[] status, float[] pointvalue, bool[] isdifferential)
        {
            Status = status;
            PointTime = pointtime;
            PointValue = pointvalue;
            IsDifferential = isdifferential;
        }
    }

    public class GraphInterval
    {
        public enum GraphXIncrement : uint
        {
            Inc_1sec,       
            Inc_10secs,     
            Inc_30secs,     
            Inc_1min,       
            Inc_10mins,     
            Inc_30mins,     
            Inc_1hour,      
        };


        public enum GraphXIncrementValue : uint
        {
            Inc_1sec_Value = 1,
            Inc_10secs_Value = 10,
            Inc_30secs_Value = 30,
            Inc_1min_Value = 1 * 60,
            Inc_10mins_Value = 10 * 60,
            Inc_30mins_Value = 30 * 60,
            Inc_1hour_Value = 1 * 3600,
        };

        /// <summary>
        /// Each grid spacing is ten or twelve steps. For example, Inc_10mins gives 12 * 600 = 7200
        /// seconds, so there is a gridline every two hours.
        /// </summary>
        public enum GraphXGridIncrementValue : uint
        {
            GridInc_1sec_Value = 10,
            GridInc_10secs_Value = 12 * 10,
            GridInc_30secs_Value = 10 * 30,
            GridInc_1min_Value = 10 * (1 * 60),
            GridInc_10mins_Value = 12 * (10 * 60),
            GridInc_30mins_Value = 12 * (30 * 60),
            GridInc_1hour_Value = 12 * (1 * 3600),
        };

        /// <summary>
        /// The getters below take the step as an argument and never read this field.
        /// </summary>
        private GraphXIncrement increment;
        private GraphXIncrementValue[] graphXIncrementValue;
        private GraphXGridIncrementValue[] graphXGridIncrementValue;

        public GraphXIncrement Increment
        {
            get { return increment; }
            set { increment = value; }
        }


        public GraphInterval(GraphXIncrement initial_increment)
        {
            graphXIncrementValue = new GraphXIncrementValue[] {GraphXIncrementValue.Inc_1sec_Value, GraphXIncrementValue.Inc_10secs_Value,
                GraphXIncrementValue.Inc_30secs_Value, GraphXIncrementValue.Inc_1min_Value, GraphXIncrementValue.Inc_10mins_Value,
                GraphXIncrementValue.Inc_30mins_Value, GraphXIncrementValue.Inc_1hour_Value };

            graphXGridIncrementValue = new GraphXGridIncrementValue[] { GraphXGridIncrementValue.GridInc_1sec_Value, GraphXGridIncrementValue.GridInc_10secs_Value,
                GraphXGridIncrementValue.GridInc_30secs_Value, GraphXGridIncrementValue.GridInc_1min_Value, GraphXGridIncrementValue.GridInc_10mins_Value,
                GraphXGridIncrementValue.GridInc_30mins_Value, GraphXGridIncrementValue.GridInc_1hour_Value };

            Increment = initial_increment;
        }

        public GraphXIncrementValue GetGraphXIncrement(GraphXIncrement interval)
        {
            // A uint cast can produce a value past Inc_1hour, such as (GraphXIncrement)9. Such a
            // value falls back to one second instead of indexing past the seven-entry array.
            if (interval >= GraphXIncrement.Inc_1sec && interval <= GraphXIncrement.Inc_1hour)
            {
                return graphXIncrementValue[(uint)interval];
            }
            return GraphXIncrementValue.Inc_1sec_Value;
        }

        public GraphXGridIncrementValue GetGraphXGridIncrement(GraphXIncrement interval)
        {
            if (interval >= GraphXIncrement.Inc_1sec && interval <= GraphXIncrement.Inc_1hour)
            {
                return graphXGridIncrementValue[(uint)interval];
            }
            // An out-of-range step gets the 10-second grid, which matches the one-second fallback
            // above.
            return GraphXGridIncrementValue.GridInc_1sec_Value;
        }
    }
}
