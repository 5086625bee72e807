/*
 * Fills a Telerik RadGridView with rows read from the database, either as a monitoring grid of
 * reader passes or as an alarm grid, depending on the document type it is built with. Call
 * PrepareGrid once to create the columns, then PopulateGrid for a full reload or
 * PopulateGridFromLast to append only rows whose log ID is above the highest one read so far.
 * Incremental loads convert each new row into an EventFields record and raise NewRow. The same
 * conversion feeds drag-and-drop through a custom grid behavior that finds this object again
 * through the grid's Tag. Each instance holds its own database connection, opened in the
 * constructor and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telerik.WinControls.UI;
using System.Windows.Forms;
using System.Drawing;
using log4net;
using System.IO;
using System.Reflection;
using DocumentTask;
using Telerik.WinControls.Localization;
using ConfigView;
using ConfigView.LogicalViewLogic;
using System.ComponentModel;
using Telerik.WinControls.Data;
using Database;
using DebuggerSupport;

namespace WindowsFormsApplication1
{
    public class LogicalGrid
    {
        /// <summary>
        /// One logger shared by all instances. Query text, entry and exit points and failures from
        /// PopulateEvent go here.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region fields
        private RadGridView _myRadGridView;
        private DocumentType _myDocType;
        /// <summary>
        /// Highest log or alarm ID seen by any load. It starts at 0, so the first incremental load
        /// fetches every row with ID above 0. Only Math.Max updates it, so it never goes down, and
        /// ClearEvents does not reset it.
        /// </summary>
        private int _LastReadLogID;
        private DocumentTask.DocumentTask Father;
        /// <summary>
        /// Input ID of the alarm row that should become current after an alarm load, matched both
        /// while rows are added and again by SearchForRowByInputID.
        /// </summary>
        public int currentRowInputID;
        /// <summary>
        /// When above 0, the monitoring query is limited to this many rows with TOP; 0 or less
        /// means no limit.
        /// </summary>
        public int DisplayLastEvents;
        public int DisplayLastAlarms;
        /// <summary>
        /// When true, both queries add a CameraID&gt;0 condition, so only rows that have a camera
        /// are loaded.
        /// </summary>
        private bool bFilterWithVideo;
        #endregion

        public bool FilterWithVideo
        {
            get { return bFilterWithVideo; }
            // Any change triggers a full reload (fromLast false), so the grid is cleared and
            // requeried with or without the camera condition.
            set
            {                
                bFilterWithVideo = value;
                PopulateGrid(false);
            }
        }

        /// <summary>
        /// Order matters here. The grid's Tag must point back to this object before any drag,
        /// because MyGridBehavior casts Tag to LogicalGrid to build the dragged record.
        /// </summary>
        public LogicalGrid(RadGridView grid, DocumentType docType, DocumentTask.DocumentTask father)
        {
            _myDocType = docType;
            grid.Tag = this; //so we got direct handle to back obje
            _myRadGridView = grid;
            _myRadGridView.CurrentRowChanged += _myRadGridView_CurrentRowChanged;
            Father = father;
            // CurrentProvider is a static setting, so this replaces the grid localization for
            // every RadGridView in the process, not only this one.
            Telerik.WinControls.Localization.LocalizationProvider<Telerik.WinControls.UI.Localization.RadGridLocalizationProvider>.CurrentProvider = new LanguageRadGridLocalizationProvider();
            // Each grid gets its own connection named "LogicalGrid". It stays open for the
            // object's lifetime and is used by the populate methods and by GetListOfCameras.
            this.myDB = MainForm.myDBManager.DBGetNewConnection();
            myDB.Init("LogicalGrid");
            myDB.Connect();
        }

        /// <summary>
        /// Closes and releases the connection opened in the constructor; no query method may run
        /// after this.
        /// </summary>
        public void Dispose()
        {
            myDB.Close();
            myDB.Dispose();
        }


        #region delegates

        /// <summary>
        /// Raised with the text of the new current row's State cell, or an empty string when there
        /// is none.
        /// </summary>
        public delegate void CurrentRowChangedDelegate(object sender, string state);
        public event CurrentRowChangedDelegate CurrentRowChanged;

        /// <summary>
        /// Raised once per row, and only during incremental loads (fromLast true), so full reloads
        /// never notify subscribers.
        /// </summary>
        public delegate void NewRowDelegate(object sender, EventFields rowInfo);
        public event NewRowDelegate NewRow;

        #endregion

        #region grid handling:drag , grid manage
        /// <summary>
        /// Copies one grid row into _Fields using the column names created by PrepareGridMonitoring
        /// or PrepareGridAlarm. The row kind is inferred from the cells: a row with no FirstName
        /// cell is treated as an alarm, so monitoring rows map to Access and alarm rows to Alarm.
        /// If any cell read or cast throws, the exception is only logged, and _Fields keeps
        /// whatever was assigned before the failure; EventSource is then left unset.
        /// </summary>
        public void PopulateEvent(EventFields _Fields, GridViewRowInfo RowInfo)
        {
            _Fields.EventType = RowInfo.Cells["FirstName"] == null ? EventType.Alarm : EventType.Access;
            try
            {
                switch (_Fields.EventType)
                {
                    case EventType.Access:
                        _Fields.EventName = (RowInfo.Cells["EventName"].Value) as string;
                        _Fields.Cardholder_FirstName = (RowInfo.Cells["FirstName"].Value) as string;
                        _Fields.Cardholder_LastName = (RowInfo.Cells["LastName"].Value) as string;
                        _Fields.Reader_Name = (RowInfo.Cells["Reader"].Value) as string;
                        _Fields.PhotoFilename = (RowInfo.Cells["ImageFilename"].Value) as string;
                        _Fields.EventDate = (DateTime)RowInfo.Cells["Date"].Value;
                        _Fields.TrnType = Convert.ToInt32(RowInfo.Cells["TrnType"].Value);
                        _Fields.CardholderID = Convert.ToInt32(RowInfo.Cells["CardholderID"].Value);
                        break;

                    case EventType.Alarm:
                        _Fields.AlarmName = (RowInfo.Cells["Alarm"].Value) as string;
                        _Fields.InputName = (RowInfo.Cells["Input"].Value) as string;
                        _Fields.AlarmDate = (DateTime)RowInfo.Cells["Date"].Value;
                        break;
                }

                // Camera lookup happens only for rows with a positive CameraID. The object ID
                // comes from the hidden ReaderID column for access rows and from InputID for
                // alarms, which is why those hidden columns exist.
                int CameraId = Convert.ToInt32(RowInfo.Cells["CameraID"].Value);
                if (CameraId > 0)
                {
                    int objectID = _Fields.EventType == EventType.Access ? Convert.ToInt32(RowInfo.Cells["ReaderID"].Value) : Convert.ToInt32(RowInfo.Cells["InputID"].Value);
                    _Fields.CameraUniqueID = GetListOfCameras(_Fields.EventType, objectID);
                }
                _Fields.EventSource = EventSourceType.Gird;


            }
            catch (Exception ex)
            {
                log.Error("PopulateEvent::" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the EntityID text of LogicalView rows with EntityType 3 whose parent row (pid to
        /// id) is the given reader or input. For an Access event with objectID 7, the parent must
        /// have EntityID 7 and the Reader entity type value. The result is empty when nothing
        /// matches or the reader is null.
        /// </summary>
        private List<string> GetListOfCameras(EventType eventType, int objectID)
        {
            List<string> lstCameraID = new List<string>();
            EntityType tblEntityType = eventType == EventType.Access ? EntityType.Reader : EntityType.Input;
                
            string sqlQuery = " SELECT     LogicalView.EntityID  FROM "+
            " LogicalView INNER JOIN  LogicalView AS LogicalView_1 ON LogicalView.pid = LogicalView_1.id "+
            " WHERE     (LogicalView.EntityType = 3) AND ";
            // For Access databases the parent EntityID is wrapped in cint before it is compared
            // with the numeric ID; other database types compare the column directly.
            if (MainForm.myDBManager.databaseType == DatabaseType.Access)
            {
                sqlQuery += "  (cint(LogicalView_1.EntityID) = " + objectID + ") AND (LogicalView_1.EntityType = " + ((byte)tblEntityType) + ") ";
                }
                else
                {
                    sqlQuery += "  (LogicalView_1.EntityID = " + objectID + ") AND (LogicalView_1.EntityType = " + ((byte)tblEntityType) + ") ";

                }
                // Grouping on ID and EntityID folds duplicate child rows that the self-join can
                // produce into one row each.
                sqlQuery += " GROUP BY LogicalView.ID ,LogicalView.EntityID";
                
                DBCommand command = myDB.CreateCommand(sqlQuery);
                var rdr = command.ExecuteReader();
            if (rdr != null)
            {
                while (rdr.Read())
                {

                    lstCameraID.Add(rdr.GetString(0));

                }


                rdr.Close();

            }




            return lstCameraID;
        }


        /// <summary>
        /// Must be called once, before any populate call, because the populate methods and
        /// PopulateEvent address cells by the column names created here. Afterwards it adds an
        /// ascending sort on Date, so the displayed order follows Date regardless of the order used
        /// in the SQL.
        /// </summary>
        public void PrepareGrid()
        {
            
            switch (_myDocType)
            {
                case DocumentType.Monitoring:
                    PrepareGridMonitoring();
                    break;
                case DocumentType.AlarmMonitoring:
                    PrepareGridAlarm();
                    break;
            }           
            _myRadGridView.MasterTemplate.EnableSorting = true;
            _myRadGridView.Font = new Font("Courier", 10);
            SortDescriptor descriptor = new SortDescriptor();
            descriptor.PropertyName = "Date";
            descriptor.Direction = ListSortDirection.Ascending;
            _myRadGridView.MasterTemplate.SortDescriptors.Add(descriptor);
        }

        /// <summary>
        /// Removes only the displayed rows. _LastReadLogID is kept, so a later incremental load
        /// does not bring the cleared rows back.
        /// </summary>
        public void ClearEvents()
        {
            _myRadGridView.Rows.Clear();
        }
        /// <summary>
        /// Builds the monitoring columns. In each constructor call, the first argument is the cell
        /// key used by code and the second is the field name. Hidden columns (ReaderID,
        /// CardholderID, CameraID, ImageFilename, TrnType) hold values that PopulateEvent needs for
        /// drag and camera lookup but that are not shown.
        /// </summary>
        private void PrepareGridMonitoring()
        {
            try
            {
                GridViewTextBoxColumn EventName = new GridViewTextBoxColumn("EventName", "EventCaption");
                EventName.HeaderText = MainForm.lang.GetString("Event");
                EventName.Width = 70;
                GridViewTextBoxColumn FirstName = new GridViewTextBoxColumn("FirstName", "FirstName");
                FirstName.HeaderText = MainForm.lang.GetString("First Name");
                FirstName.Width = 70;
                GridViewTextBoxColumn LastName = new GridViewTextBoxColumn("LastName", "LastName");
                LastName.HeaderText = MainForm.lang.GetString("Last Name");
                LastName.Width = 90;
                GridViewDecimalColumn CardholderID = new GridViewDecimalColumn("CardholderID", "CardholderID");
                CardholderID.IsVisible = false;//add For filter mate
                GridViewTextBoxColumn Reader = new GridViewTextBoxColumn("Reader", "From");
                Reader.HeaderText = MainForm.lang.GetString("Reader");
                Reader.Width = 90;
                GridViewDecimalColumn ReaderID = new GridViewDecimalColumn("ReaderID", "ReaderID");
                ReaderID.IsVisible = false;//add For filter mate

                GridViewDateTimeColumn Date = new GridViewDateTimeColumn("Date", "tDate");
                Date.HeaderText = MainForm.lang.GetString("Date");
                Date.Width = 90;
                GridViewImageColumn Image = new GridViewImageColumn("Image", "myPhoto");
                Image.Width = 50;
                GridViewDecimalColumn cameraID = new GridViewDecimalColumn("CameraID", "CamaerID");
                cameraID.IsVisible = false;
                //hide cell
                GridViewTextBoxColumn PhotoFilename = new GridViewTextBoxColumn(
                   "ImageFilename", "ImageFilename");
                PhotoFilename.IsVisible = false;
                //hide
                GridViewDecimalColumn TrnType = new GridViewDecimalColumn("TrnType", "TrnType");
                TrnType.IsVisible = false;
                GridViewImageColumn VideoImage = new GridViewImageColumn("VideoImage", "VideoImage");
                VideoImage.HeaderText = "";
                VideoImage.Width = 30;

                Image.HeaderText = string.Empty;

                // The custom behavior must replace the default one for rows to be draggable as
                // EventFields records.
                _myRadGridView.GridBehavior = new MyGridBehavior();
                _myRadGridView.Columns.Add(EventName);
                _myRadGridView.Columns.Add(Reader);
                _myRadGridView.Columns.Add(ReaderID);
                _myRadGridView.Columns.Add(FirstName);
                _myRadGridView.Columns.Add(LastName);
                _myRadGridView.Columns.Add(CardholderID);
                _myRadGridView.Columns.Add(Date);
                _myRadGridView.Columns.Add(Image);
                _myRadGridView.Columns.Add(cameraID);
                _myRadGridView.Columns.Add(PhotoFilename);
                _myRadGridView.Columns.Add(TrnType);
                _myRadGridView.Columns.Add(VideoImage);

                _myRadGridView.TableElement.RowHeight = 50;
                _myRadGridView.MasterTemplate.AllowRowReorder = false;
                _myRadGridView.ReadOnly = true;
                _myRadGridView.MultiSelect = true;
                // Fill mode stretches columns to the grid width, so the Width values act as
                // relative proportions rather than fixed pixel sizes.
                _myRadGridView.MasterTemplate.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            }
            catch (Exception ex)
            {
                MessageBox.Show("LogicalGrid::PrepareGridMonitoring::" + ex.Message);
            }
        }

        /// <summary>
        /// Grid behavior that starts an OLE drag carrying a DragObject whose myEventField is filled
        /// from the row under the mouse.
        /// </summary>
        private class MyGridBehavior : BaseGridBehavior
        {
            /// <summary>
            /// Location of the last left-button press, passed to ShouldBeginDrag. It is reset to
            /// Point.Empty whenever the mouse moves without the left button held.
            /// </summary>
            private Point mouseDownPoint = Point.Empty;
            public override bool OnMouseDown(MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                {
                    mouseDownPoint = e.Location;
                }

                return base.OnMouseDown(e);
            }


            /// <summary>
            /// A drag starts only while the left button is held, the grid is not editing, and the
            /// pointer is over the current cell or a row header cell. In that case the move is
            /// consumed by returning true; every other path falls back to the base behavior.
            /// </summary>
            public override bool OnMouseMove(MouseEventArgs e)
            {
                try
                {
                    
                    if (e.Button != MouseButtons.Left)
                    {
                        mouseDownPoint = Point.Empty;
                        return base.OnMouseMove(e);
                    }
                    if (!this.GridViewElement.IsInEditMode)
                    {
                        if (this.ShouldBeginDrag(mouseDownPoint, e.Location))
                        {
                            Telerik.WinControls.RadElement element = this.GridControl.ElementTree.GetElementAtPoint(e.Location);

                            GridCellElement cellElement = element as GridCellElement;

                            if (cellElement != null)
                            {
                                // The row header cell is matched by its runtime type name, so that
                                // dragging from the header also works even though it is never the
                                // current cell.
                                if (cellElement == this.GridViewElement.CurrentCell || (cellElement.GetType().Name == "GridRowHeaderCellElement"))
                                {
                                    DragObject myDrop = new DragObject();
                                    EventFields fields = new EventFields();
                                    // Reads back the LogicalGrid stored in Tag by the constructor,
                                    // so PopulateEvent can run on the row being dragged.
                                    LogicalGrid gr = (LogicalGrid)this.GridControl.Tag;
                                    gr.PopulateEvent(fields, cellElement.RowInfo);
                                    myDrop.myEventField = fields;


                                    // DoDragDrop blocks until the drop finishes, and only a copy
                                    // is offered, so the grid row stays in place.
                                    this.GridViewElement.ElementTree.Control.DoDragDrop(myDrop, DragDropEffects.Copy);

                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("LogicaGrid::OnMouseMove:: " + ex.Message);
                }
                return base.OnMouseMove(e);
            }
            private bool ShouldBeginDrag(Point current, Point capture)
            {
                Size dragSize = SystemInformation.DragSize;
                return true;


            }
        }

        /// <summary>
        /// Builds the alarm columns. There is no FirstName column, which is how PopulateEvent
        /// recognises alarm rows. The hidden Acknowledged, InputID and CameraID columns are read
        /// back by GetSelectedAlarm, SearchForRowByInputID and PopulateEvent.
        /// </summary>
        private void PrepareGridAlarm()
        {
            GridViewTextBoxColumn Alarm = new GridViewTextBoxColumn("Alarm", "Alarm");
            Alarm.HeaderText = MainForm.lang.GetString("AlarmType");
            Alarm.Width = 70;
            GridViewDateTimeColumn Date = new GridViewDateTimeColumn("Date", "Date");
            Date.HeaderText = MainForm.lang.GetString("Alarm Date");
            Date.Width = 90;
            GridViewTextBoxColumn Input = new GridViewTextBoxColumn("Input", "Input");
            Input.HeaderText = MainForm.lang.GetString("InputName");
            Input.Width = 70;
            GridViewDecimalColumn Inputid = new
           GridViewDecimalColumn("InputID", "InputID");
            Inputid.IsVisible = false;

            GridViewImageColumn Image = new GridViewImageColumn("Image", "Image");
            Image.HeaderText = "";
            Image.Width = 30;

            GridViewTextBoxColumn State = new GridViewTextBoxColumn("State", "State");
            State.HeaderText = MainForm.lang.GetString("State");
            State.Width = 70;

            GridViewDecimalColumn Acknowledged = new GridViewDecimalColumn("Acknowledged", "Acknowledged");
            Acknowledged.IsVisible = false;
            Acknowledged.Width = 70;

            GridViewDecimalColumn cameraID = new GridViewDecimalColumn("CameraID", "CameraID");
            State.Width = 70;


            GridViewImageColumn VideoImage = new GridViewImageColumn("VideoImage", "VideoImage");
            VideoImage.HeaderText = "";
            VideoImage.Width = 30;
            cameraID.IsVisible = false;
            _myRadGridView.GridBehavior = new MyGridBehavior();
            _myRadGridView.Columns.Add(Alarm);
            _myRadGridView.Columns.Add(Date);
            _myRadGridView.Columns.Add(Input);
            _myRadGridView.Columns.Add(Image);
            _myRadGridView.Columns.Add(State);
            _myRadGridView.Columns.Add(cameraID);
            _myRadGridView.Columns.Add(Inputid);
            _myRadGridView.Columns.Add(VideoImage);
            _myRadGridView.Columns.Add(Acknowledged);

            // Alarm rows are shorter than monitoring rows (35 against 50) because they show only a
            // small status icon instead of a portrait.
            _myRadGridView.TableElement.RowHeight = 35;
            _myRadGridView.MasterTemplate.AllowRowReorder = false;
            _myRadGridView.ReadOnly = true;
            _myRadGridView.MultiSelect = true;
            _myRadGridView.MasterTemplate.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
        }
        #region changecurrentrow
        /// <summary>
        /// Row changes made while a load is filling the grid are ignored through populatingGrid, so
        /// subscribers see only changes the user makes after the load.
        /// </summary>
        private void _myRadGridView_CurrentRowChanged(object sender, CurrentRowChangedEventArgs e)
        {
            if (e.CurrentRow != null && !populatingGrid)
            {
                FireCurrentRowStatus(e.CurrentRow);
            }
        }
        //fire change row event mean change the row
        private void FireCurrentRowStatus(GridViewRowInfo currentRow)
        {
            string theStatus = "";
            try
            {
                // The status is empty when the row has no State cell or value. Alarm rows always
                // carry "Active" or "Acknowledge" text here.
                if (currentRow != null && currentRow.Cells["State"] != null && currentRow.Cells["State"].Value != null)
                {
                    theStatus = currentRow.Cells["State"].Value.ToString();
                }
                CurrentRowChanged(this, theStatus);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("LogicalGrid::FireCurrentRowStatus::" + ex.Message);
            }
        }
        #endregion

        #endregion

        #region populateEvent
        /// <summary>
        /// Routes to the loader that matches the document type. With fromLast false the grid is
        /// cleared and fully reloaded; with fromLast true, only rows above _LastReadLogID are
        /// appended. Other document types do nothing.
        /// </summary>
        public void PopulateGrid(bool fromLast)
        {
            try
            {
                log.Debug("PopulateGrid::Entered");
                switch (_myDocType)
                {
                    case DocumentType.AlarmMonitoring:
                        PopulateAlarmGrid(fromLast);
                        break;
                    case DocumentType.Monitoring:

                        PopulateMonitoringGrid(fromLast);
                        break;
                }
                log.Debug("PopulateGrid::Exited");
            }
            catch (Exception ex)
            {
                MessageBox.Show("LogicalGrid::PopulateGrid::" + ex.Message);
            }
        }

        /// <summary>
        /// Selects the last row in the current sort order and scrolls it into view when the current
        /// view is a table element. With the ascending Date sort, that last row is the newest
        /// event.
        /// </summary>
        private void GotoLastRow()
        {
            try
            {
                _myRadGridView.GridNavigator.SelectLastRow();
                var element = _myRadGridView.CurrentView as GridTableElement;
                var currentRow = _myRadGridView.CurrentRow;

                if (element != null && currentRow != null)
                {
                    element.ScrollToRow(currentRow);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("LogicalGrid::GotoLastRow::" + ex.Message);
            }
        }
        //populate from last seq eventlog.ID,fromlast is True
        public void PopulateGridFromLast()
        {
            PopulateGrid(true);
        }

        /// <summary>
        /// Signature used to re-post a loader to the UI thread with the same fromLast argument.
        /// </summary>
        private delegate void PopulateDelagate(bool fromLast);

        /// <summary>
        /// True while an alarm load is running; it tells the current-row handler to stay quiet.
        /// </summary>
        private bool populatingGrid = false;
        #region populateAlarm
        /// <summary>
        /// When called from a non-UI thread, the method re-posts itself through Father.BeginInvoke
        /// and returns at once, so the caller does not wait for the rows. On the UI thread it
        /// builds a query on rptActiveAlarm. For example, fromLast true, _LastReadLogID 15 and the
        /// video filter on give "... from rptActiveAlarm where ID&gt;15 and cameraID&gt;0 order by
        /// EventDate asc".
        /// </summary>
        private void PopulateAlarmGrid(bool fromLast)
        {
            if (_myRadGridView.InvokeRequired)
            {
                Father.BeginInvoke(new PopulateDelagate(PopulateAlarmGrid), new object[] { fromLast });
                return;
            }

            log.Debug("LogicalGrid::PopulateAlarmGrid::Entered LastReadLogID:" + _LastReadLogID + " bFilterWithVideo:" + bFilterWithVideo);
                populatingGrid = true;
            log.Debug("before lock");
            lock (this)
            {
            log.Debug("after lock");
            
              string topString = "";
                string sqlQuery = "select " + topString + " EventDate, EventCaption, [from], Acknowledged, input_name, CameraID, mSoc, ID, InputID from rptActiveAlarm";
                if (fromLast)
                {
                    sqlQuery = sqlQuery + " where ID>" + Convert.ToString(_LastReadLogID);
                }
                else
                {
                    // This condition stands in for a WHERE clause so the optional "and cameraID>0"
                    // can be appended either way. Under SQL comparison rules, rows whose from
                    // value is NULL do not satisfy it.
                    sqlQuery = sqlQuery + " where [from]=[from]";
                    if (_myRadGridView.Rows.Count > 0)
                        _myRadGridView.Rows.Clear();
                }
                if (bFilterWithVideo)
                {
                    sqlQuery += " and cameraID>0";

                }
                sqlQuery += " order by EventDate asc";
                _myRadGridView.Update();
                ComponentResourceManager resources = new ComponentResourceManager(typeof(DocumentTask.DocumentTask));

                DBReader rdr = null;
                try
                {
                    DBCommand command = myDB.CreateCommand(sqlQuery);
                    rdr = command.ExecuteReader();

                    var imageActive = (Image)resources.GetObject("Alarm active");
                    var imageAcknowledge = (Image)resources.GetObject("Alarm acknoledged");
                    if (rdr != null)
                    {
                        while (rdr.Read())
                        {
                            // An Acknowledged value of 0 gives the active icon and the "Active"
                            // state text; any other value gives the acknowledged icon and the
                            // "Acknowledge" text.
                            byte acknowledged = rdr.GetByte(3);
                            Image icon, videoIcon;
                            string state;
                            if (acknowledged == 0)
                            {
                                icon = imageActive;
                                state = MainForm.lang.GetString("Active");

                            }
                            else
                            {
                                icon = imageAcknowledge;
                                state = MainForm.lang.GetString("Acknowledge");
                            }
                            int CameraId = rdr.GetInt32(5);
                            if (CameraId > 0)
                            {
                                videoIcon = (Image)resources.GetObject("video");
                            }
                            else
                            {
                                videoIcon = null;
                            }


                            GridViewDataRowInfo info = new GridViewDataRowInfo(_myRadGridView.MasterView);
                            info.Cells["Alarm"].Value = rdr.GetString(1);
                            info.Cells["Date"].Value = rdr.GetDateTime(0);
                            info.Cells["Input"].Value = rdr.GetString(4);
                            info.Cells["Image"].Value = icon;
                            info.Cells["State"].Value = state;
                            info.Cells["Acknowledged"].Value = acknowledged;
                            info.Cells["CameraID"].Value = CameraId;
                            info.Cells["InputID"].Value = rdr.GetInt32(8);
                            // A row whose input matches currentRowInputID is marked current as it
                            // is added. SearchForRowByInputID repeats the match after the load
                            // against the rows in the grid.
                            if (Convert.ToInt32(info.Cells["InputID"].Value) == currentRowInputID)
                                info.IsCurrent = true;
                            info.Cells["VideoImage"].Value = videoIcon;

                            AddToGrid(info);
                            // The alarm ID in column 7 advances the high-water mark. Example: IDs
                            // 12, 15 and 14 in one load leave 15, so the next incremental load
                            // asks for ID>15.
                            _LastReadLogID = Math.Max(rdr.GetInt32(7),
                            _LastReadLogID);
                            if (fromLast)
                            {
                                EventFields fields = new EventFields();
                                PopulateEvent(fields, info);
                                // Incremental rows are converted back from the finished grid row
                                // through PopulateEvent, so subscribers get exactly the values
                                // shown in the cells.
                                NewRow(this, fields);
                            }
                           
                        }
                        rdr.Close();
                    }
                    SearchForRowByInputID();
                }
                catch (Exception ex)
                {
                    // On a failure the reader is closed and the message shown. Rows added before
                    // the failure stay in the grid, and _LastReadLogID keeps the highest ID
                    // reached.
                    if (rdr != null)
                        rdr.Close();
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                populatingGrid = false;
            }
        }
        /// <summary>
        /// Marks as current the first row, in grid order, whose InputID equals currentRowInputID;
        /// if none matches, the current row is left unchanged.
        /// </summary>
        void SearchForRowByInputID()
        {
            for (int i = 0; i < _myRadGridView.RowCount; i++)
            {
                if (Convert.ToInt16(_myRadGridView.Rows[i].Cells["InputID"].Value) ==
               currentRowInputID)
                {
                    _myRadGridView.Rows[i].IsCurrent = true;
                    break;
                }
            }
        }
        private void AddToGrid(GridViewDataRowInfo info)
        {
            _myRadGridView.Rows.Add(info);
        }
        #endregion

        #region populateMonitor

        /// <summary>
        /// Loads reader passes from rptdoorpass4V, re-posting to the UI thread first when needed.
        /// Example: DisplayLastEvents 50 on a full load gives "select TOP 50 ... where
        /// [from]=[from] order by EventDate desc", which returns the 50 newest events. The grid's
        /// ascending Date sort then shows them oldest first, and GotoLastRow moves to the newest
        /// one.
        /// </summary>
        private void PopulateMonitoringGrid(bool fromLast)
        {
            if (_myRadGridView.InvokeRequired)
            {
                Father.BeginInvoke(new PopulateDelagate(PopulateMonitoringGrid), new object[] { fromLast });
                return;
            }
            log.Debug("PopulateMonitoringGrid Enterd");
            string topString = "";
            if (DisplayLastEvents > 0)
            {
                topString = "TOP " + DisplayLastEvents;
            }
            ComponentResourceManager resources =
           new ComponentResourceManager(typeof(DocumentTask.DocumentTask));
            string sqlCommand = "select " + topString +
                " LogId, EventCaption, [from], last_name, first_name, EventDate, myphoto, CameraID, Trn_type, isID , Reader_ID "
                + " from rptdoorpass4V";
            // The always-present condition lets the LogID and CameraID filters be appended with
            // "and". Under SQL comparison rules, rows with a NULL from value are excluded.
            sqlCommand = sqlCommand + " where [from]=[from] ";//we need this if we filter with CameraID....
            if (fromLast)
            {
                sqlCommand = sqlCommand + "  and  LogID>" + Convert.ToString(_LastReadLogID);
            }
        
            else
            {
                _myRadGridView.Rows.Clear();
            }
            if (bFilterWithVideo)
            {
                sqlCommand += " and CameraID>0";
            }
            sqlCommand += " order by EventDate desc";

            DBReader rdr = null;
            try
            {
                DBCommand command = myDB.CreateCommand(sqlCommand);
                log.Debug(" PopulateMonitoringGrid:: SQL: " + sqlCommand);
                rdr = command.ExecuteReader();
                if (rdr != null)
                {
                    if (rdr.HasRows())
                    {
                        log.Debug("PopulateMonitoringGrid:: SQL Has rows");
                        while (rdr.Read())
                        {
                            Bitmap bitmap; Image myPhoto;
                            string Path_And_File_Name = "";
                            // An empty file name gives no photo and an empty ImageFilename cell.
                            // Otherwise the full path is stored in the cell even when the file is
                            // missing, and in that case only the thumbnail is null.
                            string photoFileName = rdr.GetString(6);
                            if (photoFileName != "")
                            {
                                Path_And_File_Name = MainForm.portraitsDirPath + rdr.GetString(6);
                                FileInfo fileInfo = new FileInfo(Path_And_File_Name);
                                if (fileInfo.Exists)
                                {
                                    bitmap = new Bitmap(Path_And_File_Name);
                                    Image.GetThumbnailImageAbort callb = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                                    // The full bitmap is shrunk to a 40 by 45 thumbnail and then
                                    // disposed at once, so the image file is not held open for the
                                    // row's lifetime.
                                    myPhoto = bitmap.GetThumbnailImage(40, 45, callb
                                    , IntPtr.Zero);
                                    bitmap.Dispose();
                                }
                                else
                                {
                                    DebuggerSupport.Debugger.OutputDebugStringVarArg("Path {0} not found.\n", Path_And_File_Name);
                                    myPhoto = null;

                                }
                            }
                            else
                            {
                                Path_And_File_Name = "";
                                myPhoto = null;
                            }
                            // CameraID decides whether the video icon is shown, and it also
                            // decides whether PopulateEvent later looks up cameras for this row.
                            byte trnType = rdr.GetByte(8);
                            int CameraId = rdr.GetInt32(7);
                            Image appIco;
                            if (CameraId > 0)
                            {
                                appIco = (Image)resources.GetObject("video");
                            }
                            else
                            {
                                appIco = null;
                            }

                            GridViewDataRowInfo info = new GridViewDataRowInfo(_myRadGridView.MasterView);
                            info.Cells["EventName"].Value = rdr.GetString(1);
                            info.Cells["Reader"].Value = rdr.GetString(2);
                            info.Cells["FirstName"].Value = rdr.GetString(4);
                            info.Cells["LastName"].Value = rdr.GetString(3);
                            info.Cells["Date"].Value = rdr.GetDateTime(5);
                            info.Cells["Image"].Value = myPhoto;
                            info.Cells["CameraID"].Value = CameraId;
                            info.Cells["ImageFilename"].Value = Path_And_File_Name;
                            info.Cells["TrnType"].Value = trnType;
                            info.Cells["VideoImage"].Value = appIco;
                            info.Cells["CardholderID"].Value = rdr.GetInt32(9);
                            info.Cells["ReaderID"].Value = rdr.GetInt32(10);


                            _myRadGridView.Rows.Add(info);
                            log.Verbose("row added");

                            // The table element is refreshed after each added row, not once per
                            // load, so rows appear while the reader is still being read.
                            _myRadGridView.TableElement.Update(GridUINotifyAction.DataChanged);

                            // LogId in column 0 is the high-water mark for the next incremental
                            // load. For example, after LogIds 40, 38 and 41 it is 41, and the next
                            // load asks for LogID>41.
                            _LastReadLogID = Math.Max(rdr.GetInt32(0), _LastReadLogID);
                            if (fromLast)
                            {
                                EventFields fields = new EventFields();
                                PopulateEvent(fields, info);
                                NewRow(this, fields);
                            }
                        }
                    }
                    
                        rdr.Close();
                   
                    
                }
                // Runs after every load that did not throw, including a load with no rows, so the
                // newest row is selected and visible.
                GotoLastRow();
            }
            catch (Exception ex)
            {
                if (rdr != null)
                    rdr.Close();
                MessageBox.Show("PopulateMonitoringGrid:" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Reads the current alarm row into the ref arguments and returns true only when a current
        /// row exists and is selected. acknowledged is true only when the stored byte is exactly 1.
        /// On false, only acknowledged is reset; the other ref arguments keep the caller's values.
        /// It relies on the alarm columns, so a grid built for monitoring throws here.
        /// </summary>
        public bool GetSelectedAlarm(ref short inputID, ref string InputName, ref string alarmType, ref bool acknowledged)
        {
            bool result;
            if (_myRadGridView.CurrentRow != null && _myRadGridView.CurrentRow.IsSelected
            && _myRadGridView.RowCount > 0)
            {
                InputName = _myRadGridView.CurrentRow.Cells["Input"].Value.ToString();
                inputID = Convert.ToInt16(_myRadGridView.CurrentRow.Cells["InputID"].Value);
                alarmType = _myRadGridView.CurrentRow.Cells["Alarm"].Value.ToString();
                acknowledged = Convert.ToByte(_myRadGridView.CurrentRow.Cells["Acknowledged"].Value) ==
               1;
                result = true;
            }
            else
            {
                acknowledged = false;
                result = false;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Passed to GetThumbnailImage, which requires an abort callback; it returns true.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return true;
        }
        /// <summary>
        /// The connection this instance opens in the constructor and releases in Dispose.
        /// GetListOfCameras and both loaders share it.
        /// </summary>
        private Database.DB myDB;
    }
}
