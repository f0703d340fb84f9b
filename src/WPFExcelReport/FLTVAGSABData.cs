/*
 * Moves production orders from VAGSAB Excel workbooks through a chain of XML folders and converts
 * them into Intex tables. LoadExcelVKVV reads each workbook and marks its ABPOS_EXT rows through
 * ConsolidateData, which also writes the rows back to the sheet. It then writes the data as XML
 * into 01Temp and deletes the workbook; SaveJob also writes into 01Temp. GetJob moves the 01Temp
 * files to 02Incoming, then moves the first file there to 03Done and returns its contents.
 * ConvertToIntex works on the shared SetExt, which must already hold the *_EXT data tables and the
 * *_MAP tables; it creates the Convert2Intex helper that all Convert2 methods call, then runs the
 * color conversions and Convert2ABPOS. ResetSetDispo turns the PRODSETUP workbook into
 * PRODSETUP.XML, and LoadSetDispo reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Data.OracleClient;
using Intex.Tools;
using ReflectionStudio.Core.Helpers;
using INTEX.DataBase;
using INTEX.DataBase.Tools;
using System.IO;
using System.Xml.Serialization;
using ReflectionStudio.Core.Events;
using ReflectionStudio.Core;
using INTEX.MAP;
using ExcelX.ExcelLib;
using System.Windows;


namespace WPFExcelReport
{
    /// <summary>
    /// Holds the shared state of the conversion: SetExt carries input, map and result tables
    /// between the Convert2 methods, and exAgent, from BaseFunction, is the Excel workbook that the
    /// load and check methods write into.
    /// </summary>
    public class FLTVAGSABData : BaseFunction
    {
        #region attribute
        /// <summary>
        /// Client key passed to the VAFARBEN, ABPOS and ABFOLGE queries, and written into
        /// ABPMANDANT of the lookup row in Convert2ABPOS.
        /// </summary>
        public string ITXMANDANT = "00";
        public string ITXDBVERSION = "50.24";
        public string ITXUSER = "INTEXMAP";
        public string ITXDATE = "20120723";

        public string ITXLOOMTYPE = "T610  ";
        
        /// <summary>
        /// Blank defaults of fixed width: 20 characters for articles, 2 for variants and 10 for
        /// colors and finish. The variant of the B article defaults to "1 " instead.
        /// </summary>
        public string ITXFART = "                    ";
        public string ITXGART = "                    ";
        public string ITXBART = "                    ";
        public string ITXFVAR = "  ";
        public string ITXGVAR = "  ";
        public string ITXBVAR = "1 ";

        public string ITXFCOLOR = "          ";
        public string ITXGCOLOR = "          ";
        public string ITXBCOLOR = "          ";

        public string ITXFFINISH = "          ";
        public string ITXCADID = "1";

        public string ITXWBLO = "TX";
        public string ITXWBLB = "01";

        public string CADCHAR = " ";
        public string ITXCHAR = " ";

        /// <summary>
        /// Standard row handed over by Convert2Intex. It starts null and is set in ConvertToIntex,
        /// so Convert2ABPOS, which writes ITXAB50KRS into it, needs ConvertToIntex to have run
        /// first.
        /// </summary>
        DataRow dwIntexStd = null;

        /// <summary>
        /// Keyed by table name; SetUpCADTable adds the two keys with null values.
        /// </summary>
        public Dictionary<string, object> CADTable = new Dictionary<string, object>();

        SETINTEXDB INTEXDB = new SETINTEXDB();
        #endregion
        /// <summary>
        /// Created in ConvertToIntex from SetExt and dwIntexStd. Every Convert2 method fills its
        /// output rows through it, so they can only run after that call.
        /// </summary>
        private Convert2Intex Convert2Intex;

        /// <summary>
        /// Shared working set: the caller loads the *_EXT input tables and the *_MAP tables into
        /// it, and the conversions merge their results and helper tables (GASTGA_EXT, ABPOS_NEW)
        /// back into it. Only the OracleConnection constructor creates it.
        /// </summary>
        public DataSet SetExt;

        /// <summary>
        /// Database access for the lookups. Only the OracleConnection constructor creates it, so
        /// the check and conversion methods need an instance built that way.
        /// </summary>
        private INTEX.DataBase.Tools.INTEXDBC INTEXDBC;

        /// <summary>
        /// Leaves SetExt and INTEXDBC null; methods that read them fail on an instance made this
        /// way.
        /// </summary>
        public FLTVAGSABData()
        {
        }

        /// <summary>
        /// Creates an empty SetExt and an INTEXDBC on the given connection and proxy.
        /// </summary>
        public FLTVAGSABData(OracleConnection _OracleDB, IntexReptServBLClient _proxy, string userID = "        ")
            : base(_OracleDB, _proxy, userID)
        {
            SetExt = new DataSet();
            INTEXDBC = new INTEX.DataBase.Tools.INTEXDBC(_OracleDB, _proxy);
        }

        /// <summary>
        /// Like the parameterless constructor, this leaves SetExt and INTEXDBC null.
        /// </summary>
        public FLTVAGSABData(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }

        /// <summary>
        /// Folder of the running executable, taken from the full path of the Windows Forms
        /// application.
        /// </summary>
        public string ApplicationPath
        {
            get
            {
                return System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on an existing key, so a second call on the same instance fails.
        /// </summary>
        public void SetUpCADTable()
        {
            CADTable.Add("TechMaster", null);
            CADTable.Add("TechDetail", null);
        }

        /// <summary>
        /// 获取生产单
        /// </summary>
        /// <returns></returns>
        public DataSet GetJob()
        {
            // This local set hides the SetExt field, so reading a job leaves the shared working
            // set unchanged.
            DataSet SetExt = new DataSet();

            DataSet setTemp = new DataSet();

            try
            {
                string SourcePath = @"C:\IntexReport\Data\FLTVAGSAB\01Temp";
                string TargetPath;

                // Every file waiting in 01Temp is moved to 02Incoming on each call, whether or not
                // it is read now. If a file of the same name already exists in 02Incoming,
                // File.Move throws and the catch ends the call with an empty result.
                string[] StrArray = Directory.GetFiles(SourcePath);
                foreach (string strFileName in StrArray)
                {
                    TargetPath = strFileName.Replace(@"\01Temp\", @"\02Incoming\");
                    File.Move(strFileName, TargetPath);
                }
                SourcePath = @"C:\IntexReport\Data\FLTVAGSAB\02Incoming";

                StrArray = Directory.GetFiles(SourcePath);
                // Only the first file returned by Directory.GetFiles is taken per call; the rest
                // wait in 02Incoming for later calls. When there is none, an empty set is
                // returned.
                if (StrArray.Length > 0)
                {
                    string fileName = StrArray[0];
                    TargetPath = fileName.Replace(@"\02Incoming\", @"\03Done\");
                    // The file moves to 03Done before it is read, so a file that fails to parse
                    // does not stay first in 02Incoming and block the files after it.
                    File.Move(fileName, TargetPath);
                    SetExt.ReadXml(TargetPath);

                    // The data goes into setTemp, which is what the method returns.
                    setTemp.Merge(SetExt);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The caller gets whatever setTemp holds, which is empty
                // if the failure came before the merge.
                Tracer.Error(ex.StackTrace, ex);
            }
            finally
            {

            }

            return setTemp;
        }

        /// <summary>
        /// 添加生产单
        /// </summary>
        /// <param name="SetOrder"></param>
        public void SaveJob(DataSet SetOrder)
        {
            // ToFileTime gives the current time as a count of 100-nanosecond ticks, so each job
            // file carries the moment it was written in its name. GetJob picks the file up from
            // 01Temp.
            string TargetFile = @"C:\IntexReport\Data\FLTVAGSAB\01Temp\VVVK" + DateTime.Now.ToFileTime().ToString() + ".XML";
            SetOrder.WriteXml(TargetFile);
        }


        /// <summary>
        /// 检查ABPART是否存在
        /// </summary>
        /// <param name="src"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private DataSet CheckABPART(DataSet src, string file)
        {
            // Looks up the yarn and color of each ABPOS_EXT row in VAFARBEN. The first match's
            // VAFPART, VAFPVAR and VAFFFARBE are copied into ABPART, ABPVAR and ABPFARBE of the
            // rows the where clause selects. src is changed in place, written to the open sheet
            // and returned as a merged copy.
            DataSet dataOutPut = new DataSet();
            DataSet result = new DataSet();
            var dwABPOS = from x in src.Tables["ABPOS_EXT"].AsEnumerable()
                          select new
                          {
                              VAFKOLL = x.Field<string>("VAFKOLL"),
                              VAFART = x.Field<string>("VAFART"),
                              VAFFARBE = x.Field<string>("VAFFARBE")
                          };

            string VAFKOLL;
            string VAFART;
            string VAFFARBE;
            DataRow row;
            foreach (var dwVA10 in dwABPOS)
            {
                // Keys are padded with spaces and passed to Left with the query widths: 5 for
                // VAFKOLL, 24 for VAFART and 10 for VAFFARBE.
                VAFKOLL = Left(dwVA10.VAFKOLL + "            ", 5);
                VAFART = Left(dwVA10.VAFART + "                      ", 24);
                VAFFARBE = Left(dwVA10.VAFFARBE + "               ", 10);
                result = INTEXDBC.QueryVAFARBEN(ITXMANDANT, VAFKOLL, VAFART, VAFFARBE);

                if (result.Tables.Count == 0)
                {

                }
                else
                {
                    // A yarn with no VAFARBEN row leaves its positions untouched.
                    if (result.Tables[0].Rows.Count == 0)
                    {
                        continue;
                    }
                    // Only the first row returned is used, even when the query finds several.
                    row = result.Tables[0].Rows[0];

                    var dwYAR =
                        from t in src.Tables["ABPOS_EXT"].AsEnumerable()
                        where t["VAFKOLL"] == dwVA10.VAFKOLL &
                               t["VAFART"] == dwVA10.VAFART &
                               t["VAFFARBE"] == dwVA10.VAFFARBE
                        select t;

                    foreach (DataRow dwRow in dwYAR)
                    {
                        dwRow["ABPART"] = row["VAFPART"];
                        dwRow["ABPVAR"] = row["VAFPVAR"];
                        dwRow["ABPFARBE"] = row["VAFFFARBE"];
                    }
                }
            }

            // The whole ABPOS_EXT table, with columns in table order, is written back into sheet
            // ABPOS_EXT from row 3 and column 1, so the workbook shows the values the check set.
            // Rows 1 and 2 of the sheet are not written.
            exAgent.SetCurrentSheet("ABPOS_EXT");
            int startRow = 3;

            int startCol = 1;

            foreach (DataRow dwABPOS_EXT in src.Tables["ABPOS_EXT"].Rows)
            {
                startCol = 1;


                foreach (DataColumn tableColumnn in src.Tables["ABPOS_EXT"].Columns)
                {

                    exAgent.SetCellValue(startRow, startCol, dwABPOS_EXT[tableColumnn.ColumnName].ToString());

                    startCol++;
                }

                startRow++;
            }


            // Saves the workbook held by exAgent. It must already be open, which LoadExcelVKVV
            // arranges before calling ConsolidateData.
            exAgent.Save("");


            // src itself was changed in place; the caller gets a merged copy of it.
            dataOutPut.Merge(src);
            return dataOutPut;
        }

        /// <summary>
        /// 检查是否存在gs08
        /// </summary>
        /// <param name="src"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private DataSet CheckGS08(DataSet src, string file)
        {
            // Sets GS08 from "N" to "Y" on each ABPOS_EXT row whose article, variant and color,
            // compared after trimming, are found in GASTGA. It then writes the table to the sheet
            // the same way CheckABPART does.
            DataSet dataOutPut = new DataSet();
            DataSet result = new DataSet();
            var allABPART = (from dwABPOS in src.Tables["ABPOS_EXT"].AsEnumerable()
                             select new
                             {
                                 ABPART = dwABPOS.Field<string>("ABPART"),
                             });

            // Holds the articles already queried, each followed by ";", so an article repeated
            // over many rows is looked up once. For example, two rows with the same ABPART produce
            // one query.
            string searchData = "";

            foreach (var item in allABPART)
            {
                // The article is padded with 12 spaces and passed to Left with width 20 to form
                // the lookup key. The same key is recorded in searchData.
                var art = Left(item.ABPART + "            ", 20);

                if (searchData.Contains(art + ";"))
                {
                    continue;
                }
                searchData += art + ";";
                // The match below expects a table named GASTGA in this result.
                result = INTEXDBC.QueryGASTGA(art);

                // Only rows of this article that are still marked "N" are checked. Rows marked
                // "Y", or holding another value, keep it.
                var dwYarPURCH =
                       from rowx in src.Tables["ABPOS_EXT"].AsEnumerable()
                       where rowx["ABPART"].ToString().Trim() == art.Trim() & rowx["GS08"].ToString().Trim() == "N"
                       select rowx;


                foreach (DataRow row in dwYarPURCH)
                {
                    var result1 =
                    (from rowg in result.Tables["GASTGA"].AsEnumerable()
                     where rowg["GAGART"].ToString().Trim() == row["ABPART"].ToString().Trim() &
                     rowg["GAGVAR"].ToString().Trim() == row["ABPVAR"].ToString().Trim() &
                     rowg["GAGFARBE"].ToString().Trim() == row["ABPFARBE"].ToString().Trim()
                     select row);

                    // The inner query selects the ABPOS row itself, so any GASTGA row with the
                    // same trimmed article, variant and color counts as a hit.
                    if (result1.Count() > 0)
                    {
                        row["GS08"] = "Y";
                    }
                }
            }


            // Same write-back as in CheckABPART: all rows from sheet row 3, including rows the
            // check left unchanged.
            exAgent.SetCurrentSheet("ABPOS_EXT");
            int startRow = 3;

            int startCol = 1;

            foreach (DataRow dwABPOS in src.Tables["ABPOS_EXT"].Rows)
            {
                startCol = 1;


                foreach (DataColumn tableColumnn in src.Tables["ABPOS_EXT"].Columns)
                {

                    exAgent.SetCellValue(startRow, startCol, dwABPOS[tableColumnn.ColumnName].ToString());

                    startCol++;
                }

                startRow++;
            }

            exAgent.Save("");

            dataOutPut.Merge(src);
            return dataOutPut;
        }

        /// <summary>
        /// 整理数据
        /// </summary>
        /// <param name="src"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private DataSet ConsolidateData(DataSet src, string file)
        {
            // Runs the checks enabled by the two flags on the loaded ABPOS_EXT table and returns a
            // merged copy. A set without that table, or with an empty one, comes back as a copy
            // with nothing checked.
            DataSet dataOutPut = new DataSet();
            DataSet dataOutPut2 = new DataSet();
            // Fixed switches: with these values only CheckGS08 runs, and CheckABPART is skipped.
            bool ISCheckABPART = false;
            bool ISCheckGS08 = true;

            try
            {

                // Step0:判断表档是否存在
                if (!src.Tables.Contains("ABPOS_EXT"))
                {
                    dataOutPut.Merge(src);
                    return dataOutPut;
                }

                // Step1:判断行数是否存在
                if (src.Tables["ABPOS_EXT"].Rows.Count == 0)
                {
                    dataOutPut.Merge(src);
                    return dataOutPut;
                }

                // Step2.1 检查ABPART
                if (ISCheckABPART)
                {
                    dataOutPut2 = CheckABPART(src, file);
                    dataOutPut.Merge(dataOutPut2);
                }

                // Step2.2 检查GS08
                if (ISCheckGS08)
                {
                    // CheckGS08 changes src in place and writes it to the open workbook, saving
                    // it, before the copy is merged here.
                    dataOutPut2 = CheckGS08(src, file);
                    dataOutPut.Merge(dataOutPut2);
                }

            }
            catch (Exception ex)
            {
                // The exception is passed on, so the caller writes no job and keeps the workbook.
                Tracer.Error(ex.StackTrace, ex);
                throw;
            }

            return dataOutPut;
        }

        /// <summary>
        /// 载入Excel数据到集
        /// </summary>
        /// <returns></returns>
        public DataSet LoadExcelVKVV()
        {
            // Loads each VAGSAB workbook from the EXCEL folder. Each one is read, checked, written
            // as XML into 01Temp for GetJob, copied to a P_ file and deleted. The merged data of
            // all these workbooks is returned.
            DataSet dataLVM = new DataSet();    //Excel原始数据集
            DataSet dataOutPut = new DataSet();    //Excel原始数据集
            
            try
            {


                string sourcePath = @"C:\IntexReport\Data\FLTVAGSAB\EXCEL";

                string[] fileNames = Directory.GetFiles(sourcePath);

                
                string fileNameShort;

                
                foreach (string fileName in fileNames)
                {
                    fileNameShort = fileName.Substring(fileName.LastIndexOf(@"\") + 1);
                    // This status is raised for every file in the folder, including files skipped
                    // just below.
                    ReflectionStudio.Core.Events.EventDispatcher.Instance.RaiseStatus("装载:" + fileNameShort + "开始", StatusEventType.STATUS_BARUPDATE);
                    
                    // The P_ copies made below do not start with VAGSAB, so later runs skip them.
                    if (!fileNameShort.StartsWith("VAGSAB"))
                    {
                        continue;
                    }

                    // One Excel agent is created for each matching file and closed after it. The
                    // finally block releases one that an error left open.
                    if (exAgent == null)
                    {
                        exAgent = new ExcelAgent(fileName);
                    }


                    if (File.Exists(fileName))
                    {
                        // ConsolidateData checks the result only if it has a table ABPOS_EXT;
                        // otherwise the result is passed on unchecked.
                        dataLVM = exAgent.LoadDataTableDef(fileName, "", 50);

                        // An exception here is rethrown into the catch below, which ends the loop.
                        // This file and the ones after it stay in the folder for the next run.
                        dataLVM = ConsolidateData(dataLVM, fileName);

                        dataOutPut.Merge(dataLVM);

                        string targetFile = @"C:\IntexReport\Data\FLTVAGSAB\01Temp\" + fileNameShort.Replace(".xls", "_" + DateTime.Now.ToFileTime().ToString() + ".XML");

                        if (File.Exists(targetFile))
                        {
                            File.Delete(targetFile);
                        }

                        if (dataLVM != null)
                        {
                            dataLVM.WriteXml(targetFile);
                        }

                        // A "P_" copy of the same name from an earlier load is overwritten.
                        File.Copy(fileName, sourcePath + @"\P_" + fileNameShort, true);
                        // The agent is closed and cleared before the workbook is deleted, so the
                        // next matching file gets a new agent.
                        exAgent.Close();
                        exAgent = null;

                        // The source workbook is removed only after its XML and its P_ copy have
                        // been written.
                        File.Delete(fileName);

                        ReflectionStudio.Core.Events.EventDispatcher.Instance.RaiseStatus("装载:" + fileNameShort + "完成", StatusEventType.STATUS_BARUPDATE);
                    }
                }

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            finally
            {
                // An agent is still set here when an error stopped the loop, or when a matching
                // file was found not to exist. Its Excel process is killed and the agent disposed
                // and cleared, so the next call starts with a new one.
                if (exAgent != null)
                {
                    exAgent.KillExcelProcess();
                    exAgent.Dispose();
                    GC.Collect();
                    exAgent.Close();
                    exAgent = null;
                }
            }

            return dataOutPut;
        }

        /// <summary>
        /// Builds one GSCOLOR row for each VAFARBEN_EXT row. Each GSCOLOR_MAP row with FILE GSCOLOR
        /// fills part of the target row from the yarn row through Convert2Intex. The map table must
        /// be in SetExt; if it is not, the query below throws on a null table.
        /// </summary>
        public DataSet Convert2GSCOLOR()
        {
            DataSet result = new DataSet();
            string setName = "GSCOLOR_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "GSCOLOR";


            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "GSCOLOR"
                select map;

            var dwYarns =
                from dwYarn in SetExt.Tables["VAFARBEN_EXT"].AsEnumerable()
                select dwYarn;

            foreach (DataRow dwYarn in dwYarns)
            {
                EventDispatcher.Instance.RaiseStatus("转换色号到GS07:" + dwYarn["VAFART"].ToString() + "-" +
                    dwYarn["VAFFARBE"].ToString(), StatusEventType.STATUS_MESSAGE2);

                // dwMap is a deferred LINQ query, so it is evaluated again for every yarn.
                foreach (DataRow dwRow in dwMap)
                {
                    Convert2Intex.GetCovnertValue(ref dataTemp,dwRow, dwYarn);
                }

                resultTable.Rows.Add(dataTemp);

                // A fresh row is made after each add, so the next yarn does not write into the row
                // already added.
                dataTemp = resultTable.NewRow();
            }

            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// Same pattern as Convert2GSCOLOR, using GASTGA_MAP and FILE GASTGA: one GASTGA row for
        /// each VAFARBEN_EXT row.
        /// </summary>
        public DataSet Convert2GASTGA()
        {
            DataSet result = new DataSet();
            string setName = "GASTGA_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "GASTGA";


            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "GASTGA"
                select map;

            var dwYarns =
                from dwYarn in SetExt.Tables["VAFARBEN_EXT"].AsEnumerable()
                select dwYarn;

            foreach (DataRow dwYarn in dwYarns)
            {
                EventDispatcher.Instance.RaiseStatus("转换色号到GS07:" + dwYarn["VAFART"].ToString() + "-" +
                    dwYarn["VAFFARBE"].ToString(), StatusEventType.STATUS_MESSAGE2);

                foreach (DataRow dwRow in dwMap)
                {
                    Convert2Intex.GetCovnertValue(ref dataTemp, dwRow, dwYarn);
                }

                resultTable.Rows.Add(dataTemp);

                dataTemp = resultTable.NewRow();
            }

            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// Same pattern for GZKON: one row for each VAFARBEN_EXT row, filled from the GZKON_MAP
        /// rows with FILE GZKON.
        /// </summary>
        public DataSet Convert2GZKON()
        {
            DataSet result = new DataSet();
            string setName = "GZKON_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "GZKON";


            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "GZKON"
                select map;

            var dwYarns =
                from dwYarn in SetExt.Tables["VAFARBEN_EXT"].AsEnumerable()
                select dwYarn;

            foreach (DataRow dwYarn in dwYarns)
            {
                EventDispatcher.Instance.RaiseStatus("转换色号到GS07:" + dwYarn["VAFART"].ToString() + "-" +
                    dwYarn["VAFFARBE"].ToString(), StatusEventType.STATUS_MESSAGE2);

                foreach (DataRow dwRow in dwMap)
                {
                    Convert2Intex.GetCovnertValue(ref dataTemp, dwRow, dwYarn);
                }

                resultTable.Rows.Add(dataTemp);

                dataTemp = resultTable.NewRow();
            }

            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// Same pattern for VAFARBEN, using VAFARBEN_MAP; the source is the VAFARBEN_EXT table in
        /// SetExt.
        /// </summary>
        public DataSet Convert2VAFARBEN()
        {
            DataSet result = new DataSet();
            string setName = "VAFARBEN_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "VAFARBEN";


            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "VAFARBEN"
                select map;

            var dwYarns =
                from dwYarn in SetExt.Tables["VAFARBEN_EXT"].AsEnumerable()
                select dwYarn;

            foreach (DataRow dwYarn in dwYarns)
            {
                EventDispatcher.Instance.RaiseStatus("转换色号到VA10:" + dwYarn["VAFART"].ToString() + "-" +
                    dwYarn["VAFFARBE"].ToString(), StatusEventType.STATUS_MESSAGE2);

                foreach (DataRow dwRow in dwMap)
                {
                    Convert2Intex.GetCovnertValue(ref dataTemp, dwRow, dwYarn);
                }

                resultTable.Rows.Add(dataTemp);

                dataTemp = resultTable.NewRow();
            }

            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// 转换生产单头
        /// </summary>
        /// <returns></returns>
        public DataSet Convert2ABKOPF(DataRow dwData)
        {
            // Builds one ABKOPF header row from a converted ABPOS row. Convert2ABPOS calls it once
            // for each new KRS and LFD pair and sets ABKKDAUFTNR afterwards.
            DataSet result = new DataSet();
            string setName = "ABKOPF_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "ABKOPF";


            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "ABKOPF"
                select map;


            foreach (DataRow dwRow in dwMap)
            {
                Convert2Intex.GetCovnertValue(ref dataTemp,dwRow, dwData);
            }


            resultTable.Rows.Add(dataTemp);

            EventDispatcher.Instance.RaiseStatus("转换生产单头AB04:" + dwData["ABPAUFKRS"].ToString() + "-" +
                dwData["ABPAUFLFD"].ToString(), StatusEventType.STATUS_MESSAGE2);
            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// 转换生产指示
        /// </summary>
        /// <returns></returns>
        public DataSet Convert2ABPOS()
        {
            // Turns each ABPOS_EXT row into an ABPOS row and, for the same position, ABPR, ABAUFM,
            // two GAAUF and ABFOLGE rows, plus an ABKOPF row on the first position of an order;
            // all are merged into one result. A position is skipped if its article, variant and
            // color are blank, or if its stored position already has ABPZUGKG above zero.
            DataSet result = new DataSet();
            DataSet result1 = new DataSet();
            string setName = "ABPOS_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "ABPOS";

            bool bCreateKOPF = false;

            DataRow dataTemp = resultTable.NewRow();


            // Orders that already have a header, each stored as KRS plus LFD followed by ";". For
            // example, KRS T6 and LFD 005116 add "T6005116;".
            string JOB = "";

            string AUFKRS;
            string AUFLFD;
            string AUFPOS;

            string SKRS;
            string SLFD;
            string SPOS;


            // These defaults are overwritten from each row's SKRS, SLFD and SPOS before they are
            // used.
            SKRS = "T6";
            SLFD = "005116";
            SPOS = "010";


            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "ABPOS"
                select map;

            var dwABPOSs =
                from dwABPOS_EXT in SetExt.Tables["ABPOS_EXT"].AsEnumerable()
                select dwABPOS_EXT;

            foreach (DataRow dwABPOS in dwABPOSs)
            {
                bCreateKOPF = false;

                // Customer order number of the row. It goes into ABKKDAUFTNR of the header after
                // being passed to Left with width 20.
                string NETPPS = dwABPOS["ABKKDAUFTNR"].ToString();

                SKRS = dwABPOS["SKRS"].ToString();
                SLFD = dwABPOS["SLFD"].ToString();
                SPOS = dwABPOS["SPOS"].ToString();

                // The sample keys lose all spaces and get padding in front before Right cuts them.
                // SLFD 5116 becomes 00000005116 and then its last 6 characters; SKRS T6 becomes "
                // T6" and then its last 2.
                SKRS = Right("  " + SKRS.Replace(" ", ""), 2);
                SLFD = Right("0000000" + SLFD.Replace(" ", "").Trim(), 6);
                SPOS = Right("000" + SPOS.Replace(" ", ""), 3);

                // A row whose article, variant and color are all blank produces no position and no
                // header.
                if ((dwABPOS["ABPART"].ToString().Trim() + dwABPOS["ABPVAR"].ToString().Trim() + dwABPOS["ABPFARBE"].ToString().Trim()) == "")
                {
                    continue;
                }

                // The position key: KRS is space-padded behind and passed to Left with width 2;
                // LFD and POS are zero-padded in front and passed to Right with widths 6 and 3.
                AUFKRS = Left(dwABPOS["ABPAUFKRS"].ToString() + "  ", 2);
                AUFLFD = Right("000000" + dwABPOS["ABPAUFLFD"].ToString(), 6);
                AUFPOS = Right("000" + dwABPOS["ABPAUFPOS"].ToString(), 3);

                // Adds a row to an empty clone of ABPOS_EXT only to carry the key fields to
                // QueryABPOS; the source table is not touched.
                DataRow dwABPOS_EXT = dwABPOS.Table.Clone().Rows.Add() ;

                dwABPOS_EXT["ABPMANDANT"] = ITXMANDANT;
                dwABPOS_EXT["ABPAUFKRS"] = AUFKRS;
                dwABPOS_EXT["ABPAUFLFD"] = AUFLFD;
                dwABPOS_EXT["ABPAUFPOS"] = AUFPOS;

                // Tables[0] is read without a check, so QueryABPOS must return at least one table
                // here.
                result1 = INTEXDBC.QueryABPOS(dwABPOS_EXT, 1);

                if (result1.Tables[0].Rows.Count > 0)
                {
                    dwABPOS_EXT = result1.Tables[0].Rows[0];

                    // A stored position with ABPZUGKG above zero is skipped with a status message
                    // and gets no rows in this run. An ABPZUGKG that is not a number makes
                    // ToDecimal throw.
                    if (System.Convert.ToDecimal(dwABPOS_EXT["ABPZUGKG"].ToString()) > 0)
                    {
                        EventDispatcher.Instance.RaiseStatus("转换掠过" + AUFKRS + "-" + AUFLFD + "-" + AUFPOS + "  已经有原料留位", StatusEventType.STATUS_MESSAGE2);
                        continue;
                    }

                }



                // Only the first position of each KRS and LFD pair creates an ABKOPF header; later
                // positions of the same order add none.
                if (!JOB.Contains(AUFKRS + AUFLFD + ";"))
                {
                    JOB += AUFKRS + AUFLFD + ";";

                    bCreateKOPF = true;

                    // The order's KRS is written into the standard row before the position is
                    // converted.
                    dwIntexStd["ITXAB50KRS"] = AUFKRS;
                }




                EventDispatcher.Instance.RaiseStatus("转换AB50:" + dwABPOS["ABPART"].ToString() + "-" +
                   dwABPOS["ABPFARBE"].ToString(), StatusEventType.STATUS_MESSAGE2);

                // The sample position named by SKRS, SLFD and SPOS supplies the ABPZLO and ABPZLB
                // defaults.
                DataSet result2 = INTEXDBC.QueryABPOS(ITXMANDANT, SKRS, SLFD, SPOS);

                if (result2.Tables.Count == 0)
                {
                    // With no result table the method returns at once. It returns the rows merged
                    // into result so far, without the ABPOS rows built in earlier passes.
                    return result;
                }

                DataTable dataLVM = result2.Tables[0];
                DataRow rowModel = null;

                if (dataLVM.Rows.Count > 0)
                {
                    rowModel = dataLVM.Rows[0];
                }

                foreach (DataRow dwRow in dwMap)
                {
                    if (rowModel != null)
                    {

                        string FIELD = dwRow["FIELD"].ToString();

                        // The copied default stays in the shared map row, so a later position
                        // whose sample is not found keeps the last copied ABPZLO and ABPZLB.
                        if (FIELD == "ABPZLO" || FIELD == "ABPZLB")
                        {
                            dwRow["DEFAULT"] = rowModel[FIELD];
                        }
                    }

                    Convert2Intex.GetCovnertValue(ref dataTemp, dwRow, dwABPOS);
                }


                // The converted ABPOS row is added first and then feeds the dependent conversions.
                resultTable.Rows.Add(dataTemp);

                result1 = Convert2ABPR(dataTemp);
                result.Merge(result1);

                result1 = Convert2ABAUFM(dataTemp);
                result.Merge(result1);

                //取得原料
                string GAGGART = "";
                string GAGGVAR = "";
                string GAGGFARBE = "";

                GAGGART = dataTemp["ABPART"].ToString();
                GAGGVAR = dataTemp["ABPVAR"].ToString();
                GAGGFARBE = dataTemp["ABPFARBE"].ToString();

                // GASTGA_EXT is emptied here so that, after the merge below, it holds the rows of
                // this position's query and not those of earlier positions.
                if (SetExt.Tables.Contains("GASTGA_EXT"))
                {
                    SetExt.Tables["GASTGA_EXT"].Clear();
                }

                result1 = INTEXDBC.QueryGASTGA(GAGGART, GAGGVAR, GAGGFARBE);

                result1.Tables[0].TableName = "GASTGA_EXT";

                DataRow rowGASTGA = null;

                // When no GASTGA row exists, a placeholder is added with color "000000    " and
                // GAGKGBRUT 0001000000, which the scaling below turns into 1.
                if (result1.Tables[0].Rows.Count == 0)
                {
                    rowGASTGA = result1.Tables[0].NewRow();

                    rowGASTGA["GAGGART"] = GAGGART;
                    rowGASTGA["GAGGVAR"] = GAGGVAR;
                    rowGASTGA["GAGGFARBE"] = "000000    ";
                    rowGASTGA["GAGKGBRUT"] = "0001000000";

                    result1.Tables[0].Rows.Add(rowGASTGA);
                }

                rowGASTGA = result1.Tables[0].Rows[0];

                // GAGKGBRUT of the first row is multiplied by 0.0001 and by 0.01, which divides it
                // by 1,000,000. For example, 0001000000 becomes 1.
                rowGASTGA["GAGKGBRUT"] = Convert.ToDouble(rowGASTGA["GAGKGBRUT"].ToString()) * 0.0001 * 0.01;

                // The yarn rows are placed into SetExt before the two GAAUF conversions run.
                SetExt.Merge(result1);

                result1 = Convert2GAAUF713(dataTemp);
                result.Merge(result1);

                result1 = Convert2GAAUF310(dataTemp);
                result.Merge(result1);



                // ABFOLGE is copied from the sample position's sequence, using the normalized
                // sample key.
                result1 = Convert2ABFOLGE(dataTemp, SKRS, SLFD, SPOS);
                result.Merge(result1);

                if (bCreateKOPF)
                {
                    result1 = Convert2ABKOPF(dataTemp);
                    // The header's customer order number is set from NETPPS after the conversion,
                    // replacing any value the map gave it.
                    result1.Tables[0].Rows[0]["ABKKDAUFTNR"] = Left(NETPPS, 20);

                    result.Merge(result1);
                }

                // A fresh row for the next position; the added row stays in resultTable.
                dataTemp = resultTable.NewRow();
            }


            // The ABPOS rows go into the result only here, after all positions are done.
            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// 转换生产指示流程
        /// </summary>
        /// <returns></returns>
        public DataSet Convert2ABPR(DataRow dwData)
        {
            // Builds one ABPR row from the converted ABPOS row, using the ABPR_MAP rows with FILE
            // ABPR. The status line reads ABPAUFKRS, ABPAUFLFD and ABPAUFPOS from that row.
            DataSet result = new DataSet();
            string setName = "ABPR_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "ABPR";

            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "ABPR"
                select map;


            EventDispatcher.Instance.RaiseStatus("转换ABPR:" + dwData["ABPAUFKRS"].ToString() +
              "-" + dwData["ABPAUFLFD"].ToString() + "-" + dwData["ABPAUFPOS"].ToString(), StatusEventType.STATUS_MESSAGE2);
            foreach (DataRow dwRow in dwMap)
            {
                Convert2Intex.GetCovnertValue(ref dataTemp, dwRow, dwData);
            }



            resultTable.Rows.Add(dataTemp);

            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// Copies the sample position's ABFOLGE rows into new ABFOLGE rows. For each sample row,
        /// every map field's DEFAULT is set from that row's column of the same name and then
        /// converted. The default sample key is used only when the caller passes none;
        /// Convert2ABPOS passes its normalized SKRS, SLFD and SPOS.
        /// </summary>
        public DataSet Convert2ABFOLGE(DataRow dwABPOS,
            string SampleKRS = "T6", string SampleLFD = "005116", string SamplePOS = "010")
        {
            DataSet result = new DataSet();
            DataSet result1 = new DataSet();
            DataRow dataTemp;

            try
            {
                // ABPOS_NEW is created with the columns of the given row's table on the first call
                // and emptied on later calls, so it holds just the current position.
                if (!SetExt.Tables.Contains("ABPOS_NEW"))
                {
                    DataTable tableTemp = dwABPOS.Table.Clone();

                    tableTemp.TableName = "ABPOS_NEW";

                    SetExt.Merge(tableTemp);
                }
                else
                {
                    SetExt.Tables["ABPOS_NEW"].Clear();
                }

                dataTemp = SetExt.Tables["ABPOS_NEW"].NewRow();
                // ItemArray copies the values, so the new row must have the same column layout as
                // dwABPOS.
                dataTemp.ItemArray = dwABPOS.ItemArray;
                SetExt.Tables["ABPOS_NEW"].Rows.Add(dataTemp);


                result1 = INTEXDBC.QueryABFOLGE(ITXMANDANT, SampleKRS, SampleLFD, SamplePOS);

                // No result table means no ABFOLGE rows for this position.
                if (result1.Tables.Count == 0)
                {
                    return result;
                }

                DataTable dataLVM = result1.Tables[0];
                dataLVM.TableName = "ABFOLGE_MODEL";
                string setName = "ABFOLGE_MAP";
                DataTable setMap = new DataTable();

                setMap = SetExt.Tables[setName];

                DataTable resultTable = new DataTable();

                resultTable.TableName = "ABFOLGE";

                dataTemp = resultTable.NewRow();



                var dwMap =
                    from map in setMap.AsEnumerable()
                    where map["FILE"].ToString().Trim() == "ABFOLGE"
                    select map;

                EventDispatcher.Instance.RaiseStatus("转换ABFOLGE:", StatusEventType.STATUS_MESSAGE2);
                foreach (DataRow dwRow in dataLVM.Rows)
                {
                    foreach (DataRow dwMapRow in dwMap)
                    {
                        string fieldName = dwMapRow["FIELD"].ToString();

                        // Every FIELD in the map must be a column of the sample result; otherwise
                        // this line throws, and the exception is logged and rethrown. The changed
                        // DEFAULT stays in the map table for later calls.
                        dwMapRow["DEFAULT"] = dwRow[fieldName];

                        Convert2Intex.GetCovnertValue(ref dataTemp, dwMapRow, dwRow);
                    }


                    // One ABFOLGE row for each sample row; for example, a sample with 5 steps
                    // gives 5 rows.
                    resultTable.Rows.Add(dataTemp);

                    dataTemp = resultTable.NewRow();
                }

                result.Merge(resultTable);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
                throw;
            }




            return result;
        }

        /// <summary>
        /// 转换生产指示
        /// </summary>
        /// <returns></returns>
        public DataSet Convert2ABAUFM(DataRow dwData)
        {
            // Builds one ABAUFM row from the converted ABPOS row, using the ABAUFM_MAP rows with
            // FILE ABAUFM.
            DataSet result = new DataSet();
            string setName = "ABAUFM_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "ABAUFM";

            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "ABAUFM"
                select map;


            EventDispatcher.Instance.RaiseStatus("转换ABAUFM:" + dwData["ABPAUFKRS"].ToString() +
               "-" + dwData["ABPAUFLFD"].ToString() + "-" + dwData["ABPAUFPOS"].ToString(), StatusEventType.STATUS_MESSAGE2);
            foreach (DataRow dwRow in dwMap)
            {
                Convert2Intex.GetCovnertValue(ref dataTemp, dwRow, dwData);
            }

            resultTable.Rows.Add(dataTemp);

            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// 转换原料
        /// </summary>
        /// <returns></returns>
        public DataSet Convert2GAAUF713(DataRow dwData)
        {
            // Builds one GAAUF row from GAAUF713_MAP. The output table is named GAAUF, as in
            // Convert2GAAUF310, so both rows merge into one GAAUF table in Convert2ABPOS.
            DataSet result = new DataSet();
            string setName = "GAAUF713_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "GAAUF";

            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "GAAUF"
                select map;

            EventDispatcher.Instance.RaiseStatus("转换GAAUF:" + dwData["ABPAUFKRS"].ToString() +
            "-" + dwData["ABPAUFLFD"].ToString() + "-" + dwData["ABPAUFPOS"].ToString(), StatusEventType.STATUS_MESSAGE2);
            foreach (DataRow dwRow in dwMap)
            {
                Convert2Intex.GetCovnertValue(ref dataTemp, dwRow, dwData);
            }

            resultTable.Rows.Add(dataTemp);
            result.Merge(resultTable);

            return result;
        }

        /// <summary>
        /// 转换原料
        /// </summary>
        /// <returns></returns>
        public DataSet Convert2GAAUF310(DataRow dwData)
        {
            // Builds the second GAAUF row for each position, from GAAUF310_MAP; these map rows
            // also carry FILE GAAUF.
            DataSet result = new DataSet();
            string setName = "GAAUF310_MAP";
            DataTable setMap = new DataTable();

            setMap = SetExt.Tables[setName];

            DataTable resultTable = new DataTable();

            resultTable.TableName = "GAAUF";

            DataRow dataTemp = resultTable.NewRow();

            var dwMap =
                from map in setMap.AsEnumerable()
                where map["FILE"].ToString().Trim() == "GAAUF"
                select map;

            EventDispatcher.Instance.RaiseStatus("转换GAAUF:" + dwData["ABPAUFKRS"].ToString() +
            "-" + dwData["ABPAUFLFD"].ToString() + "-" + dwData["ABPAUFPOS"].ToString(), StatusEventType.STATUS_MESSAGE2);
            foreach (DataRow dwRow in dwMap)
            {
                Convert2Intex.GetCovnertValue(ref dataTemp, dwRow, dwData);
            }

            resultTable.Rows.Add(dataTemp);
            result.Merge(resultTable);

            return result;

        }
        #region load excel data from file to intex 

        /// <summary>
        /// 由Excel参数文件重新生成XML并载入
        /// </summary>
        /// <param name="setID"></param>
        /// <returns></returns>
        public DataSet ResetSetDispo(string setID ="")
        {
            // Rebuilds PRODSETUP.XML from the PRODSETUP.xls workbook in Report\Interface, then
            // loads it through LoadSetDispo. If the workbook does not exist, an empty set is
            // returned and the XML is left as it is.
            DataSet result = new DataSet();
            DataSet dataLVM = new DataSet();
            
            try
            {
                string ExcelFile = Path.Combine(PathHelper.ApplicationPath, "Report\\Interface\\PRODSETUP.xls");
                string Source = Path.Combine(PathHelper.ApplicationPath, "Report\\Interface\\PRODSETUP.XML");
                if (!File.Exists(ExcelFile))
                {
                    return result;
                }

                // An agent left open by an earlier call is reused.
                if (exAgent == null)
                {
                    exAgent = new ExcelAgent(ExcelFile);
                }

                //获取参数文件
                dataLVM = exAgent.LoadDataTableDef(ExcelFile, "", 100);
                if (File.Exists(Source))
                {
                    File.Delete(Source);
                }

                // The old XML was deleted just before, so the file now holds only the workbook's
                // current data.
                dataLVM.WriteXml(Source);

                // Reads the freshly written file back, so the result matches what LoadSetDispo
                // returns later.
                dataLVM = LoadSetDispo(setID);

                result.Merge(dataLVM);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            finally
            {
                // The parameter workbook's agent is released, so a later load makes its own.
                if (exAgent != null)
                {
                    exAgent.Close();
                    exAgent = null;
                }
            }


            return result;
        }

        /// <summary>
        /// Reads PRODSETUP.XML from Report\Interface. A file that does not exist, or a read error,
        /// gives an empty set; the error is only logged.
        /// </summary>
        public DataSet LoadSetDispo(string setID="")
        {
            DataSet result = new DataSet();
            DataSet dataLVM = new DataSet();

            try
            {
                //获取参数文件
                string Source = Path.Combine(PathHelper.ApplicationPath, "Report\\Interface\\PRODSETUP.XML"); 
                if (!File.Exists(Source))
                {
                    return result;
                }
                dataLVM.ReadXml(Source);
                result.Merge(dataLVM);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return result;
        }

        /// <summary>
        /// Writes the given table as DATADISPO.XML in Report\Interface, replacing any earlier file;
        /// LoadSetDispo reads PRODSETUP.XML, not this file. Errors are only logged.
        /// </summary>
        public void SaveSetDispo(DataTable tbDispo)
        {
            DataSet result = new DataSet();

            try 
            {
                //保存更新后的参数文件
                result.Merge(tbDispo);

                string Source = Path.Combine(PathHelper.ApplicationPath, "Report\\Interface\\DATADISPO.XML");
                
                //存储
                if (File.Exists(Source))
                {
                    File.Delete(Source);
                }
                result.WriteXml(Source);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        #endregion 
        /// <summary>
        /// 转换到INTEX
        /// </summary>
        /// <param name="success"></param>
        /// <returns></returns>
        public DataSet ConvertToIntex(ref bool success, ref string failreason)
        {
            // Runs all conversions on SetExt and returns the target tables. VAFARBEN_EXT and
            // ABPOS_EXT must both exist in SetExt; otherwise the Rows access throws and the call
            // fails. success is written only on failure, so otherwise it keeps the caller's value.
            DataSet result = new DataSet();
            DataSet resultx = new DataSet();

            try
            {
                // Convert2Intex must exist before any Convert2 method runs; it takes SetExt and
                // the current dwIntexStd.
                Convert2Intex = new Convert2Intex(SetExt, dwIntexStd, OracleDB, proxy);

                // The standard row is taken back from the helper, so Convert2ABPOS writes into the
                // row the helper holds.
                dwIntexStd =Convert2Intex .dwIntexStd ;
                //////////////////////////颜料//////////////////////////////
                if (SetExt.Tables["VAFARBEN_EXT"].Rows.Count > 0)
                {
                    //颜料
                    resultx = Convert2GSCOLOR();
                    // Each result goes back into SetExt, and the four color tables are then copied
                    // from there into result.
                    SetExt.Merge(resultx);

                    resultx = Convert2GASTGA();
                    SetExt.Merge(resultx);

                    resultx = Convert2GZKON();
                    SetExt.Merge(resultx);

                    resultx = Convert2VAFARBEN();
                    SetExt.Merge(resultx);

                    result.Merge(SetExt.Tables["GSCOLOR"]);
                    result.Merge(SetExt.Tables["GASTGA"]);
                    result.Merge(SetExt.Tables["GZKON"]);
                    result.Merge(SetExt.Tables["VAFARBEN"]);

                }
                /////////////////////////生产单//////////////////////////


                if (SetExt.Tables["ABPOS_EXT"].Rows.Count > 0)
                {
                    // The header and all sub-tables come from this single call, which reads the
                    // map tables and GASTGA_EXT from SetExt.
                    resultx = Convert2ABPOS();

                    // ABKOPF, ABPR, ABAUFM, GAAUF and ABFOLGE all come out of Convert2ABPOS. When every
                    // position is skipped they are not made, so only the tables there are merged.
                    SetExt.Merge(resultx);

                    if (SetExt.Tables.Contains("ABPOS")) result.Merge(SetExt.Tables["ABPOS"]);
                    if (SetExt.Tables.Contains("ABKOPF")) result.Merge(SetExt.Tables["ABKOPF"]);
                    if (SetExt.Tables.Contains("ABPR")) result.Merge(SetExt.Tables["ABPR"]);
                    if (SetExt.Tables.Contains("ABAUFM")) result.Merge(SetExt.Tables["ABAUFM"]);
                    if (SetExt.Tables.Contains("GAAUF")) result.Merge(SetExt.Tables["GAAUF"]);
                    if (SetExt.Tables.Contains("ABFOLGE")) result.Merge(SetExt.Tables["ABFOLGE"]);

                }

            }
            catch (Exception ex)
            {
                // Any exception ends here, including one caused by an absent EXT or MAP table;
                // result then holds only the tables merged before it.
                success = false;
                Tracer.Error(ex.StackTrace, ex);
            }

            return result;
        }
    }
}
