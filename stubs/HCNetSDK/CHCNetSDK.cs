// Stands in for the DVR maker's SDK wrapper CHCNetSDK and the DVR behind it: a plain simulated DVR
// described by HCNetSDK.xml beside this assembly. Only the members the DVR plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;

namespace PreviewDemo
{
    public static class CHCNetSDK
    {
        public const int MAX_ANALOG_CHANNUM = 32, MAX_IP_DEVICE = 32, MAX_CHANNUM_V30 = 64;
        public const uint NET_DVR_GET_IPPARACFG = 1, NET_DVR_GET_DECODERCFG_V30 = 2;
        public const uint NET_DVR_PLAYSTART = 1, NET_DVR_PLAYSTOP = 2, NET_DVR_PLAYPAUSE = 3, NET_DVR_PLAYRESTART = 4,
            NET_DVR_PLAYFAST = 5, NET_DVR_PLAYSLOW = 6, NET_DVR_PLAY_FORWARD = 7, NET_DVR_PLAY_REVERSE = 8,
            NET_DVR_PLAYSETTIME = 9, NET_DVR_PLAYGETPOS = 10, NET_DVR_PLAYSTARTAUDIO = 11, NET_DVR_PLAYSTOPAUDIO = 12,
            NET_DVR_PLAYAUDIOVOLUME = 13;
        public const uint TILT_UP = 1, TILT_DOWN = 2, PAN_LEFT = 3, PAN_RIGHT = 4, UP_LEFT = 5, UP_RIGHT = 6,
            DOWN_LEFT = 7, DOWN_RIGHT = 8, ZOOM_IN = 9, ZOOM_OUT = 10, GOTO_PRESET = 11;
        public const int NET_DVR_FILE_SUCCESS = 1000, NET_DVR_FILE_NOFIND = 1001, NET_DVR_ISFINDING = 1002;
        const int NOMOREFILE = 1003;
        // Error codes given by NET_DVR_GetLastError.
        const uint NOINIT = 1, PASSWORD_ERROR = 2, CONNECT_FAIL = 3, NOT_LOGIN = 4, CHANNEL_ERROR = 5,
            HANDLE_ERROR = 6, PARAMETER_ERROR = 7, NOFILE = 8, FILE_ERROR = 9;

        public delegate void DRAWFUN(int lRealHandle, IntPtr hDc, uint dwUser);
        public delegate void PLAYDATACALLBACK(int lPlayHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, uint dwUser);
        public delegate void REALDATACALLBACK(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr pUser);

        public struct NET_DVR_TIME { public uint dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond; }
        public struct NET_DVR_DEVICEINFO_V30 { public byte byChanNum, byIPChanNum; }
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPADDR { [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string sIpV4; }
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPDEVINFO { public uint dwEnable; public NET_DVR_IPADDR struIP; }
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPPARACFG
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_IP_DEVICE)] public NET_DVR_IPDEVINFO[] struIPDevInfo;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DECODERCFG_V30 { }
        public struct NET_DVR_PTZ_POSITION { }
        public struct NET_DVR_CHANNELSTATE_V30 { public byte byRecordStatic, bySignalStatic; }
        public struct NET_DVR_WORKSTATE_V30 { public NET_DVR_CHANNELSTATE_V30[] struChanStatic; }
        public struct NET_DVR_CLIENTINFO { public int lChannel; public IntPtr hPlayWnd; }
        public struct NET_DVR_JPEGPARA { }
        public struct NET_DVR_FILECOND { public int lChannel; public uint dwFileType, dwIsLocked; public NET_DVR_TIME struStartTime, struStopTime; }
        public struct NET_DVR_FINDDATA_V30 { }
        public struct NET_DVR_PLAYCOND { public uint dwChannel; public NET_DVR_TIME struStartTime, struStopTime; }
        public struct NET_DVR_STREAM_INFO { public uint dwChannel; }
        public struct NET_DVR_VOD_PARA { public NET_DVR_STREAM_INFO struIDInfo; public NET_DVR_TIME struBeginTime, struEndTime; public IntPtr hWnd; }

        /// <summary>An open live or playback stream, as the device sees it.</summary>
        public class Player
        {
            internal int Handle;
            internal IntPtr Wnd;
            internal System.Threading.Timer Timer;
            internal DRAWFUN Draw;
            internal uint DrawUser, DataUser;
            internal PLAYDATACALLBACK Data;
            internal bool Started, Drawing;
            internal DateTime Last = DateTime.UtcNow;
            public int Channel { get; internal set; }
            public bool Live { get; internal set; }
            public DateTime Start { get; internal set; }
            public DateTime Stop { get; internal set; }
            public DateTime Time { get; internal set; }
            public double Speed { get; internal set; } = 1;
            public bool Reverse { get; internal set; }
            public bool Paused { get; internal set; }
            public bool Sound { get; internal set; }
            public ushort Volume { get; internal set; }
            public uint Ptz { get; internal set; }
            public uint Preset { get; internal set; }
            /// <summary>The last picture drawn into the window, overlays included.</summary>
            public Bitmap Frame { get; internal set; }
        }

        // Record and signal state per channel (index channel - 1): record 1 = recording, signal 0 = signal present.
        public static readonly byte[] RecordState = new byte[MAX_CHANNUM_V30], SignalState = new byte[MAX_CHANNUM_V30];
        static XElement dvr;
        static string[] ips;
        static ILookup<int, DateTime[]> recorded;
        static readonly HashSet<int> users = new HashSet<int>();
        static readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        static readonly Dictionary<int, Queue<DateTime[]>> finds = new Dictionary<int, Queue<DateTime[]>>();
        static int nextUser, nextHandle;
        [ThreadStatic] static uint lastError;

        public static IEnumerable<Player> Players { get { lock (players) return players.Values.ToList(); } }

        static T Fail<T>(uint error, T result) { lastError = error; return result; }

        // (Re)starts the simulated DVR from the data file.
        public static bool NET_DVR_Init()
        {
            dvr = XElement.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(CHCNetSDK).Assembly.CodeBase).LocalPath), "HCNetSDK.xml"));
            var chans = dvr.Elements("Channel").ToList();
            ips = new string[MAX_IP_DEVICE];
            Array.Clear(RecordState, 0, MAX_CHANNUM_V30);
            Array.Clear(SignalState, 0, MAX_CHANNUM_V30);
            foreach (var c in chans)
            {
                int no = (int)c.Attribute("No");
                if (no > MAX_ANALOG_CHANNUM) ips[no - MAX_ANALOG_CHANNUM - 1] = (string)c.Attribute("IP");
                RecordState[no - 1] = (byte)((int?)c.Attribute("Record") ?? 0);
                SignalState[no - 1] = (byte)((int?)c.Attribute("Signal") ?? 0);
            }
            recorded = chans.SelectMany(c => c.Elements("Recorded"), (c, r) => new { no = (int)c.Attribute("No"), from = (DateTime)r.Attribute("From"), to = (DateTime)r.Attribute("To") })
                .ToLookup(r => r.no, r => new[] { r.from, r.to });
            return true;
        }

        /// <summary>
        /// Both arguments are ignored; the SDK uses them to set the connection timeout and the
        /// number of retries.
        /// </summary>
        public static bool NET_DVR_SetConnectTime(uint dwWaitTime, uint dwTryTimes) { return dvr != null || Fail(NOINIT, false); }

        // The simulated DVR keeps running: there is nothing to release.
        public static bool NET_DVR_Cleanup() { return true; }

        public static uint NET_DVR_GetLastError() { return lastError; }

        public static int NET_DVR_Login_V30(string sDVRIP, int wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
        {
            if (dvr == null) return Fail(NOINIT, -1);
            if (sDVRIP != (string)dvr.Attribute("Address") || wDVRPort != (int)dvr.Attribute("Port")) return Fail(CONNECT_FAIL, -1);
            if (sUserName != (string)dvr.Attribute("User") || sPassword != (string)dvr.Attribute("Password")) return Fail(PASSWORD_ERROR, -1);
            lpDeviceInfo.byChanNum = (byte)(int)dvr.Attribute("AnalogChannels");
            lpDeviceInfo.byIPChanNum = (byte)ips.Count(ip => ip != null);
            lock (users) users.Add(nextUser);
            return nextUser++;
        }

        public static bool NET_DVR_Logout_V30(int lUserID) { lock (users) return users.Remove(lUserID) || Fail(NOT_LOGIN, false); }

        static bool Check(int user, int channel)
        {
            lock (users) if (!users.Contains(user)) return Fail(NOT_LOGIN, false);
            bool exists = channel >= 1 && channel <= (int)dvr.Attribute("AnalogChannels")
                || channel > MAX_ANALOG_CHANNUM && channel <= MAX_CHANNUM_V30 && ips[channel - MAX_ANALOG_CHANNUM - 1] != null;
            return exists || Fail(CHANNEL_ERROR, false);
        }

        public static bool NET_DVR_GetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpOutBuffer, uint dwOutBufferSize, ref uint lpBytesReturned)
        {
            object cfg;
            if (dwCommand == NET_DVR_GET_IPPARACFG && Check(lUserID, 1))
            {
                var ip = new NET_DVR_IPPARACFG { struIPDevInfo = new NET_DVR_IPDEVINFO[MAX_IP_DEVICE] };
                for (int i = 0; i < MAX_IP_DEVICE; i++)
                    if (ips[i] != null) { ip.struIPDevInfo[i].dwEnable = 1; ip.struIPDevInfo[i].struIP.sIpV4 = ips[i]; }
                cfg = ip;
            }
            else if (dwCommand == NET_DVR_GET_DECODERCFG_V30 && Check(lUserID, lChannel)) cfg = new NET_DVR_DECODERCFG_V30();
            else return false;
            if (dwOutBufferSize < Marshal.SizeOf(cfg)) return Fail(PARAMETER_ERROR, false);
            Marshal.StructureToPtr(cfg, lpOutBuffer, false);
            lpBytesReturned = (uint)Marshal.SizeOf(cfg);
            return true;
        }

        public static bool NET_DVR_GetDVRWorkState_V30(int lUserID, ref NET_DVR_WORKSTATE_V30 lpWorkState)
        {
            lock (users) if (!users.Contains(lUserID)) return Fail(NOT_LOGIN, false);
            lpWorkState.struChanStatic = Enumerable.Range(0, MAX_CHANNUM_V30)
                .Select(i => new NET_DVR_CHANNELSTATE_V30 { byRecordStatic = RecordState[i], bySignalStatic = SignalState[i] }).ToArray();
            return true;
        }

        public static bool NET_DVR_StartDVRRecord(int lUserID, int lChannel, int lRecordType) { return SetRecord(lUserID, lChannel, 1); }

        public static bool NET_DVR_StopDVRRecord(int lUserID, int lChannel) { return SetRecord(lUserID, lChannel, 0); }

        static bool SetRecord(int user, int channel, byte state)
        {
            if (!Check(user, channel)) return false;
            RecordState[channel - 1] = state;
            return true;
        }

        /// <summary>
        /// This only checks the login and channel; the SDK asks the device to refresh its recording
        /// index.
        /// </summary>
        public static bool NET_DVR_UpdateRecordIndex(int lUserID, uint dwChannel) { return Check(lUserID, (int)dwChannel); }

        static List<DateTime[]> Recorded(int channel, DateTime from, DateTime to)
        {
            return recorded[channel].Where(r => r[0] <= to && r[1] >= from).ToList();
        }

        public static int NET_DVR_FindFile_V30(int lUserID, ref NET_DVR_FILECOND pFindCond)
        {
            if (!Check(lUserID, pFindCond.lChannel) || !Valid(pFindCond.struStartTime, pFindCond.struStopTime)) return -1;
            var found = Recorded(pFindCond.lChannel, ToDate(pFindCond.struStartTime), ToDate(pFindCond.struStopTime));
            lock (finds) finds.Add(nextHandle, found.Count == 0 ? null : new Queue<DateTime[]>(found));
            return nextHandle++;
        }

        public static int NET_DVR_FindNextFile_V30(int lFindHandle, ref NET_DVR_FINDDATA_V30 lpFindData)
        {
            lock (finds)
            {
                if (!finds.TryGetValue(lFindHandle, out var files)) return Fail(HANDLE_ERROR, -1);
                if (files == null) return NET_DVR_FILE_NOFIND;
                if (files.Count == 0) return NOMOREFILE;
                // lpFindData is never filled, so callers get no file name, size or times, unlike
                // the SDK, which describes each found file.
                files.Dequeue();
                return NET_DVR_FILE_SUCCESS;
            }
        }

        public static bool NET_DVR_FindClose_V30(int lFindHandle) { lock (finds) return finds.Remove(lFindHandle) || Fail(HANDLE_ERROR, false); }

        static DateTime ToDate(NET_DVR_TIME t)
        {
            return new DateTime((int)t.dwYear, (int)t.dwMonth, (int)t.dwDay, (int)t.dwHour, (int)t.dwMinute, (int)t.dwSecond);
        }

        // The device refuses a time that is no real moment, such as minute or second 60.
        static bool Valid(params NET_DVR_TIME[] times)
        {
            try { foreach (var t in times) ToDate(t); return true; }
            catch (ArgumentOutOfRangeException) { return Fail(PARAMETER_ERROR, false); }
        }

        static int Open(int user, int channel, IntPtr wnd, bool live, DateTime from, DateTime to, bool reverse)
        {
            if (!Check(user, channel)) return -1;
            if (!live && Recorded(channel, from, to).Count == 0) return Fail(NOFILE, -1);
            var p = new Player { Channel = channel, Wnd = wnd, Live = live, Started = live, Start = from, Stop = to, Reverse = reverse, Time = reverse ? to : from };
            lock (players) { p.Handle = nextHandle++; players.Add(p.Handle, p); }
            p.Timer = new System.Threading.Timer(_ => Tick(p), null, 40, 40);
            return p.Handle;
        }

        public static int NET_DVR_RealPlay_V30(int iUserID, ref NET_DVR_CLIENTINFO lpClientInfo, REALDATACALLBACK fRealDataCallBack_V30, IntPtr pUser, uint bBlocked)
        {
            // The data callback, pUser and bBlocked are ignored; no stream data is delivered, and
            // only a generated picture is drawn on the timer.
            return Open(iUserID, lpClientInfo.lChannel, lpClientInfo.hPlayWnd, true, DateTime.Now, DateTime.Now, false);
        }

        public static int NET_DVR_PlayBackByTime(int lUserID, int lChannel, ref NET_DVR_TIME lpStartTime, ref NET_DVR_TIME lpStopTime, IntPtr hWnd)
        {
            return Valid(lpStartTime, lpStopTime) ? Open(lUserID, lChannel, hWnd, false, ToDate(lpStartTime), ToDate(lpStopTime), false) : -1;
        }

        public static int NET_DVR_PlayBackByTime_V40(int lUserID, ref NET_DVR_VOD_PARA pVodPara)
        {
            // The times are not checked here, so an impossible time throws instead of returning −1
            // with an error code as the SDK does.
            return Open(lUserID, (int)pVodPara.struIDInfo.dwChannel, pVodPara.hWnd, false, ToDate(pVodPara.struBeginTime), ToDate(pVodPara.struEndTime), false);
        }

        public static int NET_DVR_PlayBackReverseByTime_V40(int lUserID, IntPtr hWnd, ref NET_DVR_PLAYCOND pPlayCond)
        {
            return Open(lUserID, (int)pPlayCond.dwChannel, hWnd, false, ToDate(pPlayCond.struStartTime), ToDate(pPlayCond.struStopTime), true);
        }

        static Player Find(int handle, bool live)
        {
            lock (players) return players.TryGetValue(handle, out var p) && p.Live == live ? p : Fail<Player>(HANDLE_ERROR, null);
        }

        static bool Close(int handle, bool live)
        {
            var p = Find(handle, live);
            if (p == null) return false;
            lock (players) players.Remove(handle);
            p.Timer.Dispose();
            return true;
        }

        public static bool NET_DVR_StopRealPlay(int iRealHandle) { return Close(iRealHandle, true); }

        public static bool NET_DVR_StopPlayBack(int lPlayHandle) { return Close(lPlayHandle, false); }

        // Moves the play time on by the elapsed time at the current speed and direction, hands
        // the data to the play data callback, and draws the picture into the window.
        static void Tick(Player p)
        {
            PLAYDATACALLBACK data = null;
            lock (p)
            {
                var now = DateTime.UtcNow;
                if (p.Live) p.Time = DateTime.Now;
                else if (p.Started && !p.Paused && p.Time != (p.Reverse ? p.Start : p.Stop))
                {
                    var t = p.Time.AddTicks((long)((now - p.Last).Ticks * p.Speed * (p.Reverse ? -1 : 1)));
                    p.Time = t < p.Start ? p.Start : t > p.Stop ? p.Stop : t;
                    data = p.Data;
                }
                p.Last = now;
            }
            data?.Invoke(p.Handle, 2, IntPtr.Zero, 0, p.DataUser);
            var c = Control.FromHandle(p.Wnd);
            if (c == null || c.IsDisposed || p.Drawing) return;
            p.Drawing = true;
            try { c.BeginInvoke((Action)(() => Show(p, c))); }
            catch (InvalidOperationException) { p.Drawing = false; } // the window went away meanwhile
        }

        static void Show(Player p, Control c)
        {
            p.Drawing = false;
            lock (players) if (c.IsDisposed || !players.ContainsKey(p.Handle) || c.Width < 1 || c.Height < 1) return;
            var bmp = Picture(p.Channel, p.Live ? "LIVE" : "PLAYBACK", p.Time, c.Width, c.Height);
            var draw = p.Draw;
            if (draw != null)
                using (var g = Graphics.FromImage(bmp))
                {
                    IntPtr hdc = g.GetHdc();
                    draw(p.Handle, hdc, p.DrawUser);
                    g.ReleaseHdc(hdc);
                }
            using (var g = c.CreateGraphics()) g.DrawImage(bmp, 0, 0);
            var old = p.Frame;
            p.Frame = bmp;
            old?.Dispose();
        }

        static Bitmap Picture(int channel, string mode, DateTime time, int width, int height)
        {
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(6, height / 20f)))
            {
                g.Clear(Color.FromArgb(30, 40 + channel * 37 % 100, 70));
                g.DrawString("Camera " + channel + "\n" + mode + "\n" + time.ToString("yyyy-MM-dd HH:mm:ss"), font, Brushes.White, 10, height / 3f);
            }
            return bmp;
        }

        static bool Save(Bitmap bmp, string file, ImageFormat format)
        {
            try { using (bmp) bmp.Save(file, format); return true; }
            catch (Exception) { return Fail(FILE_ERROR, false); }
        }

        public static bool NET_DVR_CaptureJPEGPicture(int lUserID, int lChannel, ref NET_DVR_JPEGPARA lpJpegPara, string sPicFileName)
        {
            // lpJpegPara is ignored and the picture is always 704×576, whereas the SDK takes size
            // and quality from that parameter.
            return Check(lUserID, lChannel) && Save(Picture(lChannel, "LIVE", DateTime.Now, 704, 576), sPicFileName, ImageFormat.Jpeg);
        }

        public static bool NET_DVR_PlayBackCaptureFile(int lPlayHandle, string sFileName)
        {
            var p = Find(lPlayHandle, false);
            return p != null && Save(Picture(p.Channel, "PLAYBACK", p.Time, 704, 576), sFileName, ImageFormat.Bmp);
        }

        public static bool NET_DVR_RigisterDrawFun(int lRealHandle, DRAWFUN fDrawFun, uint dwUser) { return SetDraw(lRealHandle, true, fDrawFun, dwUser); }

        public static bool NET_DVR_RigisterPlayBackDrawFun(int lRealHandle, DRAWFUN fDrawFun, uint dwUser) { return SetDraw(lRealHandle, false, fDrawFun, dwUser); }

        static bool SetDraw(int handle, bool live, DRAWFUN draw, uint user)
        {
            var p = Find(handle, live);
            if (p == null) return false;
            p.Draw = draw;
            p.DrawUser = user;
            return true;
        }

        public static bool NET_DVR_SetPlayDataCallBack(int lPlayHandle, PLAYDATACALLBACK fPlayDataCallBack, uint dwUser)
        {
            var p = Find(lPlayHandle, false);
            if (p == null) return false;
            p.Data = fPlayDataCallBack;
            p.DataUser = dwUser;
            return true;
        }

        public static bool NET_DVR_PlayBackControl(int lPlayHandle, uint dwControlCode, uint dwInValue, ref uint lpOutValue)
        {
            return PlayControl(lPlayHandle, dwControlCode, dwInValue, IntPtr.Zero, ref lpOutValue);
        }

        public static bool NET_DVR_PlayBackControl_V40(int lPlayHandle, uint dwControlCode, IntPtr lpInBuffer, uint dwInValue, IntPtr lpOutBuffer, uint dwOutValue)
        {
            uint outValue = 0;
            // lpOutBuffer is never written, so a position query through this call returns nothing,
            // unlike the SDK.
            return PlayControl(lPlayHandle, dwControlCode, 0, dwInValue > 0 ? lpInBuffer : IntPtr.Zero, ref outValue);
        }

        static bool PlayControl(int handle, uint command, uint value, IntPtr buffer, ref uint outValue)
        {
            var p = Find(handle, false);
            if (p == null) return false;
            lock (p)
                switch (command)
                {
                    case NET_DVR_PLAYSTART: p.Started = true; p.Paused = false; break;
                    case NET_DVR_PLAYSTOP: p.Started = false; break;
                    case NET_DVR_PLAYPAUSE: p.Paused = true; break;
                    case NET_DVR_PLAYRESTART: p.Paused = false; break;
                    case NET_DVR_PLAYFAST: p.Speed *= 2; break;
                    case NET_DVR_PLAYSLOW: p.Speed /= 2; break;
                    case NET_DVR_PLAY_FORWARD:
                    case NET_DVR_PLAY_REVERSE: p.Reverse = command == NET_DVR_PLAY_REVERSE; p.Speed = 1; break;
                    case NET_DVR_PLAYSTARTAUDIO:
                    case NET_DVR_PLAYSTOPAUDIO: p.Sound = command == NET_DVR_PLAYSTARTAUDIO; break;
                    case NET_DVR_PLAYAUDIOVOLUME: p.Volume = (ushort)value; break;
                    case NET_DVR_PLAYGETPOS:
                        outValue = (uint)((p.Time - p.Start).Ticks * 100 / Math.Max(1, (p.Stop - p.Start).Ticks));
                        break;
                    case NET_DVR_PLAYSETTIME:
                        if (buffer == IntPtr.Zero) return Fail(PARAMETER_ERROR, false);
                        var t = ToDate((NET_DVR_TIME)Marshal.PtrToStructure(buffer, typeof(NET_DVR_TIME)));
                        if (t < p.Start || t > p.Stop) return Fail(PARAMETER_ERROR, false);
                        p.Time = t;
                        break;
                    default: return Fail(PARAMETER_ERROR, false);
                }
            return true;
        }

        public static bool NET_DVR_GetPlayBackOsdTime(int lPlayHandle, ref NET_DVR_TIME pOsdTime)
        {
            var p = Find(lPlayHandle, false);
            if (p == null) return false;
            var t = p.Time;
            pOsdTime = new NET_DVR_TIME { dwYear = (uint)t.Year, dwMonth = (uint)t.Month, dwDay = (uint)t.Day, dwHour = (uint)t.Hour, dwMinute = (uint)t.Minute, dwSecond = (uint)t.Second };
            return true;
        }

        public static bool NET_DVR_PTZControl(int lRealHandle, uint dwPTZCommand, uint dwStop)
        {
            var p = Find(lRealHandle, true);
            if (p == null) return false;
            // dwStop is ignored; the SDK uses it to tell starting a movement from stopping it.
            p.Ptz = dwPTZCommand;
            return true;
        }

        public static bool NET_DVR_PTZPreset(int lRealHandle, uint dwPTZPresetCmd, uint dwPresetIndex)
        {
            var p = Find(lRealHandle, true);
            if (p == null) return false;
            // Only going to a preset is accepted; the SDK also accepts commands that set or clear
            // a preset.
            if (dwPTZPresetCmd != GOTO_PRESET) return Fail(PARAMETER_ERROR, false);
            p.Preset = dwPresetIndex;
            return true;
        }

        public static bool NET_DVR_Volume(int lRealHandle, ushort wVolume)
        {
            var p = Find(lRealHandle, true);
            if (p == null) return false;
            p.Volume = wVolume;
            return true;
        }

        // Sound is open on one live stream at a time.
        public static bool NET_DVR_OpenSound(int lRealHandle)
        {
            var p = Find(lRealHandle, true);
            if (p == null) return false;
            foreach (var o in Players.Where(o => o.Live)) o.Sound = false;
            p.Sound = true;
            return true;
        }

        public static bool NET_DVR_CloseSound()
        {
            var open = Players.Where(o => o.Live && o.Sound).ToList();
            open.ForEach(o => o.Sound = false);
            return open.Count > 0 || Fail(HANDLE_ERROR, false);
        }
    }
}
