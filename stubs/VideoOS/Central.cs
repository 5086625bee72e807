// Stands in for the VideoOS.Platform status client (Central): the simulated site's devices with their
// type and status, and a DeviceEvent whenever a device's status changes.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.Login;

namespace VideoOS.Platform.SDK.Proxy.Central
{
    public enum ConnectionState { Connected, Disconnected }
    public enum DeviceType { Camera, Microphone }
    public enum DeviceStatus { UnitOk, MotionDetected, CameraNotResponding }

    public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionStateChangedEventArgs e);

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionState ConnectionState { get; internal set; }
    }

    public class Central
    {
        public delegate void SystemStatusEventHandler(object sender, SystemStatusEventArgs e);
        public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);
        public delegate void CameraStatisticsEventHandler(object sender, CameraStatisticsEventArgs e);
        public class SystemStatusEventArgs : EventArgs { }
        public class CameraStatisticsEventArgs : EventArgs { }

        public class DeviceEventArgs : EventArgs
        {
            public CentralDevice Device { get; internal set; }
            public DeviceStatus Status { get; internal set; }
            public DateTime Time { get; internal set; }
        }

        public class CentralDevice
        {
            public string guid { get; internal set; }
            public string Name { get; internal set; }
            public DeviceType DeviceType { get; internal set; }
            public DeviceStatus DeviceStatus { get; internal set; }
        }

        readonly ServerId server;

        public Central(ServerId serverId, int clientId)
        {
            server = serverId;
        }

        /// <summary>
        /// This stub never raises SystemStatusUpdated or CameraStatisticsUpdated, and
        /// SystemInfoUpdateInterval has no effect, whereas the SDK's Central reports system status
        /// and camera statistics through these events.
        /// </summary>
        public int SystemInfoUpdateInterval { get; set; }
        public event SystemStatusEventHandler SystemStatusUpdated;
        public event ConnectionStateChangedEventHandler ConnectionStateChanged;
        public event DeviceEventHandler DeviceEvent;
        public event CameraStatisticsEventHandler CameraStatisticsUpdated;
        public ConnectionState ConnectionState { get; private set; } = ConnectionState.Disconnected;
        public List<CentralDevice> Devices { get; } = new List<CentralDevice>();

        /// <summary>Connects when the server is the site and a login to it holds.</summary>
        public void Open()
        {
            if (server.Id != SimulatedSite.Root.FQID.ObjectId || !LoginSettingsCache.All.Values.Any(s => s.LoggedIn))
                return;
            Devices.AddRange(SimulatedSite.Statuses.Select(s => new CentralDevice
            {
                guid = s.Key.ToString(), Name = SimulatedSite.Items[s.Key].Name, DeviceStatus = s.Value,
                DeviceType = SimulatedSite.Items[s.Key].FQID.Kind == Kind.Camera ? DeviceType.Camera : DeviceType.Microphone
            }));
            SimulatedSite.StatusChanged += OnStatusChanged;
            SetState(ConnectionState.Connected);
        }

        public void Close()
        {
            SimulatedSite.StatusChanged -= OnStatusChanged;
            Devices.Clear();
            SetState(ConnectionState.Disconnected);
        }

        void SetState(ConnectionState state)
        {
            ConnectionState = state;
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs { ConnectionState = state });
        }

        void OnStatusChanged(Guid id, DeviceStatus status)
        {
            CentralDevice device = Devices.Find(d => d.guid == id.ToString());
            device.DeviceStatus = status;
            DeviceEvent?.Invoke(this, new DeviceEventArgs { Device = device, Status = status, Time = DateTime.Now });
        }
    }
}
