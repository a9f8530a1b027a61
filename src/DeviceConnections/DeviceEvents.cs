/*
 * Declares what drivers and hosts share: the device-type and error enums, the three handler
 * signatures used by DeviceConnection's notification fields, and the argument class each signature
 * carries. Every argument property has a private setter, so an argument object keeps the values
 * its constructor received, which are not checked.
 */
using System;

namespace DeviceConnections
{
    /// <summary>
    /// DevicesType and TimeTrackDevicesType have the same two members with the same values, 0 and
    /// 1, but are distinct types; moving a value from one to the other needs a cast.
    /// </summary>
    public enum DevicesType
    {
        Lpr,
        LicensePlatesRecognizer
    }

    public enum TimeTrackDevicesType
    {
        Lpr,
        LicensePlatesRecognizer
    }

    /// <summary>
    /// Declaration order fixes the values 0 to 4. LPREC_ERROR_CONNECTING, at 0, is what any unset
    /// LastError field holds.
    /// </summary>
    public enum LastError
    {
        LPREC_ERROR_CONNECTING,
        LPREC_ERROR_DISCONNECTING,
        LPREC_ERROR_RESTARTING,
        LPREC_ERROR_UPLOAD_SCHEDULES,
        LPREC_ERROR_OTHER
    }

    public delegate void LprPlateEventHandler(object sender, LprPlateReceived e);

    public delegate void CountPeopleEventHandler(object sender, CountPeopleReceived e);

    public delegate void DeviceConnErrorEventHandler(object sender, DeviceConnErrorEventArgs e);

    /// <summary>
    /// A plate read by a device, with the snapshot taken for it.
    /// </summary>
    public class LprPlateReceived : EventArgs
    {
        /// <summary>
        /// picturePath is stored as given; nothing here checks that it names an existing file or
        /// that plate is non-empty.
        /// </summary>
        public LprPlateReceived(string idDevice, string plate, string name, string picturePath, string ip)
        {
            IdDevice = idDevice;
            Plate = plate;
            Name = name;
            PicturePath = picturePath;
            Ip = ip;
        }

        public string IdDevice { get; private set; }
        public string Plate { get; private set; }
        public string Name { get; private set; }
        public string PicturePath { get; private set; }
        public string Ip { get; private set; }
    }

    /// <summary>
    /// A people count sent by a device. Type is 0 for a single frame and 1 for a period.
    /// </summary>
    public class CountPeopleReceived : EventArgs
    {
        /// <summary>
        /// The positional order here is idDevice, information, name, which differs from the
        /// idDevice, name order of the other two classes. Passing name second by position would
        /// swap the device name into Information.
        /// </summary>
        public CountPeopleReceived(string idDevice, string information, string name, int numberEntries, int numberExits,
                                   int type, string ip)
        {
            IdDevice = idDevice;
            Information = information;
            Name = name;
            NumberEntries = numberEntries;
            NumberExits = numberExits;
            Type = type;
            Ip = ip;
        }

        public string IdDevice { get; private set; }
        public string Information { get; private set; }
        public string Name { get; private set; }
        public int NumberEntries { get; private set; }
        public int NumberExits { get; private set; }
        public int Type { get; private set; }
        public string Ip { get; private set; }
    }

    /// <summary>
    /// A failed operation on a device.
    /// </summary>
    public class DeviceConnErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Date is whatever time the raiser passes in; this class does not stamp the moment itself.
        /// </summary>
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string error)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Date = date;
            Error = error;
        }

        public string IdDevice { get; private set; }
        public string Name { get; private set; }
        public string Ip { get; private set; }
        public DateTime Date { get; private set; }
        public string Error { get; private set; }
    }
}
