/*
 * Hosts a grid of TilePanel children that show camera video, and arranges them in square layouts
 * of 1, 4, 9 or 16 tiles, plus an empty layout 0. The constructor builds the layouts once.
 * SwitchView and SwitchLayout resize the existing tiles, create and wire new ones through
 * AddTileEvents, and DrawTile places each tile from its layout cell. One tile at a time is held as
 * selectedTile, and the playback, PTZ, audio and snapshot commands go to that tile alone. Events
 * raised by tiles are passed outward through the canvas's own events and delegate, and a
 * double-click shrinks the grid to the clicked tile until the next layout switch. Every child in
 * Controls is cast to TilePanel, so nothing else may be added to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using System.Net.Sockets ;

using System.Runtime.InteropServices;
using Database;
using System.Diagnostics;


namespace WindowsFormsApplication1
{
    public class VideoCanvas : UserControl
    {
        #region Fields (7) 

        /// <summary>
        /// Describes one grid layout: how many tiles it has, how many columns and rows it divides
        /// the canvas into, and the grid cell each tile number occupies.
        /// </summary>
        private class Layout
        {
            public short numberOfTiles;
            public short XDevisions;
            public short YDevisions;
            public short id;
            /// <summary>
            /// Maps a tile number to a Rectangle used as grid coordinates. X and Y are the left
            /// column and top row, while Width and Height hold the right column and bottom row, not
            /// sizes. DrawTile subtracts X and Y from them to get the span in cells.
            /// </summary>
            public Dictionary<short, Rectangle> TileOrder;

            public Layout(short myId, short NumberOfTiles, short XDev, short YDev)
            {
                id = myId;
                numberOfTiles = NumberOfTiles;
                XDevisions = XDev;
                YDevisions = YDev;
                TileOrder = new Dictionary<short, Rectangle>();
            }

            /// <summary>
            /// Dictionary.Add throws on a duplicate tile number, so each tile number can be
            /// registered only once per layout.
            /// </summary>
            public void AddTiles(short TileNumber, Rectangle TileLayout)
            {
                TileOrder.Add(TileNumber, TileLayout);
            }
        }

        /// <summary>
        /// Canvas-level event display choice; the DisplayEventMode setter maps each value onto a
        /// TilePanel.TileModeType for every tile.
        /// </summary>
        public enum DisplayEventModeType { Video, Snapshot, Live };
        public enum DisplayPhotoModeType { None, Overlay, SideBySide, PhotoOnly };
        /// <summary>
        /// Raised with the event details whenever any tile raises its own DisplayEventEvent;
        /// t_DisplayEventEvent does the forwarding.
        /// </summary>
        public delegate void DisplayEventEventDelegate(EventFields myEventInfo); public VideoCanvas.DisplayEventEventDelegate DisplayEventEvent;
        

        private DisplayEventModeType myDisplayEventsMode = DisplayEventModeType.Video;
        private DisplayPhotoModeType myDisplayPhotoMode = DisplayPhotoModeType.Overlay;
        private bool myAutoResize = false;
        private bool m_isFullScreen = false;
        /// <summary>
        /// Gates the FullScreen event in the isFullScreen setter. A tile's full-screen request sets
        /// it to true before toggling.
        /// </summary>
        public bool enableFullScreen = false;
        /// <summary>
        /// Copied into each tile when AddTileEvents wires it, so a tile keeps the provider that was
        /// current when the tile was created.
        /// </summary>
        public VideoPlusInterface.INVRProvider myProvider;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
                       (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Key into Layouts (0 to 4) for the grid currently shown. A double-click sets it to 1
        /// without rebuilding the other tiles.
        /// </summary>
        public short CurrentView;
        /// <summary>
        /// Previous value of CurrentView, recorded by SwitchView before the new one is applied.
        /// </summary>
        private short oldViewID;
        /// <summary>
        /// Set while SwitchView is running SwitchLayout, so a nested SwitchView call only records
        /// the view ID and does not start a second switch.
        /// </summary>
        private bool switching = false;
        TilePanel doubleClickedPanel = null;   //Which Pane did the user double click to single

        /// <summary>
        /// Filled by AddDefaultLayouts with keys 0 to 4. Layout k is a k-by-k grid with k*k tiles,
        /// and layout 0 has no tiles. ResizeIfNeeded counts on the keys being consecutive from 0.
        /// </summary>
        private Dictionary<short, Layout> Layouts;

        public DocumentTask.DocumentTask fatherDocumentTask;

        /// <summary>
        /// The tile that receives every dispatch command below, such as playback, PTZ, mute and
        /// volume. It is null until a tile is selected.
        /// </summary>
        private TilePanel selectedTile;
        /// <summary>
        /// Given a new Guid for each instance in the constructor.
        /// </summary>
        private Guid myID;

        #endregion Fields 

        #region Events (4) 

        /// <summary>
        /// Occurs when [canvas current mode changed].
        /// </summary>
        public event EventHandler CanvasCurrentModeChanged;
        /// <summary>
        /// Occurs when [tile switched].
        /// </summary>
        public event TileSwitchedHandler TileSwitched;
        /// <summary>
        /// Occurs when [display cardholder].
        /// </summary>
        public event TilePanel.DisplayCardholerEvent DisplayCardholer;
        /// <summary>
        /// Occurs when [full screen].
        /// </summary>
        public event FullScreenDelegate FullScreen;
        #endregion Events 

        #region Properties (4) 

        /// <summary>
        /// The setter first refreshes the context menu of every Empty tile, then raises FullScreen
        /// with the new value only when enableFullScreen is set and someone is subscribed.
        /// </summary>
        public bool isFullScreen
        {
            get { return m_isFullScreen; }
            set
            {
                m_isFullScreen = value;
                foreach (TilePanel t in this.Controls)
                {
                    if (t.TileMode == TilePanel.TileModeType.Empty) 
                        t.PrepareContextMenu(null);
                }
                if (FullScreen != null && enableFullScreen)
                {
                    FullScreen(this, value);
                }
                
            }
        } 


        /// <summary>
        /// When true, ResizeIfNeeded may move to the next larger layout once every tile in the
        /// current one is in use.
        /// </summary>
        public bool AutoResize
        {
            get { return myAutoResize; }
            set { myAutoResize = value; }
        } 

        /// <summary>
        /// Gets or sets the display events mode.
        /// </summary>
        /// <value>The display events mode.</value>
        public VideoCanvas.DisplayEventModeType DisplayEventMode
        {
            get { return this.myDisplayEventsMode; }
            set
            {
                // The new value is stored before the loop, so SwitchLayout can later push it again
                // to newly created tiles by assigning the property to itself.
                this.myDisplayEventsMode = value;
                foreach (TilePanel t in this.Controls)
                {
                    // Video maps to the tile mode Playback; Snapshot and Live map to the tile
                    // modes of the same name.
                    switch (value)
                    {
                        case DisplayEventModeType.Video:
                            t.DisplayEventMode = TilePanel.TileModeType.Playback;
                            break;
                        case DisplayEventModeType.Snapshot:
                            t.DisplayEventMode = TilePanel.TileModeType.Snapshot;
                            break;
                        case DisplayEventModeType.Live:
                            t.DisplayEventMode = TilePanel.TileModeType.Live;
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the display photo mode.
        /// </summary>
        /// <value>The display photo mode.</value>
        public VideoCanvas.DisplayPhotoModeType DisplayPhotoMode
        {
            get
            {
                return this.myDisplayPhotoMode;
            }
            set
            {
                // Only tiles that exist now are updated; tiles created later get the value in
                // SwitchLayout before they are added to Controls.
                this.myDisplayPhotoMode = value;

                foreach (TilePanel t in this.Controls)
                {
                    t.DisplayPhotoMode = value;
                }
            }
        }
        #endregion Properties 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoCanvas"/> class.
        /// </summary>
        /// <param name="father">The father.</param>
        public VideoCanvas(DocumentTask.DocumentTask father)
        {
            // Assigned before the try block, so the owning task is kept even if the rest of
            // construction throws.
            this.fatherDocumentTask = father;

            try
            {
                InitializeComponent();
                this.myID = Guid.NewGuid();

                // Layouts must exist before AddDefaultLayouts fills it. If InitializeComponent
                // throws first, the catch below leaves Layouts null.
                Layouts = new Dictionary<short, Layout>();
                this.AddDefaultLayouts();

                if (MainForm.globalParams.ContainsKey("defaulteventview"))
                {
                    // The configured name is normalized to one capital letter followed by
                    // lowercase, e.g. "LIVE" or "live" becomes "Live", to match the enum member
                    // names for Enum.Parse. The normalized text is written back into globalParams.
                    string pict = MainForm.globalParams["defaulteventview"].ToLower();
                    pict = pict.Substring(0, 1).ToUpper() + pict.Substring(1).ToLower();
                    MainForm.globalParams["defaulteventview"] = pict;
                    // No tiles exist yet, so this mainly stores the mode; SwitchLayout pushes it
                    // to tiles as they are created. A name that matches no member makes Enum.Parse
                    // throw, which is logged below.
                    this.DisplayEventMode = (VideoCanvas.DisplayEventModeType)
                        System.Enum.Parse(typeof(VideoCanvas.DisplayEventModeType), pict);
                }

            }
            catch (Exception ex)
            {
                // Failures are only logged, so the control is still returned, possibly without
                // layouts or with the default Video mode.
                log.Error("VideoCanvas::VideoCanvas:: exception " + ex.Message);
            }
        } 

        #endregion Constructors 

        #region Methods (80) 

        /// <summary>
        /// Adds the default layouts.
        /// </summary>
        private void AddDefaultLayouts()
        {
            // Registers layout 0 with no tiles and layouts 1 to 4 as 1x1, 2x2, 3x3 and 4x4 grids.
            // Any exception is swallowed, which leaves the layouts added up to that point.
            try
            {
                Layout tmpLay;
                tmpLay = new Layout(0, 0, 0, 0);
                this.Layouts.Add(0, tmpLay);


                tmpLay = new Layout(1, 1, 1, 1);
                this.AddDefLayout(tmpLay, 1);
                this.Layouts.Add(1, tmpLay);

                tmpLay = new Layout(2, 4, 2, 2);
                this.AddDefLayout(tmpLay, 2);
                this.Layouts.Add(2, tmpLay);

                tmpLay = new Layout(3, 9, 3, 3);
                this.AddDefLayout(tmpLay, 3);
                this.Layouts.Add(3, tmpLay);

                tmpLay = new Layout(4, 16, 4, 4);
                this.AddDefLayout(tmpLay, 4);
                this.Layouts.Add(4, tmpLay);
            }
            catch (Exception)
            {
            }
        }

       
        /// <summary>
        /// Adds the def layout.
        /// </summary>
        /// <param name="myLayout">My layout.</param>
        /// <param name="division">The division.</param>
        private void AddDefLayout(Layout myLayout, short division)
        {
            // Numbers tiles row by row: TileID = c + r * division, so in the 3x3 layout the tile
            // at row 1, column 2 is tile 5. Each tile's rectangle covers exactly one cell, from
            // (c, r) to (c + 1, r + 1).
            for(short r = 0; r < division; r++)
                for (short c = 0; c < division; c++)
                {
                    short TileID = (short)(c + r * division);
                    myLayout.AddTiles(TileID,
                        new Rectangle(c, r, c + 1, r + 1));
                }
        }

        /// <summary>
        /// Returns if this View is Viewable now
        /// </summary>
        /// <returns></returns>
        public bool IsViewable()
        {
            // Passes the question to the owning DocumentTask; the canvas keeps no visibility state
            // of its own.
            return fatherDocumentTask.IsViewable();
        }

/// <summary>
/// Connects a newly created tile to the canvas handlers and hands it the current provider.
/// SwitchLayout calls it once per new tile, before the tile is added to Controls.
/// </summary>
void AddTileEvents(TilePanel t)
        {
            t.MouseEnter += new EventHandler(t_MouseEnter);

            t.MouseHover += new EventHandler(t_MouseHover);

            t.DragEnter += new DragEventHandler(t_DragEnter);

            t.DragDrop += new DragEventHandler(t_DragDrop);

            t.MouseDoubleClick += new MouseEventHandler(t_MouseDoubleClick);

            t.TileModeChanged += new EventHandler(t_TileModeChanged);
            t.myProvider = myProvider;
            t.TileSelected += new EventHandler(t_TileSelected);
            t.DisplayEventEvent += new TilePanel.DisplayEventDelegate(t_DisplayEventEvent);

            // A fixed single border keeps adjacent tiles visually separated in the grid.
            t.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            t.DisplayCardholder += new TilePanel.DisplayCardholerEvent(t_DisplayCardholder);
            t.FullScreen += new EventHandler(t_FullScreen);
        }
/// <summary>
/// A tile's full-screen request always enables the FullScreen event and then flips the current
/// state, so repeated requests alternate between on and off.
/// </summary>
void t_FullScreen(object sender, EventArgs e)
        {
            this.enableFullScreen = true;
            this.isFullScreen = !this.isFullScreen;
        }
/// <summary>
/// Passes a tile's event straight to the canvas's DisplayEventEvent delegate.
/// </summary>
private void t_DisplayEventEvent(EventFields eventInfo)
        {
            DisplayEventEvent(eventInfo);
        }
/// <summary>
/// Passes the cardholder ID from a tile to the canvas's DisplayCardholer event.
/// </summary>
void t_DisplayCardholder(int CardholderID)
        {
            this.DisplayCardholer(CardholderID);
        }
/// <summary>
/// Any tile's mode change is reported as a change of the canvas's mode, with empty event args.
/// </summary>
void t_TileModeChanged(object sender, EventArgs e)
        {
            this.CanvasCurrentModeChanged(this, new EventArgs());
        }

/// <summary>
/// A tile that reports itself selected becomes the canvas's selectedTile through SwitchTiles.
/// </summary>
void t_TileSelected(object sender, EventArgs e)
        {
            TilePanel t = (TilePanel)sender;
            SwitchTiles(t);
        }
        /// <summary>
        /// Collapses a multi-tile view to the clicked tile. The other tiles are hidden but not
        /// removed, the clicked tile is stretched over the whole canvas, and doubleClickedPanel is
        /// kept so RedrawTiles can resize only that tile.
        /// </summary>
        private void t_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Views 0 and 1 are skipped: layout 1 already shows a single tile, and layout 0 has
            // none.
            if (CurrentView > 1)   //1 is single view so ignore DoubleClick if already single
            {
                doubleClickedPanel = (TilePanel)sender;
                foreach (TilePanel tp in this.Controls)
                {
                    if (tp != doubleClickedPanel)
                        tp.Hide();
                }
                doubleClickedPanel.SelectedTile = false;
                doubleClickedPanel.Top = 0;
                doubleClickedPanel.Left = 0;
                doubleClickedPanel.Width = this.Width;
                doubleClickedPanel.Height = this.Height;

                // Marking the view as single makes a second double-click do nothing. The next
                // SwitchView to another view rebuilds the grid through SwitchLayout.
                CurrentView = 1;
                doubleClickedPanel.SelectedTile = true;

            }

        }
        private void t_DragDrop(object sender, DragEventArgs e)
        {
            // Dropping something on a tile is reported as a tile switch to the canvas's listeners.
            this.TileSwitched(this, new EventArgs());
        }
        private void t_DragEnter(object sender, DragEventArgs e)
        {
            // Accepts every drag effect so that any dragged data can be dropped on a tile.
            e.Effect = DragDropEffects.All;
        }
        private void t_MouseHover(object sender, EventArgs e)
        {
        }
        private void t_MouseEnter(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Switches the layout.
        /// </summary>
        /// <param name="oldLayoutID">The old layout ID.</param>
        /// <param name="NewLayoutID">The new layout ID.</param>
        private void SwitchLayout(short oldLayoutID, short NewLayoutID)
        {
            // Both IDs must be keys in Layouts. These lookups sit outside the try, so an unknown
            // ID throws to the caller instead of showing the message box.
            Layout oldLayout = this.Layouts[oldLayoutID];
            Layout newLayout = this.Layouts[NewLayoutID];

            // Leaving double-click mode here lets RedrawTiles go back to drawing the whole grid.
            doubleClickedPanel = null;

            try
            {
                //Calculate the tile width and Height
                int TileWidth = (this.Width / newLayout.XDevisions);
                int TileHeight = (this.Height / newLayout.YDevisions);

                short tileSwitch;
                //Resize existing Tiles
                for (tileSwitch = 0; tileSwitch < Math.Min(this.Controls.Count, newLayout.numberOfTiles); tileSwitch++)
                {
                    DrawTile(newLayout, tileSwitch, tileSwitch);
                    TilePanel tp = (TilePanel)this.Controls[tileSwitch];
                    tp.Refresh();
                }

                //If Expanding Panels are required
                if (oldLayout.numberOfTiles <= newLayout.numberOfTiles)
                {
                    while (this.Controls.Count < newLayout.numberOfTiles)
                    {
                        // The tile's index is taken before Controls.Add, so a tile's index in
                        // Controls, its id and its layout position stay equal.
                        short TilePosition = (short)this.Controls.Count;
                        TilePanel tmpPanel = new TilePanel(this, this.Controls.Count);
                        AddTileEvents(tmpPanel);
                        tmpPanel.DisplayPhotoMode = this.DisplayPhotoMode;
                        this.Controls.Add(tmpPanel);
                        DrawTile(newLayout, TilePosition, TilePosition);
                    }
                }


                //make sure we are not removing the currently selected Panel
                if (selectedTile !=null && newLayout.numberOfTiles < (selectedTile.id + 1))
                {
                    selectedTile.SelectedTile = false;
                    SwitchTiles((TilePanel)this.Controls[0]);
                }
                // Assigning the property to itself runs its setter again, which pushes the event
                // mode to every tile, including the ones just created.
                this.DisplayEventMode = this.DisplayEventMode;
                // CurrentView is updated only after the tiles have been arranged. If an exception
                // is caught above, the view ID stays unchanged.
                CurrentView = NewLayoutID;
            }
            catch (Exception ex)
            {
                // Layout errors are shown to the user in a message box rather than logged.
                MessageBox.Show("VideoCanvas:: SwitchLayout::"+ex.Message);
            }
        }
        /// <summary>
        /// Resizes if needed.
        /// </summary>
        /// <returns></returns>
        public bool ResizeIfNeeded()
        {
            log.Debug("ResizeIfNeeded entered ");
            // Nothing changes unless AutoResize is on; false tells the caller the layout stayed
            // the same.
            if (!AutoResize)
                return false;

            //Check if all tiles are in use

            for (short i = 0; i < Layouts[CurrentView].numberOfTiles; i++)
            {
                // A single Empty tile in the current layout means there is still room, so the
                // layout is kept.
                if (((TilePanel)Controls[i]).TileMode == TilePanel.TileModeType.Empty)
                    return false;
            }

            //Find the smallest bigger layout
            short bestlayout = 100;
            // bestlayout starts at 100, above any tile count, so the first larger layout always
            // wins at first. Example: from layout 2 (4 tiles), layouts 3 (9) and 4 (16) are
            // larger, and 9 is the smallest, so layout 3 is chosen.
            Layout newLayout = null;
            // Walks keys 0 to Layouts.Count - 1, which matches the keys 0 to 4 that
            // AddDefaultLayouts creates.
            for (short i = 0; i < Layouts.Count; i++)
            {
                if (Layouts[i].numberOfTiles > Layouts[CurrentView].numberOfTiles)
                {
                    if (bestlayout > Layouts[i].numberOfTiles)
                    {
                        bestlayout = Layouts[i].numberOfTiles;
                        newLayout = Layouts[i];
                    }
                }
            }

            // Already at the largest layout (16 tiles), so there is nothing bigger to switch to.
            if (newLayout == null)
                return false;

            SwitchLayout(CurrentView, newLayout.id);
            return true;
        }
        
        /// <summary>
        /// Gets the oldset tile.
        /// </summary>
        /// <returns></returns>
        public TilePanel GetOldsetTile()
        {
            // Starts from tile 0 and the current time, so if no tile has an earlier LastViewDate,
            // tile 0 is returned. Controls must not be empty.
            TilePanel OldestTile = (TilePanel)this.Controls[0];
            DateTime OldestDate = DateTime.Now;

            DB.log.Debug("TilePanel::GetOldsetTile entered");
            foreach (TilePanel tp in this.Controls)
            {
                // Only tiles inside the current layout can win on date. Example with dates 10:00,
                // 9:00, 9:00, 11:00 for tiles 0 to 3: tile 1 wins, and tile 2 only ties without
                // having a lower id.
                if (tp.LastViewDate < OldestDate &&
                    tp.id < Layouts[CurrentView].numberOfTiles)
                {
                    OldestTile = tp;
                    OldestDate = tp.LastViewDate;
                }
                else if (tp.LastViewDate == OldestDate &&
                    tp.id < OldestTile.id)
                {
                    // On a tie, the lower id wins, which keeps the choice deterministic when tiles
                    // share a timestamp.
                    OldestTile = tp;
                }


            }
            DB.log.Debug("TilePanel::selectedTile =  " + OldestTile.id);

            // Stamping the chosen tile with the current time makes later calls pick other tiles in
            // turn, round-robin by age.
            OldestTile.LastViewDate = DateTime.Now;
            return OldestTile;

        }
        /// <summary>
        /// Gets the tile by index.
        /// </summary>
        /// <param name="tileIndex">Index of the tile.</param>
        /// <returns></returns>
        public TilePanel GetTileByIndex(int tileIndex)
        {
            // tileIndex is one-based: index 3 returns Controls[2]. It must be at least 1, and a
            // value above the tile count returns null.
            if (this.Controls.Count >= tileIndex)
                return (TilePanel)this.Controls[tileIndex - 1];

            return null;
        }

        /// <summary>
        /// Clears the layout.
        /// </summary>
        public void ClearLayout()
        {
            // Closes and removes every tile, then rebuilds the current layout. Because the old and
            // new views are equal, SwitchLayout recreates all tiles as new panels.
            this.RemoveAllVideos(null);
            this.SwitchLayout(CurrentView, CurrentView);
            if (this.selectedTile != null)
            {
                // The selected tile was removed with the others; its place goes to the new tile.
                this.selectedTile = (TilePanel)this.Controls[this.selectedTile.id];
                this.selectedTile.TileMode = TilePanel.TileModeType.Empty;
                this.selectedTile.BackColor = Color.Black;
            }
        }

        /// <summary>
        /// Draws the tile.
        /// </summary>
        /// <param name="NewLayout">The new layout.</param>
        /// <param name="TileNumber">The tile number.</param>
        /// <param name="TilePosition">The tile position.</param>
        private void DrawTile(Layout NewLayout, short TileNumber, short TilePosition)
        {
            // Cell size is the canvas size divided by the layout's columns or rows, minus one
            // pixel. Example: a 572x512 canvas in the 2x2 layout gives cells of 285x255, so tile 3
            // at column 1, row 1 is placed at (285, 255) with size 285x255.
            int TileWidth = (this.Width / NewLayout.XDevisions) - 1;
            int TileHeight = (this.Height / NewLayout.YDevisions) - 1;

            // TileNumber picks the control to move and TilePosition picks the layout cell.
            // RedrawTiles passes different values for them when it puts a double-clicked tile into
            // the single cell of layout 1.
            TilePanel tp = (TilePanel)this.Controls[TileNumber];
            tp.Left = NewLayout.TileOrder[TilePosition].X * TileWidth;
            tp.Top = NewLayout.TileOrder[TilePosition].Y * TileHeight;
            // Width holds the right column, so subtracting X gives the span in cells; with
            // AddDefLayout's rectangles this is always one cell.
            tp.Width = (NewLayout.TileOrder[TilePosition].Width - NewLayout.TileOrder[TilePosition].X) * TileWidth;
            tp.Height = (NewLayout.TileOrder[TilePosition].Height - NewLayout.TileOrder[TilePosition].Y) * TileHeight;
            // After the bounds change, the tile redraws its image and the control is invalidated
            // so it repaints at the new size.
            tp.RedrawImage();
            tp.Invalidate();
        }

        /// <summary>
        /// Gets the selected tile.
        /// </summary>
        /// <returns></returns>
        public TilePanel GetSelectedTile()
        {
            return this.selectedTile;
        }

        /// <summary>
        /// Gets the camera ID of the selected tile.
        /// </summary>
        /// <returns></returns>
        public string GetSelectedTileCameraID()
        {
            // Returns an empty string when no tile is selected.
            if (this.selectedTile != null)
            {
                return selectedTile.CurrentCameraID;
            }
            return "";
        }

        /// <summary>
        /// Playbacks the selected.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        public void PlaybackSelected(DateTime startTime)
        {
            // This method and the command methods below pass the request to the selected tile
            // only, and do nothing when no tile is selected.
            if (this.selectedTile != null)
            {
                selectedTile.Playback(startTime, 1.0);
            }
        }
        /// <summary>
        /// Playbacks the selected.
        /// </summary>
        public void PlaybackSelected()
        {
            if (this.selectedTile != null)
            {
                selectedTile.Playback(1.0);
            }
        }

        /// <summary>
        /// Pauses the selected.
        /// </summary>
        public void PauseSelected()
        {
            if (this.selectedTile != null)
            {
                selectedTile.Pause();
            }
        }

        /// <summary>
        /// Lives the selected.
        /// </summary>
        public void LiveSelected()
        {
            if (this.selectedTile != null)
            {
                selectedTile.Live();
            }
        }

        /// <summary>
        /// Fasts the forward.
        /// </summary>
        public void FastForward()
        {
            if (this.selectedTile != null)
            {
                selectedTile.FastForward();
            }
        }

        /// <summary>
        /// Rewinds this instance.
        /// </summary>
        public void Rewind()
        {
            if (this.selectedTile != null)
            {
                selectedTile.Rewind();
            }
        }

        /// <summary>
        /// Previous the sequence.
        /// </summary>
        public void PreviousSequence()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PreviousSequence();
            }
        }

        /// <summary>
        /// Nexts the sequence.
        /// </summary>
        public void NextSequence()
        {
            if (this.selectedTile != null)
            {
                selectedTile.NextSequence();
            }
        }


        /// <summary>
        /// PTZs_ up.
        /// </summary>
        public void PTZ_Up()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_Up();
            }

        }

        /// <summary>
        /// PTZs_ down.
        /// </summary>
        public void PTZ_Down()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_Down();
            }
        }

        /// <summary>
        /// PTZs_ left.
        /// </summary>
        public void PTZ_Left()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_Left();
            }
        }

        /// <summary>
        /// PTZs_ right.
        /// </summary>
        public void PTZ_Right()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_Right();
            }
        }

        /// <summary>
        /// PTZs_ up left.
        /// </summary>
        public void PTZ_UpLeft()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_UpLeft();
            }
        }

        /// <summary>
        /// PTZs_ up right.
        /// </summary>
        public void PTZ_UpRight()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_UpRight();
            }
        }

        /// <summary>
        /// PTZs_ down left.
        /// </summary>
        public void PTZ_DownLeft()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_DownLeft();
            }
        }

        /// <summary>
        /// PTZs_ down right.
        /// </summary>
        public void PTZ_DownRight()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_DownRight();
            }
        }

        /// <summary>
        /// Snapshots this instance.
        /// </summary>
        public void Snapshot()
        {
            if (this.selectedTile != null)
            {
                selectedTile.Snapshot();
            }
        }

        /// <summary>
        /// PTZs_ zoom in.
        /// </summary>
        public void PTZ_ZoomIn()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_ZoomIn();
            }
        }

        /// <summary>
        /// PTZs_ zoom out.
        /// </summary>
        public void PTZ_ZoomOut()
        {
            if (this.selectedTile != null)
            {
                selectedTile.PTZ_ZoomOut();
            }
        }

        /// <summary>
        /// Gotoes the preset.
        /// </summary>
        /// <param name="PresetID">The preset ID.</param>
        public void GotoPreset(string PresetID)
        {
            if (this.selectedTile != null)
            {
                selectedTile.GotoPreset(PresetID);
            }
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VideoCanvas
            // 
            this.AllowDrop = true;
            this.Name = "VideoCanvas";
            this.Size = new System.Drawing.Size(572, 512);
            this.Resize += new System.EventHandler(this.VideoCanvas_Resize);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Redraws the tiles.
        /// </summary>
        public void RedrawTiles()
        {
            // In double-click mode the clicked tile alone is fitted to layout 1's single cell,
            // which covers the whole canvas; the hidden tiles are not touched.
            if (doubleClickedPanel != null)
            {
                //Double Clicked - Redraw only the double clicked tile 
                DrawTile(Layouts[1], (short)doubleClickedPanel.id, 0);
                return;
            }
            short tileSwitch;
            //Resize existing Tiles
            Layout NewLayout = Layouts[CurrentView];
            // Tiles are resized in order from 0, so Controls must hold at least as many tiles as
            // the current layout needs.
            for (tileSwitch = 0; tileSwitch < NewLayout.numberOfTiles; tileSwitch++)
            {
                DrawTile(NewLayout, tileSwitch, tileSwitch);
            }
        }

        /// <summary>
        /// Switches the view.
        /// </summary>
        /// <param name="viewID">The view ID.</param>
        public void SwitchView(short viewID)
        {
            // CurrentView is recorded before the re-entry check, so a nested call still changes
            // the view ID even though it does not switch the layout.
            oldViewID = CurrentView;
            CurrentView = viewID;
            if (switching)
                return;

            switching = true;
            // Asking for the view already shown skips the rebuild, so a double-clicked single tile
            // stays as it is when the same view is requested again.
            if (oldViewID != viewID)
            {
                SwitchLayout(oldViewID, viewID);
            }
            switching = false;
        }

        /// <summary>
        /// switches the tiles.
        /// </summary>
        /// <param name="newTile">The new tile.</param>
        private void SwitchTiles(TilePanel newTile)
        {
            //Just Flip - old to unselcted new to selected
            if (selectedTile == null || !this.selectedTile.Equals(newTile))
            {// this is really a switch
                // The previous tile is deselected and muted before the new one takes its place, so
                // only the selected tile stays unmuted.
                if (selectedTile != null)
                {
                    selectedTile.SelectedTile = false;
                    selectedTile.SetMute(true, true);
                }
                selectedTile = newTile;
                // Raised only on a real change; selecting the tile that is already selected raises
                // nothing.
                TileSwitched(this, new EventArgs());
            }
        }

        /// <summary>
        /// Updates the dashboard.
        /// </summary>
        /// <param name="myselectedTile">The selected tile.</param>
        public void UpdateDashboard(TilePanel myselectedTile)
        {
            // Sets the selection directly, without deselecting or muting the previous tile and
            // without raising TileSwitched, then asks the owning task to refresh its dashboard.
            selectedTile = myselectedTile;
            fatherDocumentTask.FullDashboardUpdate();
        }
     void t_Click(object sender, EventArgs e)
        {
            MessageBox.Show(e.ToString());
        }
    /// <summary>
        /// Arranges the tiles.
        /// </summary>
        private void ArrangeTiles()
        {
            // Matches CurrentView against 1, 4, 9 and 16 and lays out tiles as a full-size tile or
            // a 2x2, 3x3 or 4x4 grid. Any other value leaves the tiles unchanged.
            int useableView = this.CurrentView;
            int width = this.Width;
            int height = this.Height;
            int r;
            int c;
            int cnt;
            if (useableView == 1)
            {
                TilePanel tp = (TilePanel)this.Controls[0];
                tp.Left = 10;
                tp.Top = 0;
                tp.Width = width;
                tp.Height = height;
                return;
            }
            // With a 572-pixel-wide canvas the cells are 285 wide, and the second column starts at
            // 285 * 1 + 1 = 286. The grid has one pixel between cells, and the 3x3 and 4x4 grids
            // below shift by 2 and 3 pixels.
            if (useableView == 4)
            {
                width = (this.Width / 2) - 1;
                height = (this.Height / 2) - 1;
                cnt = 0;
                for (r = 0; r < 2; r++)
                {

                    for (c = 0; c < 2; c++)
                    {
                        TilePanel tp = (TilePanel)this.Controls[cnt];
                        tp.Left = (c == 0) ? 0 : width * c + 1;
                        tp.Top = (r == 0) ? 0 : height * r + 1;
                        tp.Width = width;
                        tp.Height = height;
                        cnt++;
                    }
                }
                return;
            }
            if (useableView == 9)
            {
                width = (this.Width / 3) - 1;
                height = (this.Height / 3) - 1;
                cnt = 0;
                for (r = 0; r < 3; r++)
                {
                    for (c = 0; c < 3; c++)
                    {
                        TilePanel tp = (TilePanel)this.Controls[cnt];
                        tp.Left = (c == 0) ? 0 : width * c + 2;
                        tp.Top = (r == 0) ? 0 : height * r + 2;
                        tp.Width = width;
                        tp.Height = height;
                        cnt++;
                    }
                }
                return;
            }
            if (useableView == 16)
            {
                width = (this.Width / 4) - 1;
                height = (this.Height / 4) - 1;
                cnt = 0;
                for (r = 0; r < 4; r++)
                {
                    for (c = 0; c < 4; c++)
                    {
                        TilePanel tp = (TilePanel)this.Controls[cnt];
                        tp.Left = (c == 0) ? 0 : width * c + 3;
                        tp.Top = (r == 0) ? 0 : height * r + 3;
                        tp.Width = width;
                        tp.Height = height;
                        cnt++;
                    }
                }
            }
        }

        /// <summary>
        /// Removes all videos.
        /// </summary>
        /// <param name="butThisTile">The but this tile.</param>
        public void RemoveAllVideos(TilePanel butThisTile)
        {
            // Walks backwards so that RemoveAt does not shift the indices of controls not yet
            // visited. With null as butThisTile, every tile is removed.
            for (int tileSwitch = this.Controls.Count - 1; tileSwitch >= 0; tileSwitch--)
            {
                TilePanel tp = (TilePanel)this.Controls[tileSwitch];
                if (!this.Controls[tileSwitch].Equals(butThisTile))        //never perform actions on the current panel
                {
                    // Each tile is closed before it is taken out of Controls, and its LastViewDate
                    // is reset to a fixed early date, so GetOldsetTile would rank it as oldest.
                    tp.Close();
                    this.Controls.RemoveAt(tileSwitch);
                    tp.LastViewDate = new DateTime(2000, 1, 1);


                }
            }

        }
        /// <summary>
        /// Handles the Resize event of the VideoCanvas control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void VideoCanvas_Resize(object sender, EventArgs e)
        {
            // Layout 0 has zero divisions and no tiles, so DrawTile is not run for it; any other
            // view redraws its tiles at the new size.
            if (this.CurrentView > 0)
                this.RedrawTiles();
        }

        /// <summary>
        /// Toggles the Mute Event View.
        /// </summary>
        /// <param name="enableMute">if set to <c>true</c> [enable mute].</param>
        public void Mute(bool enableMute)
        {
            // Unmutes or mutes only the selected tile. The second argument is false here, while
            // SwitchTiles passes true when it mutes the tile being deselected.
            if (selectedTile != null)
            {
                selectedTile.SetMute(enableMute, false);
            }
        }

        /// <summary>
        /// Sets the volume of the selected tile.
        /// </summary>
        /// <param name="volumeLevel">The volume level.</param>
        public void SetVolume(int volumeLevel)
        {
            if (selectedTile != null)
            {
                selectedTile.SetVolume(volumeLevel);
            }
        }

        /// <summary>
        /// Displaies the event.
        /// </summary>
        /// <param name="panelList">The event panels.</param>
        public void DisplayEvent(List<KeyValuePair<TilePanel, EventFields>> panelList)
        {
            // A null list, or an entry without a panel, is skipped; each remaining entry is sent
            // to its own panel.
            if (panelList != null)
            {
                foreach (KeyValuePair<TilePanel, EventFields> kvp in panelList)
                {
                    if (kvp.Key != null)
                    {
                        // Live entries open the camera's live view, and a preset is sent only when
                        // PTZPreset is not empty. All other event types go to the tile's
                        // DisplayEvent.
                        if (kvp.Value.EventType == DocumentTask.EventType.Live)
                        {
                            kvp.Key.DisplayLiveCamera(kvp.Value);
                            if (kvp.Value.PTZPreset != "")
                                kvp.Key.GotoPreset(kvp.Value.PTZPreset);
                        }
                        else
                            kvp.Key.DisplayEvent(kvp.Value);

                    }
                }
            }

        }

        /// <summary>
        /// Refreshes the IO.
        /// </summary>
        public void RefreshIO(List<string> myCams)
        {
            // Only tiles in Live mode receive the status list. Door tiles pass the outer test but
            // not the inner one, so they are left unchanged.
            foreach (Control c in this.Controls)
            {
                TilePanel tp = (TilePanel)c;
                if (tp.TileMode == TilePanel.TileModeType.Live ||
                    tp.TileMode == TilePanel.TileModeType.Door)
                {
                    if (tp.TileMode == TilePanel.TileModeType.Live)
                        tp.DisplayIOStatus(myCams);
                }
            }

        }

        /// <summary>
        /// Re-adds the IO overlay on every Live tile; like RefreshIO, it passes Door tiles through
        /// the outer test without acting on them.
        /// </summary>
        public void RefreshTilesOverlay()
        {
            foreach (Control c in this.Controls)
            {
                TilePanel tp = (TilePanel)c;
                if (tp.TileMode == TilePanel.TileModeType.Live ||
                    tp.TileMode == TilePanel.TileModeType.Door)
                {
                    if (tp.TileMode == TilePanel.TileModeType.Live)
                        tp.AddIOOverlay();
                }
            }

        }
        #endregion Methods 


        #region Delegates
            /// <summary>
            /// Signature of the TileSwitched event, which SwitchTiles and t_DragDrop raise with
            /// empty event args.
            /// </summary>
            public delegate void TileSwitchedHandler(object sender, EventArgs e);
        
        /// <summary>
        /// Signature of the FullScreen event: the canvas as sender and the new full-screen state.
        /// </summary>
        public delegate void FullScreenDelegate(object e, bool isFullScreen);
        #endregion Delegates
    }
}
