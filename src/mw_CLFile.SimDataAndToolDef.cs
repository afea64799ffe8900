/*
 * Reads one entity's block of simulation text lines and turns it into stock size and origin, feed,
 * cutter compensation, axis angles and a tool-change decision, then builds the stock. A second
 * method writes the lines that describe the current tool's holder, arbor and cutting body.
 * GetSIMData walks the lines once and matches keywords by prefix or substring. It stores results
 * in fields shared across the partial class, such as _XDIM, _Aaxis, slaveData and binaryDrills,
 * then compares the tool it found against _PrevToolXData to set the change flags. It ends by
 * calling DefineStock, so the stock fields must be settled before that call. BuildParametricTool
 * reads _CurrentTool, _CurrentHead and _Units and appends five definition lines to _MWCLDataCol in
 * a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace mw_CLFile
{
    public partial class mw_CLFile
    {
        /// <summary>
        /// Null xdata skips parsing but still runs the automation stock override, the compensation
        /// switch and the tool-change logic, so those act on field values left from earlier calls.
        /// TOOLNAME and TNAME are local and start empty, so a tool change is only considered when
        /// this xdata names a tool.
        /// </summary>
        private void GetSIMData(Collection xdata)
        {
            string CurrentLine;
            string[] sDataArray;
            string TNAME = "";
            string TOOLNAME = "";
            string AxisStr;


            if (false == Information.IsNothing(xdata))
            {
                // Apart from COMMENT lines, which only feed the MAESTRO lookup, every line is
                // tested against every keyword below, because the checks are separate ifs rather
                // than one chain.
                foreach (var CurrentLine_loopVariable in xdata)
                {
                    CurrentLine = Conversions.ToString(CurrentLine_loopVariable);
                    if (CurrentLine.ToUpper().Contains("COMMENT"))
                    {
                        // Only for machine names containing MAESTRO: a line like "COMMENT,ABC)"
                        // yields the key "ABC", which becomes the tool name only if toolDictionary
                        // holds that key.
                        if (Strings.InStr(this._Machine.ToUpper(), "MAESTRO") > 0)
                        {
                            String toolKey = CurrentLine.Replace("COMMENT,", "");
                            toolKey = toolKey.Replace(")", "");
                            if (toolDictionary.ContainsKey(toolKey))
                                TOOLNAME = toolKey;
                        }
                    }
                    else
                    {
                        // STOCK PROPERTIES
                        // ALL FROM THE STOCK COMMAND FOR CNC
                        // IN AUTOMATION THIS IS OVERRIDDEN, BUT LEFT HERE IN THE RARE CASE THE USER
                        // IS NESTING ON IMPORT
                        if (!_StockDefined)
                        {
                            // Stock lines are read only while no stock is defined. The
                            // five-character cut drops the keyword and its separator, so "XDIM/48"
                            // gives "48", and an empty value becomes 0 instead of failing the
                            // conversion.
                            if (Strings.UCase(CurrentLine).StartsWith("XDIM") == true)
                            {
                                CurrentLine = CurrentLine.Substring(5);
                                if (CurrentLine == "")
                                    CurrentLine = "0";
                                _XDIM = Conversions.ToDouble(CurrentLine);
                            }
                            else if (Strings.UCase(CurrentLine).StartsWith("MXDIM/") == true)
                            {
                                // The M-prefixed form has a 6-character prefix, for example
                                // "MXDIM/48" gives "48".
                                CurrentLine = CurrentLine.Substring(6);
                                if (CurrentLine == "")
                                    CurrentLine = "0";
                                _XDIM = Conversions.ToDouble(CurrentLine);
                            }
                            if (Strings.UCase(CurrentLine).StartsWith("YDIM") == true)
                            {
                                CurrentLine = CurrentLine.Substring(5);
                                if (CurrentLine == "")
                                    CurrentLine = "0";
                                _YDIM = Conversions.ToDouble(CurrentLine);
                            }
                            else if (Strings.UCase(CurrentLine).StartsWith("MYDIM/") == true)
                            {
                                CurrentLine = CurrentLine.Substring(6);
                                if (CurrentLine == "")
                                    CurrentLine = "0";
                                _YDIM = Conversions.ToDouble(CurrentLine);
                            }
                            if (Strings.UCase(CurrentLine).StartsWith("ZDIM") == true)
                            {
                                CurrentLine = CurrentLine.Substring(5);
                                if (CurrentLine == "")
                                    CurrentLine = "0";
                                // ZDIM is stored as its absolute value, so "ZDIM/-0.75" gives
                                // 0.75.
                                _ZDIM = Math.Abs(Conversions.ToDouble(CurrentLine));
                            }
                            else if (Strings.UCase(CurrentLine).StartsWith("MZDIM/") == true)
                            {
                                CurrentLine = CurrentLine.Substring(6);
                                if (CurrentLine == "")
                                    CurrentLine = "0";
                                _ZDIM = Conversions.ToDouble(CurrentLine);
                            }
                            // ORIGIN plus its separator is seven characters, so "ORIGIN/1,2,3"
                            // leaves "1,2,3", which is split into X, Y and Z; fewer than three
                            // parts makes the indexing throw.
                            if (Strings.UCase(CurrentLine).Contains("ORIGIN") == true)
                            {
                                CurrentLine = CurrentLine.Substring(7);
                                sDataArray = CurrentLine.Split(',');
                                _ORIGIN = new Point3d(Conversions.ToDouble(sDataArray[0]), Conversions.ToDouble(sDataArray[1]), Conversions.ToDouble(sDataArray[2]));
                            }
                        }

                        //SETTING
                        if (Strings.UCase(CurrentLine).Contains("FEDRAT") == true)
                        {
                            // The value after the slash is rounded to a whole number, for example
                            // "FEDRAT/250.6" gives 251.
                            sDataArray = CurrentLine.Split('/');
                            _FeedRate = Convert.ToInt32(Math.Round(Conversions.ToDouble(sDataArray[1])));
                        }

                        //SETTING
                        if (Strings.UCase(CurrentLine).Contains("CUTCOM") == true)
                        {
                            // The text after the slash is stored as it is; only OFF, in any case,
                            // clears the in-progress flag, and other values leave that flag
                            // unchanged.
                            sDataArray = CurrentLine.Split('/');
                            _CutComp = sDataArray[1];
                            if (this._CutComp.ToUpper() == "OFF")
                                _CutCompInProgress = false;
                        }

                        // The exact text "DRILLUPOFF" and the TOOL_IJK orientation lines are
                        // excluded, because they would otherwise match the DRILL or TOOL prefix
                        // and be taken as a tool name.
                        if (((Strings.UCase(CurrentLine).StartsWith("MAINTOOL") ||
                            Strings.UCase(CurrentLine).StartsWith("TOOL") ||
                            Strings.UCase(CurrentLine).StartsWith("DRILL") ||
                            Strings.UCase(CurrentLine).StartsWith("HDRILL")) &&
                            CurrentLine != "DRILLUPOFF" && !Strings.UCase(CurrentLine).StartsWith("TOOL_IJK")))
                        {
                            // A new tool line discards slave drills gathered for the previous
                            // tool, so any TSLAVE lines that follow belong to this tool.
                            slaveData = null;
                            // Within each family the longer keyword is stripped first, so
                            // "HDRILL/5" loses "HDRILL/" and becomes "5", instead of a bare DRILL
                            // pass leaving "H/5".
                            string toolKey = CurrentLine.Replace("MAINTOOL", "");
                            toolKey = toolKey.Replace("TOOL/", "");
                            toolKey = toolKey.Replace("TOOL", "");
                            toolKey = toolKey.Replace("HDRILL/", "");
                            toolKey = toolKey.Replace("HDRILL", "");
                            toolKey = toolKey.Replace("DRILL/", "");
                            toolKey = toolKey.Replace("DRILL", "");
                            TOOLNAME = toolKey;
                        }

                        if (Strings.UCase(CurrentLine).StartsWith("TNAME"))
                        {
                            // Slash, comma or no separator are all accepted; TNAME is later
                            // matched against the stored tool description.
                            TNAME = CurrentLine.Replace("TNAME/", "");
                            TNAME = TNAME.Replace("TNAME,", "");
                            TNAME = TNAME.Replace("TNAME", "");
                        }

                        //GetSlaveData
                        if (Strings.UCase(CurrentLine).StartsWith("TSLAVE"))
                        {
                            // TSLAVE lines are kept in arrival order, which matters because the
                            // change check compares lists with SequenceEqual.
                            if (slaveData == null)
                                slaveData = new List<string>();
                            slaveData.Add(CurrentLine.Replace("TSLAVE", ""));
                        }

                        //GetBinaryDrillData
                        if (Strings.UCase(CurrentLine).StartsWith("GANG/"))
                        {
                            // Stored in a field, so the last GANG value carries over to later
                            // calls until another GANG line replaces it.
                            binaryDrills = CurrentLine.Replace("GANG/", "");
                        }


                        if (Strings.UCase(CurrentLine).StartsWith("DEPTH/"))
                        {
                            xDataDepth = CurrentLine.Replace("DEPTH/", "");
                        }


                        // This check runs whatever the 5-axis mode is: on a four-axis cut with a
                        // pointed tool, A comes from the line and B is set to half the included
                        // tip angle, so a 90-degree tip gives B = 45.
                        if (Strings.UCase(CurrentLine).Contains("A_AXIS") == true)
                        {
                            sDataArray = CurrentLine.Split('/');
                            AxisStr = sDataArray[1];
                            // A space inside the number is read as a decimal point, so "12 5"
                            // becomes 12.5.
                            AxisStr = AxisStr.Replace(" ", ".");
                            //ANGLED TOOL CUSTOM IMPLEMENTATION

                            if (_FourAxisCut == true && _CurrentTool.TipAngle > 0d)
                            {
                                _Aaxis = Conversions.ToDouble(AxisStr);
                                _Baxis = _CurrentTool.TipAngle / 2d;
                            }

                        }

                        // With 5-axis on, angles come either from explicit 4TH/5TH axis lines on a
                        // nutated head or from a tool direction vector; otherwise the A, B and C
                        // lines are read directly.
                        if (Axis5On == true)
                        {
                            if (NutatedAngles)
                            {
                                if (Strings.UCase(CurrentLine).Contains("4TH_AXIS"))
                                {
                                    sDataArray = CurrentLine.Split('/');
                                    AxisStr = sDataArray[1];
                                    AxisStr = AxisStr.Replace(" ", ".");
                                    // The 4th axis value goes to C and the 5th axis value goes to
                                    // A; B is not set in this branch.
                                    _Caxis = Conversions.ToDouble(AxisStr);
                                }
                                if (Strings.UCase(CurrentLine).Contains("5TH_AXIS"))
                                {
                                    sDataArray = CurrentLine.Split('/');
                                    AxisStr = sDataArray[1];
                                    AxisStr = AxisStr.Replace(" ", ".");
                                    _Aaxis = Conversions.ToDouble(AxisStr);
                                }
                            }
                            //NON NUTATED - pivoting with forward facing tool (MillTurn)
                            else
                            {
                                //TOOL_IJK/IVALUE;JVALUE;KVALUE
                                if (Strings.UCase(CurrentLine).Contains("TOOL_IJK"))
                                {
                                    CurrentLine = CurrentLine.Replace("TOOL_IJK/", "");
                                    // Three semicolon-separated components are expected after the
                                    // prefix; fewer parts make the indexing throw.
                                    sDataArray = CurrentLine.Split(';');
                                    string iValue, jValue, kValue;
                                    iValue = sDataArray[0];
                                    jValue = sDataArray[1];
                                    kValue = sDataArray[2];
                                    Vector3d toolAxisVector = new Vector3d(Conversions.ToDouble(iValue), Conversions.ToDouble(jValue), Conversions.ToDouble(kValue));
                                    Vector3d xAxisVector = new Vector3d(1, 0, 0);
                                    //what constitutes a 5 axis move in SWITCH? IF it is actually moving because if it's not, we will do compensation calcs unnecessarily
                                    //IJK 0;0;1 means don't em do shit, regardless of if it's officially 5 axis or 3 axis
                                    //Only do compensation if actually operating on edge plane, not when using just the one axis somewhere up the tool that is missing
                                    //both other axes, which would be tool axis vector 0,1,0 or 0,-1,0 or 0,0,-1.
                                    if (Conversions.ToDouble(iValue) == 0 && Conversions.ToDouble(jValue) == 0 && Conversions.ToDouble(kValue) == 1)
                                    {
                                        // The straight-up direction 0;0;1 resets every angle to 0,
                                        // so no rotation compensation follows.
                                        _Caxis = 0;
                                        _Aaxis = 0;
                                        _Baxis = 0;
                                    }
                                    else
                                    {
                                        // Calculate the angle (in degrees) between the projected toolAxisVector and the X-axis vector
                                        //PI = 3.14159265358979
                                        //degrees = (180 / PI) · radians
                                        //degrees = (180 / 3.14159265358979) · radians
                                        //degrees = 57.29577951308232 · radians
                                        _Caxis = Conversions.ToDouble(Strings.FormatNumber(57.29577951308232 * xAxisVector.GetAngleTo(new Vector3d(toolAxisVector.X, toolAxisVector.Y, 0), new Vector3d(0, 0, 1)), 2, TriState.False, TriState.False, TriState.False));
                                        // C is the angle from the X axis to the tool vector's XY
                                        // projection, measured about Z. A is the angle between the
                                        // tool vector and that projection. Both are rounded to two
                                        // decimals by FormatNumber, which is why an exact 360 can
                                        // appear. Example: IJK 0;1;0 gives C = 90 and A = 0, and
                                        // after the 90-degree shift C = 0, A = -90 and B = -90.
                                        _Aaxis = Conversions.ToDouble(Strings.FormatNumber(57.29577951308232 * toolAxisVector.GetAngleTo(new Vector3d(toolAxisVector.X, toolAxisVector.Y, 0), new Vector3d(0, 0, 1)), 2, TriState.False, TriState.False, TriState.False));
                                        //Sometimes these outputs will be 360, which is true from a math perspective, but not a machine perspective.
                                        //These should both be 0. Start from 0 not 360 always.
                                        if (_Caxis == 360)
                                            _Caxis = 0;
                                        if (_Aaxis == 360)
                                            _Aaxis = 0;
                                        //Rotate axes from BCS's so that formulas can function in SWITCH directly
                                        //It's impossible to get the values where we need them using the dot product unless we shift it to that Boundary Coordinate System. This must be done. So do:
                                        _Caxis -= 90;//from what I observed, lines up with this axis
                                        _Aaxis -= 90;//From what I observed, lines up with this axis
                                        // B takes the shifted A value.
                                        _Baxis = _Aaxis;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An A_AXIS line has already passed the four-axis check above; here it
                            // sets A again from the same text, while B keeps any tip-angle value
                            // until a B_AXIS line arrives.
                            if (Strings.UCase(CurrentLine).Contains("A_AXIS") == true)
                            {
                                sDataArray = CurrentLine.Split('/');
                                AxisStr = sDataArray[1];
                                AxisStr = AxisStr.Replace(" ", ".");
                                _Aaxis = Conversions.ToDouble(AxisStr);
                            }
                            if (Strings.UCase(CurrentLine).Contains("B_AXIS") == true)
                            {
                                sDataArray = CurrentLine.Split('/');
                                AxisStr = sDataArray[1];
                                AxisStr = AxisStr.Replace(" ", ".");
                                _Baxis = Conversions.ToDouble(AxisStr);
                            }
                            if (Strings.UCase(CurrentLine).Contains("C_AXIS") == true)
                            {
                                sDataArray = CurrentLine.Split('/');
                                AxisStr = sDataArray[1];
                                AxisStr = AxisStr.Replace(" ", ".");
                                _Caxis = Conversions.ToDouble(AxisStr);
                            }
                        }
                    }
                }
            }

            // IN AUTOMATION, USE SHEET SIZE AS STOCK
            if (_InAutomation == true)
            {
                // Automation replaces any parsed stock with the nest corner and material sizes and
                // sets origin Z to minus the thickness, so a 0.75 sheet gets origin Z = -0.75.
                _ORIGIN = new Point3d(this._CornerOfNest_X, this._CornerOfNest_Y, this._CornerOfNest_Z);
                _XDIM = Math.Abs(Conversions.ToDouble(this._MaterialXdim));
                _YDIM = Math.Abs(Conversions.ToDouble(this._MaterialYdim));
                _ZDIM = Math.Abs(Conversions.ToDouble(this._MaterialThk));
                _ORIGIN = new Point3d(_ORIGIN.X, _ORIGIN.Y, -Math.Abs(_ZDIM));
            }
            else if (!_StockDefined)
                _ORIGIN = new Point3d(_ORIGIN.X, _ORIGIN.Y, 0);//Set original origin to top of stock, because there should be no z stock offset in normal ship/shot


            // ToolComp 1 turns cutter compensation on, 0 and 2 turn it off, and any other value
            // leaves _CutCompOn as it was.
            switch (_CurrentTool.ToolComp)
            {
                case 0:
                case 2:
                    _CutCompOn = false;
                    break;
                case 1:
                    _CutCompOn = true;
                    break;
            }


            // DETERMINE IF A TOOL OR DRILL CHANGE IS NEEDED!
            if (TOOLNAME != "")
            {
                // An empty Item1 marks the first tool seen, so this branch records the tool and
                // asks for its setup. If neither TOOLNAME nor TNAME is in toolDictionary,
                // _PrevToolXData stays empty and the next tool line lands here again.
                if (string.IsNullOrEmpty(_PrevToolXData.Item1))
                {
                    Tuple<MWTool, List<List<string>>> toolData;

                    // TOOLNAME is tried as a key first and TNAME only as a fallback. The stored
                    // pair holds the tool's number and description, which later calls compare
                    // against.
                    if (toolDictionary.TryGetValue(TOOLNAME, out toolData))
                    {
                        _PrevToolXData = Tuple.Create(toolData.Item1.Number, toolData.Item1.Description);
                    }
                    else if (toolDictionary.TryGetValue(TNAME, out toolData))
                    {
                        _PrevToolXData = Tuple.Create(toolData.Item1.Number, toolData.Item1.Description);
                    }

                    _ToolChangeRequired = true;
                }
                else
                {

                    // Without a TNAME, a change is flagged only when the stored tool number
                    // differs from TOOLNAME, ignoring case; a stored "t5" against TOOLNAME "T5"
                    // means no change.
                    if (TNAME == "")
                    {
                        if (string.Compare(_PrevToolXData.Item1, TOOLNAME, true) != 0)
                        {
                            _ToolChangeRequired = true;
                            Tuple<MWTool, List<List<string>>> toolData;
                            if (toolDictionary.TryGetValue(TOOLNAME, out toolData))
                            {
                                _PrevToolXData = Tuple.Create(toolData.Item1.Number, toolData.Item1.Description);
                            }
                            else if (toolDictionary.TryGetValue(TNAME, out toolData))
                            {
                                _PrevToolXData = Tuple.Create(toolData.Item1.Number, toolData.Item1.Description);
                            }
                        }
                    }
                    else if (((string.Compare(_PrevToolXData.Item1, TOOLNAME, true) != 0) && (string.Compare(_PrevToolXData.Item2, TNAME, true) != 0)))
                    {
                        // Reached only when TNAME is set. A change needs both the number to differ
                        // from TOOLNAME and the description to differ from TNAME, so a match on
                        // either one keeps the current tool.
                        _ToolChangeRequired = true;

                        // Looks for tool with either the TOOLNAME, or the TNAME.
                        Tuple<MWTool, List<List<string>>> toolData;
                        if (toolDictionary.TryGetValue(TOOLNAME, out toolData))
                        {
                            _PrevToolXData = Tuple.Create(toolData.Item1.Number, toolData.Item1.Description);
                        }
                        else if (toolDictionary.TryGetValue(TNAME, out toolData))
                        {
                            _PrevToolXData = Tuple.Create(toolData.Item1.Number, toolData.Item1.Description);
                        }
                    }
                    // A non-null slaveData means TSLAVE lines were collected; only when it is null
                    // does the gang drill comparison run.
                    if (slaveData != null)
                    {
                        if (slaveData.Count > 0 && _CurrentTool.ToolAggregateToolNumbers?.Count > 0)
                        {
                            // Both lists have entries, so the order-sensitive comparison decides:
                            // when they differ, a slave and tool change is flagged and the tool
                            // adopts the new list.
                            if (slaveData.SequenceEqual(_CurrentTool.ToolAggregateToolNumbers) == false)
                            {
                                _SlaveDrillChangeRequired = true;
                                _ToolChangeRequired = true;
                                _CurrentTool.ToolAggregateToolNumbers = slaveData;
                            }
                        }
                        else if (slaveData.Count > 0 || _CurrentTool.ToolAggregateToolNumbers?.Count > 0)
                        {
                            // Exactly one side has entries here, for example three TSLAVE lines
                            // after a tool that had none, so the slave set is treated as changed.
                            _SlaveDrillChangeRequired = true;
                            _ToolChangeRequired = true;
                            _CurrentTool.ToolAggregateToolNumbers = slaveData;
                        }
                    }
                    else if (binaryDrills != "" && (string.CompareOrdinal(binaryDrills, _PrevBinaryDrills) != 0))
                    {
                        // A non-empty GANG value that differs ordinally from the last one is
                        // remembered and flags both a gang change and a tool change.
                        _PrevBinaryDrills = binaryDrills;
                        _BinaryDrillChangeRequired = true;
                        _ToolChangeRequired = true;
                    }
                }

            }

            // Runs after the automation override and the tool checks, so the stock is built from
            // the final origin and dimensions.
            DefineStock();
        }


        /// <summary>
        /// Lengths start as fractions of _Units. They are then reshaped for saw heads, for tapered
        /// tools (type 24) or for plain tools. Explicit shoulder and flute lengths from the tool
        /// record override them last.
        /// </summary>
        private void BuildParametricTool()
        {
            double ShankDefDia;
            double ShankDefZ;
            double ShankDefU;
            double ToolLength;

            double ToolBodyDefL;//Flute Length
            double ToolBodyDefU;
            double ToolBodyDefA;//Included Tip Angle
            double ToolBodyDefC;//Ball Radius / Corner Radius / Tip Radius -- CORNER_RADIUS_TYPE

            double HldBodyDefL;

            double ArbBodyDefL;

            const int TaperedToolType = 24;
            int ToolType = _CurrentTool.ToolType;

            ToolBodyDefA = default;
            double TaperAngle = 0;
            if (ToolType == TaperedToolType)
            {
                TaperAngle = _CurrentTool.TaperAngle;
            }

            // The shank defaults scale with _Units: 0.5, 0.25 and 0.125 when _Units is 1.
            ShankDefU = 0.5d * _Units;
            ShankDefZ = 0.25d * _Units;
            ShankDefDia = 0.125d * _Units;

            ToolBodyDefU = _CurrentTool.Diameter;
            ToolLength = _CurrentTool.Length;
            // The shank defaults add up to 0.875 × _Units. A shorter length falls back to 4 × _Units.
            if (ToolLength < ShankDefU + ShankDefZ + ShankDefDia)
                ToolLength = 4d * _Units;

            // Saw heads swap roles: the blade length becomes the body width and its diameter the
            // body length, and ShankDefZ takes what remains, e.g. length 4, diameter 0.25 and
            // _Units 1 give 4 - 0.5 - 0 - 0.25 = 3.25.
            if (_CurrentHead.Name.ToUpper().Contains("SAW"))
            {
                HldBodyDefL = 0.5d * _Units;
                ArbBodyDefL = 0.25d * _Units;
                ToolBodyDefU = _CurrentTool.Length;
                ToolBodyDefL = _CurrentTool.Diameter;

                ShankDefDia = 0;
                ShankDefZ = ToolLength - ShankDefU - ShankDefDia - ToolBodyDefL;
            }
            else if (ToolType == TaperedToolType)
            {
                _HolderFactor = 1d;
                _ArborFactor = 1d;

                // Body length is where the taper reaches the tool radius: diameter 0.5 at 45
                // degrees gives 0.25 / tan 45 = 0.25. With _Units 1, holder and arbor become (0.25
                // + 0.125 + 0.25) × 1 × 2 = 1.25, and ShankDefU takes ToolLength minus those three
                // lengths.
                ToolBodyDefL = ToolBodyDefU / 2d / Math.Tan(TaperAngle * (Math.PI / 180));
                ArbBodyDefL = (ToolBodyDefL + ShankDefDia + ShankDefZ) * Math.Tan(TaperAngle * (Math.PI / 180)) * 2;
                HldBodyDefL = (ToolBodyDefL + ShankDefDia + ShankDefZ) * Math.Tan(TaperAngle * (Math.PI / 180)) * 2;//No Holder Factor, be sure to multiply by 2 since this is a radius not a width
                ShankDefU = ToolLength - ToolBodyDefL - ShankDefDia - ShankDefZ;
            }
            else
            {

                // Plain tools use the diameter for the holder and arbor values and the whole tool
                // length as body length.
                HldBodyDefL = ToolBodyDefU;
                ArbBodyDefL = ToolBodyDefU;
                ToolBodyDefL = ToolLength;
            }

            // These overrides come after the branch above, so values already derived there from
            // the defaults, such as ShankDefZ for saws or ShankDefU for tapers, are not
            // recomputed.
            if (_CurrentTool.ShoulderLength != 0)
                ShankDefDia = _CurrentTool.ShoulderLength;

            if (_CurrentTool.FluteLength != 0)
                ToolBodyDefL = _CurrentTool.FluteLength;


            ToolBodyDefC = _CurrentTool.CornerRadius;


            ToolBodyDefA = _CurrentTool.TipAngle;

            //Create the holder MW_TOOL_DEF Define
            string defn = "MW_TOOL_HLD_DEF " + Strings.FormatNumber(HldBodyDefL * _HolderFactor, _Decs, GroupDigits: TriState.False) + " 0.0 ";
            // The holder length times _HolderFactor appears twice around a 0.0, followed by
            // ShankDefU. Each number prints with _Decs decimals and no digit grouping, so 1234.5
            // never becomes 1,234.5.
            defn += Strings.FormatNumber((HldBodyDefL * _HolderFactor), _Decs, GroupDigits: TriState.False) + " " + Strings.FormatNumber(ShankDefU, _Decs, GroupDigits: TriState.False);
            _MWCLDataCol.Add(defn, null, null, null);

            // The arbor line mirrors the holder line, using ArbBodyDefL, _ArborFactor and
            // ShankDefZ.
            defn = "MW_TOOL_ARB_DEF " + Strings.FormatNumber(ArbBodyDefL * _ArborFactor, _Decs, GroupDigits: TriState.False) + " 0.0 ";
            defn += Strings.FormatNumber(ArbBodyDefL * _ArborFactor, _Decs, GroupDigits: TriState.False) + " " + Strings.FormatNumber(ShankDefZ, _Decs, GroupDigits: TriState.False);
            _MWCLDataCol.Add(defn, null, null, null);

            // The cutting-body line starts with the diameter, printed with two extra decimals,
            // then the body length.
            defn = "MW_TOOL_DEF_APT " + Strings.FormatNumber(ToolBodyDefU, _Decs + 2, GroupDigits: TriState.False) + " ";
            defn += Strings.FormatNumber(ToolBodyDefL, _Decs, GroupDigits: TriState.False) + " ";

            //Normal - b/c needed for stuff like taper mills
            if (ToolType == TaperedToolType)
                defn += Strings.FormatNumber(ShankDefDia, _Decs, GroupDigits: TriState.False) + " ";
            else
                defn += Strings.FormatNumber(ShankDefDia + ToolBodyDefL, _Decs, GroupDigits: TriState.False) + " ";

            // The corner radius also gets two extra decimals, and the last three fields depend on
            // the head and tool type.
            defn += Strings.FormatNumber(ToolBodyDefC, _Decs + 2, GroupDigits: TriState.False) + " ";
            if (_CurrentHead.Name.ToUpper().Contains("SAW"))
            {
                //0 Radius, Vector Direction up
                defn += "0 0 1";
            }
            else if (_CutterType.ToUpper().Contains("DRILL") || _CurrentHead.Name.ToUpper().Contains("DRILL"))
            {
                // Drills without a tip angle fall back to 118 degrees.
                if (ToolBodyDefA > 0)
                {
                    defn += Strings.FormatNumber(ToolBodyDefA, _Decs, GroupDigits: TriState.False) + " 0 0";
                }
                else
                {
                    defn += "118.0 0 0";
                }
            }
            else if (ToolType == TaperedToolType)
            {
                // Tapered tools put the taper angle in the middle field, with 0 on either side.
                defn += "0 " + Strings.FormatNumber(TaperAngle, _Decs, GroupDigits: TriState.False) + " 0";
            }
            else if (ToolBodyDefA > 0)
            {
                defn += Strings.FormatNumber(ToolBodyDefA, _Decs, GroupDigits: TriState.False) + " 0 0";
            }
            else
            {
                defn += "0 0 0";
            }

            _MWCLDataCol.Add(defn, null, null, null);
            // The chordal tolerance line comes from _Tol.
            _MWCLDataCol.Add("MW_TOOL_PROFILE_CHORDAL_TOL " + Strings.FormatNumber(this._Tol, _Decs, GroupDigits: TriState.False), null, null, null);

            // With an adapter, the compensation is the head's Z shift, less half the diameter for
            // saws, so a Z shift of 5 with a diameter of 10 gives 0. Without an adapter it is the
            // sum of four lengths: 0.5 + 0.25 + 4 + 0.125 = 4.875 for a plain tool of length 4
            // with _Units 1.
            if (_MachineInformation.HasAdapter)
            {
                // This behavior does not appear to work with simulation,
                // leaving in place unless future issues with sim are discovered.
                if (_CurrentHead.Name.ToUpper().Contains("SAW"))
                { _MWCLDataCol.Add("MW_TOOL_LEN_COMPENSATION " + Strings.FormatNumber(_CurrentHead.Z_Shift - (_CurrentTool.Diameter / 2), _Decs, GroupDigits: TriState.False), null, null, null); }
                else
                { _MWCLDataCol.Add("MW_TOOL_LEN_COMPENSATION " + Strings.FormatNumber(_CurrentHead.Z_Shift, _Decs, GroupDigits: TriState.False), null, null, null); }
            }
            else
            { _MWCLDataCol.Add("MW_TOOL_LEN_COMPENSATION " + Strings.FormatNumber((ShankDefU + ShankDefZ + ToolBodyDefL + ShankDefDia), _Decs, GroupDigits: TriState.False), null, null, null); }

        }
    }
}
