/*
 * Parses one comma-separated record into the fields inherited from Head. Header fields 0 to 8 give
 * the file name, program, date, time, unit, serial and temperature. Data fields start at index 11.
 * Older layouts are first rewritten into that shape: "ell" records get four inserted fields, "flg"
 * records become "flx", and "eas", "cen" and "hal" are renamed. A switch on the resulting program
 * then fills that program's structure. For "pic" it instead copies a picture file into the output
 * folder as a PNG. Short records, unknown programs and exceptions make Clean return false.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;

namespace EasyLink.Program.Import.VBDB {
	internal class HeadCSD : Head {
		
		public HeadCSD()
		{
		}
		
		/// <summary>
		/// Resolves both paths to absolute form and adds one trailing separator to the base, so a
		/// sibling such as "pic2" does not match "pic". The prefix test ignores case. For example,
		/// base "C:\db\pic" and path "C:\db\pic\..\x.pic" resolve to "C:\db\x.pic", which does not
		/// start with "C:\db\pic\", so the result is false.
		/// </summary>
		private static bool IsInsideFolder(string baseFolder, string fullPath) {
			string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(fullPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}
		
		/// <summary>
		/// Fields 11 and 12 are the grid spacings. From field 13 the record holds groups of four:
		/// x, y, reference flag and value, with x and y starting at 1. The first pass only finds
		/// the largest x and y to size the grid. Returns false when no coordinate is at least 1. A
		/// non-numeric coordinate throws, and Clean's catch turns that into false.
		/// </summary>
		private bool ReadCSD_FLA(string[] Temp) {
			int i, j, maxx, maxy, x, y;
			double v;
			maxx = 0;
			maxy = 0;
			x = 1;
			y = 1;
			
			FLA.Dist_X = base.GetValueInMetric(Temp[11], Head.NUMTYPE.RAW);
			FLA.Dist_Y = base.GetValueInMetric(Temp[12], Head.NUMTYPE.RAW);
			
			for (i = 13; i < Temp.Count(); i += 4) {
				j = int.Parse(Temp[i]);
				if (j > maxx) maxx = j;
				j = int.Parse(Temp[i + 1]);
				if (j > maxy) maxy = j;
			}
			
			if (maxx < 1 || maxy < 1) return false;
			FLA.maxX = maxx;
			FLA.maxY = maxy;
			// The grid is zero-based, so coordinate (1,1) is stored at [0,0] after the decrement
			// below.
			FLA.point = new Head.FLA_t.FLA_Point_t[maxx, maxy];
			for (x = 0; x < maxx; x++) {
				for (y = 0; y < maxy; y++) {
					FLA.point[x,y].valid = false;
				}
			}
			
			for (i = 13; i < Temp.Count(); i += 4) {
				x = int.Parse(Temp[i]);
				y = int.Parse(Temp[i + 1]);
				// Groups with a zero or negative coordinate are skipped and leave their cell
				// invalid.
				if (x > 0 && y > 0) {
					x--;
					y--;
					FLA.point[x,y].valid = true;
					// A point is a reference point only when its flag field starts with "1".
					if (Temp[i + 2].Trim().ToLower().StartsWith("1")) FLA.point[x,y].reference = true;
					else FLA.point[x,y].reference = false;
					FLA.point[x,y].value = base.GetValueInMetric(Temp[i + 3], Head.NUMTYPE.SHORTDIST);
				}
			}
			
			// Fills gaps within each column x, walking along y. A missing point takes the value of
			// the previous point in the same column, and the walk restarts from 0 at y == 0. For
			// example, a column of [missing, 2.0, missing] becomes [0, 2.0, 2.0]. Afterwards every
			// cell is valid.
			v = 0;
			for (x = 0; x < FLA.maxX; x++) {
				for (y = 0; y < FLA.maxY; y++) {
					if (y == 0) v = 0;
					if (!FLA.point[x,y].valid) FLA.point[x,y].value = v;
					v = FLA.point[x,y].value;
					FLA.point[x,y].valid = true;
				}	
			}
			
			return true;
		}
		
		/// <summary>
		/// myData is one record and newtPath is the output root. isXMLFile starts true and is
		/// cleared only by the "pic" case. Returns false for a short record, an unknown program, a
		/// failed case or any exception. tPath is assigned only when the end of the method is
		/// reached.
		/// </summary>
		public bool Clean(string myData, string newtPath, out bool isXMLFile) {
			bool flg = true;
			string[] Temp = myData.Split(',');
			string evalStr;
			isXMLFile = true;
			
			try {
				// Sets Program directly to "pic" before the length check and before SetProgram
				// runs on field 3 below.
				if (Temp.Length > 3) {
					if (Temp[3].Trim().ToLower().Equals("pic")) {
						this.Program = "pic";
					}
				}
				
				// Records with fewer than nine fields are rejected before any header field is set.
				if (Temp.Length < 9) {
					return false;
				}
				
				// Rebuilds these records to the standard layout. Fields 0 to 6 are kept, four
				// empty fields are inserted at 7 to 10, and the old fields from 7 onward are
				// shifted to start at 11. For example, a 12-field record becomes 16 fields, with
				// the old field 7 now at index 11.
				if (Temp[0].Trim().ToLower().StartsWith("ell")) {
					string[] NewTemp;
					NewTemp = new String[Temp.Length + 4];
					for (int i = 0; i < NewTemp.Length; i++) {
						if (i < 11) {
							NewTemp[i] = "";
						} else {
							NewTemp[i] = "0";
						}
					}
					
					Array.Copy(Temp, NewTemp, 7);
					Array.Copy(Temp, 7, NewTemp, 11, Temp.Length - 7);
						
					Temp = new String[NewTemp.Length];
					Array.Copy(NewTemp, Temp, Temp.Length);
				}
				
				// File name: Cszzz.csd
				if (Temp.Length > 2) {
					// originalFileName keeps the trimmed raw name. fileName loses one leading and
					// one trailing "//", and every remaining slash or backslash becomes "_". For
					// example, "//A/B//" becomes "A_B".
					fileName = Temp[2].Trim();
					originalFileName = Temp[2].Trim();
					if (fileName.StartsWith("//")) {
						fileName = fileName.Substring(2);
					}
					if (fileName.EndsWith("//")) {
						fileName = fileName.Substring(0, fileName.Length - 2);
					}
					fileName = fileName.Replace('/', '_');
					fileName = fileName.Replace('\\', '_');
					fileName = fileName.Trim();
				}
				
				// Program
				if (Temp.Length > 3) {
					SetProgram(Temp[3].Trim());
				}
				
				// Date, Time
				if (Temp.Length > 5) {
					SetDate(Temp[4].Trim() + " " + Temp[5].Trim());
				}
				
				// Unit
				if (Temp.Length > 6) {
					SetUnit(Temp[6].Trim());
				}
				
				// Meachinery id
				if (Temp.Length > 7) {
					SetSerial(Temp[7].Trim());
				}
				
				// Temperature 
				if (Temp.Length > 8) {
					SetTemperature(Temp[8].Trim());
				}
				
				// Rewrites the record into the "flx" layout. Field 9 is forced to "1", which "flx"
				// reads as clockwise. Five fields are inserted: 11 is the circle count, 12 the
				// diameter taken from old field 11, 13 a second diameter, and 14 to 16 are empty.
				// Old fields from 12 onward move to 17.
				if (this.Program.Trim().ToLower().Equals("flg")) {
					int j;
					const string str = "flx";
					
					j = 100;
					Temp[3] = str;
					SetProgram(Temp[3].Trim());
					Temp[9] = "1";
					
					string[] NewTemp = new String[Temp.Length + 5];
					Array.Copy(Temp, NewTemp, 11);
					Array.Copy(Temp, 12, NewTemp, 17, Temp.Length - 12);
					// Prefixing "0" lets an empty field parse as 0, which then defaults to 100.
					// For example, an old field 11 of "250" in a record whose name contains "//"
					// gives two circles with diameters 250 and 500.
					j = int.Parse("0" + Temp[11].Trim());
					if (j < 1) j = 100;
					NewTemp[11] = "1";
					NewTemp[12] = j.ToString();
					NewTemp[13] = "";
					if (Temp[2].Trim().IndexOf("//") > -1) {
						NewTemp[11] = "2";
						NewTemp[13] = (j + j).ToString();
					}
					NewTemp[14] = "";
					NewTemp[15] = "";
					NewTemp[16] = "";
					
					Temp = new String[NewTemp.Length];
					Array.Copy(NewTemp, Temp, NewTemp.Length);
				}
				// "eas" records are handled by the "hor" case, and "cen" and "hal" records by the
				// "str" case.
				if (this.Program.Trim().ToLower().Equals("eas")) {
					Temp[3] = "HOR";
					SetProgram(Temp[3].Trim());
				}
				if (this.Program.Trim().ToLower().Equals("cen")) {
					Temp[3] = "STR";
					SetProgram(Temp[3].Trim());
				}
				
				if (this.Program.Trim().ToLower().Equals("hal")) {
					Temp[3] = "STR";
					SetProgram(Temp[3].Trim());
				}
				
				// Each case reads from index 11. Cases without a length guard rely on the outer
				// catch, so a field index past the end gives false.
				evalStr = this.Program.ToLower();
				switch (evalStr) {
					case "bta":
						int i;
						
						// Needs fields 11 to 18.
						if (Temp.Length < 19) return false;
						
						F1F2 = GetValueInMetric(Temp[11], NUMTYPE.LONGDIST);
						MFace = GetValueInMetric(Temp[12], NUMTYPE.LONGDIST);
						SFace = GetValueInMetric(Temp[13], NUMTYPE.LONGDIST);
						
						BTA.VAng = GetValueInMetric(Temp[14], NUMTYPE.ANGLEDEGRE);
						BTA.HAng = GetValueInMetric(Temp[15], NUMTYPE.ANGLEDEGRE);
						BTA.V_F1 = GetValueInMetric(Temp[16], NUMTYPE.SHORTDIST);
						BTA.V_F2 = GetValueInMetric(Temp[17], NUMTYPE.SHORTDIST);
						BTA.Offset = GetValueInMetric(Temp[18], NUMTYPE.SHORTDIST);
						MovableToLeft = false;
						// A negative F1F2 is stored as its magnitude, with MovableToLeft set to
						// true.
						if (F1F2 < 0) {
							MovableToLeft = true;
							F1F2 = Math.Abs(F1F2);
						}
						break;
						
					case "car":
						// Needs 23 fields. Fields 12, 14, 15 and 19 are not read.
						if (Temp.Length < 23) return false;
						
						SM = GetValueInMetric(Temp[11], NUMTYPE.LONGDIST);
						F1F2 = GetValueInMetric(Temp[13], NUMTYPE.LONGDIST);
						
						CAR.H_ang = GetValueInMetric(Temp[16], NUMTYPE.ANGLEFRACTION);
						CAR.H_F1 = GetValueInMetric(Temp[17], NUMTYPE.SHORTDIST);
						CAR.H_F2 = GetValueInMetric(Temp[18], NUMTYPE.SHORTDIST);
						CAR.V_ang = GetValueInMetric(Temp[20], NUMTYPE.ANGLEFRACTION);
						CAR.V_F1 = GetValueInMetric(Temp[21], NUMTYPE.SHORTDIST);
						CAR.V_F2 = GetValueInMetric(Temp[22], NUMTYPE.SHORTDIST);
						break;
						
					case "fla":
						// flg becomes false when ReadCSD_FLA finds no usable coordinate.
						flg = ReadCSD_FLA(Temp);
						break;
						
					case "flx":
						int j = 0;
						int k = 0;
						
						FLX.cw = false;
						// The rotation is clockwise when field 9 is "cw" or "1".
						if (Temp[9].Trim().ToLower().Equals("cw") || Temp[9].Trim().ToLower().Equals("1")) FLX.cw = true;
						
						j = int.Parse(Temp[11]);
						k = j;
						// Point data starts at field 17 as pairs of reference flag and value,
						// ordered point by point with one pair per circle. A circle count of 0
						// throws DivideByZeroException, which the outer catch turns into false.
						int NrOfPoint = (Temp.Length - 17) / 2 / j;
						// Only the first five circles are stored, but the index stride below still
						// uses the full count j.
						if (j > 5) {
							k = 5;
						}
						FLX.NrofCircle = k;
						FLX.Circle = new Head.FLX_t.Circle_t[k];
						
						string strDiameter = Temp[12];
						try {
							int l = 0, m;
							for (m = 0; m < k; m++) {
								if (m > 0) strDiameter += "," + Temp[12 + m];
								l = m;
								FLX.Circle[l].Point = new Head.FLX_t.Circle_t.Point_t[NrOfPoint];
								FLX.Circle[l].NrOfPoint = NrOfPoint;
								for (int n = 0; n < NrOfPoint; n++) {
									// For example, with j = 2 and 25 fields there are 8 data
									// fields, giving 2 points per circle. Circle 1, point 1 is
									// then read at 17 + 2 * (1 * 2 + 1) = 23.
									i = 17 + 2 * (n * j + m);
									FLX.Circle[l].Point[n].isRef = false;
									if (!Temp[i].Trim().ToLower().Equals("0"))	FLX.Circle[l].Point[n].isRef = true;
									FLX.Circle[l].Point[n].value = GetValueInMetric(Temp[i + 1], NUMTYPE.SHORTDIST);
								}
							}
						} catch {
						}
						
						SetDiameter(strDiameter);
						break;
						
					case "hor":
						// Fields 23 to 26 are read only when the record has at least 27 fields;
						// otherwise they are zero.
						if (Temp.Length < 23) return false;
						SM = GetValueInMetric(Temp[11], NUMTYPE.LONGDIST);
						SF1 = GetValueInMetric(Temp[12], NUMTYPE.LONGDIST);
						SF2 = GetValueInMetric(Temp[13], NUMTYPE.LONGDIST);
						SC = GetValueInMetric(Temp[14], NUMTYPE.LONGDIST);
						HOR.H_off = GetValueInMetric(Temp[15], NUMTYPE.SHORTDIST);
						HOR.H_ang = GetValueInMetric(Temp[16], NUMTYPE.ANGLEFRACTION);
						HOR.H_F1 = GetValueInMetric(Temp[17], NUMTYPE.SHORTDIST);
						HOR.H_F2 = GetValueInMetric(Temp[18], NUMTYPE.SHORTDIST);
						HOR.V_off = GetValueInMetric(Temp[19], NUMTYPE.SHORTDIST);
						HOR.V_ang = GetValueInMetric(Temp[20], NUMTYPE.ANGLEFRACTION);
						HOR.V_F1 = GetValueInMetric(Temp[21], NUMTYPE.SHORTDIST);
						HOR.V_F2 = GetValueInMetric(Temp[22], NUMTYPE.SHORTDIST);
						if (Temp.Length > 26) {
							HOR.TH_a = GetValueInMetric(Temp[23], NUMTYPE.ANGLEFRACTION);
							HOR.TH_o = GetValueInMetric(Temp[24], NUMTYPE.SHORTDIST);
							HOR.TV_a = GetValueInMetric(Temp[25], NUMTYPE.ANGLEFRACTION);
							HOR.TV_o = GetValueInMetric(Temp[26], NUMTYPE.SHORTDIST);
						} else {
							HOR.TH_a = 0;
							HOR.TH_o = 0;
							HOR.TV_a = 0;
							HOR.TV_o = 0;
						}
						break;
						
					case "par":
						// Groups of four from field 11: reference flag, width, angle and id. A
						// trailing incomplete group is dropped by the integer division. For
						// example, 20 fields give 9 / 4 = 2 points.
						int NrPoint = (Temp.Length - 11) / 4;
						PAR.nrOfPoint = NrPoint;
						PAR.Point = new Head.PAR_t.PARPoint_t[NrPoint];
						int o = 0;
						while (o < NrPoint) {
							PAR.Point[o].isRef = false;
							if (Temp[11 + o * 4].Trim().ToLower().Equals("1")) PAR.Point[o].isRef = true;
							PAR.Point[o].width = GetValueInMetric(Temp[12 + o * 4], NUMTYPE.LONGDIST);
							PAR.Point[o].angle = GetValueInMetric(Temp[13 + o * 4], NUMTYPE.ANGLEFRACTION);
							PAR.Point[o].id = Temp[14 + o * 4].Trim();
							o++;
						}
						break;
						
					case "pic":
						Bitmap newBMP = null;
						fileName = Temp[11].Trim();
						FileStream FS = null;
						isXMLFile = false;
						
						// The picture is looked up in a "pic" folder beside the path stored under
						// DbPath.
						evalStr = Information.Info.get("DbPath");
						if (evalStr == null) {
							Message.Stdout.PrintCritical("Repository entry, DbPath, for the old VB database path does not exists", Message.CHANNEL.STDOUT);
							return false;
						}
						string picFolder = Path.GetDirectoryName(evalStr) + Path.DirectorySeparatorChar + "pic";
						evalStr = picFolder + Path.DirectorySeparatorChar + fileName;
						// A name that resolves outside that folder, such as one using "..", is
						// treated the same as a missing file.
						if (!IsInsideFolder(picFolder, evalStr) || !File.Exists(evalStr)) {
							Message.Stdout.PrintCritical("Picture file " + evalStr + " does not exists", Message.CHANNEL.STDOUT);
							return false;
						}
						
						// The output name drops spaces and a ".pic" suffix in any case, then adds
						// the ScreenDumpCondensed prefix and the record date. For example, "My
						// Pic.pic" becomes "<prefix>_<yyyy-MM-dd HH-mm-ss>_MyPic.png".
						string picFileName = fileName.Replace(" ", "");
						if (picFileName.ToUpper().EndsWith(".PIC")) {
							picFileName = picFileName.Substring(0, picFileName.Length - 4);
						}
						picFileName = strings.ScreenDumpCondensed + "_" + date.ToString("yyyy-MM-dd HH-mm-ss") + "_" + picFileName + ".png";

						try {
							FS = File.Open(evalStr, FileMode.Open, FileAccess.Read);
							byte[] pictureData = new byte[FS.Length];
							FS.Read(pictureData, 0, (int)FS.Length);
							FS.Close();
							// FS is set to null after closing, so the Close after the catch runs
							// only if reading failed first.
							FS = null;
							
							newBMP = EasyLink.Program.Import.DU.DSerie.DSerie.CreateImage(pictureData);
							// Output goes under newtPath in a subfolder named by OriginalProgram.
							// The folder is created if needed.
							string picOutFolder = newtPath + Path.DirectorySeparatorChar + OriginalProgram.Trim();
							evalStr = picOutFolder + Path.DirectorySeparatorChar + picFileName;
							if (!IsInsideFolder(picOutFolder, evalStr)) {
								throw new IOException("Picture file " + picFileName + " is outside the output folder");
							}
							if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(evalStr))) {
								System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(evalStr));
							}
							newBMP.Save(evalStr, System.Drawing.Imaging.ImageFormat.Png);
							// fileName switches to the PNG name only after a successful save. Any
							// failure sets flg to false, but tPath is still assigned.
							fileName = picFileName;
						} catch {
							flg = false;
						}
						if (FS != null) FS.Close();
						break;
						
					case "mac":
						int macPosi;

						macPosi = -1;
						// Fields 11 to 16 fill MAC.S. From field 17, repeating groups of 18 fields
						// each fill one MAC.M entry.
						MAC.S.id = Temp[11];
						MAC.S.F1_F2 = GetValueInMetric(Temp[12], NUMTYPE.LONGDIST);
						
						MAC.S.H_F1 = GetValueInMetric(Temp[13], NUMTYPE.SHORTDIST);
						MAC.S.H_F2 = GetValueInMetric(Temp[14], NUMTYPE.SHORTDIST);
						MAC.S.V_F1 = GetValueInMetric(Temp[15], NUMTYPE.SHORTDIST);
						MAC.S.V_F2 = GetValueInMetric(Temp[16], NUMTYPE.SHORTDIST);
						
						MAC.M = new Head.M_t[1];
						macPosi = 0;
						i = 17;
						
						while (i < Temp.Length) {
							// The array grows by one element per group. A trailing partial group
							// throws, and the outer catch turns that into false.
							if (macPosi >= MAC.M.Length) {
								Head.M_t[] newM = new M_t[MAC.M.Length + 1];
								MAC.M.CopyTo(newM, 0);
								MAC.M = newM;
							}
							MAC.M[macPosi].id = Temp[i++];

							MAC.M[macPosi]._1_S = GetValueInMetric(Temp[i++], NUMTYPE.LONGDIST);
							MAC.M[macPosi]._1_C = GetValueInMetric(Temp[i++], NUMTYPE.LONGDIST);
							MAC.M[macPosi]._1_M = GetValueInMetric(Temp[i++], NUMTYPE.LONGDIST);
							MAC.M[macPosi]._1_3 = GetValueInMetric(Temp[i++], NUMTYPE.LONGDIST);
							MAC.M[macPosi]._1_4 = GetValueInMetric(Temp[i++], NUMTYPE.LONGDIST);
							
							MAC.M[macPosi].H_F3 = GetValueInMetric(Temp[i++], NUMTYPE.SHORTDIST);
							MAC.M[macPosi].H_F4 = GetValueInMetric(Temp[i++], NUMTYPE.SHORTDIST);
							MAC.M[macPosi].H_offset = GetValueInMetric(Temp[i++], NUMTYPE.SHORTDIST);
							MAC.M[macPosi].H_ang = GetValueInMetric(Temp[i++], NUMTYPE.ANGLEFRACTION);
							
							MAC.M[macPosi].V_F3 = GetValueInMetric(Temp[i++], NUMTYPE.SHORTDIST);
							MAC.M[macPosi].V_F4 = GetValueInMetric(Temp[i++], NUMTYPE.SHORTDIST);
							MAC.M[macPosi].V_offset = GetValueInMetric(Temp[i++], NUMTYPE.SHORTDIST);
							MAC.M[macPosi].V_ang = GetValueInMetric(Temp[i++], NUMTYPE.ANGLEFRACTION);

							MAC.M[macPosi].TH_o = GetValueInMetric(Temp[i++], NUMTYPE.SHORTDIST);
							MAC.M[macPosi].TH_a = GetValueInMetric(Temp[i++], NUMTYPE.ANGLEFRACTION);
							MAC.M[macPosi].TV_o = GetValueInMetric(Temp[i++], NUMTYPE.SHORTDIST);
							MAC.M[macPosi].TV_a = GetValueInMetric(Temp[i++], NUMTYPE.ANGLEFRACTION);
							macPosi++;
						}
						break;
						
					case "plu":
						int pluPosi;
						
						try {
							// Slot 0 always holds "9-3" and slot 1 holds "6-12". Each block in the
							// record is a tag, a point count, and then six fields per point:
							// number, reference flag, distance and three positions. A repeated tag
							// overwrites its slot, and any other tag returns false.
							PLU.P = new Head.PLU_t.PLUPoint_t[2];
							PLU.P[0].id = "";
							PLU.P[0].nrOfPoint = 0;
							PLU.P[1].id = "";
							PLU.P[1].nrOfPoint = 0;
							pluPosi = 0;
							i = 11;
							
							while (i < Temp.Length) {
								if (Temp[i].Trim().ToLower().Equals("9-3")) {
									PLU.P[0].id = "9-3";
									pluPosi = 0;
								} else if (Temp[i].Trim().ToLower().Equals("6-12")) {
									PLU.P[1].id = "6-12";
									pluPosi = 1;
								} else return false;
								
								i++;
								PLU.P[pluPosi].nrOfPoint = int.Parse(Temp[i++].Trim());
								PLU.P[pluPosi].Point = new Head.PLU_t.PLUPoint_t.Point_t[PLU.P[pluPosi].nrOfPoint];
								
								int pointIndex;
								
								for (k = 0; k < PLU.P[pluPosi].nrOfPoint; k++) {
									// The 1-based point number, not the order in the record,
									// decides where the point is stored.
									pointIndex = int.Parse(Temp[i++].Trim()) - 1;
									PLU.P[pluPosi].Point[pointIndex].number = pointIndex + 1;
									PLU.P[pluPosi].Point[pointIndex].isRef = false;
									PLU.P[pluPosi].Point[pointIndex].Distance = 0.0;
									PLU.P[pluPosi].Point[pointIndex].Pos_1 = 0.0;
									PLU.P[pluPosi].Point[pointIndex].Pos_2 = 0.0;
									PLU.P[pluPosi].Point[pointIndex].Pos_3 = 0.0;
									
									if (Temp[i++].Trim().ToLower().StartsWith("1")) {
										PLU.P[pluPosi].Point[pointIndex].isRef = true;
									}
									PLU.P[pluPosi].Point[pointIndex].Distance = GetValueInMetric(Temp[i++].Trim(), NUMTYPE.LONGDIST);
									PLU.P[pluPosi].Point[pointIndex].Pos_1 = GetValueInMetric(Temp[i++].Trim(), NUMTYPE.SHORTDIST);
									PLU.P[pluPosi].Point[pointIndex].Pos_2 = GetValueInMetric(Temp[i++].Trim(), NUMTYPE.SHORTDIST);
									PLU.P[pluPosi].Point[pointIndex].Pos_3 = GetValueInMetric(Temp[i++].Trim(), NUMTYPE.SHORTDIST);
								}
								
								// Converts distances to running totals in point-number order.
								// Point 1 keeps its own distance, and each later point adds its
								// distance to the total so far. For example, 10, 20 and 5 become
								// 10, 30 and 35. If no point is numbered 1, the total starts at 0.
								double dist = 0.0;
								pointIndex = 0;
								for (pointIndex = 0; pointIndex < PLU.P[pluPosi].nrOfPoint; pointIndex++) {
									if (PLU.P[pluPosi].Point[pointIndex].number == 1) dist = PLU.P[pluPosi].Point[pointIndex].Distance;
								}
								for (j = 2; j < PLU.P[pluPosi].nrOfPoint + 1; j++) {
									pointIndex = 0;
									for (pointIndex = 0; pointIndex < PLU.P[pluPosi].nrOfPoint; pointIndex++) {
										if (PLU.P[pluPosi].Point[pointIndex].number == j) {
											dist += PLU.P[pluPosi].Point[pointIndex].Distance;
											PLU.P[pluPosi].Point[pointIndex].Distance = dist;
										}
									}
								}
							}
						} catch {
							return false;
						}
						break;
						
					case "spi":
						// Distance is fixed at 100.0, and only the two angle fields are read.
						Distance = 100.0;
						
						SPI.V_ang = GetValueInMetric(Temp[11], NUMTYPE.ANGLEFRACTION);
						SPI.H_ang = GetValueInMetric(Temp[12], NUMTYPE.ANGLEFRACTION);
						break;
						
					case "str":
						int strPosi = 0;
						
						CEN_STR.NrOfPoint = 0;
						CEN_STR.Point = null;
						
						// The first point takes v and h from fields 11 and 12, at distance 0, and
						// is a reference point. Each later point uses three fields: a distance
						// step, v and h, with the steps accumulated. For example, 16 fields give
						// (16 - 11) / 3 + 1 = 2 points. Records with fewer than 15 fields leave no
						// points.
						if (Temp.Length > 14) {
							CEN_STR.NrOfPoint = (Temp.Length - 11) / 3 + 1;
							i = 0;
							strPosi = 11;
							CEN_STR.Point = new Head.CEN_STR_t.Point_t[CEN_STR.NrOfPoint];
							double dist = 0.0;
							
							if (CEN_STR.NrOfPoint > 0) {
								CEN_STR.Point[i].dist = 0.0;
								CEN_STR.Point[i].isRef = true;
								CEN_STR.Point[i].v = GetValueInMetric(Temp[strPosi++], NUMTYPE.SHORTDIST);
								CEN_STR.Point[i].h = GetValueInMetric(Temp[strPosi++], NUMTYPE.SHORTDIST);
							}
							
							i = 1;
							while (i < CEN_STR.NrOfPoint) {
								dist += GetValueInMetric(Temp[strPosi++], NUMTYPE.LONGDIST);
								CEN_STR.Point[i].dist = dist;
								CEN_STR.Point[i].isRef = false;
								CEN_STR.Point[i].v = GetValueInMetric(Temp[strPosi++], NUMTYPE.SHORTDIST);
								CEN_STR.Point[i].h = GetValueInMetric(Temp[strPosi++], NUMTYPE.SHORTDIST);
								i++;
							}
							// With more than two points, the last point is also marked as a
							// reference.
							if (CEN_STR.NrOfPoint > 2) {
								CEN_STR.Point[CEN_STR.NrOfPoint -1].isRef = true;
							}
						}
						
						break;
						
					case "squ":
						SQU.Distance_H = GetValueInMetric(Temp[11], NUMTYPE.SHORTDIST);
						SQU.Distance_V = GetValueInMetric(Temp[12], NUMTYPE.SHORTDIST);
						SQU.Angle = GetValueInMetric(Temp[13], NUMTYPE.ANGLEFRACTION);
						break;
						
					case "ver":
						int vr = 0;
						
						// Needs fields 11 to 26. Field 27 is not read.
						if (Temp.Length < 28) return false;
						
						SM = GetValueInMetric(Temp[11], NUMTYPE.LONGDIST);
						BoltS = int.Parse(Temp[12]);
						SetDiameter(Temp[13]);
						SC = GetValueInMetric(Temp[14], NUMTYPE.LONGDIST);
						// A near-zero SC defaults to half of SM.
						if (SC < 0.001) SC = SM / 2.0;
						
						VER._3_9_offset = GetValueInMetric(Temp[15], NUMTYPE.SHORTDIST);
						VER._3_9_ang = GetValueInMetric(Temp[16], NUMTYPE.ANGLEFRACTION);
						VER._6_12_offset = GetValueInMetric(Temp[17], NUMTYPE.SHORTDIST);
						VER._6_12_ang = GetValueInMetric(Temp[18], NUMTYPE.ANGLEFRACTION);
						
						VER.B = new double[8];
						while (vr < 8) {
							VER.B[vr] = GetValueInMetric(Temp[19 + vr], NUMTYPE.SHORTDIST);
							vr++;
						}
						
						break;
						
					case "vib":
						// The low-level vibration value is always set to 0.
						if (Temp.Length < 13) return false;
						
						VIB.vibrationLevelHP = GetValueInMetric(Temp[11], NUMTYPE.SHORTDIST);
						VIB.vibrationLevelLP = 0.0;
						VIB.bearingCondition = GetValueInMetric(Temp[12], NUMTYPE.SHORTDIST);
						break;
						
					default:
						// An unrecognised program returns before tPath is set.
						return false;
				}
			} catch {
				// Any exception gives false, but execution still continues and assigns tPath.
				flg = false;
			}
			
			tPath = newtPath;
			
			return flg;
		}
	}
}
