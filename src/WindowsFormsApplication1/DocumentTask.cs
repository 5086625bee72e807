/*
 * Builds one document window: the event grid and a status line on top, the video canvas below, and
 * a dashboard of controls along the bottom. Dashboard controls call into the canvas or the grid.
 * Canvas tile-switch and mode events call FullDashboardUpdate so the controls follow the selected
 * tile. New grid rows become events shown on tiles, one tile per camera, while a one-second timer
 * polls the grid for newer rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VideoPlusInterface;
using WindowsFormsApplication1;

namespace DocumentTask
{
    /// <summary>
    /// One document: the event grid, the video canvas and the dashboard that drives them.
    /// </summary>
    public class DocumentTask : Form
    {
        public DocumentType myDocType;
        public RadGridView myRadGridView;
        public LogicalGrid myLogicalGrid;
        public VideoCanvas myVideoCanvas;
        public Label statusLabel;
        public ComboBox presetsCombo;
        public CheckBox muteCheck;
        private INVRProvider myProvider;
        private SplitContainer split;
        private FlowLayoutPanel dashboard;
        private Timer refreshTimer;
        /// <summary>
        /// These are the dashboard controls that act on the selected tile. FullDashboardUpdate
        /// enables or disables them together, and presetsCombo is part of this group.
        /// </summary>
        private List<Control> tileControls = new List<Control>();

        public DocumentTask(DocumentType docType, INVRProvider provider)
        {
            myDocType = docType;
            myProvider = provider;
            Text = MainForm.lang.GetString(docType.ToString());
            Size = new Size(620, 780);

            split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            myRadGridView = new RadGridView { Dock = DockStyle.Fill };
            // The label is shown only in alarm documents, the only kind for which
            // myLogicalGrid_CurrentRowChanged writes a status.
            statusLabel = new Label { Dock = DockStyle.Bottom, Height = 20, Visible = docType == DocumentType.AlarmMonitoring };
            split.Panel1.Controls.Add(myRadGridView);
            // Docking runs from the last-added control, so the label takes the bottom strip first
            // and the grid fills what is left; the same rule lets the dashboard below claim its
            // strip before the split fills the rest.
            split.Panel1.Controls.Add(statusLabel);

            myVideoCanvas = new VideoCanvas(this) { Dock = DockStyle.Fill };
            myVideoCanvas.myProvider = provider;
            split.Panel2.Controls.Add(myVideoCanvas);
            dashboard = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 96 };
            // This must come before any FullDashboardUpdate, including calls raised by the canvas
            // events wired below, because that method uses presetsCombo and muteCheck, which are
            // created here.
            BuildDashboard();
            Controls.Add(split);
            Controls.Add(dashboard);

            myLogicalGrid = new LogicalGrid(myRadGridView, docType, this);
            myLogicalGrid.PrepareGrid();
            myLogicalGrid.NewRow += new LogicalGrid.NewRowDelegate(myLogicalGrid_NewRow);
            myLogicalGrid.CurrentRowChanged += new LogicalGrid.CurrentRowChangedDelegate(myLogicalGrid_CurrentRowChanged);
            myVideoCanvas.TileSwitched += delegate { FullDashboardUpdate(); };
            myVideoCanvas.CanvasCurrentModeChanged += delegate { FullDashboardUpdate(); };
            myVideoCanvas.DisplayCardholer += new TilePanel.DisplayCardholerEvent(myVideoCanvas_DisplayCardholer);
            myVideoCanvas.DisplayEventEvent += delegate (EventFields fields) { ShowEvent(fields, myVideoCanvas.GetSelectedTile()); };
            myVideoCanvas.FullScreen += new VideoCanvas.FullScreenDelegate(myVideoCanvas_FullScreen);
            // Handlers are attached first so that any events raised by the initial 2x2 layout and
            // the first grid fill already reach this form.
            myVideoCanvas.SwitchView(2);
            myLogicalGrid.PopulateGrid(false);

            // A Windows Forms timer ticks on the UI thread, so each one-second poll can touch the
            // grid without marshalling.
            refreshTimer = new Timer { Interval = 1000 };
            refreshTimer.Tick += delegate { myLogicalGrid.PopulateGridFromLast(); };
            refreshTimer.Start();
            // The split's height is only final once the form loads; for example, a 600-pixel split
            // gives the grid 200 pixels.
            Load += delegate { split.SplitterDistance = split.Height / 3; };
            // The timer stops before the grid is disposed, so no later tick reaches a disposed
            // grid.
            FormClosed += delegate { refreshTimer.Stop(); myLogicalGrid.Dispose(); };
            // If no tile with a camera is selected, this disables every tile control and empties
            // the presets list.
            FullDashboardUpdate();
        }

        /// <summary>
        /// Attaches action to the event that fits the control's type, records the control in
        /// tileControls when forTile is set, and adds it to the dashboard in call order. It returns
        /// the same control so callers can keep a typed reference.
        /// </summary>
        private Control AddControl(Control c, EventHandler action, bool forTile)
        {
            if (c is ComboBox)
                ((ComboBox)c).SelectedIndexChanged += action;
            else if (c is CheckBox)
                ((CheckBox)c).CheckedChanged += action;
            else if (c is TrackBar)
                ((TrackBar)c).ValueChanged += action;
            else
                c.Click += action;
            if (forTile)
                tileControls.Add(c);
            dashboard.Controls.Add(c);
            return c;
        }

        private Button NewButton(string key)
        {
            return new Button { Text = MainForm.lang.GetString(key), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
        }

        /// <summary>
        /// Lists the enum's values in declaration order and preselects value. This happens before
        /// AddControl attaches a handler, so no action fires for the initial selection.
        /// </summary>
        private static ComboBox EnumCombo(Enum value)
        {
            ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
            foreach (object item in Enum.GetValues(value.GetType()))
                combo.Items.Add(item);
            combo.SelectedItem = value;
            return combo;
        }

        private void BuildDashboard()
        {
            for (short view = 1; view <= 4; view++)
            {
                // The copy is needed because a for loop shares one variable: without it every
                // button would see 5, the value after the loop ends, and call SwitchView(5).
                short v = view;
                AddControl(new Button { Text = v + "x" + v, Width = 36 }, delegate { myVideoCanvas.SwitchView(v); }, false);
            }
            AddControl(NewButton("Clear layout"), delegate { myVideoCanvas.ClearLayout(); }, false);
            AddControl(new CheckBox { Text = MainForm.lang.GetString("Auto resize"), AutoSize = true }, delegate (object s, EventArgs e) { myVideoCanvas.AutoResize = ((CheckBox)s).Checked; }, false);
            AddControl(NewButton("Live"), delegate { myVideoCanvas.LiveSelected(); myVideoCanvas.RefreshTilesOverlay(); }, true);
            AddControl(NewButton("Play"), delegate { myVideoCanvas.PlaybackSelected(); }, true);
            AddControl(NewButton("Pause"), delegate { myVideoCanvas.PauseSelected(); }, true);
            AddControl(NewButton("Rewind"), delegate { myVideoCanvas.Rewind(); }, true);
            AddControl(NewButton("Fast forward"), delegate { myVideoCanvas.FastForward(); }, true);
            AddControl(NewButton("Previous sequence"), delegate { myVideoCanvas.PreviousSequence(); }, true);
            AddControl(NewButton("Next sequence"), delegate { myVideoCanvas.NextSequence(); }, true);
            // Labels and actions are paired by index, so both arrays must keep the same order and
            // length.
            string[] ptz = { "PTZ Up", "PTZ Down", "PTZ Left", "PTZ Right", "PTZ Up Left", "PTZ Up Right", "PTZ Down Left", "PTZ Down Right", "Zoom In", "Zoom Out" };
            Action[] moves = { myVideoCanvas.PTZ_Up, myVideoCanvas.PTZ_Down, myVideoCanvas.PTZ_Left, myVideoCanvas.PTZ_Right, myVideoCanvas.PTZ_UpLeft, myVideoCanvas.PTZ_UpRight, myVideoCanvas.PTZ_DownLeft, myVideoCanvas.PTZ_DownRight, myVideoCanvas.PTZ_ZoomIn, myVideoCanvas.PTZ_ZoomOut };
            for (int i = 0; i < ptz.Length; i++)
            {
                // A per-iteration copy, for the same closure reason as the view buttons above.
                Action move = moves[i];
                AddControl(NewButton(ptz[i]), delegate { move(); }, true);
            }
            // Items are the provider's preset pairs. DisplayMember shows Value while Key goes to
            // GotoPreset, and the null check skips the event when nothing is selected.
            presetsCombo = (ComboBox)AddControl(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110, DisplayMember = "Value" },
                delegate { if (presetsCombo.SelectedItem != null) myVideoCanvas.GotoPreset(((KeyValuePair<string, string>)presetsCombo.SelectedItem).Key); }, true);
            AddControl(NewButton("Snapshot"), delegate { myVideoCanvas.Snapshot(); }, true);
            // The box starts checked before the handler is attached. With no selected tile, the
            // lifted comparison with null is true, so Mute is still called.
            muteCheck = (CheckBox)AddControl(new CheckBox { Text = MainForm.lang.GetString("Mute"), AutoSize = true, Checked = true }, delegate
            {
                // Differs from the tile's choice only when the user clicks; FullDashboardUpdate sets it equal.
                if (muteCheck.Checked != myVideoCanvas.GetSelectedTile()?.userMute)
                    myVideoCanvas.Mute(muteCheck.Checked);
            }, true);
            AddControl(new TrackBar { Minimum = 0, Maximum = 100, Value = 100, Width = 100, TickStyle = TickStyle.None }, delegate (object s, EventArgs e) { myVideoCanvas.SetVolume(((TrackBar)s).Value); }, true);
            ComboBox eventMode = EnumCombo(myVideoCanvas.DisplayEventMode);
            AddControl(eventMode, delegate { myVideoCanvas.DisplayEventMode = (VideoCanvas.DisplayEventModeType)eventMode.SelectedItem; }, false);
            ComboBox photoMode = EnumCombo(myVideoCanvas.DisplayPhotoMode);
            AddControl(photoMode, delegate { myVideoCanvas.DisplayPhotoMode = (VideoCanvas.DisplayPhotoModeType)photoMode.SelectedItem; }, false);
            AddControl(new CheckBox { Text = MainForm.lang.GetString("Filter with video"), AutoSize = true }, delegate (object s, EventArgs e) { myLogicalGrid.FilterWithVideo = ((CheckBox)s).Checked; }, false);
            AddControl(NewButton("Clear events"), delegate { myLogicalGrid.ClearEvents(); }, false);
        }

        /// <summary>
        /// True while the document is shown and not minimised.
        /// </summary>
        public bool IsViewable()
        {
            return Visible && WindowState != FormWindowState.Minimized;
        }

        /// <summary>
        /// Refreshes the dashboard for the selected tile: which actions apply, its presets and its mute choice.
        /// </summary>
        public void FullDashboardUpdate()
        {
            TilePanel tile = myVideoCanvas.GetSelectedTile();
            if (tile != null)
                muteCheck.Checked = tile.userMute;
            bool hasCamera = tile != null && tile.TileMode != TilePanel.TileModeType.Empty && tile.CurrentCameraID != "";
            foreach (Control c in tileControls)
                c.Enabled = hasCamera;
            // Presets are fetched from the provider again on every call, so they follow each tile
            // switch or mode change.
            presetsCombo.Items.Clear();
            if (hasCamera && myProvider.HasPresets(tile.CurrentCameraID))
            {
                foreach (KeyValuePair<string, string> preset in myProvider.GetCameraPresets(tile.CurrentCameraID))
                    presetsCombo.Items.Add(preset);
            }
            // This overrides the group setting from the loop above, so a camera without presets
            // leaves the combo disabled.
            presetsCombo.Enabled = presetsCombo.Items.Count > 0;
        }

        /// <summary>
        /// Shows an event on one tile per camera: the given tile first, then the oldest tiles.
        /// </summary>
        public void ShowEvent(EventFields fields, TilePanel firstTile)
        {
            // Assignments are collected first and handed to DisplayEvent together at the end; an
            // event with no cameras passes an empty list.
            List<KeyValuePair<TilePanel, EventFields>> panels = new List<KeyValuePair<TilePanel, EventFields>>();
            foreach (string camera in fields.CameraUniqueID)
            {
                TilePanel tile = firstTile;
                if (tile == null)
                {
                    myVideoCanvas.ResizeIfNeeded();
                    tile = myVideoCanvas.GetOldsetTile();
                }
                else
                    tile.LastViewDate = DateTime.Now;    // so GetOldsetTile does not hand it out again
                // Only the first camera can use firstTile. With cameras A and B and tile T, A goes
                // to T and B goes to whatever GetOldsetTile returns after ResizeIfNeeded.
                firstTile = null;
                // ForCamera copies the event with only this camera listed, so each tile gets its
                // own single-camera event.
                panels.Add(new KeyValuePair<TilePanel, EventFields>(tile, fields.ForCamera(camera)));
            }
            myVideoCanvas.DisplayEvent(panels);
        }

        private void myLogicalGrid_NewRow(object sender, EventFields rowInfo)
        {
            // Rows are not placed while the canvas is not viewable; placed rows always go to the
            // oldest tiles.
            if (myVideoCanvas.IsViewable())
                ShowEvent(rowInfo, null);
        }

        private void myLogicalGrid_CurrentRowChanged(object sender, string state)
        {
            short inputID = 0;
            string inputName = "", alarmType = "";
            bool acknowledged = false;
            // Only alarm documents react. The status reads "alarmType - inputName: state" and
            // stays unchanged when GetSelectedAlarm returns false.
            if (myDocType == DocumentType.AlarmMonitoring && myLogicalGrid.GetSelectedAlarm(ref inputID, ref inputName, ref alarmType, ref acknowledged))
            {
                myLogicalGrid.currentRowInputID = inputID;
                statusLabel.Text = alarmType + " - " + inputName + ": " + state;
            }
        }

        /// <summary>
        /// Makes the cardholder's newest row the grid's current row.
        /// </summary>
        private void myVideoCanvas_DisplayCardholer(int CardholderID)
        {
            GridViewRowInfo newest = null;
            foreach (GridViewRowInfo row in myRadGridView.Rows)
            {
                // Rows without a CardholderID cell are skipped. The strict > keeps the row found
                // first when two dates are equal.
                if (row.Cells["CardholderID"] != null && Convert.ToInt32(row.Cells["CardholderID"].Value) == CardholderID
                    && (newest == null || (DateTime)row.Cells["Date"].Value > (DateTime)newest.Cells["Date"].Value))
                    newest = row;
            }
            if (newest != null)
                newest.IsCurrent = true;
        }

        /// <summary>
        /// Full screen fills the maximised, borderless main window with this document's canvas alone.
        /// </summary>
        private void myVideoCanvas_FullScreen(object e, bool isFullScreen)
        {
            // Entering full screen hides the grid and the dashboard so the canvas fills the
            // document.
            split.Panel1Collapsed = isFullScreen;
            dashboard.Visible = !isFullScreen;
            if (MdiParent != null)
            {
                // With an MDI parent, full screen also makes the main window borderless and
                // maximised. Leaving full screen restores a sizable border and the Normal state.
                MdiParent.FormBorderStyle = isFullScreen ? FormBorderStyle.None : FormBorderStyle.Sizable;
                MdiParent.WindowState = isFullScreen ? FormWindowState.Maximized : FormWindowState.Normal;
            }
            Dock = isFullScreen ? DockStyle.Fill : DockStyle.None;
            BringToFront();
            // When leaving full screen, the documents are tiled side by side again.
            if (!isFullScreen && MdiParent != null)
                MdiParent.LayoutMdi(MdiLayout.TileVertical);
            PerformLayout();
            myVideoCanvas.RedrawTiles();
        }
    }

    public enum DocumentType { Monitoring, AlarmMonitoring }
    public enum EventType { Access, Alarm, Live }
    public enum EventSourceType { Gird }

    /// <summary>
    /// What a grid row drag carries to a tile.
    /// </summary>
    public class DragObject
    {
        public EventFields myEventField;
    }
}
