/*
 * Holds the data the host hands mw_CLFile for one run: the tool list, the machine's heads with
 * their tools and axes, the cut blocks, and the drawing's CL entities. Each entity is an
 * RcimCLData holding a CLText or a CL2DPolyline made of CLLine and CLArc segments. All types but
 * MachineInformation and RcimCLData are structs, so a value stored in a Collection is a boxed
 * copy, separate from the local it came from. The Collections inside those structs are shared
 * references. SurfCutDataStruc has the fields the tests read back from SurfCutData after a run.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Microsoft.VisualBasic;

namespace mw_CLFile
{
    // A tool of the drawing's tool list, as the host hands it in through toolDictionary.
    public struct MWTool
    {
        public string Number;
        public string Description;
        public string ToolSimBlockName;
        public List<string> ToolAggregateToolNumbers;
        public double X;
        public double Y;
        public double Z;
        public double XOffset;
        public double YOffset;
        public double ZOffset;
        public double Diameter;
        public double CornerRadius;
        public double Length;
        public double FluteLength;
        public double ShoulderLength;
        public double TipAngle;
        public double TaperAngle;
        public int ToolType;
        /// <summary>
        /// The tests expect no MW_CC lines when this is 0, and CUTCOM compensation when it is 1.
        /// </summary>
        public int ToolComp;
    }

    public class MachineInformation
    {
        public bool HasAdapter;
        // MachineHead items keyed by head name.
        public Collection MachineHeads = new Collection();
    }

    public struct MachineHead
    {
        public string Name;
        // MachineTool items keyed by tool number.
        public Collection Tools;
        // MachineAxis items keyed by axis letter.
        public Collection Axis;
        public double Z_Shift;
    }

    public struct MachineTool
    {
        public string Number;
        /// <summary>
        /// Offsets of the tool on its head. In the saw test, X = 2 is turned by the cut block's 90°
        /// direction into +2 in Y, and Z = 1 adds 1 to every Z.
        /// </summary>
        public double X;
        public double Y;
        public double Z;
        public double Diameter;
    }

    public struct MachineAxis
    {
        public double initialvalue;
    }

    public struct CutBlkData
    {
        public Point3d strpt;
        public Point3d endpt;
        public Vector3d normal;
        public string ToolNumber;
        public string ToolName;
        public double CutDepth;
    }

    // One CL entity of the drawing: a CLText or a CL2DPolyline, with its NC lines.
    public class RcimCLData
    {
        public object cldata;
        /// <summary>
        /// NC lines, one per segment in order; null when the entity has none.
        /// </summary>
        public Collection nccode;
    }

    public struct CLText
    {
        public Point3d pt;
        public string text;
        public Collection xdata;
    }

    public struct CL2DPolyline
    {
        public string layer;
        // CLLine and CLArc items in order.
        public Collection segments;
        public Collection xdata;
    }

    public struct CLLine
    {
        public Point3d strpt;
        public Point3d endpt;
        public double len;
        public Collection xdata;
    }

    public struct CLArc
    {
        public Point3d strpt;
        public Point3d endpt;
        public double len;
        public double radius;
        // Radians.
        public double sweep;
        /// <summary>
        /// The sign sets the turn: the tests expect a negative bulge as CW and a positive one
        /// without CW.
        /// </summary>
        public double bulge;
        public Collection xdata;
    }

    public struct Stock
    {
        public Point3d Origin;
        public double XDim;
        public double YDim;
        public double ZDim;
    }

    public struct SurfCutDataStruc
    {
        public bool WorkPieceDefined;
        public string FileLoc;
        public string FileName;
        public bool metric;
    }
}
