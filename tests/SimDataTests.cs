/*
 * Checks how xdata and automation settings set the stock and the origin of the moves, and when
 * CUTCOM writes its start and stop lines. The tests read the .cl and the stock .stl that the run
 * leaves in the job folder.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using static tests.Job;

namespace tests
{
    public class SimDataTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("M")]
        public void StockXdataSetsTheOriginOfTheMovesAndTheStockBox(string prefix)
        {
            var job = new Job();
            // Both the XDIM and MXDIM forms are run. ORIGIN/2,3,5 is expected to shift X and Y
            // only, so the end (6,3,0) comes out as (4,0,0).
            job.ToolChange("1", prefix + "XDIM/10", prefix + "YDIM/6", prefix + "ZDIM/0.75", "ORIGIN/2,3,5");
            // Feeds round half to even.
            job.Polyline("CUT", Lines("FEDRAT/250.5"), null, Line(2, 3, 0, 6, 3, 0));

            Assert.Equal(Move("MW_RELMOVE", 4, 0, 0) + "F250 BLK01 #", job.Run()[15]);
            string[] stl = File.ReadAllLines(job.Folder + "job.stl");
            // Twelve facets, two per face of the box. Its far corner is expected at the stock
            // sizes, (10,6,0.75), not moved by the origin.
            Assert.Equal(12, stl.Count(l => l.StartsWith("facet normal")));
            Assert.Contains("vertex 10.00000000 6.00000000 0.75000000", stl);
        }

        [Fact]
        public void AutomationTakesTheNestCornerAndMaterialAsStock()
        {
            var job = new Job();
            job.Plugin._InAutomation = true;
            job.Plugin._CornerOfNest_X = 1;
            job.Plugin._CornerOfNest_Y = 1;
            job.Plugin._MaterialXdim = "48";
            job.Plugin._MaterialYdim = "24";
            job.Plugin._MaterialThk = "0.75";
            job.ToolChange("1", "XDIM/10");
            job.Polyline("CUT", null, null, Line(1, 1, 0, 5, 1, 0));

            // The nest corner (1,1) is subtracted and the thickness added, so the end (5,1,0)
            // becomes (4,0,0.75). The stock is the 48 × 24 × 0.75 material, not XDIM/10.
            Assert.Equal(Move("MW_RELMOVE", 4, 0, 0.75) + "F500 BLK01 #", job.Run()[15]);
            Assert.Contains("vertex 48.00000000 24.00000000 0.75000000", File.ReadAllLines(job.Folder + "job.stl"));
        }

        [Fact]
        public void CutcomLeftStartsCompensationAndOffStopsItOnce()
        {
            var job = new Job();
            job.ToolChange("1");
            job.Polyline("CUT", Lines("CUTCOM/LEFT"), null, Line(0, 0, 0, 4, 0, 0));
            job.Text(new Point3d(4, 0, 0), null, "CUTCOM/OFF");
            job.Text(new Point3d(4, 0, 0), null, "CUTCOM/OFF");

            // The second CUTCOM/OFF is expected to add nothing, since compensation is already off.
            Assert.Equal(new[] { "MW_CC_START LEFT", Move("MW_RELMOVE", 4, 0, 0) + "F500 BLK01 #", "MW_CC_STOP", "MW_OP_END" }, job.Run().Skip(15));
        }

        [Fact]
        public void CompensationNeedsToolCompAndAnOpenOneEndsWithTheOperation()
        {
            var job = new Job();
            job.Plugin.toolDictionary.Clear();
            job.AddTool(new mw_CLFile.MWTool { Number = "1", Description = "Router bit", Diameter = 0.5, Length = 3, ToolComp = 0 });
            job.ToolChange("1");
            job.Polyline("CUT", Lines("CUTCOM/LEFT"), null, Line(0, 0, 0, 4, 0, 0));
            // A ToolComp of 0 is expected to drop the CUTCOM/LEFT.
            Assert.DoesNotContain(job.Run(), l => l.StartsWith("MW_CC"));

            job = new Job();
            job.ToolChange("1");
            job.Polyline("CUT", Lines("CUTCOM/RIGHT"), null, Line(0, 0, 0, 4, 0, 0));
            // With no CUTCOM/OFF, MW_CC_STOP is expected just before MW_OP_END.
            Assert.Equal(new[] { "MW_CC_START RIGHT", Move("MW_RELMOVE", 4, 0, 0) + "F500 BLK01 #", "MW_CC_STOP", "MW_OP_END" }, job.Run().Skip(15));
        }
    }
}
