/*
 * Keeps the settings of the remote-control UI in the Windows registry and gathers network details
 * about the machine. Installer values (version, build and app-store links) are read from HKLM.
 * Administrator policy values come from the HKLM policies subkey. User settings are read and
 * written under HKCU, and a missing or wrongly typed user value is replaced by a default that is
 * also written back. GetData must run before the cached properties are read, while Port,
 * ConnectionStatus, Connection_Type and Connected_Device go to the registry on every get.
 * IPAddress and MacAddres are recomputed from the live network adapters on each read, and the MAC
 * is looked up by the chosen IPv4 address.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using QuickControlNativeLib;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;

namespace QuickControlUI
{
    /// <summary>
    /// Holds the cached setting values in private fields that the public properties expose. Setters
    /// update the field first and then save an int or byte-array form to HKCU through
    /// SetToRegistry.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// Getting application information from 
        /// [HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\QuickControl].
        /// These values are write by installer. and it will be read only. 
        /// </summary>
        private const string QUICKCONTROL_INSTALLER_SUBKEY_64 = @"SOFTWARE\Wow6432Node\Evritra\QuickControl";
        /// <summary>
        /// Used instead of the Wow6432Node path when the operating system is 32-bit; the
        /// constructor copies one of the two paths into QUICKCONTROL_INSTALLER_SUBKEY.
        /// </summary>
        private const string QUICKCONTROL_INSTALLER_SUBKEY_32 = @"SOFTWARE\Evritra\QuickControl";
        /// <summary>
        /// Getting application setting value from 
        /// [HKEY_CURRENT_USER\Software\Evritra\QuickControl] by confReg.
        /// These values will be read and write by APP.
        /// </summary>
        private const string QUICKCONTROL_SUBKEY = @"Software\Evritra\QuickControl";
        /// <summary>
        /// Getting application value from 
        /// [HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Evritra\QuickControl].
        /// These values will be read only by APP.
        /// </summary>
        private const string QUICKCONTROL_POLICY_SUBKEY = @"SOFTWARE\Policies\Evritra\QuickControl";
        /// <summary>
        /// Registry keys.
        /// </summary>
        private string QUICKCONTROL_INSTALLER_SUBKEY = string.Empty;
        /// <summary>
        /// The same value name is read from the user subkey and from the policy subkey; the user
        /// value is a DWORD written by the Port setter or by SetDefaultValue.
        /// </summary>
        private const string PORT_KEY = "PORT";
        /// <summary>
        /// Stored as REG_BINARY holding the encrypted bytes, never as text.
        /// </summary>
        private const string PASSWORD_KEY = "PASSWORD";
        /// <summary>
        /// Written next to PASSWORD and holds the encrypted byte count; no getter reads it back.
        /// </summary>
        private const string PASSWORD_LENGTH_KEY = "PASSWORD_LENGTH";
        private const string CONNECTIONSTATUS_KEY = "CONNECTION_STATUS";
        private const string CONNECTED_DEVICE_KEY = "CONNECTED_DEVICE";
        private const string CONNECTION_TYPE_KEY = "CONNECTION_TYPE";
        /// <summary>
        /// Read from HKCU as the user switch and from the policy subkey as the administrator
        /// switch, each as a DWORD where nonzero means enabled.
        /// </summary>
        private const string QUICKCONTROL_ENABLED_KEY = "QUICKCONTROL_ENABLED";
        private const string METRICS_ENABLED_KEY = "METRICS_ENABLED";
        private const string INITIAL_RUN_KEY = "INITIAL_RUN";
        /// <summary>
        /// Version and Build ID are only read from the installer subkey; SetDefaultValue returns an
        /// empty string for them without touching the registry.
        /// </summary>
        private const string BUILD_ID_KEY = "Build ID";
        private const string VERSION_KEY = "Version";
        /// <summary>
        /// The store links are read from the installer subkey. SetDefaultValue has no case for
        /// them, so a missing link goes through its default branch, raises Error and ends as an
        /// empty string.
        /// </summary>
        private const string GOOGLEPLAY_KEY = "GooglePlayLink";
        private const string APPLESTORE_KEY = "AppleStoreLink";
        /// <summary>
        /// Only read from the policy subkey; no user-level value has this name.
        /// </summary>
        private const string PORT_EDITTING_ENABLED_KEY = "PORT_EDITTING_ENABLED";
        /// <summary>
        /// Encryption variables.
        /// </summary>
        private byte[] entropy = { 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Variables
        /// </summary>
        private string _Build_ID = string.Empty;
        private string _Version = string.Empty;
        private string _MachineName = string.Empty;
        private string _IPAddress = string.Empty;
        private string _MacAddress = string.Empty;
        private string _GooglePlay_Link = string.Empty;
        private string _AppleStore_Link = string.Empty;
        private string _Password = string.Empty;
        private string _Connected_Device = string.Empty;
        /// <summary>
        /// Refreshed from the registry on every Port get.
        /// </summary>
        private int _Port;
        private bool _QuickControl_Enabled = true;
        private bool _PortEditting_Enabled = true;
        /// <summary>
        /// Reset on each ReadGroupPolicy call; it is false only when the policy subkey holds a
        /// DWORD 0 for QUICKCONTROL_ENABLED.
        /// </summary>
        private bool _QuickControl_Enabled_ByGP = true;
        /// <summary>
        /// Stays 0 until a DWORD policy port is found, and ReadGroupPolicy leaves it unchanged when
        /// the policy value is absent.
        /// </summary>
        private int _Port_ByGP;
        private int _Connection_Type;
        private bool _ConnectionStatus;
        private bool _Metrics_Enabled;
        /// <summary>
        /// Reads true until GetData loads the stored flag.
        /// </summary>
        private bool _Initial_Run = true;
        /// <summary>
        /// Keeps NOT_CONFIGURED until ReadGroupPolicy finds a DWORD under the policy subkey.
        /// </summary>
        private Metrics_Status _Metrics_ByGP = Metrics_Status.NOT_CONFIGURED;

        /// <summary>
        /// Only picks the installer subkey path; no registry value is read until GetProductInfo,
        /// GetAppLinks, GetData or one of the live properties is called.
        /// </summary>
        public DataManager()
        {
            LOG.LogEntry();
            // The choice follows the bitness of the operating system, not of the running process.
            if (Environment.Is64BitOperatingSystem)
            {
                LOG.Debug("Machine is 64bit OS.");
                QUICKCONTROL_INSTALLER_SUBKEY = QUICKCONTROL_INSTALLER_SUBKEY_64;
            }
            else
            {
                LOG.Debug("Machine is 32bit OS.");
                QUICKCONTROL_INSTALLER_SUBKEY = QUICKCONTROL_INSTALLER_SUBKEY_32;
            }
            LOG.LogExit();
        }

        /// <summary>
        /// Wraps PortHelper.CheckAvailability. Because available starts as true, an exception
        /// during the check is logged and the port is reported as available.
        /// </summary>
        public static bool CheckPortAvailability(int portNumber)
        {
            LOG.LogEntry();
            bool available = true;
            try
            {
                available = PortHelper.CheckAvailability(portNumber);
            }
            catch (Exception ex)
            {
                LOG.Error("Exception during checking port availability." + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            LOG.LogExit();
            return available;
        }

        /// <summary>
        /// Tries MACRO_DATA.DEFAULT_PORT first, then scans upward and returns the first port
        /// reported free; if none is free, the default is returned anyway. For example, if the
        /// default port and 1024 are busy but 1025 is free, the result is 1025.
        /// </summary>
        private int GetDefaultPort()
        {
            LOG.LogEntry();
            if (CheckPortAvailability(MACRO_DATA.DEFAULT_PORT))
            {
                LOG.Debug("Default port number is 5366.");
                LOG.LogExit();
                return MACRO_DATA.DEFAULT_PORT;
            }
            // The scan starts at 1024, just above the well-known range 0–1023, and stops at
            // ushort.MaxValue, the highest port number.
            for (int i = 1024; i <= ushort.MaxValue; i++)
            {
                if (CheckPortAvailability(i))
                {
                    LOG.Debug("Default port number is " + i.ToString());
                    LOG.LogExit();
                    return i;
                }
            }
            LOG.Error("There is no available port. Return default port number 5366.");
            LOG.LogExit();
            return MACRO_DATA.DEFAULT_PORT;
        }

        /// <summary>
        /// Builds the fallback for one value name and, for user settings, writes it into HKCU so
        /// the next read finds it. The returned object has the type GetQuickControlData expects:
        /// int for DWORD names, string, or byte[]. A null return means no default exists for the
        /// name or the subkey could not be created.
        /// </summary>
        private object SetDefaultValue(string key)
        {
            LOG.LogEntry();
            LOG.Debug("key = " + key);
            if (key == null || key == string.Empty)
            {
                LOG.Warning("Invalid key input: key=" + key);
                LOG.LogExit();
                return null;
            }
            RegistryKey mysubkey = null;
            // Installer values are never written to HKCU, so no subkey is opened or created for
            // them.
            if (key != VERSION_KEY && key != BUILD_ID_KEY)
            {
                // CreateSubKey opens the key if it exists and creates it otherwise, so a first run
                // with no user settings still gets its defaults written.
                mysubkey = Registry.CurrentUser.CreateSubKey(QUICKCONTROL_SUBKEY);
                if (mysubkey == null)
                {
                    return null;
                }
            }
            switch (key)
            {
                case VERSION_KEY:
                    LOG.LogExit();
                    return string.Empty;
                case BUILD_ID_KEY:
                    LOG.LogExit();
                    return string.Empty;
                case QUICKCONTROL_ENABLED_KEY:
                    LOG.Debug("Set default value: 1");
                    mysubkey.SetValue(QUICKCONTROL_ENABLED_KEY, 1, RegistryValueKind.DWord);
                    LOG.LogExit();
                    return 1;
                case PORT_KEY:
                    // Finding a port may scan many candidates; the chosen port is stored, so later
                    // reads return it without another scan.
                    int port = GetDefaultPort();
                    LOG.Debug("Set default value: " + port.ToString());
                    mysubkey.SetValue(PORT_KEY, port, RegistryValueKind.DWord);
                    LOG.LogExit();
                    return port;
                case CONNECTION_TYPE_KEY:
                    LOG.Debug("Set default value: 0");
                    mysubkey.SetValue(CONNECTION_TYPE_KEY, 0, RegistryValueKind.DWord);
                    LOG.LogExit();
                    return 0;
                case CONNECTIONSTATUS_KEY:
                    LOG.Debug("Set default value: 0");
                    mysubkey.SetValue(CONNECTIONSTATUS_KEY, 0, RegistryValueKind.DWord);
                    LOG.LogExit();
                    return 0;
                case CONNECTED_DEVICE_KEY:
                    LOG.Debug("Set default value: String.Empty");
                    mysubkey.SetValue(CONNECTED_DEVICE_KEY, string.Empty, RegistryValueKind.String);
                    LOG.LogExit();
                    return string.Empty;
                case PASSWORD_KEY:
                    LOG.Debug("Set default value: new byte[]{}");
                    // An empty byte array decrypts to an empty password in PasswordDecryption, and
                    // the length value is reset to 0 to match.
                    mysubkey.SetValue(PASSWORD_KEY, new byte[] { }, RegistryValueKind.Binary);
                    mysubkey.SetValue(PASSWORD_LENGTH_KEY, 0, RegistryValueKind.DWord);
                    LOG.LogExit();
                    return new byte[] { };
                case METRICS_ENABLED_KEY:
                    LOG.Debug("Set default value: 0");
                    mysubkey.SetValue(METRICS_ENABLED_KEY, 0, RegistryValueKind.DWord);
                    LOG.LogExit();
                    return 0;
                case INITIAL_RUN_KEY:
                    LOG.Debug("Set default value: 1");
                    mysubkey.SetValue(INITIAL_RUN_KEY, 1, RegistryValueKind.DWord);
                    LOG.LogExit();
                    return 1;
                // Reached for any name without a case, including the store link names, after the
                // HKCU subkey has already been created.
                default:
                    LOG.Warning("Invalid key input.");
                    LOG.LogExit();
                    return null;
            }
        }

        /// <summary>
        /// Returns a value of the requested type for int, string and byte[]. The registry value is
        /// used if its runtime type matches; otherwise SetDefaultValue writes and returns a
        /// default. For example, a PORT stored as the string "8080" is not an int, so it is
        /// replaced by GetDefaultPort's result, which is written back as a DWORD.
        /// </summary>
        private object GetQuickControlData(string key, Type type)
        {
            LOG.LogEntry();
            LOG.Debug("key = " + key + " Type = " + type.ToString());
            object value = null;
            // Installer values come from HKLM and are only read here.
            if (key == VERSION_KEY || key == BUILD_ID_KEY)
            {
                value = GetFromRegistry(key, QUICKCONTROL_INSTALLER_SUBKEY, Registry.LocalMachine);
            }
            else if (key == GOOGLEPLAY_KEY || key == APPLESTORE_KEY)
            {
                value = GetFromRegistry(key, QUICKCONTROL_INSTALLER_SUBKEY, Registry.LocalMachine);
            }
            else
            {
                // Every other name is a per-user setting under HKCU.
                value = GetFromRegistry(key, QUICKCONTROL_SUBKEY, Registry.CurrentUser);
            }
            // RegistryKey.GetValue returns int for DWORD, string for REG_SZ and byte[] for
            // REG_BINARY, so this check also catches values stored with the wrong kind.
            if (value == null || value.GetType() != type)
            {
                value = SetDefaultValue(key);
            }
            // Still null only when no default could be made; a type-appropriate empty value is
            // then substituted so the callers' casts succeed.
            if (value == null)
            {
                LOG.Error("Set default value failure." + Environment.NewLine + "Key=" + key + Environment.NewLine + " value type=" + type.ToString());
                // Error is raised with no arguments, once for each value that fell back, and only
                // if a handler is attached.
                if (Error != null)
                {
                    Error();
                }
                // Any other requested type stays null, so callers must ask only for int, string or
                // byte[].
                if (type == typeof(int))
                {
                    value = 0;
                }
                else if (type == typeof(string))
                {
                    value = string.Empty;
                }
                else if (type == typeof(byte[]))
                {
                    value = new byte[] { };
                }
            }
            if (value != null)
            {
                LOG.Debug("return value:" + value.ToString());
            }
            LOG.LogExit();
            return value;
        }

        /// <summary>
        /// Opens the subkey read-only, reads one value and closes it. A missing subkey or value
        /// yields null rather than an exception, and callers treat null as not configured.
        /// </summary>
        private object GetFromRegistry(string keyname, string subkey, RegistryKey regkey)
        {
            LOG.LogEntry();
            object value = null;
            if (keyname == null || subkey == null || regkey == null)
            {
                return value;
            }
            LOG.Debug("keyname = " + keyname + " subkey = " + subkey + " regkey = " + regkey.ToString());
            RegistryKey rkey = regkey.OpenSubKey(subkey);
            if (rkey != null)
            {
                value = rkey.GetValue(keyname);
                rkey.Close();
            }
            else
            {
                LOG.Warning("Opening registry failure");
            }
            LOG.LogExit();
            return value;
        }

        /// <summary>
        /// Writes only the known user settings. The DWORD names must come with an int and PASSWORD
        /// with a byte[]; any other name or type is logged and ignored without a write.
        /// </summary>
        private void SetToRegistry(string keyname, object value)
        {
            if (keyname == null || value == null)
            {
                return;
            }
            RegistryValueKind kind;
            if (keyname == QUICKCONTROL_ENABLED_KEY
                || keyname == PORT_KEY
                || keyname == CONNECTIONSTATUS_KEY
                || keyname == PASSWORD_LENGTH_KEY
                || keyname == METRICS_ENABLED_KEY
                || keyname == INITIAL_RUN_KEY)
            {
                // The password length is kept out of the debug log, and the password bytes take
                // the other branch, so they never reach this line either.
                if (keyname != PASSWORD_LENGTH_KEY)
                {
                    LOG.Debug("keyname = " + keyname + " value = " + value.ToString());
                }
                kind = RegistryValueKind.DWord;
                if (value.GetType() != typeof(int))
                {
                    LOG.Warning("Invalid value. Object type should be " + typeof(int).ToString());
                    return;
                }
            }
            else if (keyname == PASSWORD_KEY)
            {
                kind = RegistryValueKind.Binary;
                if (value.GetType() != typeof(byte[]))
                {
                    LOG.Warning("Invalid value. Object type should be " + typeof(byte[]).ToString());
                    return;
                }
            }
            else
            {
                LOG.Warning("Invalid key input.");
                return;
            }
            // Created on demand, so a write succeeds even before any default has been stored.
            RegistryKey rkey = Registry.CurrentUser.CreateSubKey(QUICKCONTROL_SUBKEY);
            rkey.SetValue(keyname, value, kind);
            rkey.Close();
        }

        /// <summary>
        /// Loads version and build ID from the installer subkey into the cached fields; missing
        /// values become empty strings.
        /// </summary>
        public void GetProductInfo()
        {
            _Version = (string)GetQuickControlData(VERSION_KEY, typeof(string));
            _Build_ID = (string)GetQuickControlData(BUILD_ID_KEY, typeof(string));
        }

        /// <summary>
        /// Loads both store links into the cached fields; a missing link raises Error and is cached
        /// as an empty string.
        /// </summary>
        public void GetAppLinks()
        {
            _GooglePlay_Link = (string)GetQuickControlData(GOOGLEPLAY_KEY, typeof(string));
            _AppleStore_Link = (string)GetQuickControlData(APPLESTORE_KEY, typeof(string));
        }

        /// <summary>
        /// Refreshes the policy fields first, then the host name and the cached user settings. Each
        /// DWORD is turned into a bool where any nonzero value means true, so 0 gives false and 2
        /// gives true.
        /// </summary>
        public void GetData()
        {
            LOG.LogEntry();
            // The policy results are kept in their own fields and do not overwrite the user values
            // loaded below.
            ReadGroupPolicy();
            // MachineName
            _MachineName = Dns.GetHostName();
            // QuickControl_Enabled
            _QuickControl_Enabled = Convert.ToBoolean((int)GetQuickControlData(QUICKCONTROL_ENABLED_KEY, typeof(int)));
            // Password
            _Password = PasswordDecryption((byte[])GetQuickControlData(PASSWORD_KEY, typeof(byte[])));
            // Metrics
            _Metrics_Enabled = Convert.ToBoolean((int)GetQuickControlData(METRICS_ENABLED_KEY, typeof(int)));
            // Initial run flag
            _Initial_Run = Convert.ToBoolean((int)GetQuickControlData(INITIAL_RUN_KEY, typeof(int)));
            LOG.LogExit();
        }

        /// <summary>
        /// Reads four administrator values from the HKLM policies subkey, and each counts only if
        /// it is present as a DWORD. Otherwise the field falls back: the enabled switches become
        /// true, metrics becomes NOT_CONFIGURED, and the policy port keeps whatever it held before.
        /// </summary>
        private void ReadGroupPolicy()
        {
            LOG.LogEntry();
            // QuickControl_Enabled_ByGP
            object value = GetFromRegistry(QUICKCONTROL_ENABLED_KEY,
                QUICKCONTROL_POLICY_SUBKEY, Registry.LocalMachine);
            if (value != null && value.GetType() == typeof(int))
            {
                _QuickControl_Enabled_ByGP = Convert.ToBoolean((int)value);
                LOG.Debug("QuickControl enabled status by Gourp Policy = " + _QuickControl_Enabled_ByGP.ToString());
            }
            else
            {
                _QuickControl_Enabled_ByGP = true;
                LOG.Debug("QuickControl enabled status is not configured by Group Policy.");
            }

            // PortEditting_Enabled
            value = GetFromRegistry(PORT_EDITTING_ENABLED_KEY,
                QUICKCONTROL_POLICY_SUBKEY, Registry.LocalMachine);
            if (value != null && value.GetType() == typeof(int))
            {
                _PortEditting_Enabled = Convert.ToBoolean((int)value);
                LOG.Debug("Port editting enabled status by Gourp Policy = " + _PortEditting_Enabled.ToString());
            }
            else
            {
                _PortEditting_Enabled = true;
                LOG.Debug("Port editting enabled status is not configured by Group Policy.");
            }

            // Port Number
            value = GetFromRegistry(PORT_KEY,
                QUICKCONTROL_POLICY_SUBKEY, Registry.LocalMachine);
            if (value != null && value.GetType() == typeof(int))
            {
                _Port_ByGP = (int)value;
            }
            else
            {
                LOG.Debug("Port number is not configured by Group Policy.");
            }

            // Metrics enabled
            value = GetFromRegistry(METRICS_ENABLED_KEY,
                QUICKCONTROL_POLICY_SUBKEY, Registry.LocalMachine);
            if (value != null && value.GetType() == typeof(int))
            {
                // The DWORD is cast straight to the enum, so 0 maps to DISABLED and 1 maps to
                // ENABLED.
                _Metrics_ByGP = (Metrics_Status)(int)value;
                LOG.Debug("Metrics enabled status by Gourp Policy = " + _Metrics_ByGP.ToString());
            }
            else
            {
                _Metrics_ByGP = Metrics_Status.NOT_CONFIGURED;
                LOG.Debug("Metrics enabled status is not configured by Group Policy.");
            }
            LOG.LogExit();
        }

        /// <summary>
        /// Returns the bytes encrypted by PasswordHelper, or an empty array for an empty or null
        /// password or when encryption throws. The result is never null, so the Password setter can
        /// read its Length.
        /// </summary>
        private byte[] PasswordEncryption(string pass)
        {
            byte[] ret = null;
            if (pass != string.Empty && pass != null)
            {
                try
                {
                    ret = PasswordHelper.Encrypt(pass);
                }
                catch (Exception ex)
                {
                    LOG.Error("Password encryption failure." + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                    ret = new byte[] { };
                }
            }
            if (ret == null)
            {
                ret = new byte[] { };
            }
            return ret;
        }

        /// <summary>
        /// Mirrors PasswordEncryption: null or empty input, a thrown exception or a null result all
        /// give an empty string, so a stored value that fails to decrypt shows as no password.
        /// </summary>
        private string PasswordDecryption(byte[] pass)
        {
            string ret = string.Empty;
            if (pass != null && pass.Length != 0)
            {
                try
                {
                    ret = PasswordHelper.Decrypt(pass);
                }
                catch (Exception ex)
                {
                    LOG.Error("Password decryption failure." + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                    ret = string.Empty;
                }
            }
            if (ret == null)
            {
                ret = string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Pairs a network interface's Id with one of its IPv4 addresses; an adapter with two IPv4
        /// addresses yields two entries with the same GUID.
        /// </summary>
        private struct AdapterInfo
        {
            public string GUID;
            public string IPAddress;
        }
        /// <summary>
        /// Picks the IPv4 address of an adapter whose WMI Win32_NetworkAdapter entry has a
        /// PNPDeviceID beginning with "PCI". Entries are matched by comparing the WMI GUID with
        /// NetworkInterface.Id. The first match in WMI enumeration order wins, and an empty string
        /// means none matched.
        /// </summary>
        private string GetEmbeddedAdapterIPAddress(List<AdapterInfo> adapters)
        {
            LOG.LogEntry();
            if (adapters == null)
            {
                LOG.Warning("There is no adapter in List.");
                LOG.LogExit();
                return string.Empty;
            }
            foreach (AdapterInfo info in adapters)
            {
                LOG.Debug("Adapter IP Address: " + info.IPAddress);
            }

            // The query lists every adapter, including ones NetworkInterface reports as down; only
            // GUIDs present in the given list can match.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_NetworkAdapter"); 
            ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject queryObj in collection)
            {
                foreach (AdapterInfo info in adapters)
                {
                    if ((string)queryObj["GUID"] == info.GUID)
                    {
                        if (!((string)queryObj["PNPDeviceID"]).StartsWith("PCI"))
                        {
                            // Leaves only the inner loop; the next WMI adapter is then checked, so
                            // a non-PCI adapter never ends the search.
                            break;
                        }
                        LOG.Debug("Embedded adapter IP address: " + info.IPAddress);
                        LOG.LogExit();
                        return info.IPAddress;
                    }
                }
            }
            LOG.LogExit();
            return string.Empty;
        }


        private string GetIPAddress()
        {
            LOG.LogEntry();
            var WirelessList = new List<AdapterInfo>();
            var CableList = new List<AdapterInfo>();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            if (adapters == null)
            {
                LOG.Debug("There is no adapter.");
                LOG.LogExit();
                return string.Empty;
            }
            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    UnicastIPAddressInformationCollection UniCast = properties.UnicastAddresses;
                    foreach (UnicastIPAddressInformation uni in UniCast)
                    {
                        // IPv6 addresses are skipped, so an adapter with only IPv6 contributes
                        // nothing.
                        if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                                || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                            {
                                AdapterInfo info = new AdapterInfo();
                                info.IPAddress = uni.Address.ToString();
                                info.GUID = adapter.Id;
                                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                                {
                                    WirelessList.Add(info);
                                }
                                else
                                {
                                    CableList.Add(info);
                                }
                            }
                        }
                    }
                }
            }


            string ret = string.Empty;
            // The Ethernet list is used only when no wireless address was found.
            if (WirelessList.Count != 0)
            {
                LOG.Debug("WiFi is connected");
                ret = GetEmbeddedAdapterIPAddress(WirelessList);
                if (ret == string.Empty)
                {
                    LOG.Debug("There is no embedded WiFi adapter."+Environment.NewLine
                        +"First adpter will be selected." + Environment.NewLine
                        +"IP Address:" + WirelessList[0].IPAddress);
                    // The list order follows GetAllNetworkInterfaces and then each adapter's
                    // unicast address order.
                    ret = WirelessList[0].IPAddress;
                }
            }
            else if (CableList.Count != 0)
            {
                LOG.Debug("Ethernet is connected");
                ret = GetEmbeddedAdapterIPAddress(CableList);
                if (ret == string.Empty)
                {
                    LOG.Debug("There is no embedded Ethernet adapter."+Environment.NewLine
                        +"First adpter will be selected." + Environment.NewLine 
                        + "IP Address:" + CableList[0].IPAddress);
                    ret = CableList[0].IPAddress;
                }
            }
            else
            {
                LOG.Debug("There is no connected adapter.");
            }
            LOG.LogExit();
            return ret;
        }

        /// <summary>
        /// Finds the up Wi-Fi or Ethernet adapter that owns the given IPv4 address and formats its
        /// 6-byte physical address as colon-separated upper-case hex pairs. For example, bytes 00
        /// 1A 2B 3C 4D 5E become "00:1A:2B:3C:4D:5E". No match, including an empty ip, gives an
        /// empty string.
        /// </summary>
        private string GetMacAddress(string ip)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            if (adapters == null)
            {
                LOG.Debug("There is no adapter.");
                LOG.LogExit();
                return string.Empty;
            }
            foreach (NetworkInterface adapter in adapters)
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    UnicastIPAddressInformationCollection UniCast = properties.UnicastAddresses;
                    foreach (UnicastIPAddressInformation uni in UniCast)
                    {
                        if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                                || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                            {
                                if (uni.Address.ToString() == ip)
                                {
                                    byte[] bytes = adapter.GetPhysicalAddress().GetAddressBytes();
                                    // A physical address of any other length ends the search
                                    // through this adapter's addresses, and the loop moves on to
                                    // the next adapter.
                                    if (bytes.Length != 6)
                                    {
                                        break;
                                    }
                                    string result = string.Empty;
                                    // The first five bytes each get a trailing colon and the sixth
                                    // is appended alone, so the string does not end with a colon.
                                    for (int i = 0; i < 5; i++)
                                    {
                                        result += (bytes[i].ToString("X2") + ":");
                                    }
                                    result += bytes[5].ToString("X2");
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The values match the DWORD stored under the policy METRICS_ENABLED name; NOT_CONFIGURED
        /// is assigned when that value is absent or is not a DWORD.
        /// </summary>
        public enum Metrics_Status
        {
            DISABLED = 0,
            ENABLED = 1,
            NOT_CONFIGURED = 2,
        }

        /// <summary>
        /// Variables wrapper.
        /// </summary>

        public event DataManagerEventHandler Error;
        public string Version
        {
            get { return _Version; }
        }

        public string Build_ID
        {
            get { return _Build_ID; }
        }

        public string GooglePlay_Link
        {
            get { return _GooglePlay_Link; }
        }

        public string AppleStore_Link
        {
            get { return _AppleStore_Link; }
        }

        public bool QuickControl_Enabled_ByGP
        {
            get { return _QuickControl_Enabled_ByGP; }
        }

        /// <summary>
        /// Get returns the value cached by GetData; set stores true as 1 and false as 0 in HKCU.
        /// </summary>
        public bool QuickControl_Enabled
        {
            get
            {
                return _QuickControl_Enabled;
            }
            set
            {
                _QuickControl_Enabled = value;
                SetToRegistry(QUICKCONTROL_ENABLED_KEY, Convert.ToInt32(value));
            }
        }

        public string MachineName
        {
            get { return _MachineName; }
        }

        /// <summary>
        /// Runs the full adapter enumeration and WMI query on every read; the field only keeps the
        /// last result.
        /// </summary>
        public string IPAddress
        {
            get
            {
                _IPAddress = GetIPAddress();
                return _IPAddress;
            }
        }

        /// <summary>
        /// Reads IPAddress first, so each read enumerates the adapters twice and returns the MAC of
        /// the address GetIPAddress chooses at that moment.
        /// </summary>
        public string MacAddres
        {
            get
            {
                _MacAddress = GetMacAddress(IPAddress);
                return _MacAddress;
            }
        }

        /// <summary>
        /// Set encrypts before storing; the length written is the encrypted byte count, which is 0
        /// for an empty password.
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set
            {
                _Password = value;
                byte[] passencrypt = PasswordEncryption(value);
                SetToRegistry(PASSWORD_KEY, passencrypt);
                SetToRegistry(PASSWORD_LENGTH_KEY, passencrypt.Length);
            }
        }

        public bool PortEditting_Enabled
        {
            get { return _PortEditting_Enabled; }
        }

        /// <summary>
        /// Get reads HKCU each time, and a missing value starts the free-port search and writes the
        /// result. Set writes without checking availability or the policy port.
        /// </summary>
        public int Port
        {
            get
            {
                _Port = (int)GetQuickControlData(PORT_KEY, typeof(int));
                return _Port;
            }
            set
            {
                _Port = value;
                SetToRegistry(PORT_KEY, value);
            }
        }

        public int Port_ByGP
        {
            get { return _Port_ByGP; }
        }

        /// <summary>
        /// Read from HKCU on every get rather than from the cache, so changes made outside this
        /// instance show up on the next read.
        /// </summary>
        public bool ConnectionStatus
        {
            get
            {
                _ConnectionStatus = Convert.ToBoolean((int)GetQuickControlData(CONNECTIONSTATUS_KEY, typeof(int)));
                return _ConnectionStatus;
            }
            set
            {
                _ConnectionStatus = value;
                SetToRegistry(CONNECTIONSTATUS_KEY, Convert.ToInt32(value));
            }
        }

        /// <summary>
        /// A missing or wrongly typed value is created as 0 on first read.
        /// </summary>
        public int Connection_Type
        {
            get
            {
                _Connection_Type = (int)GetQuickControlData(CONNECTION_TYPE_KEY, typeof(int));
                return _Connection_Type;
            }
        }

        /// <summary>
        /// A missing value is created as an empty string on first read.
        /// </summary>
        public string Connected_Device
        {
            get
            {
                _Connected_Device = (string)GetQuickControlData(CONNECTED_DEVICE_KEY, typeof(string));
                return _Connected_Device;
            }
        }

        /// <summary>
        /// Get returns the value cached by GetData; set writes 1 or 0.
        /// </summary>
        public bool Metrics_Enabled
        {
            get { return _Metrics_Enabled; }
            set
            {
                _Metrics_Enabled = value;
                SetToRegistry(METRICS_ENABLED_KEY, Convert.ToInt32(value));
            }
        }

        public Metrics_Status Metrics_ByGP
        {
            get { return _Metrics_ByGP; }
        }

        /// <summary>
        /// Get returns the flag cached by GetData; set writes 1 or 0 to HKCU.
        /// </summary>
        public bool Initial_Run
        {
            get
            {
                return _Initial_Run;
            }
            set
            {
                _Initial_Run = value;
                SetToRegistry(INITIAL_RUN_KEY, Convert.ToInt32(value));
            }
        }
    }
}
