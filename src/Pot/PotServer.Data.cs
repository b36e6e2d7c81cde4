using System.Collections.Generic;

namespace RainClassroom.Pot
{
    /// <summary>
    /// The smart pen's data: a batch of frames (TDP) or one stroke (DrawData), in device units.
    /// </summary>
    public partial class PotServer
    {
        public class TDP
        {
            public double dev_width { get; set; }
            public double dev_height { get; set; }
            public PotPoint[][] frames { get; set; }
        }

        public class DrawData
        {
            public double dev_width { get; set; }
            public double dev_height { get; set; }
            public List<PotPoint> data_points { get; set; }
        }
    }

    /// <summary>A pen point; t is 0 for writing, 1 for erasing.</summary>
    public class PotPoint
    {
        public PotXY pt { get; set; }
        public int t { get; set; }
    }

    /// <summary>Position and pen size of a point.</summary>
    public class PotXY
    {
        public double x { get; set; }
        public double y { get; set; }
        public double w { get; set; }
        public double h { get; set; }
    }
}
