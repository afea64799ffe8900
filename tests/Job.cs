/*
 * Builds one plug-in run in a fresh temp folder and asserts nothing itself. The constructor sets
 * up mw_CLFile with a machine and tool and cut-block lists. AddTool and AddCutBlock fill those
 * lists, and the Text, ToolChange and Polyline helpers append CL entities to Entities in drawing
 * order. Run hands Entities to Create_MW_CL and reads back the .cl. Tests build the lines they
 * expect with Move.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.Geometry;
using Microsoft.VisualBasic;
using mw_CLFile;

namespace tests
{
    // One run of the plug-in as the host makes it: a router head with tool 1 and one cut block for
    // it, unless a test sets its own; the CL entities are added in drawing order.
    internal sealed class Job
    {
        public readonly mw_CLFile.mw_CLFile Plugin;
        public readonly Collection Entities = new Collection();
        /// <summary>
        /// A new GUID per job keeps runs apart. The trailing separator is needed because _FileLoc
        /// gets this string and file names are joined to it by concatenation, as in Run.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mw_CLFile_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public Job(params MachineHead[] heads)
        {
            Directory.CreateDirectory(Folder);
            var machine = new MachineInformation();
            // With no heads given, the default is a ROUTER head with axes X, Y and Z and tool 1 at
            // zero offsets. Its moves therefore come out at the segment ends unchanged.
            foreach (MachineHead head in heads.Length > 0 ? heads : new[] { Head("ROUTER", "XYZ", new MachineTool { Number = "1" }) })
                machine.MachineHeads.Add(head, head.Name);
            Plugin = new mw_CLFile.mw_CLFile
            {
                _Machine = "Router",
                _FileLoc = Folder,
                _FileName = "job",
                _IndexFeedRate = 1000,
                _MachineInformation = machine,
                toolDictionary = new Dictionary<string, Tuple<MWTool, List<List<string>>>>(),
                _CutBlkDataCol = new Collection(),
            };
            // Only the default job gets a tool and a cut block; tests that pass their own heads
            // add both themselves.
            if (heads.Length == 0)
            {
                AddTool(new MWTool { Number = "1", Description = "Router bit", Diameter = 0.5, Length = 3, ToolComp = 1 });
                // A +X direction and a +Z normal leave A, B and C at 0 in the expected moves.
                AddCutBlock("1", new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Vector3d(0, 0, 1));
            }
        }

        public static MachineHead Head(string name, string axes, params MachineTool[] tools)
        {
            var head = new MachineHead { Name = name, Tools = new Collection(), Axis = new Collection() };
            foreach (MachineTool tool in tools)
                head.Tools.Add(tool, tool.Number);
            foreach (char axis in axes)
                head.Axis.Add(new MachineAxis(), axis.ToString());
            return head;
        }

        public void AddTool(MWTool tool, params List<string>[] aggregates)
        {
            // Dictionary.Add throws on a duplicate number, so a test replacing the default tool 1
            // clears the dictionary first.
            Plugin.toolDictionary.Add(tool.Number, Tuple.Create(tool, new List<List<string>>(aggregates)));
        }

        public void AddCutBlock(string toolNumber, Point3d strpt, Point3d endpt, Vector3d normal)
        {
            Plugin._CutBlkDataCol.Add(new CutBlkData { strpt = strpt, endpt = endpt, normal = normal, ToolNumber = toolNumber });
        }

        public static Collection Lines(params string[] lines)
        {
            var collection = new Collection();
            foreach (string line in lines)
                collection.Add(line);
            return collection;
        }

        public void Text(Point3d pt, Collection nccode, params string[] xdata)
        {
            Entities.Add(new RcimCLData { cldata = new CLText { pt = pt, text = "", xdata = Lines(xdata) }, nccode = nccode });
        }

        public void ToolChange(string number, params string[] xdata)
        {
            var lines = new List<string> { "TOOL/" + number };
            lines.AddRange(xdata);
            // TOOL/number comes first, then any extra xdata, so ToolChange("1", "XDIM/10") gives
            // TOOL/1 and XDIM/10. With no NC lines it adds no move line, so a run's moves start
            // right after the 15 header lines.
            Text(new Point3d(0, 0, 2), null, lines.ToArray());
        }

        public void Polyline(string layer, Collection xdata, Collection nccode, params object[] segments)
        {
            var polyline = new CL2DPolyline { layer = layer, segments = new Collection(), xdata = xdata };
            foreach (object segment in segments)
                polyline.segments.Add(segment);
            Entities.Add(new RcimCLData { cldata = polyline, nccode = nccode });
        }

        public static CLLine Line(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            var strpt = new Point3d(x1, y1, z1);
            var endpt = new Point3d(x2, y2, z2);
            return new CLLine { strpt = strpt, endpt = endpt, len = strpt.DistanceTo(endpt) };
        }

        public static CLArc Arc(double x1, double y1, double x2, double y2, double radius, double sweepDegrees, double bulge)
        {
            // Arcs lie at Z 0, len stays 0, and the sweep goes from degrees to radians: 270 gives
            // 3π/2 ≈ 4.712.
            return new CLArc { strpt = new Point3d(x1, y1, 0), endpt = new Point3d(x2, y2, 0), radius = radius, sweep = sweepDegrees * Math.PI / 180, bulge = bulge };
        }

        // Runs the plug-in and returns the lines of the .cl it wrote.
        public string[] Run()
        {
            // Run reads job.cl, so a test that changes _FileName calls Create_MW_CL itself.
            Plugin.Create_MW_CL(Entities);
            return File.ReadAllLines(Folder + "job.cl");
        }

        // A move line as mw_Motion writes it.
        public static string Move(string cmd, double x, double y, double z, double a = 0, double b = 0, double c = 0)
        {
            // Move("MW_RELMOVE", 4, 0, 0) gives "MW_RELMOVE X4.00000000 Y0.00000000 Z0.00000000
            // A0.00000000 B0.00000000 C0.00000000 ", and each test appends the feed, block number
            // and NC text.
            return cmd + " X" + x.ToString("F8") + " Y" + y.ToString("F8") + " Z" + z.ToString("F8") + " A" + a.ToString("F8") + " B" + b.ToString("F8") + " C" + c.ToString("F8") + " ";
        }
    }
}
