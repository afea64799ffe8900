/*
 * Builds a CL text file of MW_ commands from a drawing's CL entities, along with a stock STL and a
 * batch file for the simulator. Create_MW_CL sets the units and the first head, sends each text or
 * polyline entity to its handler, closes the last open operation and writes the collected lines in
 * order. GetCutBlkData takes a motion point and works through the queued cut blocks in
 * _CutBlkDataCol. It picks the head that holds the block's tool and aggregate tools, sets the
 * rotary axis values and tool offsets, and adds operation-start and tool-definition lines whenever
 * the tool or head changes. The methods share state only through the private fields, so the order
 * of calls matters: SetupTool must run before the head search, and the axis values must be set
 * before the saw offsets are computed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace mw_CLFile {
    public partial class mw_CLFile {
        // Set by the host before a run.
        public string _Machine;
        // A folder, ending in its separator.
        public string _FileLoc;
        // Without extension.
        public string _FileName;
        /// <summary>
        /// Selects _Units in Create_MW_CL: true gives 25.4, false gives 1.
        /// </summary>
        public bool _Metric;
        public double _IndexFeedRate;
        public MachineInformation _MachineInformation;
        // A tool number, or a tool name, to the tool and its lists of aggregate tool numbers.
        public Dictionary<string, Tuple<MWTool, List<List<string>>>> toolDictionary;
        // CutBlkData items in cut order.
        public Collection _CutBlkDataCol;
        public bool _StockDefined;
        public bool _WorkPieceDefined;
        public bool _InAutomation;
        public double _CornerOfNest_X;
        public double _CornerOfNest_Y;
        public double _CornerOfNest_Z;
        public string _MaterialXdim;
        public string _MaterialYdim;
        public string _MaterialThk;
        public bool _DisplayCLOnly;
        public bool Axis5On;
        public bool NutatedAngles;
        // Handed back after a run.
        public SurfCutDataStruc SurfCutData;

        /// <summary>
        /// Scale factor for fixed inch distances, 1 for inch and 25.4 for metric. It sets the 0.001
        /// point-match tolerance (0.0254 mm in metric) and the 1-unit rapid ramp length.
        /// </summary>
        private double _Units;
        /// <summary>
        /// Lines of the CL file in output order; Create_MW_CL writes each item on its own line.
        /// </summary>
        private Collection _MWCLDataCol;
        private MWTool _CurrentTool;
        /// <summary>
        /// Tool of the last emitted operation. A block whose tool number equals it does not trigger
        /// a new tool setup.
        /// </summary>
        private MWTool _LastTool;
        private MachineHead _CurrentHead;
        /// <summary>
        /// Head of the previous cut block; a null Name means no block has been taken yet.
        /// </summary>
        private MachineHead _PreviousHead;
        /// <summary>
        /// Head tool number, or "Drill", written in the MW_TOOL_NAME and MW_TOOL_JOB lines.
        /// </summary>
        private string _CutterType;
        /// <summary>
        /// Holder and arbor factors are nonzero only while a tool definition is being built;
        /// GetCutBlkData sets them to 0 afterwards.
        /// </summary>
        private double _HolderFactor;
        private double _ArborFactor;
        /// <summary>
        /// Tool diameters keyed by tool number, one entry for each number.
        /// </summary>
        private Collection _DrillDiameters;
        /// <summary>
        /// Compared with "RAPID" to decide when a move reaches the next cut block.
        /// </summary>
        private string _MotionMode;
        private int _FeedRate;
        private int _RapidRate;
        /// <summary>
        /// Counts up by one after each operation start. A value above 1 means an operation is open
        /// and must be closed before the next one or at the end.
        /// </summary>
        private int _OperationNumber;
        private int _BlkNumber;
        /// <summary>
        /// Set to "0" after an operation end.
        /// </summary>
        private string _Zero;
        private int _Decs;
        /// <summary>
        /// Numeric format string for every coordinate and axis value written.
        /// </summary>
        private string _DecsStr;
        private double _Tol;
        /// <summary>
        /// Rotary axis values in degrees, set for each cut block from its normal and the head's
        /// axes.
        /// </summary>
        private double _Aaxis;
        private double _Baxis;
        private double _Caxis;
        private bool _FourAxisCut;
        /// <summary>
        /// Set once by ChangeView when a block uses aggregate tools.
        /// </summary>
        private bool _InPlanView;
        // A Point3d, or nothing before the first entity.
        private object _LastPt;
        /// <summary>
        /// Each entity's start and end point.
        /// </summary>
        private Point3d _LastStrPt;
        private Point3d _LastEndPt;
        private string lastMove = "";
        private string lastMoveType;
        /// <summary>
        /// True at the start of a run. It makes GetCutBlkData take the first queued block and emit
        /// an operation even when the tool is unchanged, and is cleared once that operation starts.
        /// </summary>
        private bool _CutBlksStart;
        /// <summary>
        /// True from taking a block until its operation lines are emitted. While it is true, the
        /// point-matching tests that move on within a block are skipped.
        /// </summary>
        private bool _OnStartOfCutBlk;
        /// <summary>
        /// Whether a second queued block exists; _NextCutBlkStrPt then holds its start.
        /// </summary>
        private bool _NextCutBlkAvailable;
        private Point3d _CutBlkStrPt;
        private Point3d _CutBlkEndPt;
        private Point3d _NextCutBlkStrPt;
        private double _CutDepth;
        /// <summary>
        /// Set whenever GetCutBlkData emits operation start lines.
        /// </summary>
        private bool operationRowsInserted;
        /// <summary>
        /// Side text, LEFT or RIGHT in any case, read by CutterComp.
        /// </summary>
        private string _CutComp = "";
        private bool _CutCompOn;
        /// <summary>
        /// True between an MW_CC_START line and the MW_CC_STOP that ends it.
        /// </summary>
        private bool _CutCompInProgress;
        private string _LastCutCompOutput = "";
        /// <summary>
        /// Flags read and cleared by SetupTool; the last two select aggregate lists from binary
        /// drill or slave data.
        /// </summary>
        private bool _ToolChangeRequired;
        private bool _BinaryDrillChangeRequired;
        private bool _SlaveDrillChangeRequired;
        /// <summary>
        /// Two keys tried in toolDictionary: Item1 with "TOOL" removed, then Item2.
        /// </summary>
        private Tuple<string, string> _PrevToolXData = Tuple.Create("", "");
        /// <summary>
        /// Integer text read as a bit mask of active drills.
        /// </summary>
        private string binaryDrills = "";
        private string _PrevBinaryDrills = "";
        private List<string> slaveData;
        private string xDataDepth;
        /// <summary>
        /// Origin and sizes copied into _Stock by DefineStock. Motion coordinates are measured from
        /// _ORIGIN.
        /// </summary>
        private Point3d _ORIGIN;
        private double _XDIM;
        private double _YDIM;
        private double _ZDIM;
        private Stock _Stock;
        private string _quote = "\"";

        // Subroutine to Output Operation Cutblock Motion in OP table.
        private void GetCutBlkData(Point3d pt)
        {
            // hChange means the tool setup must be checked, headChange means the head differs from
            // the last block's, and loc is the 1-based index of the block taken on this call, 0 if
            // none.
            bool hChange = false;
            bool headChange = false;
            int loc;
            loc = 0;

            // If a tool change is needed, set boolean that setup is needed and set up the tool.
            if (_ToolChangeRequired)
            {
                // A pending tool change switches _CurrentTool and makes the first branch below
                // take the front block.
                hChange = true;
                SetupTool();
            }

            // If cutblock is in progress or boolean that setup is required is set, use the cutblkdata collection
            // first element
            if ((_CutBlksStart | hChange) & _CutBlkDataCol.Count > 0)
            {
                // At run start or after a tool change, the front of the queue becomes the current
                // block. Collection is 1-based, so item 2 is the block after it.
                loc = 1;
                CutBlkData b = (CutBlkData)(_CutBlkDataCol[1] ?? default(CutBlkData));
                _OnStartOfCutBlk = true;
                _CutBlkStrPt = b.strpt;
                _CutBlkEndPt = b.endpt;
                // If a next cutblk is available, obtain cblk data and store in c, set available flag true and set
                // next cutblk start point, if there isn't a next cutblk in cutblock data collection set avaialable flag 
                // to false.
                if (_CutBlkDataCol.Count > 1)
                {
                    CutBlkData c = (CutBlkData)(_CutBlkDataCol[2] ?? default(CutBlkData));
                    _NextCutBlkAvailable = true;
                    _NextCutBlkStrPt = c.strpt;
                }
                else
                {
                    _NextCutBlkAvailable = false;
                }
            }
            // If a next cutblock is available, current motion mode is rapid, current point being processed is
            // equal to the cutblock strt point within a tolerance and the tool used in the next cutblock is the
            // same as the current tool, flag to enable switching to next cutblock is set (OnStartOfCutBlk)
            // obtain next cutblk data from collection into b, set endpt and strpt and if there is a next cutblock available
            // store it in c amd set the nextcutblock available flag.- blk number/toolnumber/toolname.
            else if (Conversions.ToBoolean(Operators.AndObject(_NextCutBlkAvailable & Operators.CompareString(_MotionMode, "RAPID", false) == 0 & pt.DistanceTo(_NextCutBlkStrPt) < 0.001 * _Units, _CutBlkDataCol.Count > 0 && Conversions.ToBoolean(Operators.OrObject(Operators.CompareObjectEqual(NewLateBinding.LateGet(_CutBlkDataCol[1], null, "ToolNumber", new object[0], null, null, null), _CurrentTool.Number, false), Operators.CompareObjectEqual(NewLateBinding.LateGet(_CutBlkDataCol[1], null, "toolName", new object[0], null, null, null), _CurrentTool.Description, false))))))
            {
                // Moves to the front block when a rapid reaches the next block's start within
                // 0.001 * _Units and the front block's ToolNumber or toolName (read late-bound)
                // matches the current tool.
                loc = 1;
                _OnStartOfCutBlk = true;
                CutBlkData b = (CutBlkData)(_CutBlkDataCol[1] ?? default(CutBlkData));
                _CutBlkStrPt = b.strpt;
                _CutBlkEndPt = b.endpt;
                if (_CutBlkDataCol.Count > 1)
                {
                    CutBlkData c = (CutBlkData)(_CutBlkDataCol[2] ?? default(CutBlkData));
                    _NextCutBlkAvailable = true;
                    _NextCutBlkStrPt = c.strpt;
                }
                else
                {
                    _NextCutBlkAvailable = false;
                }
            }
            // If there is a next cadident available need to check when it is the right time to switch to the next cutblock.
            else if (_NextCutBlkAvailable)
            {
                // A point repeating _LastPt that is not the block end takes no block. With no
                // _LastPt, the distance is measured to the origin.
                if (!_OnStartOfCutBlk & pt.DistanceTo(((_LastPt is object) ? (Point3d)_LastPt : new Point3d())) < 0.001 * _Units & !(pt.DistanceTo(_CutBlkEndPt) < 0.001 * _Units))
                {
                    loc = 0;
                }
                else if (Conversions.ToBoolean(Operators.AndObject(!_OnStartOfCutBlk & pt.DistanceTo(_CutBlkEndPt) < 0.001 * _Units, _CutBlkDataCol.Count > 0 && Conversions.ToBoolean(Operators.OrObject(Operators.CompareObjectEqual(NewLateBinding.LateGet(_CutBlkDataCol[1], null, "ToolNumber", new object[0], null, null, null), _CurrentTool.Number, false), Operators.CompareObjectEqual(NewLateBinding.LateGet(_CutBlkDataCol[1], null, "toolName", new object[0], null, null, null), _CurrentTool.Description, false))))))
                {
                    // Reaching the current block's end with a matching tool at the front takes
                    // that block. Any other point leaves loc at 0.
                    loc = 1;
                    _OnStartOfCutBlk = true;
                    CutBlkData b = (CutBlkData)(_CutBlkDataCol[1] ?? default(CutBlkData));
                    _CutBlkStrPt = b.strpt;
                    _CutBlkEndPt = b.endpt;
                    if (_CutBlkDataCol.Count > 1)
                    {
                        CutBlkData c = (CutBlkData)(_CutBlkDataCol[2] ?? default(CutBlkData));
                        _NextCutBlkAvailable = true;
                        _NextCutBlkStrPt = c.strpt;
                    }
                    else
                    {
                        _NextCutBlkAvailable = false;
                    }
                }
            }
            else
            {
                // With no next block known, nothing is taken on this or later calls until
                // _CutBlksStart or a tool change.
                _NextCutBlkAvailable = false;
                loc = 0;
            }

            // Drill change required
            if (_BinaryDrillChangeRequired | _SlaveDrillChangeRequired)
            {
                // Binary or slave drill data switches the aggregate list through SetupTool and
                // forces the tool-set comparison below.
                SetupTool();
                hChange = true;
            }

            // If cutblock was obtained, store in temporary lists the tools to be used for the cut block
            if (loc != 0)
            {
                var toolNums = new List<string>();
                var curNums = new List<string>();
                MachineHead head = default(MachineHead);
                // loc is only ever 0 or 1, so this is always the front block.
                CutBlkData b = (CutBlkData)(_CutBlkDataCol[loc] ?? default(CutBlkData));
                _CutDepth = b.CutDepth;

                // Remove cutblock data from collection
                if (Operators.CompareString(b.ToolNumber, _CurrentTool.Number, false) == 0)
                {
                    // A block is removed only when its tool number equals the current tool's.
                    // Otherwise it stays at index 1 and is read again on later calls.
                    _CutBlkDataCol.Remove(loc);
                }

                // Load start point of cut blk from collection and get tool number and potential aggregate tools 
                // used in the cut block
                Point3d strt = b.strpt;
                // Without an adapter, aggregate numbers are dropped, so heads are matched on the
                // base tool alone.
                if (!_MachineInformation.HasAdapter)
                {
                    _CurrentTool.ToolAggregateToolNumbers = null;
                }

                string baseNumber = b.ToolNumber;
                List<string> aggrNums = _CurrentTool.ToolAggregateToolNumbers;
                // Only the plan-view flag is set; aggregate tools do not change anything else
                // here.
                if (!Information.IsNothing(aggrNums) & !_InPlanView)
                {
                    ChangeView();
                }
                toolNums.Add(baseNumber);
                if (!Information.IsNothing(aggrNums))
                {
                    foreach (var number in aggrNums)
                        // Add parameters to the temporary list
                        toolNums.Add(number);
                }
                // Obtain current tool number and aggregate tool numbers in current tool
                if (Information.IsNothing(_CurrentTool.Number) || Operators.CompareString(_CurrentTool.Number, "", false) == 0)
                {
                    // With no current tool number the setup is always emitted.
                    hChange = true;
                }
                else
                {
                    // hChange is set when the two number sets differ in either direction. For
                    // example, block tool 7 and current tool 3 with aggregate 31 give {7,31} and
                    // {3,31}; 3 is missing from the block's set, so hChange is set.
                    curNums.Add(_CurrentTool.Number);
                    if (!Information.IsNothing(_CurrentTool.ToolAggregateToolNumbers))
                    {
                        foreach (var number in _CurrentTool.ToolAggregateToolNumbers)
                            curNums.Add(number);
                    }
                    foreach (var number in curNums)
                    {
                        if (!toolNums.Contains(number))
                        {
                            hChange = true;
                            break;
                        }
                    }

                    if (!hChange)
                    {
                        foreach (var number in toolNums)
                        {
                            if (!curNums.Contains(number))
                            {
                                hChange = true;
                                break;
                            }
                        }
                    }
                }

                // Check if tool change is required
                // Find the head that holds the cut block's tool and all of the aggregate tools
                Collection heads = _MachineInformation.MachineHeads;
                // First fit: the lowest-indexed head whose Tools contain every number in toolNums,
                // or 0 if no head has them all.
                int curHead = 0;

                int loopTo = heads.Count;
                for (int loc0 = 1; loc0 <= loopTo; loc0++)
                {
                    head = (MachineHead)(heads[loc0] ?? default(MachineHead));
                    bool toolExists = true;

                    foreach (string toolNumber in toolNums)
                    {
                        bool matchingToolNumber = false;

                        foreach (MachineTool tool in head.Tools)
                        {
                            if (Operators.CompareString(toolNumber, tool.Number, false) == 0)
                            {
                                matchingToolNumber = true;
                                break;
                            }
                        }

                        if (!matchingToolNumber)
                        {
                            toolExists = false;
                            break;
                        }
                    }

                    if (toolExists)
                    {
                        curHead = loc0;
                        break;
                    }
                }

                // Fallbacks when no head holds the tools. Without an adapter, head 1 is used. A
                // vertical normal (|Z| within 0.01 of 1) without 5-axis picks the first 3-axis
                // head with a tool at X 0, Y 0. Otherwise the first head with more than three axes
                // and such a tool is picked; head 1 is used if none is found.
                if (curHead == 0)
                {
                    if (!_MachineInformation.HasAdapter)
                    {
                        curHead = 1;
                    }
                    else if (Math.Abs(Math.Abs(b.normal.Z) - 1d) < .01 & !Axis5On)
                    {
                        bool toolExists = false;
                        curHead = 1;
                        int loopTo1 = heads.Count;
                        for (int loc0 = 1; loc0 <= loopTo1; loc0++)
                        {
                            head = (MachineHead)(heads[loc0] ?? default(MachineHead));
                            if (head.Axis.Count == 3)
                            {
                                foreach (MachineTool tool in head.Tools)
                                {
                                    if (tool.X == 0d & tool.Y == 0d)
                                    {
                                        curHead = loc0;
                                        toolExists = true;
                                        break;
                                    }
                                }
                            }

                            if (toolExists)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        bool toolExists = false;
                        curHead = 1;
                        int loopTo2 = heads.Count;
                        for (int loc0 = 1; loc0 <= loopTo2; loc0++)
                        {
                            head = (MachineHead)(heads[loc0] ?? default(MachineHead));
                            if (head.Axis.Count > 3)
                            {
                                foreach (MachineTool tool in head.Tools)
                                {
                                    if (tool.X == 0d & tool.Y == 0d)
                                    {
                                        curHead = loc0;
                                        toolExists = true;
                                        break;
                                    }
                                }
                            }

                            if (toolExists)
                            {
                                break;
                            }
                        }
                    }

                    _CurrentHead = (MachineHead)(heads[curHead] ?? default(MachineHead));
                }
                else
                {
                    _CurrentHead = (MachineHead)(heads[curHead] ?? default(MachineHead));
                }

                // If current header requires setup or is different to current header used, required setup
                if (Information.IsNothing(_PreviousHead.Name))
                {
                    // The first block taken always counts as a head change.
                    headChange = true;
                }
                else if (Operators.CompareString(_PreviousHead.Name, _CurrentHead.Name, false) != 0)
                {
                    headChange = true;
                }

                // Saved here so the next block is compared with this head, whether or not an
                // operation is emitted.
                _PreviousHead = _CurrentHead;

                // Obtain the normal (Z line of cutblk motions in cutblock)
                Vector3d n = b.normal;

                // A tilted normal without 5-axis is rounded to -1, 0 or 1 per component. For
                // example, (0.98, 0.2, 0) rounds to (1, 0, 0). The head's axis letters then decide
                // which of A, B and C are set.
                if (Math.Abs(Math.Abs(n.Z) - 1d) > .01 & !Axis5On)
                {
                    double nX = Math.Round(n.X);
                    double nY = Math.Round(n.Y);
                    double nZ = Math.Round(n.Z);
                    _FourAxisCut = false;
                    // A normal that rounds to all zeros leaves the axis values unchanged.
                    if (!(nX == 0d & nY == 0d & nZ == 0d))
                    {
                        // A rounded Z of 1 needs a Z component of at least 0.5 (0.5 itself rounds
                        // to 0). Only blocks tilted further than that get tilt values.
                        if (nZ != 1d)
                        {
                            if (_CurrentHead.Axis.Contains("A") & _CurrentHead.Axis.Contains("C"))
                            {
                                if (nX == 1d)
                                {
                                    _Aaxis = 90d;
                                    _Caxis = 90d;
                                }
                                else if (nX == -1d)
                                {
                                    _Aaxis = 90d;
                                    _Caxis = 90d;
                                }

                                if (nY == 1d)
                                {
                                    _Aaxis = 90d;
                                    _Caxis = 0d;
                                }
                                else if (nY == -1d)
                                {
                                    _Aaxis = 90d;
                                    _Caxis = 0d;
                                }
                            }
                            else if (_CurrentHead.Axis.Contains("Z") & _CurrentHead.Axis.Contains("B"))
                            {
                                if (nX == 1d)
                                {
                                    _Baxis = 90d;
                                }
                                else if (nX == -1d)
                                {
                                    _Baxis = -90d;
                                }
                            }
                            else if (_CurrentHead.Axis.Contains("Z") & _CurrentHead.Axis.Contains("A"))
                            {
                                if (nY == 1d)
                                {
                                    _Aaxis = -90d;
                                }
                                else if (nY == -1d)
                                {
                                    _Aaxis = 90d;
                                }
                            }
                            else if (_CurrentHead.Axis.Contains("B") & _CurrentHead.Axis.Contains("C"))
                            {
                                if (nX == 1d)
                                {
                                    _Baxis = -90d;
                                    _Caxis = 0d;
                                }
                                else if (nX == -1d)
                                {
                                    _Baxis = 90d;
                                    _Caxis = 0d;
                                }

                                if (nY == 1d)
                                {
                                    _Baxis = 90d;
                                    _Caxis = 90d;
                                }
                                else if (nY == -1d)
                                {
                                    _Baxis = -90d;
                                    _Caxis = -90d;
                                }
                            }

                            // C is finally set from the normal's XY direction plus 90 degrees,
                            // replacing any C set above. For example, (0.98, 0.2, 0) gives about
                            // 11.53 + 90 = 101.53, and (0, 1, 0) gives 180.
                            _Caxis = Math.Atan2(n.Y, n.X) * 57.29577951308232d + 90d;
                        }
                        else
                        {
                            // For example, a normal of (0.44, 0, 0.9) rounds Z to 1 and zeroes all
                            // three axes.
                            _Aaxis = 0d;
                            _Baxis = 0d;
                            _Caxis = 0d;
                        }
                    }
                }
                else if (_CurrentHead.Name.ToUpper().Contains("SAW"))
                {
                    // Saw heads: C follows the block's direction in XY. The head's A or B axis
                    // keeps its initial value and the other is zeroed.
                    _FourAxisCut = false;
                    _Caxis = SawCutAngle();
                    if (_CurrentHead.Axis.Contains("A"))
                    {
                        MachineAxis axis = (MachineAxis)(_CurrentHead.Axis["A"] ?? default(MachineAxis));
                        _Aaxis = axis.initialvalue;
                        _Baxis = 0d;
                    }
                    else if (_CurrentHead.Axis.Contains("B"))
                    {
                        MachineAxis axis = (MachineAxis)(_CurrentHead.Axis["B"] ?? default(MachineAxis));
                        _Baxis = axis.initialvalue;
                        _Aaxis = 0d;
                    }
                    else
                    {
                        _Aaxis = 0d;
                        _Baxis = 0d;
                    }
                }
                else if (_CurrentHead.Axis.Count >= 4)
                {
                    // A head with four or more axes on a vertical cut runs with all axes at 0 and
                    // _FourAxisCut set.
                    _FourAxisCut = true;
                    _Aaxis = 0d;
                    _Baxis = 0d;
                    _Caxis = 0d;
                }
                else
                {
                    _FourAxisCut = false;
                    _Aaxis = 0d;
                    _Baxis = 0d;
                    _Caxis = 0d;
                }

                // Set _CurrentTool tool offsets and cutter type
                if (_CurrentHead.Name.ToUpper().Contains("SAW"))
                {
                    // Must run after _Caxis is set, because SawOffsets rotates the first tool's X
                    // and Y by it. The first head tool also names the cutter.
                    MachineTool t = (MachineTool)(_CurrentHead.Tools[1] ?? default(MachineTool));
                    _CutterType = t.Number;
                    _CurrentTool.X = t.X;
                    _CurrentTool.Y = t.Y;
                    _CurrentTool.Z = t.Z;
                    Vector3d off = SawOffsets();
                    _CurrentTool.XOffset = off.X;
                    _CurrentTool.YOffset = off.Y;
                    _CurrentTool.ZOffset = off.Z;
                }
                else if (!Information.IsNothing(_CurrentTool.ToolAggregateToolNumbers) | _CurrentHead.Name.ToUpper().Contains("DRILL"))
                {
                    // Offsets are measured from the head's first tool. For example, a base at X 0
                    // and the tool at X 32 give XOffset -32, which mw_Motion adds to every X.
                    MachineTool baseTool = (MachineTool)(_CurrentHead.Tools[1] ?? default(MachineTool));
                    MachineTool t;
                    if (_CurrentHead.Tools.Contains(_CurrentTool.Number))
                    {
                        t = (MachineTool)(_CurrentHead.Tools[_CurrentTool.Number] ?? default(MachineTool));
                        _CutterType = t.Number;
                    }
                    else
                    {
                        // A tool number not on the head drops the aggregates and uses the base
                        // tool as a plain "Drill" with zero offsets.
                        _CurrentTool.ToolAggregateToolNumbers = null;
                        t = baseTool;
                        _CutterType = "Drill";
                    }

                    _CurrentTool.X = t.X;
                    _CurrentTool.Y = t.Y;
                    _CurrentTool.Z = t.Z;
                    _CurrentTool.XOffset = baseTool.X - t.X;
                    _CurrentTool.YOffset = baseTool.Y - t.Y;
                    _CurrentTool.ZOffset = baseTool.Z - t.Z;
                }
                else if (_CurrentTool.Description.ToUpper().Contains("DRILL"))
                {
                    if (_CurrentHead.Tools.Count > 1)
                    {
                        // Drill-named tools use the head's second tool when one exists. Their Z
                        // offset takes that tool's Z instead of a difference.
                        MachineTool t = (MachineTool)(_CurrentHead.Tools[2] ?? default(MachineTool));
                        _CutterType = t.Number;
                        _CurrentTool.X = t.X;
                        _CurrentTool.Y = t.Y;
                        _CurrentTool.Z = t.Z;
                        _CurrentTool.XOffset = 0d;
                        _CurrentTool.YOffset = 0d;
                        _CurrentTool.ZOffset = t.Z;
                    }
                    else
                    {
                        MachineTool t = (MachineTool)(_CurrentHead.Tools[1] ?? default(MachineTool));
                        _CutterType = t.Number;
                        _CurrentTool.X = t.X;
                        _CurrentTool.Y = t.Y;
                        _CurrentTool.Z = t.Z;
                        _CurrentTool.XOffset = 0d;
                        _CurrentTool.YOffset = 0d;
                        _CurrentTool.ZOffset = t.Z;
                    }
                }
                else
                {
                    MachineTool t = (MachineTool)(_CurrentHead.Tools[1] ?? default(MachineTool));
                    _CutterType = t.Number;
                    _CurrentTool.X = t.X;
                    _CurrentTool.Y = t.Y;
                    _CurrentTool.Z = t.Z;
                    _CurrentTool.XOffset = 0d;
                    _CurrentTool.YOffset = 0d;
                    _CurrentTool.ZOffset = t.Z;
                }

                // Setup Tool: Add the tool change commands for current tool, based on if any of the following changed:
                // _CurrentHead, aggregate tools, binary drills or slave drills.
                if (((headChange | hChange) && (Information.IsNothing(_LastTool) || Operators.CompareString(_CurrentTool.Number, _LastTool.Number, false) != 0)) || _CutBlksStart)
                {
                    // The setup is emitted when the head or tool set changed and the number
                    // differs from the last emitted tool, or at run start.
                    operationRowsInserted = true;
                    if (!_Machine.ToUpper().StartsWith("NOMACHINE"))
                    {
                        // Holder and arbor factors are 2 and 1.5 on a named machine and 1 and 1 on
                        // a NOMACHINE one. Aggregate tools reset them to 1 further down.
                        _HolderFactor = 2d;
                        _ArborFactor = 1.5d;
                    }
                    else
                    {
                        _HolderFactor = 1d;
                        _ArborFactor = 1d;
                    }

                    // Both counters above 1 means an operation is open. Cutter compensation stops
                    // first so MW_CC_STOP comes before MW_OP_END, then two blank lines separate
                    // the operations.
                    if (_OperationNumber > 1 & _BlkNumber > 1)
                    {
                        if (_CutCompInProgress)
                        {
                            _MWCLDataCol.Add("MW_CC_STOP");
                            _LastCutCompOutput = "";
                            _CutComp = "";
                            _CutCompInProgress = false;
                        }

                        _MWCLDataCol.Add("MW_OP_END");
                        _Zero = "0";
                        _MWCLDataCol.Add("");
                        _MWCLDataCol.Add("");
                    }

                    _CutBlksStart = false;
                    _MWCLDataCol.Add("MW_OP_START");
                    _MWCLDataCol.Add("MW_OP_NUMBER " + Conversions.ToString(_OperationNumber));
                    _MWCLDataCol.Add("MW_OP_COMMENT " + _quote + "Operation " + Conversions.ToString(_OperationNumber) + " " + _CurrentTool.Description + _quote);

                    if (_MachineInformation.HasAdapter)
                    {
                        _MWCLDataCol.Add("MW_MOUNTING head_adapter " + _CurrentHead.Name);
                    }

                    if (_Machine.ToUpper().StartsWith("NOMACHINE"))
                    {
                        _MWCLDataCol.Add("MW_TOOL_NAME tool");
                    }
                    else if (_CurrentTool.ToolAggregateToolNumbers != null)
                    {
                        _MWCLDataCol.Add("MW_TOOL_NAME " + _CurrentTool.Number);
                    }
                    else
                    {
                        _MWCLDataCol.Add("MW_TOOL_NAME " + _CutterType);
                        _MWCLDataCol.Add("MW_TOOL_JOB " + _CutterType + " workpiece");
                    }

                    _MWCLDataCol.Add("MW_TOOL_NUMBER " + _CurrentTool.Number);
                    _MWCLDataCol.Add("MW_TOOL_COMMENT " + _quote + _CurrentTool.Description + _quote);
                    // temptool is put back as _CurrentTool after the aggregate loop below changes
                    // its number, diameter and corner radius.
                    MWTool temptool = _CurrentTool;
                    if (_CurrentTool.ToolAggregateToolNumbers is object)
                    {
                        _HolderFactor = 1d;
                        _ArborFactor = 1d;
                    }

                    // A blank sim block name, or a name the drawing does not have, falls back to
                    // the parametric definition.
                    if (Operators.CompareString(_CurrentTool.ToolSimBlockName, "", false) == 0)
                    {
                        BuildParametricTool();
                    }
                    else if (!BuildToolDefUsingSimBlk(ref _CurrentTool))
                    {
                        BuildParametricTool();
                    }

                    if (!_DrillDiameters.Contains(_CurrentTool.Number))
                    {
                        // The item is the diameter and the key is the tool number, so each number
                        // is added once.
                        _DrillDiameters.Add(_CurrentTool.Diameter, _CurrentTool.Number);
                    }

                    if (_CurrentHead.Tools.Count > 1 && (_CurrentTool.ToolAggregateToolNumbers is object))
                    {
                        // Each aggregate tool gets its own name, number and comment lines and its
                        // own definition. Its diameter comes from the head's tool of that number.
                        foreach (var toolNumber in _CurrentTool.ToolAggregateToolNumbers)
                        {
                            _CurrentTool.Diameter = GetAggregateDiameter(ref _CurrentHead, strt, toolNumber);
                            _CurrentTool.Number = toolNumber;
                            _CurrentTool.CornerRadius = 0d;
                            _MWCLDataCol.Add("MW_TOOL_NAME " + toolNumber);
                            _MWCLDataCol.Add("MW_TOOL_NUMBER " + toolNumber);
                            _MWCLDataCol.Add("MW_TOOL_COMMENT " + _quote + _CurrentTool.Description + _quote);
                            if (Operators.CompareString(_CurrentTool.ToolSimBlockName, "", false) == 0)
                            {
                                BuildParametricTool();
                            }
                            else if (!BuildToolDefUsingSimBlk(ref _CurrentTool))
                            {
                                BuildParametricTool();
                            }
                        }
                    }

                    // _LastTool takes the tool as left by the aggregate loop, before _CurrentTool
                    // is restored.
                    _LastTool = _CurrentTool;
                    _CurrentTool = temptool;
                    _HolderFactor = 0d;
                    _ArborFactor = 0d;
                    _MWCLDataCol.Add("MW_HEADERAXESNAME " + _quote + _Machine + " Machine Code<EOC>" + _quote);
                    // checked makes a counter overflow throw instead of wrapping.
                    _OperationNumber = checked(_OperationNumber + 1);
                    // Block numbering restarts at 1 for each new operation.
                    _BlkNumber = 1;
                    hChange = false;
                    headChange = false;
                    _OnStartOfCutBlk = false;
                }
            }
        }

        /// <summary>
        /// Splits the integer into its 32 bits with BitArray and counts the bits that the
        /// late-bound comparison with "1" accepts. SetupTool compares this count with an aggregate
        /// list's length plus one.
        /// </summary>
        private int GetNumberDrills(int binaryDrills)
        {
            var b = new BitArray(BitConverter.GetBytes(binaryDrills));
            int count = 0;
            foreach (bool bit in b)
            {
                if (Operators.ConditionalCompareObjectEqual(bit, "1", false))
                {
                    count = checked(count + 1);
                }
            }

            return count;
        }

        // Change tool if required
        private void SetupTool()
        {
            // The flag is cleared before lookup, so a tool missing from the dictionary does not
            // retry on the next call.
            _ToolChangeRequired = false;
            // For example, Item1 "TOOL12" is looked up as "12"; Item2 (a tool name) is tried only
            // if that fails. If neither is found, the method returns with _CurrentTool unchanged.
            if (toolDictionary.TryGetValue(_PrevToolXData.Item1.Replace("TOOL", ""), out var toolAndAggregates))
            {
                _PrevToolXData.Item1.Replace("TOOL", "");
            }
            else if (toolDictionary.TryGetValue(_PrevToolXData.Item2, out toolAndAggregates))
            {
                _PrevToolXData.Item1.Replace("TOOL", "");
            }
            else
            {
                return;
            }

            // Read in tooland Aggregate Data
            _CurrentTool = toolAndAggregates.Item1;

            // Read in Aggregate Data
            if (_BinaryDrillChangeRequired)
            {
                _BinaryDrillChangeRequired = false;

                // Check how many drills are on for given binary number
                foreach (var aggregateInfo in toolAndAggregates.Item2)
                {
                    // Value is checked against the number of aggregate tools
                    // + 1 as this is meant to include the base tool 
                    // i.e. For a 3 aggregate tool binary info will =3
                    if (GetNumberDrills(Conversions.ToInteger(binaryDrills)) == aggregateInfo.Count + 1)
                    {
                        _CurrentTool.ToolAggregateToolNumbers = aggregateInfo;
                    }
                }
            }

            // Read in Aggregate Data
            if (_SlaveDrillChangeRequired)
            {
                // The slave list is taken once and cleared, so the next slave change must supply
                // new data.
                _CurrentTool.ToolAggregateToolNumbers = slaveData;
                slaveData = null;
                _SlaveDrillChangeRequired = false;
            }
        }

        /// <summary>
        /// Angle of the line from strpt to endpt in the XY plane, in degrees rounded to 2 places
        /// and folded into 0 to 180. For example, 270 becomes 90, -45 becomes 315 then 135, and
        /// exactly 180 becomes 0.
        /// </summary>
        private double VecAngle2Pts(Point3d strpt, Point3d endpt)
        {
            double getVecAngle = strpt.GetVectorTo(endpt).AngleOnPlane(new Plane(strpt, new Vector3d(0d, 0d, 1d)));
            getVecAngle *= 57.29577951308232d;
            getVecAngle = Math.Round(getVecAngle, 2);
            if (getVecAngle < 0d)
            {
                getVecAngle = 360d + getVecAngle;
            }

            if (getVecAngle > 179.99d)
            {
                getVecAngle -= 180d;
            }

            return getVecAngle;
        }

        // The start: turns the drawing's CL entities, in order, into <_FileLoc><_FileName>.cl, then
        // writes the stock STL and the batch file that starts the simulator.
        public void Create_MW_CL(Collection CLObjs)
        {
            // Units must be set before any entity is handled, because every tolerance and ramp
            // length scales by them. Head 1 is the default until a cut block picks one.
            _Units = _Metric ? 25.4d : 1d;
            _CurrentHead = (MachineHead)(_MachineInformation.MachineHeads[1] ?? default(MachineHead));
            CL_Start_to_MW();
            // Each item must be an RcimCLData. Entities that are neither text nor polyline add
            // nothing.
            foreach (RcimCLData CLObj in CLObjs)
            {
                if (CLObj.cldata is CLText)
                {
                    CL_Text_to_MW(CLObj);
                }
                else if (CLObj.cldata is CL2DPolyline)
                {
                    CL_2DPolyline_to_MW(CLObj);
                }
            }

            // The open operation is closed as a tool change closes one.
            if (_OperationNumber > 1)
            {
                if (_CutCompInProgress)
                {
                    // Compensation stops before the operation ends, as at a tool change.
                    _MWCLDataCol.Add("MW_CC_STOP");
                }

                _MWCLDataCol.Add("MW_OP_END");
            }

            // Creates or overwrites the .cl file and writes each collected item on its own line.
            using (var writer = new StreamWriter(_FileLoc + _FileName + ".cl"))
            {
                foreach (object line in _MWCLDataCol)
                    writer.WriteLine(line);
            }

            // These run only after the CL file has been fully written.
            WriteStockStl();
            Create_MW_BAT();
            Create_SurfCut_Data();
        }

        // Writes _Stock as an ASCII STL box from (0,0,0) to its sizes, in the frame of the moves,
        // for the batch file's -stock; nothing when a size is 0.
        private void WriteStockStl()
        {
            // No STL is written when any stock size is 0.
            double[] size = { _Stock.XDim, _Stock.YDim, _Stock.ZDim };
            if (Array.IndexOf(size, 0d) >= 0)
            {
                return;
            }

            var stl = new StringBuilder("solid stock\n");
            // Two triangles a face, on the face's axis at 0 and at its size, the corners in
            // counter-clockwise order seen from outside.
            for (int axis = 0; axis < 3; axis++)
            {
                for (int side = 0; side < 2; side++)
                {
                    // The high side lists corners (0,0),(1,0),(1,1),(0,1) and the low side lists
                    // the same corners in reverse. This keeps each face counter-clockwise seen
                    // from outside. Triangles use corners 0,1,2 and 0,2,3, giving 12 facets.
                    int[,] corners = side == 1 ? new int[,] { { 0, 0 }, { 1, 0 }, { 1, 1 }, { 0, 1 } } : new int[,] { { 0, 0 }, { 0, 1 }, { 1, 1 }, { 1, 0 } };
                    var normal = new double[3];
                    normal[axis] = side == 1 ? 1d : -1d;
                    for (int triangle = 0; triangle < 2; triangle++)
                    {
                        stl.Append("facet normal " + StlNumbers(normal) + "\nouter loop\n");
                        foreach (int corner in new[] { 0, 1 + triangle, 2 + triangle })
                        {
                            var vertex = new double[3];
                            // For example, axis 2 (Z) on side 1 puts Z at ZDim, X at corner[0] *
                            // XDim and Y at corner[1] * YDim.
                            vertex[axis] = side * size[axis];
                            vertex[(axis + 1) % 3] = corners[corner, 0] * size[(axis + 1) % 3];
                            vertex[(axis + 2) % 3] = corners[corner, 1] * size[(axis + 2) % 3];
                            stl.Append("vertex " + StlNumbers(vertex) + "\n");
                        }

                        stl.Append("endloop\nendfacet\n");
                    }
                }
            }

            stl.Append("endsolid stock\n");
            // Creates or overwrites the .stl file next to the .cl file.
            File.WriteAllText(_FileLoc + _FileName + ".stl", stl.ToString());
        }

        private string StlNumbers(double[] values)
        {
            // Invariant culture keeps "." as the decimal point in the STL whatever the system
            // locale.
            return string.Join(" ", Array.ConvertAll(values, v => v.ToString(_DecsStr, System.Globalization.CultureInfo.InvariantCulture)));
        }

        // Appends "cmd X.. Y.. Z.. A.. B.. C.. ": the point measured from _ORIGIN and moved by the
        // current tool's offsets, with extra added to Z.
        private void mw_Motion(ref StringBuilder sb, string cmd, double x, double y, double z, double a, double b, double c, double extra)
        {
            // For example, x 10 with origin X 2 and XOffset -32 writes X-24. Each word is followed
            // by a space, and numbers use the current culture with _DecsStr.
            sb.Append(cmd + " ");
            sb.Append("X" + (x - _ORIGIN.X + _CurrentTool.XOffset).ToString(_DecsStr) + " ");
            sb.Append("Y" + (y - _ORIGIN.Y + _CurrentTool.YOffset).ToString(_DecsStr) + " ");
            sb.Append("Z" + (z - _ORIGIN.Z + _CurrentTool.ZOffset + extra).ToString(_DecsStr) + " ");
            sb.Append("A" + a.ToString(_DecsStr) + " ");
            sb.Append("B" + b.ToString(_DecsStr) + " ");
            sb.Append("C" + c.ToString(_DecsStr) + " ");
        }

        // The rapid feed with its acceleration ramp: a move shorter than the ramp (1 inch, or its
        // length in mm) gets its share of the rapid rate, at least 1.
        private double IndexTime_RampCalc(double len, int rapidRate)
        {
            // For example, in inch mode with rapidRate 1000, a 0.25 move gives 250, and a 0.0004
            // move gives 0.4, which rounds to 0 and is raised to 1. In metric the ramp is 25.4, so
            // a 12.7 move gives 500.
            double rampLength = 1d * _Units;
            if (len >= rampLength)
            {
                return rapidRate;
            }

            return Math.Max(1d, Math.Round(rapidRate * len / rampLength));
        }

        // Starts cutter compensation on the side that CUTCOM set, when the tool has compensation
        // and none is in progress.
        private void CutterComp(Collection nccode, ref Collection xdata)
        {
            // Only an upper-cased LEFT or RIGHT starts compensation. Any other side, or
            // compensation already running, writes nothing.
            string side = _CutComp.ToUpper();
            if (_CutCompOn & !_CutCompInProgress & (side == "LEFT" | side == "RIGHT"))
            {
                // Kept so the output can be cleared when compensation stops.
                _LastCutCompOutput = "MW_CC_START " + side;
                _MWCLDataCol.Add(_LastCutCompOutput);
                _CutCompInProgress = true;
            }
        }

        /// <summary>
        /// Copies the origin and sizes into _Stock, which WriteStockStl reads. It must run before
        /// Create_MW_CL writes the stock.
        /// </summary>
        private void DefineStock()
        {
            _Stock.Origin = _ORIGIN;
            _Stock.XDim = _XDIM;
            _Stock.YDim = _YDIM;
            _Stock.ZDim = _ZDIM;
        }

        /// <summary>
        /// Only sets the flag, so later calls with aggregate tools skip it.
        /// </summary>
        private void ChangeView()
        {
            _InPlanView = true;
        }

        // The direction of the cut block, in degrees.
        private double SawCutAngle()
        {
            // Reads the block points set by GetCutBlkData, so it is only meaningful after a block
            // has been taken.
            return VecAngle2Pts(_CutBlkStrPt, _CutBlkEndPt);
        }

        // The saw tool's X and Y offsets turned by the C axis about Z.
        private Vector3d SawOffsets()
        {
            // Rotation about Z by C. For example, C 90 with X 10, Y 0 gives about (0, 10), and Z
            // passes through unchanged.
            double c = _Caxis * Math.PI / 180d;
            return new Vector3d(_CurrentTool.X * Math.Cos(c) - _CurrentTool.Y * Math.Sin(c), _CurrentTool.X * Math.Sin(c) + _CurrentTool.Y * Math.Cos(c), _CurrentTool.Z);
        }

        // The diameter of the head's tool of that number, else the current tool's.
        private double GetAggregateDiameter(ref MachineHead head, Point3d strt, string toolNumber)
        {
            // Head tools are keyed by tool number.
            if (head.Tools.Contains(toolNumber))
            {
                return ((MachineTool)head.Tools[toolNumber]).Diameter;
            }

            return _CurrentTool.Diameter;
        }

        // Defines the tool from its sim block in the working drawing: the block's width along X is
        // the diameter and its height along Y the length. False where the drawing has no such block.
        private bool BuildToolDefUsingSimBlk(ref MWTool tool)
        {
            // A read-only transaction. The early return disposes it without commit, which changes
            // nothing in the drawing.
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                if (!bt.Has(tool.ToolSimBlockName))
                {
                    return false;
                }

                var btr = (BlockTableRecord)tr.GetObject(bt[tool.ToolSimBlockName], Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                Extents3d extents = default(Extents3d);
                bool first = true;
                // The block's extents are the union of all its entities' extents. A block with no
                // entities keeps the default extents and gives diameter and length 0.
                foreach (ObjectId id in btr)
                {
                    Extents3d entityExtents = ((Entity)tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)).GeometricExtents;
                    if (first)
                    {
                        extents = entityExtents;
                    }
                    else
                    {
                        extents.AddExtents(entityExtents);
                    }

                    first = false;
                }

                // For example, a block 12 wide in X and 80 tall in Y defines a tool of diameter 12
                // and length 80.
                tool.Diameter = extents.MaxPoint.X - extents.MinPoint.X;
                tool.Length = extents.MaxPoint.Y - extents.MinPoint.Y;
                tr.Commit();
            }

            // The parametric builder runs after the size has been set from the block.
            BuildParametricTool();
            return true;
        }
    }
}
