/*
 * Each test builds a Job from one or more heads and their machine tools, adds tools and cut
 * blocks, issues tool changes and polylines, then calls Run and checks the returned output lines.
 * Inside each test the calls follow one order: heads in the constructor, then tools, cut blocks,
 * tool changes and geometry, and Run last. The tests cover splitting operations across heads,
 * adapter mounting, tool definition lines, gang drill selection and sizing a tool from a drawing
 * block.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using mw_CLFile;
using Xunit;
using static tests.Job;

namespace tests
{
    public class ToolTests
    {
        [Fact]
        public void SecondToolChangeClosesTheOperationAndOpensTheNextOnItsHead()
        {
            // Two heads, each with its own machine tool; only the bore head's machine tool has Z =
            // 1, which the last assertion depends on.
            var job = new Job(Head("ROUTER", "XYZ", new MachineTool { Number = "1" }), Head("BORE", "XYZ", new MachineTool { Number = "2", Z = 1 }));
            job.AddTool(new MWTool { Number = "1", Description = "Router bit", Diameter = 0.5, Length = 3 });
            job.AddTool(new MWTool { Number = "2", Description = "Bore bit", Diameter = 0.25, Length = 3 });
            job.AddCutBlock("1", new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Vector3d(0, 0, 1));
            job.AddCutBlock("2", new Point3d(0, 0, 0), new Point3d(0, 4, 0), new Vector3d(0, 0, 1));
            job.ToolChange("1");
            job.Polyline("CUT", null, null, Line(0, 0, 0, 4, 0, 0));
            job.ToolChange("2");
            job.Polyline("CUT", null, null, Line(0, 0, 0, 0, 4, 0));
            string[] lines = job.Run();

            // From index 16 on, the first operation's end, two blank lines and the second
            // operation's header appear in that order; the comment line joins the operation number
            // with the tool description.
            Assert.Equal(new[] { "MW_OP_END", "", "", "MW_OP_START", "MW_OP_NUMBER 2", "MW_OP_COMMENT \"Operation 2 Bore bit\"", "MW_TOOL_NAME 2" }, lines.Skip(16).Take(7));
            // The bore head's tool sits 1 higher.
            Assert.Equal(Move("MW_RELMOVE", 0, 4, 1) + "F500 BLK01 #", lines[lines.Length - 2]);
            // Exactly two ends means the last operation is also closed after the final polyline,
            // not just the one before the tool change.
            Assert.Equal(2, lines.Count(l => l == "MW_OP_END"));
        }

        [Fact]
        public void AdapterMountsTheHeadAndTakesItsZShift()
        {
            var head = Head("ROUTER", "XYZ", new MachineTool { Number = "1" });
            // With the adapter on, this shift is expected to come back as the tool length
            // compensation, printed with eight decimals as 2.50000000.
            head.Z_Shift = 2.5;
            var job = new Job(head);
            job.Plugin._MachineInformation.HasAdapter = true;
            job.AddTool(new MWTool { Number = "1", Description = "Router bit", Diameter = 0.5, Length = 3 });
            job.AddCutBlock("1", new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Vector3d(0, 0, 1));
            job.ToolChange("1");
            job.Polyline("CUT", null, null, Line(0, 0, 0, 4, 0, 0));
            string[] lines = job.Run();

            Assert.Equal("MW_MOUNTING head_adapter ROUTER", lines[5]);
            Assert.Contains("MW_TOOL_LEN_COMPENSATION 2.50000000", lines);
        }

        /// <summary>
        /// The same 0.5 by 3 tool with TaperAngle 10 gives different definition lines: ToolType 24
        /// on a ROUTER head, and ToolType 0 on a DRILLBANK head.
        /// </summary>
        [Theory]
        [InlineData("ROUTER", 24, "MW_TOOL_DEF_APT 0.5000000000 1.41782045 0.12500000 0.0000000000 0 10.00000000 0")]
        [InlineData("DRILLBANK", 0, "MW_TOOL_DEF_APT 0.5000000000 3.00000000 3.12500000 0.0000000000 118.0 0 0")]
        public void TaperedAndDrillToolsGetTheirOwnDefinitions(string headName, int toolType, string definition)
        {
            var job = new Job(Head(headName, "XYZ", new MachineTool { Number = "1" }));
            job.AddTool(new MWTool { Number = "1", Description = "Bit", Diameter = 0.5, Length = 3, ToolType = toolType, TaperAngle = 10 });
            job.AddCutBlock("1", new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Vector3d(0, 0, 1));
            job.ToolChange("1");
            job.Polyline("CUT", null, null, Line(0, 0, 0, 4, 0, 0));

            Assert.Contains(definition, job.Run());
        }

        /// <summary>
        /// The same three-spindle bank gives all three tools for GANG/7 and tools 11 and 12 for
        /// GANG/3; adding TSLAVE13 puts 13 in place of 12.
        /// </summary>
        [Theory]
        [InlineData("GANG/7", "11 12 13", "0.5 0.375 0.25")]
        [InlineData("GANG/3", "11 12", "0.5 0.375")]
        [InlineData("GANG/7,TSLAVE13", "11 13", "0.5 0.25")]
        public void GangDrillsPickTheirAggregatesAndSlavesReplaceThem(string xdata, string numbers, string diameters)
        {
            var job = new Job(Head("DRILLBANK", "XYZ", new MachineTool { Number = "11", Diameter = 0.5 }, new MachineTool { Number = "12", Diameter = 0.375 }, new MachineTool { Number = "13", Diameter = 0.25 }));
            job.Plugin._MachineInformation.HasAdapter = true;
            job.AddTool(new MWTool { Number = "11", Description = "Drill", Diameter = 0.5, Length = 3 }, new List<string> { "12" }, new List<string> { "12", "13" });
            job.AddCutBlock("11", new Point3d(0, 0, 0), new Point3d(0, 0, -1), new Vector3d(0, 0, 1));
            job.ToolChange("11");
            // The second tool change carries the comma-split xdata, so "GANG/7,TSLAVE13" arrives
            // as two separate entries.
            job.ToolChange("11", xdata.Split(','));
            job.Polyline("CUT", null, null, Line(0, 0, 0, 0, 0, -1));
            string[] lines = job.Run();

            Assert.Equal(numbers.Split(' ').Select(n => "MW_TOOL_NUMBER " + n), lines.Where(l => l.StartsWith("MW_TOOL_NUMBER")));
            // Diameters are parsed and reprinted, so a value such as 0.5000000000 is compared as a
            // number and not by its padded text.
            Assert.Equal(diameters.Split(' '), lines.Where(l => l.StartsWith("MW_TOOL_DEF_APT")).Select(l => double.Parse(l.Split(' ')[1]).ToString()));
        }

        [Theory]
        [InlineData("SIMBLK", "MW_TOOL_DEF_APT 0.7500000000 2.50000000 2.62500000 0.0000000000 0 0 0")]
        [InlineData("NOBLOCK", "MW_TOOL_DEF_APT 0.5000000000 3.00000000 3.12500000 0.0000000000 0 0 0")]
        public void SimBlockSizesTheToolAndAMissingBlockFallsBackToItsParameters(string blockName, string definition)
        {
            // A fresh in-memory drawing holds a block SIMBLK whose two lines span 0.75 across and
            // 2.5 up, the sizes the first case expects in place of the tool's 0.5 and 3.
            var db = new Database(true, true);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                var btr = new BlockTableRecord { Name = "SIMBLK" };
                bt.Add(btr);
                btr.AppendEntity(new Line(new Point3d(0, 0, 0), new Point3d(0.75, 0, 0)));
                btr.AppendEntity(new Line(new Point3d(0.375, 0, 0), new Point3d(0.375, 2.5, 0)));
                tr.Commit();
            }
            // The job reads blocks from the working database, so it must be set before Run;
            // NOBLOCK is absent from it, so that case keeps the tool's own 0.5 and 3.
            HostApplicationServices.WorkingDatabase = db;
            var job = new Job(Head("ROUTER", "XYZ", new MachineTool { Number = "1" }));
            job.AddTool(new MWTool { Number = "1", Description = "Bit", Diameter = 0.5, Length = 3, ToolSimBlockName = blockName });
            job.AddCutBlock("1", new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Vector3d(0, 0, 1));
            job.ToolChange("1");
            job.Polyline("CUT", null, null, Line(0, 0, 0, 4, 0, 0));

            Assert.Contains(definition, job.Run());
        }
    }
}
