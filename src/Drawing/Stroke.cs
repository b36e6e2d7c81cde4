using System.Collections.Generic;
using RainClassroom.Pot;

namespace Rain.Drawing
{
    /// <summary>
    /// A point of a board stroke as sent in "touchdata": position, pen size, pressure and time
    /// (UTC ticks).
    /// </summary>
    public class StrokePoint
    {
        public double x { get; set; }
        public double y { get; set; }
        public double w { get; set; }
        public double h { get; set; }
        public float p { get; set; }
        public long t { get; set; }

        public StrokePoint(double x, double y, double w, double h, float pressure, long ticks)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
            p = pressure;
            t = ticks;
        }
    }

    /// <summary>A received stroke: "write" or "erase", with its points.</summary>
    public class StrokeS
    {
        public string action { get; set; }
        public List<PotXY> collection { get; set; }
    }
}
