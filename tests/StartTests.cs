/*
 * Checks a whole .cl for one operation, the .bat that starts the simulator, and the settings read
 * back through SurfCutData. The first test fixes the 15 header lines that the other test classes
 * skip.
 */
using System.IO;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using static tests.Job;

namespace tests
{
    public class StartTests
    {
        [Fact]
        public void ToolChangeAndCutPolylineMakeOneOperation()
        {
            var job = new Job();
            job.ToolChange("1");
            // Each NC line follows the '#' of its segment's block, and the positive bulge is
            // expected as R1 with no CW.
            job.Polyline("CUT", null, Lines("G1 X4", "G3 X5 Y1 R1"), Line(0, 0, 0, 4, 0, 0), Arc(4, 0, 5, 1, 1, 90, 0.414));

            Assert.Equal(new[]
            {
                "MW_UNITS_METRIC 0",
                "",
                "MW_OP_START",
                "MW_OP_NUMBER 1",
                "MW_OP_COMMENT \"Operation 1 Router bit\"",
                "MW_TOOL_NAME 1",
                "MW_TOOL_JOB 1 workpiece",
                "MW_TOOL_NUMBER 1",
                "MW_TOOL_COMMENT \"Router bit\"",
                "MW_TOOL_HLD_DEF 1.00000000 0.0 1.00000000 0.50000000",
                "MW_TOOL_ARB_DEF 0.75000000 0.0 0.75000000 0.25000000",
                "MW_TOOL_DEF_APT 0.5000000000 3.00000000 3.12500000 0.0000000000 0 0 0",
                "MW_TOOL_PROFILE_CHORDAL_TOL 0.00100000",
                "MW_TOOL_LEN_COMPENSATION 3.87500000",
                "MW_HEADERAXESNAME \"Router Machine Code<EOC>\"",
                Move("MW_RELMOVE", 4, 0, 0) + "F500 BLK01 #G1 X4",
                Move("MW_RELARCMOVE", 5, 1, 0) + "R1.00000000 F500 BLK02 #G3 X5 Y1 R1",
                "MW_OP_END",
            }, job.Run());
            // No stock was given, so no stock STL is written.
            Assert.False(File.Exists(job.Folder + "job.stl"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BatchFileStartsTheSimulatorAndDropsAStaleWorkpiece(bool workPieceDefined)
        {
            var job = new Job();
            // With false, the pre-written my job_wp.stl is expected to be deleted; with true, it
            // is expected to be kept.
            job.Plugin._WorkPieceDefined = workPieceDefined;
            // A drawing name with a space: each path is quoted so that it stays one argument.
            job.Plugin._FileName = "my job";
            File.WriteAllText(job.Folder + "my job_wp.stl", "solid wp");
            // Run is not used, because it reads job.cl and the file name here is my job.
            job.Plugin.Create_MW_CL(job.Entities);

            string[] bat = File.ReadAllLines(job.Folder + "my job.bat");
            // Each path is relative to the folder of the .bat, written as .\ followed by the file
            // name.
            Assert.Contains("if not exist \".\\my job_wp.stl\" (", bat);
            Assert.Contains("set INIMACH= -initial_machine Router", bat);
            Assert.Contains("set PARTSTL=-stl \".\\my job_wp.stl\"", bat);
            // The stock .stl takes the drawing name alone, while the workpiece adds _wp.
            Assert.Contains("set STOCK=-stock  \".\\my job.stl\"", bat);
            Assert.Contains("set SIMFILE=-mwsim  \".\\my job.cl\"", bat);
            Assert.Equal(workPieceDefined, File.Exists(job.Folder + "my job_wp.stl"));
        }

        [Fact]
        public void SurfCutDataHandsBackTheFileSettings()
        {
            var job = new Job();
            // _Metric is expected to turn the units line into MW_UNITS_METRIC 1.
            job.Plugin._Metric = true;
            job.Plugin._WorkPieceDefined = true;

            Assert.Equal("MW_UNITS_METRIC 1", job.Run()[0]);
            // FileLoc is expected to equal Folder with every '/' replaced by '\'.
            Assert.Equal(job.Folder.Replace("/", "\\"), job.Plugin.SurfCutData.FileLoc);
            Assert.Equal("job", job.Plugin.SurfCutData.FileName);
            Assert.True(job.Plugin.SurfCutData.metric);
            Assert.True(job.Plugin.SurfCutData.WorkPieceDefined);
        }
    }
}
