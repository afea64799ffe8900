/*
 * Turns parsed CL geometry into text lines for a machine simulator. It also writes a batch file
 * that launches the simulator, and copies settings into SurfCutData. CL_Start_to_MW resets the
 * shared state and starts _MWCLDataCol with a units header. CL_Text_to_MW, CL_2DPolyline_to_MW and
 * CL_Arc_to_MW then append MW_RELMOVE and MW_RELARCMOVE lines built by mw_Motion, each tagged with
 * a BLK number and optionally an NC line. These methods share _BlkNumber, _Zero, _LastPt,
 * lastMove, _MotionMode and _Caxis, and each nccode queue is consumed from the front as lines are
 * written.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;
using Autodesk.AutoCAD.Geometry;

namespace mw_CLFile
{
	public partial class mw_CLFile
	{
		/// <summary>
		/// Sets the fields on a local struct and then assigns the whole struct to SurfCutData, so
		/// the property receives all four values in one assignment.
		/// </summary>
		private void Create_SurfCut_Data()
		{
			SurfCutDataStruc surfCutData = default(SurfCutDataStruc);
			surfCutData.WorkPieceDefined = this._WorkPieceDefined;
			surfCutData.FileLoc = this._FileLoc;
			surfCutData.FileName = this._FileName;
			surfCutData.metric = this._Metric;
			this.SurfCutData = surfCutData;
		}

		private void Create_MW_BAT()
		{
			// _FileLoc is rewritten in place, so later users also see backslashes. Paths are built
			// by plain concatenation, so _FileLoc needs a trailing separator.
			this._FileLoc = this._FileLoc.Replace("/", "\\");
			// With no workpiece defined, any existing _wp.stl is deleted so that the batch file's
			// "if not exist" test finds it missing.
			if (!this._WorkPieceDefined && File.Exists(this._FileLoc + this._FileName + "_wp.stl"))
			{
				File.Delete(this._FileLoc + this._FileName + "_wp.stl");
			}
			// Per-machine werkstueck.stl under the shared CutSim folder; the generated batch
			// deletes it when no part STL sits beside the batch.
			string workpieceStl = "C:\\Users\\Public\\Documents\\CIM-Tech.Com\\CutSim\\mwsimfiles\\xml\\" + this._Machine + "\\werkstueck.stl";
			using (StreamWriter writer = new StreamWriter(this._FileLoc + this._FileName + ".bat"))
			{
				writer.WriteLine("@ECHO OFF");
				writer.WriteLine("");
				// The tests use .\ paths, so they resolve against the directory the batch is run
				// from, not necessarily _FileLoc.
				writer.WriteLine("if not exist \".\\" + this._FileName + "_wp.stl\" (");
				writer.WriteLine("if exist " + workpieceStl + " (");
				writer.WriteLine("del " + workpieceStl);
				writer.WriteLine("))");
				writer.WriteLine("");
				writer.WriteLine("set CONF=C:\\Users\\Public\\Documents\\CIM-Tech.Com\\CutSim");
				writer.WriteLine("");
				writer.WriteLine("set MACHDIR= -mwsimwrkdir %CONF%\\mwsimfiles\\");
				writer.WriteLine("set INIMACH= -initial_machine " + this._Machine);
				writer.WriteLine("set PARTSTL=-stl \".\\" + this._FileName + "_wp.stl\"");
				writer.WriteLine("set STOCK=-stock  \".\\" + this._FileName + ".stl\"");
				writer.WriteLine("set SIMFILE=-mwsim  \".\\" + this._FileName + ".cl\"");
				writer.WriteLine("set PARTOFFSET=-part_offset 0.0");
				writer.WriteLine("set PARTTOL=-part_tol 0.0010");
				writer.WriteLine("set BTW_COLL=-between_moves_coll_check  1");
				writer.WriteLine("set BTW_COLL_RAPID=-between_moves_coll_check_for_rapid_moves  1");
				writer.WriteLine("set VERIFIER=-verifier  %CONF%\\Release\\mwVerifier.dll");
				writer.WriteLine("set VERIFIERGUI=-verifiergui  %CONF%\\Release\\mwVerifierGui.dll");
				writer.WriteLine("set MACH_LIMITS=-machine_limits  no_limits");
				writer.WriteLine("set WNDSTYLE=-wndstyle  0");
				writer.WriteLine("set CIM_RES=-resource %CONF%\\Release\\cimmachinesim_res.dll");
				writer.WriteLine("set 5AX_RES=-five_axis_resource_file %CONF%\\Release\\mwExceptions_res.dll");
				writer.WriteLine("set SIM_CORE_RES=-simulator_core_resource_file   %CONF%\\Release\\mwMachSim_res.dll");
				writer.WriteLine("set VERIFIER_RES=-verifiergui_resource_file  %CONF%\\Release\\mwVerifierGUI_res.dll");
				writer.WriteLine("set MACH_REPLACEMENT=-machine_replacement_option 0");
				writer.WriteLine("");
				// Before launch, the machine's files under original_files are copied over the
				// working mwsimfiles folder.
				writer.WriteLine("copy %CONF%\\mwsimfiles\\original_files\\" + this._Machine + "\\*.* %CONF%\\mwsimfiles\\*.*");
				writer.WriteLine("");
				// Starts the simulator with the machine, part STL, stock STL and the .cl file
				// named after _FileName.
				writer.WriteLine("%CONF%\\Release\\CimMachineSimExe.exe %MACHDIR% %INIMACH%  %PARTSTL%  %STOCK% %SIMFILE%  %PARTTOL%   %PARTOFFSET% %BTW_COLL%   %VERIFIER%  %VERIFIERGUI% %VERIFIER_RES%  ");
			}
		}

		/// <summary>
		/// Resets all conversion state and allocates _MWCLDataCol and _DrillDiameters. The other
		/// CL_*_to_MW methods add to the collection this creates.
		/// </summary>
		private void CL_Start_to_MW()
		{
			this._MWCLDataCol = new Microsoft.VisualBasic.Collection();
			this._CurrentTool = default(MWTool);
			this._LastTool = default(MWTool);
			this._MotionMode = "RAPID";
			this._FeedRate = 500;
			// Math.Round uses banker's rounding (2.5 gives 2). The checked cast throws
			// OverflowException if the rounded rate is outside the int range.
			this._RapidRate = checked((int)Math.Round(this._IndexFeedRate));
			this._OperationNumber = 1;
			this._BlkNumber = 1;
			this._Aaxis = 0.0;
			this._Baxis = 0.0;
			this._Caxis = 0.0;
			this._LastPt = null;
			this._CutComp = "";
			this._CutCompOn = false;
			this._CutCompInProgress = false;
			// _Zero pads block numbers below 10 (block 7 gives "BLK07"). Once _BlkNumber passes 9,
			// the writers set it to "" and it stays empty until this reset, so block 10 gives
			// "BLK10".
			this._Zero = "0";
			this._Stock = default(Stock);
			this._CutBlksStart = true;
			this._NextCutBlkAvailable = false;
			// The origin is cleared only when no stock was defined; otherwise the stock's origin
			// is kept.
			if (!this._StockDefined)
			{
				this._ORIGIN = new Point3d(0.0, 0.0, 0.0);
			}
			// The units header and a blank line are the first two entries of every conversion.
			if (this._Metric)
			{
				this._MWCLDataCol.Add("MW_UNITS_METRIC 1");
			}
			else
			{
				this._MWCLDataCol.Add("MW_UNITS_METRIC 0");
			}
			this._MWCLDataCol.Add("");
			// Both unit systems use 8 decimals; only the tolerance differs, 0.01 metric against
			// 0.001 inch.
			if (this._Metric)
			{
				this._Decs = 8;
				this._DecsStr = "F8";
				this._Tol = 0.01;
			}
			else
			{
				this._Decs = 8;
				this._DecsStr = "F8";
				this._Tol = 0.001;
			}
			this._DrillDiameters = new Microsoft.VisualBasic.Collection();
			this._InPlanView = false;
		}

		/// <summary>
		/// Writes one zero-feed relative move to the text's point for each NC line, so each NC line
		/// gets its own block.
		/// </summary>
		private void CL_Text_to_MW(RcimCLData CLObj)
		{
			try
			{
				CLText textData = CLObj.cldata == null ? default(CLText) : (CLText)CLObj.cldata;
				Point3d pt = textData.pt;
				string text = textData.text;
				Microsoft.VisualBasic.Collection nccode = CLObj.nccode;
				Microsoft.VisualBasic.Collection xdata = textData.xdata;
				if (Microsoft.VisualBasic.Information.IsNothing(xdata))
				{
					xdata = new Microsoft.VisualBasic.Collection();
				}
				// The text is appended to the xdata collection itself, so GetSIMData reads it
				// together with the entity's other xdata.
				xdata.Add(text);
				this.GetSIMData(xdata);
				// When _CutComp reads OFF while compensation was on and not in progress,
				// MW_CC_STOP is written once. Setting _LastCutCompOutput blocks a second stop, and
				// an empty last output suppresses it.
				if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(this._CutComp.ToUpper(), "OFF", false) == 0 && this._CutCompOn && !this._CutCompInProgress && !this._LastCutCompOutput.StartsWith("MW_CC_STOP") && Microsoft.VisualBasic.CompilerServices.Operators.CompareString(this._LastCutCompOutput, "", false) != 0)
				{
					this._CutCompInProgress = false;
					this._CutComp = "";
					this._MWCLDataCol.Add("MW_CC_STOP");
					this._LastCutCompOutput = "MW_CC_STOP";
				}
				if (!Microsoft.VisualBasic.Information.IsNothing(nccode) && !this._DisplayCLOnly)
				{
					double extra = 0.0;
					// extra starts at 0 and step flips sign after each line, so extra alternates
					// 0, 0.0001, 0, … (0, 0.01 in metric). This value is passed to mw_Motion as
					// its last argument.
					double step = 0.0001;
					if (this._Metric)
					{
						step = 0.01;
					}
					foreach (object obj in nccode)
					{
						string ncLine = Microsoft.VisualBasic.CompilerServices.Conversions.ToString(obj);
						if (this._BlkNumber > 9)
						{
							this._Zero = "";
						}
						var sb3 = new System.Text.StringBuilder(2048);
						this.mw_Motion(ref sb3, "MW_RELMOVE", pt.X, pt.Y, pt.Z, this._Aaxis, this._Baxis, this._Caxis, extra);
						// F0 marks these text blocks with zero feed.
						sb3.Append("F0 ");
						sb3.Append("BLK" + this._Zero + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this._BlkNumber));
						if (!this._DisplayCLOnly)
						{
							sb3.Append(" #" + ncLine);
						}
						this._MWCLDataCol.Add(sb3.ToString());
						this._BlkNumber++;
						extra += step;
						step = -step;
						// lastMove and lastMoveType keep the last written line; CL_Arc_to_MW
						// compares against lastMove and may write it again.
						this.lastMove = sb3.ToString();
						this.lastMoveType = this._MotionMode;
					}
				}
				this._LastPt = pt;
			}
			catch (Exception)
			{
				// Any exception shows a message box. Lines already added to _MWCLDataCol stay
				// there.
				Interaction.MsgBox("mw_CLFile:CL_Text_to_MW - Error in building mw_Text data.", MsgBoxStyle.Critical, null);
			}
		}

		/// <summary>
		/// Writes each polyline segment as a move. Lines are handled here and arcs are passed to
		/// CL_Arc_to_MW, and both take NC lines from the same nccode queue.
		/// </summary>
		private void CL_2DPolyline_to_MW(RcimCLData CLObj)
		{
			// Tracks the end of the last written segment, starting at the default point. It is
			// passed by ref to CL_Arc_to_MW so that arc ends flow back.
			Point3d lastSegPt = default(Point3d);
			string lastNcCodeStr = "";
			try
			{
				Microsoft.VisualBasic.Collection nccode = CLObj.nccode;
				CL2DPolyline polyline = CLObj.cldata == null ? default(CL2DPolyline) : (CL2DPolyline)CLObj.cldata;
				Microsoft.VisualBasic.Collection xdata = polyline.xdata;
				Microsoft.VisualBasic.Collection segments = polyline.segments;
				string text = polyline.layer;
				// Layers starting with NC_INDEX are converted as rapids; every other layer is
				// converted as feed.
				if (text.ToUpper().StartsWith("NC_INDEX"))
				{
					this._MotionMode = "RAPID";
				}
				else
				{
					this._MotionMode = "FEED";
				}
				// Collection is 1-based. An empty segment list throws here and ends in the message
				// box below.
				object segment = segments[1];
				Point3d pt;
				Point3d point3d;
				// Any segment type not named CLLine is cast to CLArc; another type would throw
				// InvalidCastException.
				if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(segment.GetType().Name.ToUpper(), "CLLINE", false) == 0)
				{
					CLLine cLLine = (CLLine)segment;
					pt = cLLine.strpt;
					point3d = cLLine.endpt;
					// On a saw head in feed mode, the C axis is set to the segment's direction
					// angle. The non-short-circuit & evaluates the head name even in rapid mode.
					if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(this._MotionMode, "FEED", false) == 0
						& this._CurrentHead.Name.ToUpper().Contains("SAW"))
					{
						this._Caxis = this.VecAngle2Pts(pt, point3d);
					}
				}
				else
				{
					CLArc cLArc = (CLArc)segment;
					pt = cLArc.strpt;
					point3d = cLArc.endpt;
				}
				this.GetCutBlkData(pt);
				this._LastPt = pt;
				this.GetSIMData(xdata);
				Microsoft.VisualBasic.Collection xdata2 = null;
				this.CutterComp(null, ref xdata2);
				bool firstSegment = true;
				foreach (object obj in segments)
				{
					segment = obj;
					if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(segment.GetType().Name.ToUpper(), "CLLINE", false) == 0)
					{
						CLLine cLLine2 = (CLLine)segment;
						xdata = cLLine2.xdata;
						this.GetSIMData(xdata);
						double feedRate;
						if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(this._MotionMode, "RAPID", false) == 0)
						{
							// In rapid mode the F value comes from IndexTime_RampCalc using the
							// segment length and _RapidRate, not from _FeedRate.
							feedRate = this.IndexTime_RampCalc(cLLine2.len, this._RapidRate);
						}
						else
						{
							feedRate = this._FeedRate;
						}
						if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(this._MotionMode, "FEED", false) == 0
							& this._CurrentHead.Name.ToUpper().Contains("SAW"))
						{
							pt = cLLine2.strpt;
							point3d = cLLine2.endpt;
							this._Caxis = this.VecAngle2Pts(pt, point3d);
						}
						Point3d endpt = cLLine2.endpt;
						// On the first segment only, surplus NC lines are written at its end point
						// until the counts match. For example, with 5 NC lines and 3 segments, two
						// extra blocks are written, leaving 3 lines for the 3 segments.
						if (!Microsoft.VisualBasic.Information.IsNothing(nccode) && !this._DisplayCLOnly && firstSegment && nccode.Count > segments.Count)
						{
							double extra = 0.0;
							double step = 0.0001;
							if (this._Metric)
							{
								step = 0.01;
							}
							while (nccode.Count > segments.Count)
							{
								var sb4 = new System.Text.StringBuilder(2048);
								this.mw_Motion(ref sb4, "MW_RELMOVE", endpt.X, endpt.Y, endpt.Z, this._Aaxis, this._Baxis, this._Caxis, extra);
								sb4.Append("F" + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(feedRate) + " ");
								if (this._BlkNumber > 9)
								{
									this._Zero = "";
								}
								sb4.Append("BLK" + this._Zero + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this._BlkNumber));
								if (!this._DisplayCLOnly)
								{
									sb4.Append(" #" + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(nccode[1]));
								}
								this._MWCLDataCol.Add(sb4.ToString());
								this._BlkNumber++;
								nccode.Remove(1);
								extra += step;
								step = -step;
								this.lastMove = sb4.ToString();
								this.lastMoveType = this._MotionMode;
							}
							// An emptied queue becomes null, so the following segments take the
							// branch that reuses lastNcCodeStr.
							if (nccode.Count == 0)
							{
								nccode = null;
							}
						}
						firstSegment = false;
						bool skipLine = false;
						// With no NC lines left, a segment is dropped when its end is within
						// 0.0001 of both _LastPt and the previous written end. _LastPt is queried
						// late-bound because it can hold null.
						if (Microsoft.VisualBasic.Information.IsNothing(nccode) && !Microsoft.VisualBasic.Information.IsNothing(this._LastPt))
						{
							object distance = Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateGet(this._LastPt, null, "DistanceTo", new object[]
							{
								endpt
							}, null, null, null);
							if (Microsoft.VisualBasic.CompilerServices.Operators.ConditionalCompareObjectLess(distance, 0.0001, false) && lastSegPt.DistanceTo(endpt) < 0.0001)
							{
								skipLine = true;
							}
						}
						if (!skipLine)
						{
							var sb5 = new System.Text.StringBuilder(2048);
							this.mw_Motion(ref sb5, "MW_RELMOVE", endpt.X, endpt.Y, endpt.Z, this._Aaxis, this._Baxis, this._Caxis, 0.0);
							sb5.Append("F" + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(feedRate) + " ");
							// Each written segment takes one NC line from the queue. After the
							// queue is empty, later segments repeat lastNcCodeStr but still get
							// new BLK numbers.
							if (!Microsoft.VisualBasic.Information.IsNothing(nccode))
							{
								if (this._BlkNumber > 9)
								{
									this._Zero = "";
								}
								sb5.Append("BLK" + this._Zero + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this._BlkNumber));
								if (!this._DisplayCLOnly)
								{
									sb5.Append(" #" + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(nccode[1]));
								}
								this._MWCLDataCol.Add(sb5.ToString());
								this._BlkNumber++;
								lastNcCodeStr = Microsoft.VisualBasic.CompilerServices.Conversions.ToString(nccode[1]);
								nccode.Remove(1);
								if (nccode.Count == 0)
								{
									nccode = null;
								}
							}
							else
							{
								if (this._BlkNumber > 9)
								{
									this._Zero = "";
								}
								sb5.Append("BLK" + this._Zero + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this._BlkNumber));
								if (!this._DisplayCLOnly)
								{
									sb5.Append(" #" + lastNcCodeStr);
								}
								this._MWCLDataCol.Add(sb5.ToString());
								this._BlkNumber++;
							}
							this.lastMove = sb5.ToString();
							this.lastMoveType = this._MotionMode;
							lastSegPt = endpt;
							this._LastEndPt = endpt;
						}
					}
					else if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(segment.GetType().Name.ToUpper(), "CLARC", false) == 0)
					{
						CLArc cLArc2 = (CLArc)segment;
						// nccode, lastNcCodeStr and lastSegPt are passed by ref, so NC lines the
						// arc consumes and the arc's end are seen by the following segments.
						this.CL_Arc_to_MW(cLArc2, ref nccode, segments, ref lastNcCodeStr, ref lastSegPt);
					}
				}
				// If no segment was written, lastSegPt is still the default point, and both the
				// cut-block data and _LastPt use it.
				this.GetCutBlkData(lastSegPt);
				this._LastPt = lastSegPt;
			}
			catch (Exception)
			{
				Interaction.MsgBox("mw_CLFile:CL_2DPolyline_to_MW - Error in building mw_2Dpolyline data.", MsgBoxStyle.Critical, null);
			}
		}

		/// <summary>
		/// Writes one arc as MW_RELARCMOVE, or as MW_RELMOVE when the radius is small, unless a
		/// rule below skips it. It takes an NC line or reuses lastnccodestr the same way lines do.
		/// </summary>
		private void CL_Arc_to_MW(CLArc CLA, ref Microsoft.VisualBasic.Collection nccode, Microsoft.VisualBasic.Collection segments, ref string lastnccodestr, ref Point3d lastsegpt)
		{
			this.GetSIMData(CLA.xdata);
			double feedRate;
			if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(this._MotionMode, "RAPID", false) == 0)
			{
				feedRate = this.IndexTime_RampCalc(CLA.len, this._RapidRate);
			}
			else
			{
				feedRate = this._FeedRate;
			}
			Point3d endpt = CLA.endpt;
			bool skipArc = false;
			// The closing-arc tests run only when the NC lines are used up and the arc ends within
			// 0.0001 of _LastPt.
			if (Microsoft.VisualBasic.Information.IsNothing(nccode) && !Microsoft.VisualBasic.Information.IsNothing(this._LastPt))
			{
				object distance = Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateGet(this._LastPt, null, "DistanceTo", new object[]
				{
					endpt
				}, null, null, null);
				if (Microsoft.VisualBasic.CompilerServices.Operators.ConditionalCompareObjectLess(distance, 0.0001, false))
				{
					object firstSegment = segments[1];
					object lastSegment = segments[segments.Count];
					string firstType = firstSegment.GetType().Name;
					string lastType = lastSegment.GetType().Name;
					// When the polyline starts and ends with arcs, the arc is kept only if the
					// first arc's start is within 0.001·_Units of the last arc's end.
					if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(firstType.ToUpper(), "CLARC", false) == 0 && Microsoft.VisualBasic.CompilerServices.Operators.CompareString(lastType.ToUpper(), "CLARC", false) == 0)
					{
						CLArc firstArc = (CLArc)segments[1];
						CLArc lastArc = (CLArc)segments[segments.Count];
						if (!(firstArc.strpt.DistanceTo(lastArc.endpt) < 0.001 * this._Units))
						{
							skipArc = true;
						}
					}
					else
					{
						// Otherwise the arc is kept only if it has a nonzero chord and ends where
						// the last segment ends.
						CLArc lastArc = (CLArc)segments[segments.Count];
						if (!(CLA.strpt.DistanceTo(CLA.endpt) > 0.001 * this._Units & CLA.endpt.DistanceTo(lastArc.endpt) < 0.001 * this._Units))
						{
							skipArc = true;
						}
					}
				}
			}
			Point3d strpt = CLA.strpt;
			// Degenerate arcs are skipped: a chord under 0.001, which is not scaled by _Units, or
			// a radius under 0.0009·_Units.
			if (strpt.DistanceTo(endpt) < 0.001 | CLA.radius < 0.0009 * this._Units)
			{
				skipArc = true;
			}
			if (!skipArc)
			{
				var sb6 = new System.Text.StringBuilder(2048);
				this.mw_Motion(ref sb6, "MW_RELARCMOVE", endpt.X, endpt.Y, endpt.Z, this._Aaxis, this._Baxis, this._Caxis, 0.0);
				// Nothing is written if lastMove already starts with this move's text. After an
				// arc start has been recorded, the end must also be at least 1E-05 from
				// _LastEndPt.
				if (!this.lastMove.StartsWith(sb6.ToString()) && (this._LastStrPt == default(Point3d) || endpt.DistanceTo(this._LastEndPt) >= 1E-05))
				{
					// Arcs with a radius under 0.015·_Units become straight moves by renaming the
					// keyword; no R or CW token is added.
					if (CLA.radius < 0.015 * this._Units)
					{
						sb6 = sb6.Replace("MW_RELARCMOVE", "MW_RELMOVE");
					}
					else
					{
						// A sweep of more than 180 degrees is written with a negative radius.
						string radStr = "";
						// Sweep is converted from radians to degrees. For example, 3.5 rad ≈
						// 200.5° gives "R-", while an exact half circle stays positive because of
						// the 180.001 threshold.
						if (Math.Abs(CLA.sweep * 57.29577951308232) >= 180.001) {
							radStr = "-";
						}
						
						sb6.Append("R" + radStr + CLA.radius.ToString(this._DecsStr, null) + " ");
						// A negative bulge adds CW; otherwise no direction token is written.
						if (CLA.bulge < 0.0)
						{
							sb6.Append("CW ");
						}
					}
					// The feed uses general format with the current culture, unlike the fixed F8
					// used for the radius.
					sb6.Append("F" + feedRate.ToString(null, null) + " ");
					// If the last collected line is not a move, such as MW_CC_STOP or the header,
					// lastMove is written again first so that a move line comes right before the
					// arc.
					if (Microsoft.VisualBasic.CompilerServices.Conversions.ToBoolean(Microsoft.VisualBasic.CompilerServices.Operators.AndObject(Microsoft.VisualBasic.CompilerServices.Operators.NotObject(Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateGet(this._MWCLDataCol[this._MWCLDataCol.Count], null, "startsWith", new object[]
					{
						"MW_RELMOVE"
					}, null, null, null)), Microsoft.VisualBasic.CompilerServices.Operators.NotObject(Microsoft.VisualBasic.CompilerServices.NewLateBinding.LateGet(this._MWCLDataCol[this._MWCLDataCol.Count], null, "startsWith", new object[]
					{
						"MW_RELARCMOVE"
					}, null, null, null)))))
					{
						this._MWCLDataCol.Add(this.lastMove);
					}
					if (!Microsoft.VisualBasic.Information.IsNothing(nccode))
					{
						if (this._BlkNumber > 9)
						{
							this._Zero = "";
						}
						sb6.Append("BLK" + this._Zero + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this._BlkNumber));
						if (!this._DisplayCLOnly)
						{
							sb6.Append(" #" + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(nccode[1]));
						}
						this._MWCLDataCol.Add(sb6.ToString());
						this._BlkNumber++;
						lastnccodestr = Microsoft.VisualBasic.CompilerServices.Conversions.ToString(nccode[1]);
						nccode.Remove(1);
						if (nccode.Count == 0)
						{
							nccode = null;
						}
					}
					else
					{
						if (this._BlkNumber > 9)
						{
							this._Zero = "";
						}
						sb6.Append("BLK" + this._Zero + Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this._BlkNumber));
						if (!this._DisplayCLOnly)
						{
							sb6.Append(" #" + lastnccodestr);
						}
						this._MWCLDataCol.Add(sb6.ToString());
						this._BlkNumber++;
					}
					this.lastMove = sb6.ToString();
					this.lastMoveType = this._MotionMode;
					lastsegpt = endpt;
					this._LastEndPt = endpt;
					// _LastStrPt is set only here, so the 1E-05 end-distance test applies only
					// after an arc has been written.
					this._LastStrPt = strpt;
				}
			}
		}
	}
}
