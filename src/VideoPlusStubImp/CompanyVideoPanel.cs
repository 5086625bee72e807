/*
 * Drives one video panel against a DVR through CHCNetSDK native calls: live view, playback over a
 * time window, a paused single-frame still, forward and reverse play with power-of-two speed
 * steps, pan/tilt/zoom, audio, and bitmap overlays drawn from a native draw callback. Two handles
 * hold the connections: m_lRealHandle for live and m_lPlayHandle for playback, with -1 meaning
 * none. Live, Playback1 and Snapshot each call StopAll first, so a new stream replaces the old
 * one. AssignUserControlContainer must run before AssignCamera or any stream, because they all
 * read _fatherControl.Handle, and SetConfiguration must run before Playback1, which reads
 * settings. A data callback counts frames and at a limit pauses a still or signals myEvent, on
 * which Playback1 waits, while a 1.5 s timer polls the position to raise EndOfRecording and
 * StopPlay saves the last shown time in lpPlaybackTime so Playback(double) and Rewind can
 * reconnect from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using VideoPlusInterface;
using log4net;
using System.Threading;
using System.Timers;

using PreviewDemo;

namespace VideoPlusStubImp
{
    class CompanyVideoPanel : IVideoPanel
    {
        /// <summary>
        /// Number of data callbacks PlaybackCallBack counts before it acts. The count runs 1 to 10
        /// over the first ten calls, and the eleventh call pauses a still or signals myEvent.
        /// </summary>
        const int MAX_FRAM_BEFORE_PAUSE = 10;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One overlay entry. overlayBitmap is a clone made by OverlayBitmap and owned by this
        /// panel, which disposes it when the entry is replaced or removed.
        /// </summary>
        private struct OverlayData
        {
            public Bitmap overlayBitmap;
            public DockStyle VerticalDock;
            public DockStyle horizonalDoc;
            public string overlayID;
        }
        /// <summary>
        /// Kind of connection now open. It decides which handle SetVolume and Mute use and what
        /// PlaybackCallBack does at the frame limit. StopPlay resets it to None only when a
        /// playback handle was open.
        /// </summary>
        private enum StreamMode
        {
            None,
            Live,
            Playback,
            SnapShot
        }
        public event EventHandler PanelSelected;
        public event EventHandler PanelDoubleClick;
        public event EventHandler MouseOverPictureOverlay;
        public event EventHandler EndOfRecording;

        private string myConfiguration;

        private Dictionary<string,string> settings = null ;

        /// <summary>
        /// The delegates passed to native code are kept in fields so they stay reachable while the
        /// library may call them. A delegate held only in a local could be garbage collected while
        /// the native side still holds its pointer.
        /// </summary>
        CHCNetSDK.DRAWFUN m_fMotionDraw = null;
        CHCNetSDK.DRAWFUN m_fPlaybackDraw = null;
        CHCNetSDK.PLAYDATACALLBACK m_fPlayCallback = null;
        /// <summary>
        /// Tracked device speed as a power of two: 1 is normal, 2, 4 and 8 are faster, 0.5 is
        /// slower. It is 0 after StopPlay, and SetPlaybackConnection, Playback and Rewind set it
        /// back to 1.
        /// </summary>
        double currentSpeed;

        System.Timers.Timer PlaybackTimer;
        private object waitTillFrame;
        /// <summary>
        /// True while sound is taken to be off. New live and playback connections reset it to true,
        /// so Mute only opens sound after an explicit unmute.
        /// </summary>
        bool b_isMute = true;

        Control _fatherControl = null;
        /// <summary>
        /// On-screen time of the playback read by StopPlay just before a stream is closed. It stays
        /// all zero until the first playback has been stopped, which is why Playback(double) and
        /// Rewind check it before reconnecting.
        /// </summary>
        CHCNetSDK.NET_DVR_TIME lpPlaybackTime = new CHCNetSDK.NET_DVR_TIME();
        StreamMode myStreammode = StreamMode.None;
        int frameCount = 0;
        private enum directionType { Pause, Forward, Rewind };

        /// <summary>
        /// prevDirection keeps the direction that was active before a Pause. This lets Playback and
        /// Rewind choose between restarting a paused stream and switching its direction.
        /// </summary>
        directionType currentDirection = directionType.Pause;
        directionType prevDirection = directionType.Pause;
        Dictionary<int, int> overlayExists = new Dictionary<int, int>();
        /// <summary>
        /// PlaybackCallBack sets it when the frame limit is reached in Playback mode, and Playback1
        /// waits on it. Auto-reset means one Set releases one wait.
        /// </summary>
        AutoResetEvent myEvent = new AutoResetEvent(false); // for the callback


        /// <summary>
        /// Overlays keyed by caller-chosen id. myLocker guards the collection between
        /// OverlayCallBack and OverlayBitmap, RemoveOverlays and RemoveOverlay.
        /// </summary>
        Dictionary<string, OverlayData > overlays = new Dictionary<string, OverlayData>();


        #region Variables

        CompanyProvider myprovider;
        /// <summary>
        /// -1 means no live connection. PTZ, GotoPreset, SnapShot and the live branches of
        /// SetVolume and Mute use this handle.
        /// </summary>
        Int32 m_lRealHandle = -1;
        /// <summary>
        /// -1 means no playback connection. GetPlaybackHandle writes it directly, so it changes
        /// even when SetPlaybackConnection later fails.
        /// </summary>
        Int32 m_lPlayHandle = -1;
        string bstrVideoEncoderGuid;

        PictureBox videoBox;
        /// <summary>
        /// Channel number parsed from the camera name. It is used for live, playback, still,
        /// capture and file search.
        /// </summary>
        int selChannel;
        CHCNetSDK.NET_DVR_CLIENTINFO lpClientInfo;

        private object myLocker = new object();
        #endregion

        /// <summary>
        /// The cast requires the provider to be a CompanyProvider; any other INVRProvider throws
        /// InvalidCastException here. Its m_lUserID is the login id passed to every SDK call that
        /// takes one.
        /// </summary>
        public CompanyVideoPanel(INVRProvider provider)
        {
            this.myprovider = (CompanyProvider)provider;
        }

        ~CompanyVideoPanel()
        {
        }



        /// <summary>
        /// Stores the control whose window handle receives all rendered video. Its size also drives
        /// overlay placement.
        /// </summary>
        public void AssignUserControlContainer(System.Windows.Forms.Control fatherControl)
        {
            _fatherControl = fatherControl;
            videoBox = new PictureBox();
        }

        public void SetConfiguration(Dictionary<string,string> configuration)
        {
            settings = configuration;
        }

        

        /// <summary>
        /// Stops only the live stream; an open playback stays connected to the old channel.
        /// Convert.ToInt16 throws for a non-numeric name or one outside the Int16 range. Live
        /// rebuilds lpClientInfo anyway, so this mostly sets selChannel.
        /// </summary>
        public void AssignCamera(string CameraName)
        {
            if (m_lRealHandle != -1) StopLive();
            selChannel = Convert.ToInt16(CameraName);
            lpClientInfo = new CHCNetSDK.NET_DVR_CLIENTINFO();
            lpClientInfo.lChannel = selChannel;
            lpClientInfo.hPlayWnd = _fatherControl.Handle;
        }

        /// <summary>
        /// Native draw callback for both live and playback. It wraps the device context in a
        /// Graphics and draws each overlay docked inside _fatherControl. For a 640x480 control and
        /// a 100x50 bitmap, Right gives X = 540, None gives X = 270, and Bottom gives Y = 430. Dock
        /// values not listed in a switch leave that coordinate at 0.
        /// </summary>
        public void OverlayCallBack(Int32 lRealHandle, IntPtr hDc, uint dwUser )
        {
            Graphics myGraphics = Graphics.FromHdc(hDc);
            if (overlays.Count > 0) {
                lock (myLocker)
                {
                    foreach (OverlayData myOverlay in overlays.Values)
                    {
                        int X = 0, Y = 0;
                        Bitmap overlayBitmap = myOverlay.overlayBitmap;
                        switch (myOverlay.horizonalDoc)
                        {
                            case DockStyle.Left:
                                X = 0;
                                break;
                            case DockStyle.Right:
                                X = _fatherControl.Width - overlayBitmap.Width;
                                break;
                            case DockStyle.None:
                                X = (_fatherControl.Width - overlayBitmap.Width) / 2;
                                break;
                        }
                        switch (myOverlay.VerticalDock)
                        {
                            case DockStyle.Top:
                                Y = 0;
                                break;
                            case DockStyle.Bottom:
                                Y = _fatherControl.Height - overlayBitmap.Height;
                                break;
                            case DockStyle.None:
                                Y = (_fatherControl.Height - overlayBitmap.Height) / 2;
                                break;
                        }
                        Point overlayPosition = new Point(X, Y);
                        myGraphics.DrawImage(overlayBitmap, overlayPosition);
                    }
                }
            }
            // The Graphics is disposed on every call, so no drawing state carries over between
            // frames.
            myGraphics.Dispose();
        }

        /// <summary>
        /// Captures the current picture to a file. A live handle uses the JPEG capture for
        /// selChannel, and a playback handle uses the playback capture. When both handles are open,
        /// the playback result overwrites the live one. It returns false when neither handle is
        /// open or a call throws.
        /// </summary>
        public bool SnapShot(string fullFilenamePath)
        {
            try
            {
                bool retval = false;
                if (m_lRealHandle > -1)
                {
                    CHCNetSDK.NET_DVR_JPEGPARA lpJpegInfo = new CHCNetSDK.NET_DVR_JPEGPARA();
                    retval = CHCNetSDK.NET_DVR_CaptureJPEGPicture(myprovider.m_lUserID, selChannel, ref lpJpegInfo, fullFilenamePath); 
                }
                if( m_lPlayHandle > -1 ) 
                    retval = CHCNetSDK.NET_DVR_PlayBackCaptureFile(m_lPlayHandle, fullFilenamePath); 
                return retval;
            }
            catch (Exception )
            {
                return false;
            }  
        }

        private Bitmap GetSnapshotBitmap()
        {
            Bitmap retval = null;
            try
            {
              
                return retval;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Close()
        {
           this.StopAll();
        }

        public void ResizeVideoScreen()
        {
            
            
        }

        /// <summary>
        /// Plays forward at the given speed. With no playback handle it reconnects at the time
        /// saved by the last StopPlay, through Playback1 with NextClosest, so the stream runs up to
        /// DateTime.Now. It returns silently if nothing was saved yet. A stream it has just created
        /// skips the restart and direction switch, because SetPlaybackConnection already started it
        /// forward at 1x.
        /// </summary>
        public void Playback(double speed)
        {
            bool operationSuccess = true;
            UInt32 iOutValue = 1;

            bool isPlayBackCreated = false;

            if (m_lPlayHandle == -1) // if no stream is available -> attempt to create a Playback connection
            {
                isPlayBackCreated = true;

                DateTime endTime = default(DateTime);

                // Dirty hack. If DVR is selected but not yet played, the lpPlaybackTime struct is empty and hence the DVRTime2DateTime will throw an exception
                if (lpPlaybackTime.dwYear != 0 || lpPlaybackTime.dwMonth != 0)
                {
                    DVRTime2DateTime(lpPlaybackTime, ref endTime);
                    Playback1(endTime, speed, true);
                }
                else
                    return; // No execution path to go along
            }

            // From Pause both this branch and the next one run: the stream is restarted, then
            // switched forward and reset to 1x, before SetSpeed applies the requested speed.
            if (currentDirection == directionType.Pause && !isPlayBackCreated) // resume from pause
            {
                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYRESTART, 0, ref iOutValue);
            }
            if (currentDirection != directionType.Forward && !isPlayBackCreated )//going forward
            {
                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAY_FORWARD, 0, ref iOutValue);
                currentSpeed = 1;
            }

            // SetSpeed steps from currentSpeed, so it must come after any call that resets
            // currentSpeed to 1.
            SetSpeed(speed);

            prevDirection = currentDirection;
            currentDirection = directionType.Forward;

        }

        /// <summary>
        /// Moves the device speed by repeated fast and slow commands, tracking the result in
        /// currentSpeed. From 1 to 8 it sends three PLAYFAST commands, going 1 to 2 to 4 to 8. From
        /// 1 to 0.25 it sends two PLAYSLOW commands. A speed that is not a power of two lands below
        /// it: for 3 it goes 1 to 2 to 4, then slows to 2.
        /// </summary>
        private void SetSpeed(double speed)
        {
            bool operationSuccess;
            UInt32 iOutValue = 1;

            while (speed > currentSpeed)
            {
                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYFAST, 0, ref iOutValue);

                // After StopPlay currentSpeed is 0, and doubling 0 would never exceed the target,
                // so the first step sets it to 1.
                if (currentSpeed == 0) currentSpeed = 1; else currentSpeed *= 2;
                
            }
            while (speed < currentSpeed)
            {
                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSLOW, 0, ref iOutValue);

                currentSpeed /= 2;
            }
        }

        /// <summary>
        /// Shows a single paused frame at startTime. It opens a forward stream around that time and
        /// seeks to startTime. The data callback then pauses the stream once the frame limit is
        /// passed. Errors from the SDK show a message box, and exceptions are swallowed.
        /// </summary>
        public void Snapshot(DateTime startTime)//you cant seek earlier than start time
        {
            StopAll();
            try
            {
                // For startTime 10:00 the stream spans 09:00 to 11:01 and is seeked to 10:00
                // itself, because snapEndTime adds zero seconds.
                DateTime endTime = startTime.AddMinutes(61);
                DateTime snapStartTime = startTime.AddMinutes(-60);
                DateTime snapEndTime = startTime.AddSeconds(0);
                myStreammode = StreamMode.SnapShot;
                // The still is a forward stream that the data callback pauses, as Pause would.
                prevDirection = directionType.Forward;
                currentDirection = directionType.Pause;

       
                CHCNetSDK.NET_DVR_TIME startTime1 = new CHCNetSDK.NET_DVR_TIME();
                startTime1.dwYear = (uint)snapStartTime.Year;
                startTime1.dwMonth = (uint)snapStartTime.Month;
                startTime1.dwDay = (uint)snapStartTime.Day;
                startTime1.dwHour = (uint)snapStartTime.Hour;
                startTime1.dwMinute = (uint)snapStartTime.Minute;
                startTime1.dwSecond = (uint)snapStartTime.Second;

                CHCNetSDK.NET_DVR_TIME endTime1 = new CHCNetSDK.NET_DVR_TIME();
                endTime1.dwYear = (uint)endTime.Year;
                endTime1.dwMonth = (uint)endTime.Month;
                endTime1.dwDay = (uint)endTime.Day;
                endTime1.dwHour = (uint)endTime.Hour;
                // The stop time is one minute past the hour-later time.
                endTime1.dwMinute = (uint)endTime.Minute;
                endTime1.dwSecond = (uint)endTime.Second;

                m_lPlayHandle = CHCNetSDK.NET_DVR_PlayBackByTime(myprovider.m_lUserID, selChannel, ref startTime1, ref endTime1, _fatherControl.Handle);


                // When opening fails, the mode stays SnapShot and the directions stay set, while
                // m_lPlayHandle stays -1.
                if (m_lPlayHandle == -1)
                {
                    uint Err = CHCNetSDK.NET_DVR_GetLastError();
                    MessageBox.Show("Erorr:" + Err);
                    return;
                }
                else
                {
                    // Pauses when first frame comes
                    bool operationSuccess;

                    UInt32 iOutValue = 1;
                    operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSTART, 10, ref iOutValue);



                    CHCNetSDK.NET_DVR_TIME toTime = new CHCNetSDK.NET_DVR_TIME();
                    toTime.dwYear = (uint)snapEndTime.Year;
                    toTime.dwMonth = (uint)snapEndTime.Month;
                    toTime.dwDay = (uint)snapEndTime.Day;
                    toTime.dwHour = (uint)snapEndTime.Hour;
                    toTime.dwMinute = (uint)snapEndTime.Minute;
                    toTime.dwSecond = (uint)snapEndTime.Second;

                    // The seek target is marshalled into unmanaged memory and freed right after
                    // the control call. The same buffer is passed as both input and output.
                    UInt32 _size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(toTime);
                    IntPtr ptrToTime = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)_size);
                    System.Runtime.InteropServices.Marshal.StructureToPtr(toTime, ptrToTime, false);

                    operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl_V40(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSETTIME, ptrToTime, _size, ptrToTime, _size);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToTime);

                    // The count is reset before the callback is registered, so it counts only
                    // frames of this connection.
                    frameCount = 0;
                    m_fPlayCallback = new CHCNetSDK.PLAYDATACALLBACK(PlaybackCallBack);
                     
                    operationSuccess = CHCNetSDK.NET_DVR_SetPlayDataCallBack(m_lPlayHandle, m_fPlayCallback,0);
                  }
            }
            catch (Exception ){}
        }

        /// <summary>
        /// Native per-frame data callback. It ignores the buffer and only counts calls. It acts on
        /// m_lPlayHandle, not on its lPlayHandle argument. At the limit a still is paused and a
        /// playback signals myEvent. In Live or None mode the limit is only logged. Snapshot, Live
        /// and StopPlay reset the counter to 0.
        /// </summary>
        public void PlaybackCallBack(int lPlayHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, uint dwUser)
        {
            bool operationSuccess;
            UInt32 iOutValue = 1;
            if (frameCount == MAX_FRAM_BEFORE_PAUSE)
            {
                log.Debug("frameCount has reached MAX_FRAM_BEFORE_PAUSE");
                // Moving one past the limit stops both branches from running again. The pause or
                // signal therefore fires once per connection, not on every later frame. It is done
                // first, so it cannot undo the reset for a connection that the signal lets start.
                frameCount = MAX_FRAM_BEFORE_PAUSE + 1;
                if (myStreammode == StreamMode.SnapShot)
                {
                    operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYPAUSE, 0, ref iOutValue);
                }
                if (myStreammode == StreamMode.Playback)
                {
                    myEvent.Set();
                }



            }
            else
            {
                if (frameCount < MAX_FRAM_BEFORE_PAUSE)
                {
                    frameCount++;
                    log.Debug("FrameCount: " + frameCount);
                }

            }
        }



        /// <summary>
        /// Reconnects at startTime at 1x, with the stream ending at the current time rather than a
        /// margin after startTime.
        /// </summary>
        public bool PlayNextClosest(DateTime startTime)
        {
            return Playback1(startTime, 1, true);
        }

        /// <summary>
        /// The stream opened by Playback1 starts at 1x through SetPlaybackConnection.
        /// </summary>
        public void Playback(DateTime startTime, double speed)//you cant seek earlier than start time
        {
            log.Debug("Plyaback datetime entered");
            Playback1(startTime, speed, false);
        }

        /// <summary>
        /// Opens a forward playback window around startTime and seeks into it. It waits up to two
        /// seconds for the first frames, starts the end-of-recording timer and registers the
        /// overlay callback. The result is the overlay registration result. Settings still null
        /// after construction, or a non-numeric margin, raise an exception that is caught and
        /// returned as false.
        /// </summary>
        private bool Playback1(DateTime startTime, double speed, bool NextClosest = false, int PrePlaybackInSeconds = 0)
        {
            StopAll();
            bool operationSuccess;
            UInt32 Err;
            bool logical = false;

            try
            {
                // Margin in minutes taken from the playbackmargin setting, 15 if absent. For
                // startTime 10:00 the default gives a stream from 09:45 to 10:15, then a seek to
                // 10:00.
                int PlaybackMarginInMinutes = 15;
                if (settings.ContainsKey("playbackmargin"))
                    PlaybackMarginInMinutes = Convert.ToInt16(settings["playbackmargin"]);
                DateTime endTime, endTimeForWhole;
                bool pausePlayback = false;
                if (NextClosest)
                    endTime = DateTime.Now;
                else
                    endTime = startTime.AddMinutes(PlaybackMarginInMinutes);

                // A true disablevideorewindbuffer starts the stream at startTime itself, with no
                // earlier margin. The seek is then skipped, since the stream already begins where
                // playback should start.
                if(settings.ContainsKey("disablevideorewindbuffer")){
                    pausePlayback = Convert.ToBoolean(settings["disablevideorewindbuffer"]);
                }

                
                endTimeForWhole = startTime.AddMinutes(pausePlayback ? 0 : -PlaybackMarginInMinutes);
                DateTime startPlaybackTime = startTime.AddSeconds(PrePlaybackInSeconds);



                operationSuccess = SetPlaybackConnection(endTimeForWhole, endTime, startPlaybackTime, directionType.Forward);
                if (operationSuccess)
                {
                    IntPtr ptrToTime = System.Runtime.InteropServices.Marshal.AllocHGlobal(0);

                    uint _size = 0;
                    if (operationSuccess == false)
                    {
                        Err = CHCNetSDK.NET_DVR_GetLastError();
                        MessageBox.Show("Error " + Err);
                        logical = false;

                    }
                    else
                    {
                        prevDirection = currentDirection;
                        currentDirection = directionType.Forward;
                        if (pausePlayback)
                            operationSuccess = true;
                        else
                            operationSuccess = JumpToTime(startPlaybackTime);

                        myStreammode = StreamMode.Playback;
                        // Bounded wait for PlaybackCallBack to signal that the frame limit was
                        // reached. If no signal comes, playback goes on after 2000 ms.
                        myEvent.WaitOne(2000);

                        if (operationSuccess == false)
                        {
                            Err = CHCNetSDK.NET_DVR_GetLastError();
                        }
                        else
                        {
                            // Polls the position every 1.5 s. StopPlay disables and disposes it.
                            PlaybackTimer = new System.Timers.Timer(1500);
                            PlaybackTimer.Elapsed += new ElapsedEventHandler(PlaybackTimer_Elapsed);
                            PlaybackTimer.Enabled = true;
                            log.Debug("PlaybackTimer enabled");
                            myStreammode = StreamMode.Playback;
                        }

                        // Overlays are drawn on playback through the same OverlayCallBack used for
                        // live. The login id is passed as the user value, which OverlayCallBack
                        // does not read.
                        m_fPlaybackDraw = new CHCNetSDK.DRAWFUN(OverlayCallBack);
                        // RegisterPlayback Overlay
                        operationSuccess = CHCNetSDK.NET_DVR_RigisterPlayBackDrawFun(m_lPlayHandle, m_fPlaybackDraw, (uint)myprovider.m_lUserID);

                        log.Debug("NET_DVR_RigisterPlayBackDrawFun result " + operationSuccess);
                        Err = CHCNetSDK.NET_DVR_GetLastError();


                        b_isMute = true;
                        logical = operationSuccess;
                    }
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToTime);
                }
                else 
                {
                    Err = CHCNetSDK.NET_DVR_GetLastError();
                    log.Debug("Playback1:: result " + Err);
                    logical = false;
                
                }

                return logical;

            }
            catch (Exception ex)
            {
                log.Error("PLayback1:: expcetion : " + ex.Message);
                return false;
            }
        }



        

        /// <summary>
        /// Copies date and time fields into the SDK struct. Milliseconds are dropped.
        /// </summary>
        private void DateTime2DVRTime(DateTime aDateTime, ref CHCNetSDK.NET_DVR_TIME lpTime)
        {
          
                lpTime.dwYear = (uint)aDateTime.Year;
                lpTime.dwMonth = (uint)aDateTime.Month;
                lpTime.dwDay = (uint)aDateTime.Day;
                lpTime.dwHour = (uint)aDateTime.Hour;
                lpTime.dwMinute = (uint)aDateTime.Minute;
                lpTime.dwSecond = (uint)aDateTime.Second;

            
        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException for fields it cannot accept,
        /// such as a month of 0 in a never-filled struct. Callers therefore check lpPlaybackTime
        /// first.
        /// </summary>
        private void DVRTime2DateTime(CHCNetSDK.NET_DVR_TIME lpTime, ref DateTime aDateTime)
        {
            log.Debug("VideoPanelImp::DVRTime2DateTime::" + lpTime.dwYear + " " + lpTime.dwMonth + " " + lpTime.dwDay + " " + lpTime.dwHour + " " + lpTime.dwMinute + " " + lpTime.dwSecond + " ");
            aDateTime = new DateTime((int)lpTime.dwYear, (int)lpTime.dwMonth, (int)lpTime.dwDay, (int)lpTime.dwHour, (int)lpTime.dwMinute, (int)lpTime.dwSecond);
        }


        /// <summary>
        /// Opens a playback stream from endReverseTime to endTime and starts it. Opening is tried
        /// twice before giving up with false. Forward streams get a fresh data callback, clearing
        /// the old one first, and are reset to 1x. Rewind streams get no data callback, so the
        /// frame counter and myEvent play no part in reverse playback. The result is the last SDK
        /// call's success.
        /// </summary>
        private bool SetPlaybackConnection(DateTime endReverseTime, DateTime endTime, DateTime startPlaybackTime, directionType direction)
        {
            try
            {
                m_lPlayHandle = GetPlaybackHandle(direction, endReverseTime, endTime);
                if (m_lPlayHandle == -1)
                {
                    m_lPlayHandle = GetPlaybackHandle(direction, endReverseTime, endTime);
                }

                bool operationSuccess;
                if (m_lPlayHandle > -1)
                {
                    switch (direction)
                    {
                        case directionType.Forward:
                            if (m_fPlayCallback != null)
                            {
                                operationSuccess = CHCNetSDK.NET_DVR_SetPlayDataCallBack(m_lPlayHandle, null, 0);
                                log.Debug("NET_DVR_SetPlayDataCallBack (null)");
                            }
                            m_fPlayCallback = new CHCNetSDK.PLAYDATACALLBACK(PlaybackCallBack);
                            operationSuccess = CHCNetSDK.NET_DVR_SetPlayDataCallBack(m_lPlayHandle, m_fPlayCallback, 0);
                            log.Debug("NET_DVR_SetPlayDataCallBack ");
                            break;


                        default:
                            operationSuccess = true;
                            break;
                    }

                    if (operationSuccess)
                    {

                        IntPtr ptrToTime = System.Runtime.InteropServices.Marshal.AllocHGlobal(0);

                        uint _size = 0;

                        switch (direction)
                        {
                            case directionType.Rewind:
                                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl_V40(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSTART, ptrToTime, 0, ptrToTime, 0);
                                log.Debug("NET_DVR_PlayBackControl_V40:: NET_DVR_PLAYSTART ");
                                break;
                            default:


                                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl_V40(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSTART, ptrToTime, _size, ptrToTime, _size);
                                log.Debug("NET_DVR_PlayBackControl:: NET_DVR_PLAYSTART  with result: "  + operationSuccess);
                                
                                currentSpeed = 1;
                                break;                        
                        }
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToTime);
                        

                    }

                }
                else
                {
                    return false;
                }


                return operationSuccess;
            }
            catch (Exception ex)
            {
                log.Error("StePLaybackConnection:: Exception:: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Seeks the open playback to startTime. The struct is marshalled into unmanaged memory,
        /// sent with PLAYSETTIME and freed. The output length is 0.
        /// </summary>
        private bool JumpToTime(DateTime startTime)
        {
                bool operationSuccess;
                UInt32 iOutValue = 1;
                CHCNetSDK.NET_DVR_TIME netTime = new CHCNetSDK.NET_DVR_TIME();
                DateTime2DVRTime(startTime, ref netTime);

                UInt32 _size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(netTime);
                IntPtr ptrToTime = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)_size);
                System.Runtime.InteropServices.Marshal.StructureToPtr(netTime, ptrToTime, false);

                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl_V40(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSETTIME, ptrToTime, _size, ptrToTime, 0);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToTime);
                log.Debug("NET_DVR_PlayBackControl:: NET_DVR_PLAYSETTIME set to: " + startTime.ToString() + " with res: " + operationSuccess );
                 
                return operationSuccess;
            
        }

        /// <summary>
        /// Opens the stream for the given direction and stores the handle in m_lPlayHandle as well
        /// as returning it. Forward refreshes the channel's record index first, then plays the
        /// window by time into the container window. Any other direction opens a reverse stream
        /// over the same window.
        /// </summary>
        private int GetPlaybackHandle(directionType direction, DateTime endReverseTime, DateTime endTime)
        {
            CHCNetSDK.NET_DVR_PLAYCOND netPlayBackCond = new CHCNetSDK.NET_DVR_PLAYCOND();
            netPlayBackCond.dwChannel = (uint)selChannel;
            DateTime2DVRTime(endReverseTime, ref netPlayBackCond.struStartTime);
            DateTime2DVRTime(endTime, ref netPlayBackCond.struStopTime);

            switch (direction)
            {
                case directionType.Forward:

                    CHCNetSDK.NET_DVR_VOD_PARA struPlayBackPara = new CHCNetSDK.NET_DVR_VOD_PARA();
                     
                    CHCNetSDK.NET_DVR_UpdateRecordIndex(myprovider.m_lUserID, (uint)selChannel);
                    DateTime2DVRTime(endReverseTime, ref struPlayBackPara.struBeginTime);
                    DateTime2DVRTime(endTime, ref struPlayBackPara.struEndTime);
                    struPlayBackPara.hWnd = _fatherControl.Handle;
                    struPlayBackPara.struIDInfo.dwChannel = (uint)selChannel;

                    m_lPlayHandle = CHCNetSDK.NET_DVR_PlayBackByTime_V40(myprovider.m_lUserID, ref struPlayBackPara);
                    log.Debug("NET_DVR_PlayBackByTime_V40");
                    break;
                default:
                    m_lPlayHandle = CHCNetSDK.NET_DVR_PlayBackReverseByTime_V40(myprovider.m_lUserID, _fatherControl.Handle, ref netPlayBackCond);
                    log.Debug("NET_DVR_PlayBackReverseByTime_V40");
                    break;

            }

            return m_lPlayHandle;
        }

        /// <summary>
        /// Runs on a thread-pool thread, since the timer has no synchronizing object, so
        /// EndOfRecording handlers run off the UI thread. The position is read as a percentage.
        /// Forward playback ends at 100 and reverse at 0; the stream is then stopped and the event
        /// raised. While paused, nothing is checked.
        /// </summary>
        private void PlaybackTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            bool operationSuccess;
            UInt32 iOutValue = 0;
            operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYGETPOS, 0, ref iOutValue);
            log.Debug("Timer Elapsed, pos:" + iOutValue);

            if (currentDirection != directionType.Pause)
            {
                if (currentDirection == directionType.Forward ? iOutValue == 100 : iOutValue == 0)
                {
                    PlaybackTimer.Enabled = false;
                    StopPlay();
                    EndOfRecording.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Plays in reverse at the given speed. In Live mode it does nothing. With no connection it
        /// opens a reverse stream around the last saved time, returning if none is saved. A forward
        /// or forward-paused stream is switched to reverse at 1x. A stream paused during rewind is
        /// restarted at its current speed. SetSpeed then applies the requested speed.
        /// </summary>
        public void Rewind(double speed)
        {
            UInt32 iOutValue = 0;
            bool operationSuccess = true;

            if (myStreammode == StreamMode.None) // need playback connection
            {
                bool isPlayBackAttached = true;


                DateTime startTime = default(DateTime);
                // Dirty hack. If DVR is selected but not yet played, the lpPlaybackTime struct is empty and hence the DVRTime2DateTime will throw an exception
                if (lpPlaybackTime.dwYear == default(uint)) return;

            

                DVRTime2DateTime(lpPlaybackTime, ref startTime);

                // For a saved time of 10:00 the reverse stream spans 09:57 to 10:03.
                DateTime endTime = startTime.AddMinutes(-3);
                DateTime startPlaybackTime = startTime.AddMinutes(3);

                operationSuccess = SetPlaybackConnection(endTime, startPlaybackTime, startTime, directionType.Rewind);
                // A fresh reverse stream starts at normal speed.
                currentSpeed = 1;

                if (PlaybackTimer != null)
                    PlaybackTimer.Enabled = false;
                // Setting Rewind here makes the branches below skip both the reverse switch and
                // the restart, because the new stream already plays backwards.
                currentDirection = directionType.Rewind;
                myStreammode = StreamMode.Playback;

                
            }
            // The stop-and-start commands apply only to an open playback or still, which matters
            // after the reconnect branch above.
            if (myStreammode == StreamMode.Live || myStreammode == StreamMode.None) return;
            // Playback mode
            if (currentDirection == directionType.Forward || (currentDirection == directionType.Pause && prevDirection == directionType.Forward))
            {
                // scroll back at 1x speed
                IntPtr ptrToTime = System.Runtime.InteropServices.Marshal.AllocHGlobal(0);

                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl_V40(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAY_REVERSE, ptrToTime, iOutValue, ptrToTime, iOutValue);
                log.Debug("NET_DVR_PlayBackControl_V40:: NET_DVR_PLAY_REVERSE");
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToTime);
                currentSpeed = 1;
            }
            else if (currentDirection == directionType.Pause && prevDirection == directionType.Rewind)
            {
                // resume scrolling back
                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYRESTART, 0, ref iOutValue);
                log.Debug("NET_DVR_PlayBackControl:: NET_DVR_PLAYRESTART");
            }



            // Only the last SDK call's result is checked. When no branch ran, it is still the
            // SetPlaybackConnection result or the initial true.
            if (operationSuccess == false)
            {
                UInt32 Err = CHCNetSDK.NET_DVR_GetLastError();
                MessageBox.Show("Error " + Err);
            }

            SetSpeed(speed);


            // After this, prevDirection records the direction before the rewind, and a later Pause
            // overwrites it with Rewind.
            prevDirection = currentDirection;
            currentDirection = directionType.Rewind;
        }

        public void NextSequence()
        {

        }

        public void PreviousSequence()
        {

        }

        /// <summary>
        /// Ignored when already paused, so prevDirection keeps the direction that was running when
        /// the first Pause arrived.
        /// </summary>
        public void Pause()
        {
            UInt32 iOutValue = 1;
            if (currentDirection == directionType.Pause) return;
             bool operationSuccess;
             prevDirection = currentDirection;
             currentDirection = directionType.Pause;
             operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYPAUSE, 0, ref iOutValue);
        }


        /// <summary>
        /// Replaces any stream with live video of selChannel rendered into the container window,
        /// then registers OverlayCallBack as the live draw function.
        /// </summary>
        public void Live()
        {
            frameCount = 0;
            StopAll();

            myStreammode = StreamMode.Live;
            // A new live connection starts with sound off, matching the device default.
            b_isMute = true;

            lpClientInfo = new CHCNetSDK.NET_DVR_CLIENTINFO();
            lpClientInfo.lChannel = selChannel;
            lpClientInfo.hPlayWnd = _fatherControl.Handle;

            m_lRealHandle = CHCNetSDK.NET_DVR_RealPlay_V30(myprovider.m_lUserID, ref lpClientInfo, null, default(IntPtr), 1);
            m_fMotionDraw = new CHCNetSDK.DRAWFUN(OverlayCallBack);
            bool Success = CHCNetSDK.NET_DVR_RigisterDrawFun(m_lRealHandle, m_fMotionDraw, 0);


        }


        #region StopLive and StopPLay
        /// <summary>
        /// The draw callback is unregistered by passing null before the stream is stopped, so
        /// native code stops calling OverlayCallBack before the handle is released.
        /// </summary>
        private void StopLive()
        {
            log.Debug("StopLive");
            if (m_lRealHandle != -1)
            {
                m_fMotionDraw = null;

                log.Debug("Releasing Live Resources and Callbacks");
                bool Success = CHCNetSDK.NET_DVR_RigisterDrawFun(m_lRealHandle, m_fMotionDraw, 0);
                Success = CHCNetSDK.NET_DVR_StopRealPlay(m_lRealHandle);

                m_lRealHandle = -1;
            }
        }

        /// <summary>
        /// Closes the playback and resets the mode, speed and frame count. The on-screen time is
        /// read first, while the handle is still valid. This is the only place lpPlaybackTime is
        /// filled, and later reconnects in Playback(double) and Rewind depend on it. With no
        /// playback handle nothing changes, including the mode.
        /// </summary>
        private void StopPlay()
        {
            log.Debug("StopPlay");
            bool operationSuccess = false;
            if (m_lPlayHandle > -1)
            {
                uint iOutValue = 1;
                operationSuccess = CHCNetSDK.NET_DVR_GetPlayBackOsdTime(m_lPlayHandle, ref lpPlaybackTime);
                m_fMotionDraw = null;
                m_fPlayCallback = null;
                if (PlaybackTimer != null)
                {
                    PlaybackTimer.Enabled = false;
                    PlaybackTimer.Dispose();
                }
                log.Debug("Releasing Playback Resources and Callbacks");
                operationSuccess = CHCNetSDK.NET_DVR_SetPlayDataCallBack(m_lPlayHandle, m_fPlayCallback, 0);
                frameCount = 0;
                operationSuccess = CHCNetSDK.NET_DVR_RigisterPlayBackDrawFun(m_lPlayHandle, m_fMotionDraw, (uint)myprovider.m_lUserID);
                operationSuccess = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSTOP, iOutValue, ref iOutValue);
                operationSuccess = CHCNetSDK.NET_DVR_StopPlayBack(m_lPlayHandle);
                m_lPlayHandle = -1;
                currentSpeed = 0;
                myStreammode = StreamMode.None;
            }
        }

        /// <summary>
        /// Playback is closed before live. Each step is a no-op when its handle is -1.
        /// </summary>
        private void StopAll()
        {
            StopPlay();
            StopLive();

        }
        #endregion

        #region PTZ Functions

        /// <summary>
        /// The pan, tilt and zoom methods each send one command on m_lRealHandle, so they act only
        /// on the live connection. A false result shows a message box.
        /// </summary>
        public void PTZ_Up()
        {
            bool ptzControl;

            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.TILT_UP, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }

        }

        public void PTZ_Down()
        {
            bool ptzControl;
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.TILT_DOWN, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }

        }

        public void PTZ_Left()
        {
            bool ptzControl;
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.PAN_LEFT, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }


        }

        public void PTZ_Right()
        {
            bool ptzControl;
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.PAN_RIGHT, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }

        }

        public void PTZ_UpLeft()
        {
            bool ptzControl;
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.UP_LEFT, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }

        }

        public void PTZ_UpRight()
        {
            bool ptzControl;
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.UP_RIGHT, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }

        }

        public void PTZ_DownLeft()
        {
            bool ptzControl;
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.DOWN_LEFT, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }

        }

        public void PTZ_DownRight()
        {
            bool ptzControl;
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.DOWN_RIGHT, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }

        }

        public void PTZ_ZoomIn()
        {
            bool ptzControl;
            // Same pattern as the other PTZ methods, with the zoom command on the live handle.
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.ZOOM_IN, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }





        }

        public void PTZ_ZoomOut()
        {
            bool ptzControl;
            ptzControl = CHCNetSDK.NET_DVR_PTZControl(m_lRealHandle, CHCNetSDK.ZOOM_OUT, 0);
            if (ptzControl == false)
            {
                MessageBox.Show("Fail to ptz control");
                return;
            }

        }

        /// <summary>
        /// Moves the live camera to a numbered preset. It does nothing without a live handle or for
        /// preset 0. Convert.ToUInt16 throws for text that is not a number in 0 to 65535.
        /// </summary>
        public void GotoPreset(string CameraID, string PresetID)
        {

            if (m_lRealHandle > -1)
            {
                uint presetno = Convert.ToUInt16(PresetID);
                if (presetno != 0)
                    CHCNetSDK.NET_DVR_PTZPreset(m_lRealHandle, CHCNetSDK.GOTO_PRESET, presetno);
            }
        }





        #endregion


        /// <summary>
        /// Stores a clone of the bitmap, so the caller may dispose its own copy. Reusing an id
        /// disposes the clone it replaces. The new overlay appears on the next draw callback.
        /// </summary>
        public void OverlayBitmap(Bitmap abitmap, DockStyle VerticalDock, DockStyle horizonalDoc, string overlayID)
        {
            lock (myLocker)
            {
                OverlayData overlay = new OverlayData();
                overlay.overlayBitmap = (Bitmap)abitmap.Clone();
                overlay.horizonalDoc = horizonalDoc;
                overlay.VerticalDock = VerticalDock;
                if (!overlays.ContainsKey(overlayID))
                    overlays.Add(overlayID, overlay);
                else
                {
                    overlays[overlayID].overlayBitmap.Dispose();
                    overlays[overlayID] = overlay;
                }

            }
        }

        /// <summary>
        /// Disposes every stored clone before clearing, since the panel owns them.
        /// </summary>
        public void RemoveOverlays()
        {
            lock (myLocker)
            {
                foreach (OverlayData myOverlay in overlays.Values)
                    myOverlay.overlayBitmap.Dispose();
                overlays.Clear();
            }
        }

        /// <summary>
        /// Fixed range from 1x to 32x, the same for both directions.
        /// </summary>
        public void GetRewindValues(ref double mdefaultValue, ref double maxRewind)
        {
            mdefaultValue = 1;
            maxRewind = 32;
        }

        public void GetForwardValues(ref double defaultValue, ref double max)
        {
            defaultValue = 1;
            max = 32;
        }

        /// <summary>
        /// Doubling keeps speeds on the power-of-two steps that SetSpeed reaches exactly. From 1,
        /// five increases give 32.
        /// </summary>
        public double IncreaseRewindSpeed(double currentSpeed)
        {
            return currentSpeed * 2;

        }

        public double IncreaseForwardSpeed(double currentSpeed)
        {
            return currentSpeed * 2;

        }

        /// <summary>
        /// Reports whether any recording exists on selChannel in the six seconds after time. It
        /// refreshes the record index, opens a file search and blocks the caller while polling
        /// every 500 ms. The search ends on its first definite status: only a found file gives
        /// true, and no file or any other status gives false. The search handle is closed before
        /// returning.
        /// </summary>
        public bool HasSequence(DateTime time)
        {
            CHCNetSDK.NET_DVR_FILECOND struFileCond = new CHCNetSDK.NET_DVR_FILECOND();
            DateTime stopTime = time.AddSeconds(6);

            //按时间查询  
            struFileCond.struStartTime.dwYear = (uint)time.Year;
            struFileCond.struStartTime.dwMonth = (uint)time.Month;
            struFileCond.struStartTime.dwDay = (uint)time.Day;
            struFileCond.struStartTime.dwHour = (uint)time.Hour;
            struFileCond.struStartTime.dwMinute = (uint)time.Minute;
            struFileCond.struStartTime.dwSecond = (uint)time.Second;
            struFileCond.struStopTime.dwYear = (uint)stopTime.Year;
            struFileCond.struStopTime.dwMonth = (uint)stopTime.Month;
            struFileCond.struStopTime.dwDay = (uint)stopTime.Day;
            struFileCond.struStopTime.dwHour = (uint)stopTime.Hour;
            struFileCond.struStopTime.dwMinute = (uint)stopTime.Minute;
            struFileCond.struStopTime.dwSecond = (uint)stopTime.Second;
            struFileCond.lChannel = selChannel; //通道号，手动搜索时通道从1开始
      



            bool Success;
            bool isAvailable = false;

            struFileCond.dwFileType = 0xff;
            struFileCond.dwIsLocked = 0xff;
                           Success = CHCNetSDK.NET_DVR_UpdateRecordIndex(myprovider.m_lUserID, (uint)selChannel);
                           int lHandle = CHCNetSDK.NET_DVR_FindFile_V30(myprovider.m_lUserID, ref struFileCond);
            if (lHandle > -1)
            {
                CHCNetSDK.NET_DVR_FINDDATA_V30 struioutput = new CHCNetSDK.NET_DVR_FINDDATA_V30();
      
           
                while (true)
                {
                    int pointerToResultStruct = CHCNetSDK.NET_DVR_FindNextFile_V30(lHandle, ref struioutput);
                    if (pointerToResultStruct == CHCNetSDK.NET_DVR_ISFINDING)
                    {
                        Thread.Sleep(500);
                        continue;
                    }
                    else
                    {
                        if (pointerToResultStruct == CHCNetSDK.NET_DVR_FILE_NOFIND)
                        {
                            isAvailable = false;
                            break;
                        }

                        else if (pointerToResultStruct == CHCNetSDK.NET_DVR_FILE_SUCCESS)
                        {
                            isAvailable = true;
                            break;

                        }
                        else
                        {
                            isAvailable = false;
                            break;
                        }
                    }
                }
                Success = CHCNetSDK.NET_DVR_FindClose_V30(lHandle);
                

                return isAvailable;
                
            }
            else
                return false;

            
        }

        #region Audio, Microphone

        /// <summary>
        /// Maps a 0 to 1 value onto 0 to 0xffff. For example, 0.5 gives 32767 after truncation.
        /// Live mode sets the live volume and Playback mode sets the playback volume; SnapShot and
        /// None do nothing.
        /// </summary>
        public void SetVolume(float value)
        {
            bool Success;
            UInt16 volume = (UInt16)(0xffff * value);
           
            if (myStreammode == StreamMode.Live)
            {
                if (m_lRealHandle > -1)
                    Success = CHCNetSDK.NET_DVR_Volume(m_lRealHandle , volume);
            }
            else if (m_lPlayHandle > -1 && myStreammode == StreamMode.Playback)
            {
                uint iOutValue = 0;

                Success = CHCNetSDK.NET_DVR_PlayBackControl(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYAUDIOVOLUME, volume, ref iOutValue);

            }
        }

        /// <summary>
        /// Toggles sound for the current stream. For live, sound is opened only when it was off and
        /// closed only when it was on, and b_isMute changes only on success. Any other mode with an
        /// open playback handle uses the playback audio commands, and the flag changes whatever the
        /// SDK returns.
        /// </summary>
        public void Mute(bool b_Mute)
        {
            bool Success;
            IntPtr ptrToTime;
          

            if (myStreammode == StreamMode.Live)
            {
                if (b_Mute == false && b_isMute == true)
                {

                    Success = CHCNetSDK.NET_DVR_OpenSound(m_lRealHandle);
                    if (Success == true)
                    {
                        b_isMute = false;
                    }
                    else
                    {
                        MessageBox.Show("Fail to open sound");
                        return;
                    }
                }
                else if (b_Mute == true)
                {
                    if (b_isMute == false)
                    {
                        Success = CHCNetSDK.NET_DVR_CloseSound();
                        if (Success == true)
                        {
                            b_isMute = true;
                        }
                    }
                }
            }
            else
            {
                if (b_Mute == false && m_lPlayHandle > -1)
                {
                    ptrToTime = new IntPtr(0);
                    Success = CHCNetSDK.NET_DVR_PlayBackControl_V40(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSTARTAUDIO, ptrToTime, 0, ptrToTime, 0);
                    b_isMute = false;
                }
                else if (b_Mute == true && m_lPlayHandle > -1)
                {
                    if (b_isMute == false)
                    {
                        ptrToTime = new IntPtr(0);
                        Success = CHCNetSDK.NET_DVR_PlayBackControl_V40(m_lPlayHandle, CHCNetSDK.NET_DVR_PLAYSTOPAUDIO, ptrToTime, 0, ptrToTime, 0);
                        b_isMute = true;
                        if (Success == false)
                        {
                            MessageBox.Show(CHCNetSDK.NET_DVR_GetLastError().ToString());
                        }
                    }
                }
            }
        }



        #endregion


        #region Support for multiple video sources & multiple containers

        public string GetPlaybackID()
        {
            return "";
        }
        #endregion

        #region Overlays

        /// <summary>
        /// Disposes the stored clone and removes the entry. An unknown id is ignored.
        /// </summary>
        public void RemoveOverlay(string id)
        {
            if (overlays.ContainsKey(id))
            {
                lock (myLocker)
                {
                    overlays[id].overlayBitmap.Dispose();
                    overlays.Remove(id);
                }
            }

        }

        #endregion
}
}
