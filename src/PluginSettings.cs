using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.DirectX.DirectInput;

namespace TARS_Config
{
    /// <summary>
    /// Holds the push-to-talk combinations, output sides and network endpoint for the three radios,
    /// and persists them to an INI file through the kernel32 profile functions.
    /// </summary>
    class PluginSettings
    {
        public const int maxRadioKeys = 6;
        public const int maxRadioDevices = 6;
        public const int numRadios = 3;

        public const int defaultNetworkPort = 48101;
        public const string defaultNetworkHost = "0.0.0.0";

        public static int[] r1Defaults = { 162, 49 }; // L Ctrl + 1
        public static int[] r2Defaults = { 162, 50 }; // L Ctrl + 2
        public static int[] r3Defaults = { 162, 51 }; // L Ctrl + 3

        public static int[][] defaultRadioSettings = { r1Defaults, r2Defaults, r3Defaults };

        // These are the run-time radio settings we use to interpret input from DirectInput and to base
        // changes to configuration settings in the UI.
        public TARSInputComboDescription[] radioInputSettings;
        public string networkHost;
        public int networkPort;

        // These are the run-time radio output settings we use to base changes to configuration
        // settings in the UI and for flexibly configuring radio output.
        public bool[] leftOutputSettings = new bool[numRadios];
        public bool[] rightOutputSettings = new bool[numRadios];

        private string settingsPath;

        // Windows native functions
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileStringW(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            System.Text.StringBuilder lpReturnString,
            int nSize,
            string lpFilename);

        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileInt(
            string lpAppName,
            string lpKeyName,
            int nDefault,
            string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int WritePrivateProfileStringW(
            string lpAppName,
            string lpKeyName,
            string lpString,
            string lpFilename);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int WritePrivateProfileSectionW(
            string lpAppName,
            string lpString,
            string lpFilename);

        /// <summary>
        /// Defaults are set before anything is written, so a missing file is created with defaults.
        /// An existing file is not read here; load must be called for that.
        /// </summary>
        public PluginSettings(string settingsPath)
        {
            this.settingsPath = settingsPath;
            loadDefaultDIRadioSettings();
            networkHost = defaultNetworkHost;
            networkPort = defaultNetworkPort;

            // If the specified filename does not exist, create it and save a set 
            // of defaults to it
            FileInfo fi = new FileInfo(this.settingsPath);
            if (!fi.Exists)
            {
                save();
            }
        }

        /// <summary>
        /// Replaces the combinations of all three radios and turns both output sides on. Each radio
        /// uses the keyboard with a shared first key and its own second key.
        /// </summary>
        public void loadDefaultDIRadioSettings()
        {
            // Defaults use the keyboard.
            Guid devId = SystemGuid.Keyboard;
            string devName = "Keyboard";

            radioInputSettings = new TARSInputComboDescription[numRadios];
            for (int i = 0; i < numRadios; i++)
            {
                radioInputSettings[i] = new TARSInputComboDescription();

                // Turn output ON by default.  Assume radio is not on the same side
                // as the pilot.  Existing pilots can change this if they are on the 
                // same side as the radio by default.
                leftOutputSettings[i] = true;
                rightOutputSettings[i] = true;
            }
            radioInputSettings[0].addDevice(devId, devName);
            radioInputSettings[0].addKey(devId, 29, TARSInputKeyType.cKEYBOARD);
            radioInputSettings[0].addKey(devId, 2, TARSInputKeyType.cKEYBOARD);

            radioInputSettings[1].addDevice(devId, devName);
            radioInputSettings[1].addKey(devId, 29, TARSInputKeyType.cKEYBOARD);
            radioInputSettings[1].addKey(devId, 3, TARSInputKeyType.cKEYBOARD);

            radioInputSettings[2].addDevice(devId, devName);
            radioInputSettings[2].addKey(devId, 29, TARSInputKeyType.cKEYBOARD);
            radioInputSettings[2].addKey(devId, 4, TARSInputKeyType.cKEYBOARD);
        }

        public void revertRadioSettings()
        {
            loadDefaultDIRadioSettings();
        }

        /// <summary>
        /// A radio whose section lacks device0name keeps its current combination. A present section
        /// replaces the combination entirely.
        /// </summary>
        public void load()
        {
            StringBuilder buf = new StringBuilder(255);
            int result;

            // Get radio settings first
            for (int radioSec = 1; radioSec <= numRadios; radioSec++)
            {
                TARSInputComboDescription comboDesc;
                string radioSection = "radio" + radioSec.ToString();
                string existKey = "device0name";
                comboDesc = radioInputSettings[radioSec - 1];

                if (sectionIsPresent(radioSection, existKey))
                {
                    comboDesc.clear();
                }
                else
                {
                    continue;
                }

                // Now we know there are keys in there.  Iterate over and process the settings
                bool doneFlag = false;
                // At most maxRadioDevices devices with maxRadioKeys keys each are read.
                for (int devi = 0; !doneFlag && devi < maxRadioDevices; devi++)
                {
                    string currKeyName;
                    currKeyName = "device" + devi.ToString();
                    result = GetPrivateProfileStringW(radioSection, currKeyName, "",
                                                      buf, 255,
                                                      settingsPath);
                    // Devices are read in index order and the first empty slot ends the radio, so
                    // entries after a gap are ignored.
                    if (buf.ToString() == "")
                    {
                        // We didn't find a value for the current device key, so assume we're
                        // done loading for this radio.
                        doneFlag = true;
                        continue;
                    }
                    // A malformed GUID throws FormatException, which is not caught here.
                    Guid currDev = new Guid(buf.ToString());

                    // We found a GUID for a device.  Store it in the radio settings.
                    currKeyName += "name";
                    result = GetPrivateProfileStringW(radioSection, currKeyName, "",
                                                      buf, 255,
                                                      settingsPath);
                    string devName = buf.ToString();
                    comboDesc.addDevice(currDev, devName);

                    // Load up the keys for the current device index
                    bool keyDoneFlag = false;
                    for (int keyc = 0; !keyDoneFlag && keyc < maxRadioKeys; keyc++)
                    {
                        int keyCode = 0;
                        TARSInputKeyType keyType = TARSInputKeyType.cNORMAL;

                        currKeyName = "device" + devi.ToString() + "key" + keyc.ToString();
                        result = (int)GetPrivateProfileInt(radioSection, currKeyName,
                                                      keyCode,
                                                      settingsPath);
                        keyCode = result;
                        // A missing key reads as 0, and 0 ends the list, so a key code of 0 can
                        // never be stored.
                        if (keyCode == 0)
                        {
                            keyDoneFlag = true;
                            continue;
                        }
                        // A missing type reads as cNORMAL.
                        currKeyName += "type";
                        result = (int)GetPrivateProfileInt(radioSection, currKeyName,
                                                      (int)keyType,
                                                      settingsPath);
                        keyType = (TARSInputKeyType)result;

                        // Now store the gathered info
                        comboDesc.addKey(currDev, keyCode, keyType);

                    } // each key
                } //each GUID / device
            } // each radio

            for (int outSec = 1; outSec <= numRadios; outSec++)
            {
                string outputSection = "output" + outSec.ToString();
                string existKey = "left";
                if (sectionIsPresent(outputSection, existKey))
                {
                    // Defaults of 1 mean a missing side counts as on, and any non-zero value
                    // counts as on.
                    result = (int)GetPrivateProfileInt(outputSection, "left", 1, settingsPath);
                    leftOutputSettings[outSec - 1] = (result == 0) ? false : true;
                    result = (int)GetPrivateProfileInt(outputSection, "right", 1, settingsPath);
                    rightOutputSettings[outSec - 1] = (result == 0) ? false : true;
                }
            }


            // Get other plugin settings after
            result = GetPrivateProfileStringW("network", "host", networkHost, buf, 255, settingsPath);
            // The current host is passed as the default, so a missing key keeps it. Values longer
            // than the 255-character buffer are cut off.
            networkHost = buf.ToString();
            result = (int)GetPrivateProfileInt("network", "port", networkPort, settingsPath);
            // A missing key returns the current port, and 0 is ignored.
            if (result > 0)
                networkPort = result;

        }

        /// <summary>
        /// Presence is judged by one key only, and a key with an empty value counts as absent.
        /// </summary>
        public bool sectionIsPresent(string section, string knownKey)
        {
            int result;
            StringBuilder buf = new StringBuilder(255);

            result = GetPrivateProfileStringW(section, knownKey, "", buf, 255, settingsPath);
            if (result == 0)
            {
                return false;
            }

            return true;
        }

        public void saveRadioInputSettings(int radioIdx)
        {
            // The key input settings are saved in a section called [radio<1-3>].
            // An example section would be:
            // [radio1]
            // device0=4E75EDE0-C1DC-11CE-ACEE-00600097EB01
            // device0name=Keyboard
            // device0key0=29
            // device0key0type=0
            // device0key1=2
            // device0key1type=0
            //
            // Multiple device combinations can be defined for a given radio
            // by increasing the '#' in 'device#'.  Multiple-key combinations
            // are defined by increasing the '#' in 'device#key#'.
            string radioSection = "radio" + (radioIdx + 1).ToString();
            string currKeyName;
            Guid currDev = Guid.Empty;
            string devName = "";
            TARSInputComboDescription radioComboDesc = radioInputSettings[radioIdx];

            // Start with a clean slate for this radio section
            WritePrivateProfileSectionW(radioSection, "", settingsPath);

            // Using the TARSInputComboDescription info, persist it to the ini plugin settings file.
            // First get each device and its keys.
            int devi;
            // Indexes are written contiguously from 0 because load stops at the first missing
            // device or key. Clearing the section first drops slots left over from a longer
            // earlier combination.
            for (devi = 0; radioComboDesc.getDeviceInfo(devi, ref currDev, ref devName); devi++)
            {
                int keyc;
                int keyCode = 0;
                TARSInputKeyType keyType = TARSInputKeyType.cNORMAL;

                // Write out the device GUID and name
                currKeyName = "device" + devi.ToString();
                WritePrivateProfileStringW(radioSection, currKeyName,
                                currDev.ToString(), settingsPath);
                currKeyName = currKeyName + "name";
                WritePrivateProfileStringW(radioSection, currKeyName,
                                devName, settingsPath);

                // Next, write out the keys associated with that device
                for (keyc = 0; radioComboDesc.getKeyInfo(devi, keyc, ref keyCode, ref keyType); keyc++)
                {
                    currKeyName = "device" + devi.ToString() + "key" + keyc.ToString();
                    WritePrivateProfileStringW(radioSection, currKeyName,
                                    keyCode.ToString(), settingsPath);
                    currKeyName = currKeyName + "type";
                    WritePrivateProfileStringW(radioSection, currKeyName,
                                    ((int)keyType).ToString(), settingsPath);
                } //for each key
            } //for each device/guid
        }

        /// <summary>
        /// Sides are stored as 1 or 0; load treats any non-zero value as on.
        /// </summary>
        public void saveRadioOutputSettings(int radioIdx)
        {
            string outputSection = "output" + (radioIdx + 1).ToString();
            string currKeyName;
            int rOutInt = 0;
            int lOutInt = 0;

            if (leftOutputSettings[radioIdx])
                lOutInt = 1;

            if (rightOutputSettings[radioIdx])
                rOutInt = 1;

            currKeyName = "left";
            WritePrivateProfileStringW(outputSection, currKeyName, lOutInt.ToString(), settingsPath);
            currKeyName = "right";
            WritePrivateProfileStringW(outputSection, currKeyName, rOutInt.ToString(), settingsPath);
        }


        /// <summary>
        /// Writes rkey1..rkeyN; a non-positive code deletes its key, and slots past keys.Length up
        /// to maxRadioKeys are deleted. For example, {162, 49} writes rkey1 and rkey2 and deletes
        /// rkey3 to rkey6.
        /// </summary>
        public void saveRadio(Int32 rsec, int[] keys)
        {
            string section = "radio" + rsec.ToString();

            for (int i = 1; i <= keys.Length; i++)
            {
                string keyname = "rkey" + i.ToString();

                int code = keys[i - 1];
                if (code > 0)
                {
                    string codestr = code.ToString();
                    WritePrivateProfileStringW(section, keyname, codestr, settingsPath);
                }
                else
                {
                    WritePrivateProfileStringW(section, keyname, null, settingsPath);
                }
            }
            for (int i = (keys.Length + 1); i <= maxRadioKeys; i++)
            {
                string keyname = "rkey" + i.ToString();
                WritePrivateProfileStringW(section, keyname, null, settingsPath);
            }
        }

        private void copyDefaultRadioSettings(ref int[][] target)
        {
            target = new int[defaultRadioSettings.Length][];
            for (int i = 0; i < (defaultRadioSettings.Length); i++)
            {
                target[i] = (int[])defaultRadioSettings[i].Clone();
            }
        }

        /// <summary>
        /// The port is stored as decimal text so that GetPrivateProfileInt can read it back.
        /// </summary>
        public void saveNetwork()
        {
            WritePrivateProfileStringW("network", "host", networkHost, settingsPath);
            WritePrivateProfileStringW("network", "port", networkPort.ToString(), settingsPath);
        }

        /// <summary>
        /// Each radio section is cleared and rewritten in full.
        /// </summary>
        public void save()
        {
            saveNetwork();

            for (int i = 0; i < numRadios; i++)
            {
                saveRadioInputSettings(i);
                saveRadioOutputSettings(i);
            }
        }
    }
}
