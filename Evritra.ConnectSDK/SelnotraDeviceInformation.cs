/*
 * Holds Wi-Fi connection details for a device: SSID, MAC address, PIN and WPS method. Each getter
 * returns its backing field unchanged, because the null and NONE checks lead to the same value on
 * both branches. An unset string therefore reads as null, and an unset WPS method as NONE.
 */
using System;

namespace Evritra.ConnectSDK
{
    /// <summary>
    /// Evritra Connect PForm Object
    /// </summary>
    public sealed class SelnotraDeviceInformation
    {
        private string _ssid;
        private string _macaddress;
        /// <summary>
        /// Its default value is 0, which is NONE, so a new instance reports NONE until it is set.
        /// </summary>
        private SelnotraWPSType _wpsmethod;
        private string _pin;
        /// <summary>
        /// SSID
        /// </summary>
        public string SSID
        {
            get
            {
                if (_ssid == null)
                    return null;
                else
                    return _ssid;
            }
            set
            {
                // The setters store any value, including null or empty strings, without checks.
                _ssid = value;
            }
        }
        /// <summary>
        /// mac address
        /// </summary>
        public string MacAddress
        {
            get
            {
                if (_macaddress == null)
                    return null;
                else
                    return _macaddress;
            }
            set
            {
                _macaddress = value;
            }
        }
        /// <summary>
        /// PIN
        /// </summary>
        public string PIN
        {
            get
            {
                if (_pin == null)
                    return null;
                else
                    return _pin;
            }
            set
            {
                _pin = value;
            }
        }
        /// <summary>
        /// WPS Method
        /// </summary>
        public SelnotraWPSType WPSMethod
        {
            get
            {
                // Both branches yield the field's value, so this getter behaves as a plain read.
                if (_wpsmethod == SelnotraWPSType.NONE)
                    return SelnotraWPSType.NONE;
                else
                    return _wpsmethod;
            }
            set
            {
                _wpsmethod = value;
            }
        }
    }

    /// <summary>
    /// WPS configuration methods stored as ushort; NONE (0) is the default of an unset field.
    /// </summary>
    public enum SelnotraWPSType : ushort
    {
        NONE = 0,
        LABEL = 1,
        PUSH_BUTTON = 2
    }
}
