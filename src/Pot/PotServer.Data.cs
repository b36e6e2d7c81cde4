/*
 * Plain property bags that PotHelper.ReadMessage fills from one JSON line through Json.NET: a TDP
 * holds several frames of points and a DrawData one list of points, each with the device's width
 * and height; a PotPoint pairs a PotXY position and pen size with its kind t.
 */
using System.Collections.Generic;

namespace RainClassroom.Pot
{
    /// <summary>
    /// 手写板的数据：一批帧（TDP）或一笔（DrawData），单位为设备坐标。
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

    /// <summary>笔的一个点；t 为 0 是书写，1 是擦除。</summary>
    public class PotPoint
    {
        public PotXY pt { get; set; }
        public int t { get; set; }
    }

    /// <summary>点的位置和笔的大小。</summary>
    public class PotXY
    {
        public double x { get; set; }
        public double y { get; set; }
        public double w { get; set; }
        public double h { get; set; }
    }
}
