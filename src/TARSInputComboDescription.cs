using System;
using System.Collections.Generic;
using System.Linq;

namespace TARS_Config
{
    /// <summary>
    /// One radio's push-to-talk combination: the devices in the order they were added, each with
    /// its keys in the order they were added.
    /// </summary>
    public class TARSInputComboDescription
    {
        private class DeviceKeys
        {
            public Guid guid;
            public string name;
            public List<int> codes = new List<int>();
            public List<TARSInputKeyType> types = new List<TARSInputKeyType>();
        }

        private List<DeviceKeys> devices = new List<DeviceKeys>();

        /// <summary>
        /// A device that is already in the combination is not added again.
        /// </summary>
        public void addDevice(Guid guid, string name)
        {
            if (!devices.Any(d => d.guid == guid))
            {
                devices.Add(new DeviceKeys { guid = guid, name = name });
            }
        }

        /// <summary>
        /// Adds the key to the device of that Guid, once.
        /// </summary>
        public void addKey(Guid guid, int code, TARSInputKeyType type)
        {
            DeviceKeys device = devices.First(d => d.guid == guid);
            for (int i = 0; i < device.codes.Count; i++)
            {
                if (device.codes[i] == code && device.types[i] == type)
                {
                    return;
                }
            }
            device.codes.Add(code);
            device.types.Add(type);
        }

        public void clear()
        {
            devices.Clear();
        }

        public bool isEmpty()
        {
            return devices.Count == 0;
        }

        /// <summary>
        /// False past the last device.
        /// </summary>
        public bool getDeviceInfo(int devi, ref Guid guid, ref string name)
        {
            if (devi >= devices.Count)
            {
                return false;
            }
            guid = devices[devi].guid;
            name = devices[devi].name;
            return true;
        }

        /// <summary>
        /// False past the last device or past the device's last key.
        /// </summary>
        public bool getKeyInfo(int devi, int keyc, ref int code, ref TARSInputKeyType type)
        {
            if (devi >= devices.Count || keyc >= devices[devi].codes.Count)
            {
                return false;
            }
            code = devices[devi].codes[keyc];
            type = devices[devi].types[keyc];
            return true;
        }

        /// <summary>
        /// The keys joined by " + ": a keyboard key by its name in Keyboard.diKeyDefs, e.g.
        /// "LCTRL + 1", a controller button by its device's name and number.
        /// </summary>
        public string getVerboseDescription()
        {
            List<string> names = new List<string>();
            foreach (DeviceKeys device in devices)
            {
                for (int i = 0; i < device.codes.Count; i++)
                {
                    if (device.types[i] == TARSInputKeyType.cKEYBOARD)
                    {
                        names.Add((string)Keyboard.diKeyDefs[device.codes[i]] ?? device.codes[i].ToString());
                    }
                    else
                    {
                        names.Add(device.name + " " + device.codes[i]);
                    }
                }
            }
            return string.Join(" + ", names);
        }
    }
}
