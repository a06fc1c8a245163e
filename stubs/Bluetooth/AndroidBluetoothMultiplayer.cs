// Stands in for LostPolygon's Android Bluetooth Multiplayer plugin (a device): calls succeed and the plugin's events follow at once; every call is recorded.
using System;
using System.Collections.Generic;

namespace LostPolygon.AndroidBluetoothMultiplayer
{
    public enum BluetoothMultiplayerMode { None, Server, Client }

    public class BluetoothDevice
    {
        public BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
    }

    public static class AndroidBluetoothMultiplayer
    {
        public static Action ListeningStarted;
        public static Action ListeningStopped;
        public static Action AdapterEnabled;
        public static Action AdapterEnableFailed;
        public static Action AdapterDisabled;
        public static Action<int> DiscoverabilityEnabled;
        public static Action DiscoverabilityEnableFailed;
        public static Action<BluetoothDevice> ConnectedToServer;
        public static Action<BluetoothDevice> ConnectionToServerFailed;
        public static Action<BluetoothDevice> DisconnectedFromServer;
        public static Action<BluetoothDevice> ClientConnected;
        public static Action<BluetoothDevice> ClientDisconnected;
        public static Action<BluetoothDevice> DevicePicked;

        // Control: this phone, whether its Bluetooth is on, the device the player picks in the device list (null: the list is dismissed), the record.
        public static BluetoothDevice CurrentDevice = new BluetoothDevice("This phone", "00:00:00:00:00:01");
        public static bool BluetoothEnabled = true;
        public static BluetoothDevice PickedDevice;
        public static readonly List<string> Calls = new List<string>();

        static bool listening;
        static BluetoothDevice server;

        public static bool Initialize(string uuid)
        {
            Calls.Add("Initialize " + uuid);
            return true;
        }

        public static bool GetIsBluetoothEnabled()
        {
            return BluetoothEnabled;
        }

        public static bool EnableBluetooth()
        {
            Calls.Add("EnableBluetooth");
            BluetoothEnabled = true;
            AdapterEnabled?.Invoke();
            return true;
        }

        /// <summary>
        /// Raises DiscoverabilityEnabled inside the call with the requested duration and shows no
        /// prompt. On a device, the answer comes only after the player responds to Android's
        /// discoverability dialog.
        /// </summary>
        public static bool RequestEnableDiscoverability(int discoverableDuration)
        {
            Calls.Add("RequestEnableDiscoverability " + discoverableDuration);
            DiscoverabilityEnabled?.Invoke(discoverableDuration);
            return true;
        }

        public static bool StartServer(ushort port)
        {
            Calls.Add("StartServer " + port);
            listening = true;
            ListeningStarted?.Invoke();
            return true;
        }

        public static bool StopListening()
        {
            Calls.Add("StopListening");
            if (listening) ListeningStopped?.Invoke();
            listening = false;
            return true;
        }

        /// <summary>
        /// No list is shown. DevicePicked is raised at once with PickedDevice, or nothing is raised
        /// when PickedDevice is null.
        /// </summary>
        public static bool ShowDeviceList(bool showAllDeviceTypes = false)
        {
            Calls.Add("ShowDeviceList");
            if (PickedDevice != null) DevicePicked?.Invoke(PickedDevice);
            return true;
        }

        /// <summary>
        /// Any address connects, and ConnectedToServer is raised inside the call, so
        /// ConnectionToServerFailed is never raised. An address other than the picked device's gets
        /// a device named by the address itself.
        /// </summary>
        public static bool Connect(string hostDeviceAddress, ushort port)
        {
            Calls.Add("Connect " + hostDeviceAddress + " " + port);
            server = PickedDevice != null && PickedDevice.Address == hostDeviceAddress ? PickedDevice : new BluetoothDevice(hostDeviceAddress, hostDeviceAddress);
            ConnectedToServer?.Invoke(server);
            return true;
        }

        public static BluetoothDevice GetCurrentDevice()
        {
            return CurrentDevice;
        }

        public static bool StopDiscovery()
        {
            Calls.Add("StopDiscovery");
            return true;
        }

        // Ends the server or the client: a listening server reports ListeningStopped, a client DisconnectedFromServer.
        public static bool Stop()
        {
            Calls.Add("Stop");
            bool wasListening = listening;
            var wasServer = server;
            listening = false;
            server = null;
            if (wasListening) ListeningStopped?.Invoke();
            if (wasServer != null) DisconnectedFromServer?.Invoke(wasServer);
            return true;
        }
    }
}
