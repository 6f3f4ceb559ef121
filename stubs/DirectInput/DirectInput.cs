// Stand-in for Managed DirectX's Microsoft.DirectX.DirectInput, a Windows device API that no
// package registry serves, with only the members that TARS_Config calls. It stands in for the
// devices: it lists the keyboard, and no game controller (none can be attached here). The
// keyboard's held keys come from the window system's key messages while the device is acquired.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public static class SystemGuid
    {
        public static readonly Guid Keyboard = new Guid("6F1D2B61-D5A0-11CF-BFC7-444553540000");
    }

    public enum DeviceClass { Keyboard, GameControl }

    public enum EnumDevicesFlags { AttachedOnly }

    public enum DeviceDataFormat { Keyboard, Joystick }

    /// <summary>A keyboard key by its scan code.</summary>
    public enum Key { }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
        public string InstanceName { get; internal set; }
    }

    public class DeviceList : List<DeviceInstance> { }

    public static class Manager
    {
        public static DeviceList GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            DeviceList list = new DeviceList();
            if (deviceClass == DeviceClass.Keyboard)
                list.Add(new DeviceInstance { InstanceGuid = SystemGuid.Keyboard, InstanceName = "Keyboard" });
            return list;
        }
    }

    public struct JoystickState
    {
        /// <summary>No game controller is attached here, so there are no buttons.</summary>
        public byte[] GetButtons()
        {
            return new byte[0];
        }
    }

    public class Device : IMessageFilter
    {
        // Scan codes of the keys held now, in the order they were pressed.
        private readonly List<int> held = new List<int>();

        public Device(Guid deviceGuid)
        {
        }

        public JoystickState CurrentJoystickState
        {
            get { return new JoystickState(); }
        }

        public void SetDataFormat(DeviceDataFormat format)
        {
        }

        public void Acquire()
        {
            Application.AddMessageFilter(this);
        }

        public void Unacquire()
        {
            Application.RemoveMessageFilter(this);
            held.Clear();
        }

        public void Poll()
        {
        }

        public Key[] GetPressedKeys()
        {
            return held.Select(code => (Key)code).ToArray();
        }

        // Under Mono's X11 driver bits 16-23 of lParam hold the X keycode; less 8 it is the scan code.
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            int code = (int)((m.LParam.ToInt64() >> 16) & 0xFF) - 8;
            if ((m.Msg == 0x100 || m.Msg == 0x104) && !held.Contains(code))
                held.Add(code);
            else if (m.Msg == 0x101 || m.Msg == 0x105)
                held.Remove(code);
            return false;
        }
    }
}
