/*
 * Loads job data of color and production-order rows through FLTVAGSABData, converts each job with
 * a mapping set read from VAGSABMAPINTEX.XML, and uploads the result through FLT2INTEX. SetUp must
 * run first: it takes the Oracle connection and proxy from the parameter dictionary, builds m_Data
 * and INTEXDBC, and loads the map. Logging in then gives m_Data its user, working date, MANDANT
 * and language. btnSaveWork_Click copies a job into JobQueue under a lock and starts a
 * BackgroundWorker, whose AutoRun drains the queue through AutoConvert; AutoConvert writes counts
 * and order numbers to the window through Dispatcher.Invoke. butExcelLoad_Click fills SetData for
 * the grids and lists items whose GS08 is "N".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using INTEX.DataBase;
using INTEX.DataBase.Tools;
using ReflectionStudio.Components.UserControls;

using ReflectionStudio.Core;
using ReflectionStudio.Core.Events;
using ReflectionStudio.Core.Helpers;

using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;



namespace WPFExcelReport
{
    /// <summary>
    /// FLTVAGSAB.xaml 的交互逻辑
    /// </summary>
    public partial class FLTVAGSAB : DocumentBase
    {
        /// <summary>
        /// Mapping tables built once by ResetSetInterface and merged into every job in
        /// Convert2Intex; its VAFARBEN_EXT and ABPOS_EXT tables are emptied, so only mapping
        /// content travels with each job.
        /// </summary>
        private DataSet SetMap = null;

        /// <summary>
        /// Shared between threads: btnSaveWork_Click enqueues on the UI thread and AutoRun dequeues
        /// on the worker thread, both inside lock(JobQueue); the Count checks in AutoRun and
        /// RunWorkerCompleted are made outside the lock.
        /// </summary>
        private Queue<DataSet> JobQueue;

        public OracleConnection OracleDB;
        public SqlConnection SqlServerDB;
        public IntexReptServBLClient proxy;
        private Dictionary<string, object> dicParamater;
        private INTEXDBC INTEXDBC;
        public DataSet SetExt;
        private FLT2INTEX m_wintex;
        private FLTVAGSABData m_Data;
        private bool success = true;
        private bool IsRunning = false;
        private string failreason = "";
        private BackgroundWorker bgWorker;

        /// <summary>
        /// Dataset declared as a window resource; butExcelLoad_Click clears and refills its
        /// ABPOS_EXT and VAFARBEN_EXT tables for display.
        /// </summary>
        public SETINTEXDB SetData
        {
            get { return (SETINTEXDB)TryFindResource("SetData"); }
        }
        string root = Path.Combine(PathHelper.ApplicationPath , @"Report\Interface\");
        string Today
        {
            get
            {
                // The date as yyyyMMdd: for month 3, "00"+"3" gives "003", and Right 2 gives "03".
                return DateTime.Now.Year.ToString() + m_Data.Right("00" + DateTime.Now.Month.ToString(), 2) + m_Data.Right("00" + DateTime.Now.Day.ToString(), 2);
            }
        }
        
        /// <summary>
        /// Resource dataset handed to FLT2INTEX by Delete2Intex as the data to delete.
        /// </summary>
        public SETINTEXDB Set4ITX
        {
            get { return (SETINTEXDB)TryFindResource("Set4ITX"); }
        }
        
        /// <summary>
        /// Resource dataset that AutoConvert merges each converted job into; its ABKOPF rows
        /// therefore hold orders from every job converted so far, and all of them are listed after
        /// each job.
        /// </summary>
        public SETINTEXDB SetVITX
        {
            get { return (SETINTEXDB)TryFindResource("SetVITX"); }
        }
        public OracleCommand orlReadCommand = new OracleCommand();

        private CollectionViewSource vwVAFARBEN_EXT
        {
            get { return (CollectionViewSource)TryFindResource("vwVAFARBEN_EXT"); }
        }
        /// <summary>
        /// Row behind the current item of the VAFARBEN_EXT view, or null when the view is not yet
        /// created or has no current item; dwABPOS_EXT below follows the same rule.
        /// </summary>
        private DataRow dwVAFARBEN_EXT
        {
            get
            {
                return vwVAFARBEN_EXT.View == null ? null : vwVAFARBEN_EXT.View.CurrentItem == null ? null : ((DataRowView)vwVAFARBEN_EXT.View.CurrentItem).Row;
            }
        }
        private CollectionViewSource vwABPOS_EXT
        {
            get { return (CollectionViewSource)TryFindResource("vwABPOS_EXT"); }
        }
        private DataRow dwABPOS_EXT
        {
            get
            {
                return vwABPOS_EXT.View == null ? null : vwABPOS_EXT.View.CurrentItem == null ? null : ((DataRowView)vwABPOS_EXT.View.CurrentItem).Row;
            }
        }
        private bool isrun = true;



        private string UserID = "";
        /// <summary>
        /// The queue exists from construction, but the worker is only created in Window_Loaded, so
        /// jobs can be started only after the window has loaded.
        /// </summary>
        public FLTVAGSAB()
        {
            InitializeComponent();
            this.Name = "FLTVAGSAB";
            this.Title = "自动GS07VA10";
            JobQueue = new Queue<DataSet>();
        }
        /// <summary>
        /// Creates the worker and wires both handlers; btnSaveWork_Click relies on bgWorker being
        /// set here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.bgWorker = new BackgroundWorker();
                this.bgWorker.DoWork +=new DoWorkEventHandler(bgWorker_DoWork);
                this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }


        }

        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsRunning = false;
            // A job queued after the drain loop in AutoRun ended is started here.
            if (JobQueue.Count > 0)
                this.bgWorker.RunWorkerAsync();
        }

        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            if (!IsRunning)
            {
                // IsRunning is set on the worker thread and cleared in RunWorkerCompleted or the
                // catch in AutoRun. The click starts the worker only when it is not busy.
                IsRunning = true;
                
            }
            this.AutoRun();
                
           
        }
        /// <summary>
        /// Expects the keys "OracleDB", "proxy", "User" and "Pwd"; a missing key or wrong type
        /// throws, the error is only logged, and the fields after the failing line stay unset.
        /// </summary>
        public override void SetUp(Dictionary<string, object> dicParamater)
        {
            try
            {
                using (new LongOperation(this, "读取符合条件的记录"))
                {
                    base.SetUp(dicParamater);
                    this.dicParamater = dicParamater;
                    this.OracleDB = (OracleConnection)dicParamater["OracleDB"];
                    this.proxy = (IntexReptServBLClient)dicParamater["proxy"];
                    m_Data = new FLTVAGSABData(OracleDB, proxy,"        ");
                    INTEXDBC = new INTEXDBC(OracleDB, proxy);
                    this.txtUserID.Text = (string)dicParamater["User"];
                    this.txtPassword.Password = (string)dicParamater["Pwd"];
                    // Loads the mapping file; if it is missing or lacks the expected tables, the
                    // exception ends SetUp here, so SetExt below is not created.
                    ResetSetInterface();
                    SetExt = new DataSet();

                }
            }
            catch (Exception e)
            {
                Tracer.Error(e.StackTrace, e);

            }
        }
        /// <summary>
        /// Upper-cases the user ID and pads it to eight characters before log-in: "abc" becomes
        /// "ABC" plus eight spaces, and Left 8 gives "ABC     ". The status box turns yellow first
        /// and green only when LogIn returns at least one table; the first row of that table is
        /// read without a row check.
        /// </summary>
        private void btnLogIn_Click(object sender, RoutedEventArgs e)
        {
            string MANDANT = this.txtMANDANT.Text.ToUpper();
            string UserID = m_Data.Left(this.txtUserID.Text.ToUpper() + "        ", 8);
            System.Security.SecureString Password = this.txtPassword.SecurePassword;
            this.txtLogIn.Background = new SolidColorBrush(Colors.Yellow);
            DataSet dsUser = m_Data.LogIn(MANDANT, UserID, Password);
            if (dsUser.Tables.Count > 0)
            {
                DataRow dr = dsUser.Tables[0].Rows[0];
                this.txtSPRACHKZ.Text = dr["HRSPRKZ"].ToString();
                this.UserID = UserID;
                m_Data.UserID = UserID;

                // m_Data receives the date in yyyyMMdd form from the Today property.
                m_Data.WorkingDate = Today;
                m_Data.MANDANT = MANDANT;
                m_Data.SPRACHKZ = this.txtSPRACHKZ.Text.Trim();
                this.txtLogIn.Text = DateTime.Now.ToLocalTime().ToString() + ": " + UserID + "已登录";
                this.txtLogIn.Background = new SolidColorBrush(Colors.Green);
            }


        }



        /// <summary>
        /// LoadJob replaces SetExt with fresh data from m_Data.GetJob; the job is merged into its
        /// own new DataSet, so a later LoadJob does not change a job already waiting in the queue.
        /// </summary>
        private void btnSaveWork_Click(object sender, RoutedEventArgs e)
        {
            DataSet jobdata = new DataSet();

            LoadJob();

            jobdata.Merge(SetExt);
            lock (JobQueue)
            {
                JobQueue.Enqueue(jobdata);
            }
            // Only an idle worker is started. While it runs, a new job is just enqueued: the
            // while loop in AutoRun picks it up, or RunWorkerCompleted starts the worker again.
            if (IsRunning)
            {
            }
            else if (!this.bgWorker.IsBusy)
            {
                this.bgWorker.RunWorkerAsync();
            }


        }

        private void dlgVAFARBEN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView drv = null;
            try
            {
                System.Windows.Controls.ItemsControl dlg = sender as System.Windows.Controls.ItemsControl;
                ICollectionView list = CollectionViewSource.GetDefaultView(dlg.ItemsSource);

                if (e.AddedItems.Count > 0)
                {
                    drv = e.AddedItems[0] as DataRowView;
                }


            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);

            }
        }

        private void dlgABPOS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView drv = null;
            try
            {
                System.Windows.Controls.ItemsControl dlg = sender as System.Windows.Controls.ItemsControl;
                ICollectionView list = CollectionViewSource.GetDefaultView(dlg.ItemsSource);

                if (e.AddedItems.Count > 0)
                {
                    drv = e.AddedItems[0] as DataRowView;
                }


            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);

            }
        }

        /// <summary>
        /// excel数据转换到Intex
        /// </summary>
        public void Convert2Intex(ref bool success, ref string failreason, ref DataSet jobdata)
        {
            // m_Data.SetExt is set to the jobdata object itself, so merging SetMap adds the
            // mapping tables into jobdata. On failure jobdata keeps its input plus the map, and
            // success and failreason carry what m_Data reported; an exception sets success to
            // false without changing failreason.
            DataSet setMAP = new DataSet();
            try
            {
                m_Data.SetExt = jobdata;
                m_Data.SetExt.Merge(this.SetMap);
                
                setMAP = m_Data.ConvertToIntex(ref success, ref failreason);
                if (!success) return;
                // Clearing before merging leaves jobdata, passed by ref back to AutoConvert,
                // holding only the converted tables.
                jobdata.Clear();
                jobdata.Merge(setMAP);
                if (m_wintex == null)
                    m_wintex = new FLT2INTEX(OracleDB, proxy, "        ");
            }
            catch (Exception ex)
            {
                success = false;
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// The local success hides the field of the same name; the method returns the result of
        /// Execute, or false if ReSet or Execute throws.
        /// </summary>
        public bool Upload2Intex(ref DataSet jobdata)
        {
            bool success = true;

            try
            {

                if (m_wintex == null)
                    m_wintex = new FLT2INTEX(OracleDB, proxy, "        ");
                m_wintex.ReSet(jobdata, null);
                success = m_wintex.Execute(null);


            }
            catch (Exception ex)
            {
                success = false;
                Tracer.Error(ex.StackTrace, ex);
            }
            return success;
        }
        public void Delete2Intex()
        {

            // FLT2INTEX is created on first use by whichever of Convert2Intex, Upload2Intex or
            // Delete2Intex runs first, and is then shared by all three.
            if (m_wintex == null)
                m_wintex = new FLT2INTEX(OracleDB, proxy, "        ");
            m_wintex.ReSet(Set4ITX, null);
            m_wintex.Delete();



        }

        /// <summary>
        /// Reads VAGSABMAPINTEX.XML from Report\Interface under the application path; ReadXml
        /// throws if the file is missing.
        /// </summary>
        public void ResetSetInterface()
        {


            SetMap = new SETINTEXDB();
            DataSet dstmp = new DataSet();
            string path = System.IO.Path.Combine(PathHelper.ApplicationPath, @"Report\Interface\VAGSABMAPINTEX.XML");

            dstmp.ReadXml(path);
            SetMap.Merge(dstmp);
            // Indexing a table the file does not define returns null, so Clear then throws; the
            // file must define both VAFARBEN_EXT and ABPOS_EXT.
            SetMap.Tables["VAFARBEN_EXT"].Clear();
            SetMap.Tables["ABPOS_EXT"].Clear();
        }

      

        public void LoadJob()
        {
            try
            {
                // A new empty set replaces SetExt first, so if GetJob throws, the job queued by
                // btnSaveWork_Click has no tables.
                SetExt = new DataSet();
                
                DataSet job = m_Data.GetJob();
                SetExt.Merge(job);
                
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);

            }

        }
        /// <summary>
        /// Runs on the worker thread and processes jobs in the order they were enqueued, one at a
        /// time.
        /// </summary>
        public void AutoRun()
        {
            try
            {
                DataSet jobdata = new DataSet();
                if (!isrun) return;
            
                while (JobQueue.Count > 0)
                {

                    lock (JobQueue)
                    {
                        jobdata = JobQueue.Dequeue();
                    }
                    // AutoConvert catches its own exceptions, so one failing job does not stop the
                    // loop from dequeuing the next.
                    this.AutoConvert(jobdata);
                }
            }
            catch (Exception ex)
            {
                IsRunning = false;
                Tracer.Error(ex.StackTrace, ex);
            }


        }

        /// <summary>
        /// Returns an empty DataSet when the file does not exist or reading it throws.
        /// </summary>
        public DataSet ReadFile(string filePath)
        {
            DataSet SetXML = new DataSet();
            try
            {
                if (System.IO.File.Exists(filePath))
                {

                    SetXML.ReadXml(filePath);


                }

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return SetXML;
        }
        /// <summary>
        /// 自动转换
        /// </summary>
        /// <param name="jobdata"></param>
        public void AutoConvert(DataSet jobdata)
        {
           
                DataRow drlog;
                try
                {
                    bool pass = true;
                    // success and failreason are fields reset for each job; Convert2Intex writes
                    // them through its ref parameters.
                    success = true;
                    failreason = "";

                    EventDispatcher.Instance.RaiseStatus("开始转换:", StatusEventType.Message);

                    // WPF controls may be touched only on their own thread; Invoke runs the block
                    // there and waits for it to finish before conversion starts.
                    this.Dispatcher.Invoke((Action)(() =>
                    {

                        listABPOS.Text = "";
                        if (jobdata.Tables.Contains("VAFARBEN_EXT"))
                        {
                            if (jobdata.Tables["VAFARBEN_EXT"].Rows.Count > 0)
                            {
                                // Shows the row count of each input table, for example 3 colors
                                // and 5 production orders give two lines of text.
                                listABPOS.Text += "共转换:" + jobdata.Tables["VAFARBEN_EXT"].Rows.Count + "颜色;" + Environment.NewLine;

                            }
                        }
                        if (jobdata.Tables.Contains("ABPOS_EXT"))
                            if (jobdata.Tables["ABPOS_EXT"].Rows.Count > 0)
                            {
                                listABPOS.Text += "共转换:" + jobdata.Tables["ABPOS_EXT"].Rows.Count + "生产单;" + Environment.NewLine;

                            }


                       


                    }));
                    Convert2Intex(ref success, ref failreason, ref jobdata);

                    // Merging the converted job adds its ABKOPF rows to SetVITX.
                    SetVITX.Merge(jobdata);
                    this.Dispatcher.Invoke((Action)(() =>
                    {

                        if (SetVITX.Tables.Contains("ABKOPF"))
                        {
                            if (SetVITX.Tables["ABKOPF"].Rows.Count > 0)
                            {
                                foreach (DataRow dr in SetVITX.Tables["ABKOPF"].Rows)
                                {
                                    // Each order is written as ABKAUFKRS, a hyphen, then
                                    // ABKAUFLFD, for example "A" and "000123" give "A-000123;".
                                    listABPOS.Text += dr["ABKAUFKRS"].ToString()+"-"+dr["ABKAUFLFD"].ToString()+";" + Environment.NewLine;

                                }
                            }
                        }
                     
                    }));

                    // Upload runs only when conversion reported success; otherwise the job is
                    // logged as failed.
                    if (!success)
                    {
                        pass = false;
                    }
                    else
                    {
                        pass = Upload2Intex(ref jobdata);
                        if (pass)
                            EventDispatcher.Instance.RaiseStatus("保存到Intex:", StatusEventType.Success);            
                    }


                    // The log row is the first VAFARBEN_EXT row of jobdata as it stands after
                    // conversion, which on success is the converted set rather than the input; a
                    // missing table or row throws and is caught below, so the job ends without a
                    // log entry.
                    drlog = jobdata.Tables["VAFARBEN_EXT"].Rows[0];
                    this.WritePFLog(pass, this.failreason, drlog);

                }
                catch (Exception)
                {
                    
                }
                finally
                {
                }
         
        }

        public void WritePFLog(bool pass, string reason, DataRow dwLog)
        {

        }
        /// <summary>
        /// Clears both tables before merging so rows of an earlier load do not remain, then
        /// AcceptChanges marks the loaded rows as unchanged.
        /// </summary>
        private void butExcelLoad_Click(object sender, RoutedEventArgs e)
        {

            DataSet setLoad = m_Data.LoadExcelVKVV();
            if (this.SetData.Tables.Contains("ABPOS_EXT"))
            {
                this.SetData.Tables["ABPOS_EXT"].Clear();
            }
            if (this.SetData.Tables.Contains("VAFARBEN_EXT"))
            {
                this.SetData.Tables["VAFARBEN_EXT"].Clear();
            }
            this.SetData.Merge(setLoad);
            this.SetData.AcceptChanges();

            // Each view is null until WPF creates it, hence the checks before moving to the first
            // row.
            if (this.vwVAFARBEN_EXT.View != null)
                this.vwVAFARBEN_EXT.View.MoveCurrentToFirst();
            if (this.vwABPOS_EXT.View != null)
                this.vwABPOS_EXT.View.MoveCurrentToFirst();
            if (this.SetData.Tables.Contains("ABPOS_EXT"))
            {

                this.dlgABPOS_EXT.ItemsSource = this.SetData.Tables["ABPOS_EXT"].DefaultView;


                this.listGS08N.Text = "";
                // Picks ABPOS_EXT rows whose GS08, trimmed, is exactly "N"; a blank or any other
                // value does not count.
                var erows = from DataRow row in this.SetData.Tables["ABPOS_EXT"].AsEnumerable() where row["GS08"].ToString().Trim()=="N"
                            select row;
                if (erows.Count() > 0)
                {
                    this.listGS08N.Text = "请检查以下品种的GS08";
                }
                else
                {
                    this.listGS08N.Text = "歪瑞古德，所有品种的GS08都有啦！";
                }

                foreach (DataRow dr in erows)
                {
                    // Each flagged row is listed as ABPART_ABPVAR_ABPFARBE on its own line, for
                    // example part "P1", variant "V2" and color "F3" give "P1_V2_F3".
                    this.listGS08N.Text += dr["ABPART"].ToString()+"_"+dr["ABPVAR"].ToString()+"_"+dr["ABPFARBE"].ToString()+Environment.NewLine;
                }
            }
        }
    }
}
