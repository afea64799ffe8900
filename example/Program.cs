// The host's part and no more: one router head with one tool, one cut block and the CL of a drawing
// handed to mw_CLFile, which writes the simulator's files into the folder of the first argument.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.Geometry;
using Microsoft.VisualBasic;
using mw_CLFile;

namespace example
{
    internal static class Program
    {
        /// <summary>
        /// Builds one fixed job in memory, hands it to mw_CLFile and prints the paths of the three
        /// files it is expected to write.
        /// </summary>
        private static void Main(string[] args)
        {
            // The separator is added because file paths are joined by plain concatenation, as in
            // the loop at the end: folder + file name + extension.
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "out") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);

            // The number "1" ties this tool to the head's tool key, the cut block's ToolNumber and
            // the TOOL/1 xdata. ToolComp 1 lets CUTCOM/LEFT start compensation; the tests show
            // that a ToolComp of 0 suppresses it.
            var tool = new MWTool { Number = "1", Description = "Router bit 1/2", Diameter = 0.5, Length = 3, FluteLength = 1, ToolComp = 1 };
            var head = new MachineHead { Name = "ROUTER", Tools = new Collection(), Axis = new Collection() };
            head.Tools.Add(new MachineTool { Number = "1", Diameter = 0.5 }, "1");
            // Each axis letter is the key of its MachineAxis in the head's Axis collection.
            foreach (string axis in new[] { "X", "Y", "Z" })
                head.Axis.Add(new MachineAxis(), axis);
            var machine = new MachineInformation();
            machine.MachineHeads.Add(head, head.Name);

            var cutBlocks = new Collection();
            cutBlocks.Add(new CutBlkData { strpt = new Point3d(1, 1, 1), endpt = new Point3d(5, 3, 0.5), normal = new Vector3d(0, 0, 1), ToolNumber = "1", ToolName = tool.Description, CutDepth = 0.25 });

            var cl = new Collection();
            // XDIM, YDIM and ZDIM describe a 10 × 6 × 0.75 stock box for the .stl, and TOOL/1
            // starts the operation with tool 1.
            cl.Add(Text(new Point3d(0, 0, 1.5), "T1 M6", "XDIM/10", "YDIM/6", "ZDIM/0.75", "TOOL/1"));
            // Segments on NC_INDEX are positioning moves, fed at _IndexFeedRate (1000 here).
            cl.Add(Polyline("NC_INDEX", null, null,
                Line(new Point3d(0, 0, 1.5), new Point3d(1, 1, 1.5)),
                Line(new Point3d(1, 1, 1.5), new Point3d(1, 1, 1))));
            // A clockwise half circle from (5,1) to (5,3). The chord, 2, equals the diameter, and
            // len is radius × sweep = π. The bulge −1 is tan(π/4) = 1, made negative for the
            // clockwise turn.
            var arc = new CLArc { strpt = new Point3d(5, 1, 0.5), endpt = new Point3d(5, 3, 0.5), len = Math.PI, radius = 1, sweep = Math.PI, bulge = -1 };
            // The three NC lines go one to each segment, in order, and FEDRAT/250 sets the cut
            // feed.
            cl.Add(Polyline("CUT", Lines("FEDRAT/250", "CUTCOM/LEFT"), Lines("G1 Z0.5 F250", "G1 X5", "G2 Y3 R1"),
                Line(new Point3d(1, 1, 1), new Point3d(1, 1, 0.5)),
                Line(new Point3d(1, 1, 0.5), new Point3d(5, 1, 0.5)),
                arc));
            // CUTCOM/OFF closes the compensation that the CUT polyline opened.
            cl.Add(Text(new Point3d(5, 3, 0.5), "G40", "CUTCOM/OFF"));

            var clFile = new mw_CLFile.mw_CLFile
            {
                _Machine = "Router3Axis",
                _FileLoc = folder,
                _FileName = "example",
                _IndexFeedRate = 1000,
                _MachineInformation = machine,
                toolDictionary = new Dictionary<string, Tuple<MWTool, List<List<string>>>> { { tool.Number, Tuple.Create(tool, new List<List<string>>()) } },
                _CutBlkDataCol = cutBlocks,
            };
            // Writes the files into _FileLoc. Afterwards SurfCutData holds the file name that the
            // loop prints.
            clFile.Create_MW_CL(cl);

            foreach (string extension in new[] { ".cl", ".stl", ".bat" })
                Console.WriteLine(folder + clFile.SurfCutData.FileName + extension);
        }

        private static Collection Lines(params string[] lines)
        {
            var collection = new Collection();
            foreach (string line in lines)
                collection.Add(line);
            return collection;
        }

        private static RcimCLData Text(Point3d pt, string text, params string[] xdata)
        {
            return new RcimCLData { cldata = new CLText { pt = pt, text = text, xdata = Lines(xdata) } };
        }

        private static CLLine Line(Point3d strpt, Point3d endpt)
        {
            return new CLLine { strpt = strpt, endpt = endpt, len = strpt.DistanceTo(endpt) };
        }

        private static RcimCLData Polyline(string layer, Collection xdata, Collection nccode, params object[] segments)
        {
            var polyline = new CL2DPolyline { layer = layer, segments = new Collection(), xdata = xdata };
            foreach (object segment in segments)
                polyline.segments.Add(segment);
            return new RcimCLData { cldata = polyline, nccode = nccode };
        }
    }
}
