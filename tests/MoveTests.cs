/*
 * Checks the move lines Create_MW_CL writes for texts, index and cut polylines, arcs, saws, and
 * tilted or five-axis heads. Most tests compare lines from index 15, the first after the header
 * that a tool change writes. A job without a tool change has only the units line and a blank, so
 * its moves start at index 2.
 */
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using mw_CLFile;
using Xunit;
using static tests.Job;

namespace tests
{
    public class MoveTests
    {
        [Fact]
        public void TextNcLinesBecomeZeroFeedBlocksAtTheTextPoint()
        {
            var job = new Job();
            job.Text(new Point3d(1, 2, 3), Lines("N1", "N2", "N3", "N4", "N5", "N6", "N7", "N8", "N9", "N10", "N11"));
            string[] lines = job.Run();

            // The first and last NC lines sit at the text point, and those between are lifted
            // 0.0001 in Z. All are F0 and numbered BLK01 to BLK11 in order.
            Assert.Equal(Move("MW_RELMOVE", 1, 2, 3) + "F0 BLK01 #N1", lines[2]);
            Assert.Equal(Move("MW_RELMOVE", 1, 2, 3.0001) + "F0 BLK02 #N2", lines[3]);
            Assert.Equal(Move("MW_RELMOVE", 1, 2, 3.0001) + "F0 BLK10 #N10", lines[11]);
            Assert.Equal(Move("MW_RELMOVE", 1, 2, 3) + "F0 BLK11 #N11", lines[12]);

            job = new Job();
            // With _DisplayCLOnly the text's lines are left out, leaving only the units line and a
            // blank.
            job.Plugin._DisplayCLOnly = true;
            job.Text(new Point3d(1, 2, 3), Lines("N1"));
            Assert.Equal(new[] { "MW_UNITS_METRIC 0", "" }, job.Run());
        }

        [Fact]
        public void IndexLayerMovesRapidWithRampAndOtherLayersFeed()
        {
            var job = new Job();
            job.ToolChange("1");
            // The move across at Z 2 is expected at _IndexFeedRate, F1000. The drop to 1.75 is
            // expected at F250, and the last 0.0001 down at F1.
            job.Polyline("NC_INDEX", null, null, Line(0, 0, 2, 2, 0, 2), Line(2, 0, 2, 2, 0, 1.75), Line(2, 0, 1.75, 2, 0, 1.7499));
            job.Polyline("CUT", null, null, Line(2, 0, 0, 4, 0, 0));
            string[] lines = job.Run();

            Assert.Equal(Move("MW_RELMOVE", 2, 0, 2) + "F1000 BLK01 #", lines[15]);
            Assert.Equal(Move("MW_RELMOVE", 2, 0, 1.75) + "F250 BLK02 #", lines[16]);
            Assert.Equal(Move("MW_RELMOVE", 2, 0, 1.7499) + "F1 BLK03 #", lines[17]);
            // No FEDRAT was given, and the CUT line is expected at F500.
            Assert.Equal(Move("MW_RELMOVE", 4, 0, 0) + "F500 BLK04 #", lines[18]);
        }

        [Fact]
        public void ArcsTakeTheirRadiusSignDirectionOrALineAndDegenerateOnesAreSkipped()
        {
            var job = new Job();
            job.ToolChange("1");
            // The first arc (negative bulge, 270° sweep) is expected as R-1 CW. The second (radius
            // 0.01) is expected as a straight move to its end. The third (0.0005 long) gives no
            // line, so BLK04 never appears; Skip(16) passes the header and the line's BLK01.
            job.Polyline("CUT", null, null, Line(0, 0, 0, 4, 0, 0),
                Arc(4, 0, 5, -1, 1, 270, -2.414),
                Arc(5, -1, 5.01, -1, 0.01, 90, 1),
                Arc(5.01, -1, 5.0105, -1, 1, 1, 1));
            string[] lines = job.Run();

            Assert.Equal(new[]
            {
                Move("MW_RELARCMOVE", 5, -1, 0) + "R-1.00000000 CW F500 BLK02 #",
                Move("MW_RELMOVE", 5.01, -1, 0) + "F500 BLK03 #",
                "MW_OP_END",
            }, lines.Skip(16));
        }

        [Fact]
        public void SurplusNcLinesStackAtTheFirstSegmentEnd()
        {
            var job = new Job();
            job.ToolChange("1");
            // All three NC lines sit at the segment end (4,0,0), with the middle one lifted
            // 0.0001, as with a text's lines.
            job.Polyline("CUT", null, Lines("N1", "N2", "N3"), Line(0, 0, 0, 4, 0, 0));

            Assert.Equal(new[]
            {
                Move("MW_RELMOVE", 4, 0, 0) + "F500 BLK01 #N1",
                Move("MW_RELMOVE", 4, 0, 0.0001) + "F500 BLK02 #N2",
                Move("MW_RELMOVE", 4, 0, 0) + "F500 BLK03 #N3",
                "MW_OP_END",
            }, job.Run().Skip(15));
        }

        [Fact]
        public void SawFollowsEachLineAndTurnsItsOffsetsByTheCutBlockDirection()
        {
            // The tool's X = 2, turned by the cut block's 90° direction, becomes +2 in Y, and Z =
            // 1 adds 1. So the first line's end (3,0,0) is expected at (3,2,1) with C0, and the
            // second's end (3,5,0) at (3,7,1) with C90.
            var job = new Job(Head("SAW", "XYZC", new MachineTool { Number = "S1", X = 2, Z = 1 }));
            job.AddTool(new MWTool { Number = "S1", Description = "Saw blade", Diameter = 8, Length = 0.125 });
            job.AddCutBlock("S1", new Point3d(0, 0, 0), new Point3d(0, 5, 0), new Vector3d(0, 0, 1));
            job.ToolChange("S1");
            job.Polyline("CUT", null, null, Line(0, 0, 0, 3, 0, 0), Line(3, 0, 0, 3, 5, 0), Line(3, 5, 0, 3, 0, 0));

            Assert.Equal(new[]
            {
                Move("MW_RELMOVE", 3, 2, 1, c: 0) + "F500 BLK01 #",
                Move("MW_RELMOVE", 3, 7, 1, c: 90) + "F500 BLK02 #",
                // 270 degrees folds to 90: the blade cuts both ways.
                Move("MW_RELMOVE", 3, 2, 1, c: 90) + "F500 BLK03 #",
                "MW_OP_END",
            }, job.Run().Skip(15));
        }

        [Theory]
        [InlineData("XYZAC", 1, 0, 90, 0, 90)]
        [InlineData("XYZB", -1, 0, 0, -90, 270)]
        public void TiltedCutBlockSetsTheRotaryAxes(string axes, double nx, double ny, double a, double b, double c)
        {
            // A +X normal on an XYZAC head is expected as A90 C90, and a −X normal on an XYZB head
            // as B−90 C270. The tool has no offsets, so the position stays (4,0,0).
            var job = new Job(Head("ROUTER5", axes, new MachineTool { Number = "1" }));
            job.AddTool(new MWTool { Number = "1", Description = "Router bit", Diameter = 0.5, Length = 3 });
            job.AddCutBlock("1", new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Vector3d(nx, ny, 0));
            job.ToolChange("1");
            job.Polyline("CUT", null, null, Line(0, 0, 0, 4, 0, 0));

            Assert.Equal(Move("MW_RELMOVE", 4, 0, 0, a, b, c) + "F500 BLK01 #", job.Run()[15]);
        }

        [Theory]
        [InlineData(false, "TOOL_IJK/0;1;1", "", -45, -45, 0)]
        [InlineData(true, "4TH_AXIS/30", "5TH_AXIS/45", 45, 0, 30)]
        public void FiveAxisXdataSetsTheRotaryAxes(bool nutated, string first, string second, double a, double b, double c)
        {
            var job = new Job(Head("ROUTER5", "XYZAC", new MachineTool { Number = "1", Z = 1 }));
            job.AddTool(new MWTool { Number = "1", Description = "Router bit", Diameter = 0.5, Length = 3 });
            // A tilted block: with 5-axis output the xdata, not the normal, sets the axes.
            job.AddCutBlock("1", new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Vector3d(1, 0, 0));
            // With Axis5On, TOOL_IJK/0;1;1 is expected as A−45 B−45 C0. With NutatedAngles,
            // 4TH_AXIS/30 and 5TH_AXIS/45 are expected as C30 and A45. In both cases the tool's Z
            // = 1 shows as Z 1.
            job.Plugin.Axis5On = true;
            job.Plugin.NutatedAngles = nutated;
            job.ToolChange("1");
            job.Polyline("CUT", Lines(first, second), null, Line(0, 0, 0, 4, 0, 0));
            // No tool change follows the axis lines, so the next polyline keeps the head's tool offset.
            job.Polyline("CUT", null, null, Line(4, 0, 0, 8, 0, 0));
            string[] lines = job.Run();

            Assert.Equal(Move("MW_RELMOVE", 4, 0, 1, a, b, c) + "F500 BLK01 #", lines[15]);
            // The second polyline has no xdata, yet it is expected with the same A, B and C.
            Assert.Equal(Move("MW_RELMOVE", 8, 0, 1, a, b, c) + "F500 BLK02 #", lines[16]);
        }
    }
}
