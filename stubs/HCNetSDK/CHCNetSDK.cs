// Stand-in for the camera vendor's network SDK, which cannot be had here. It holds only the
// constants, structures, enum, delegate and functions that LprConnector uses, and does their work
// over HTTP against the camera stand-in in stubs/Camera instead of through the vendor's native
// library. The layouts and codes are this stand-in's own and match no real device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace LprConnector
{
    public class CHCNetSDK
    {
        #region constants

        public const int MAX_CHANNUM = 16;
        public const int MAX_DISKNUM = 16;
        public const int MAX_CHANNUM_V30 = 64;
        public const int MAX_DISKNUM_V30 = 32;

        // Message codes of the alarms; they differ from the raw codes that LprConnector matches.
        public const int COMM_ALARM = 0x3001;
        public const int COMM_ALARM_V30 = 0x3002;
        public const int COMM_ALARM_RULE = 0x3003;
        public const int COMM_UPLOAD_PLATE_RESULT = 0x3004;
        public const int COMM_ITS_PLATE_RESULT = 0x3005;
        public const int COMM_ALARM_PDC = 0x3006;
        public const int COMM_ITS_PARK_VEHICLE = 0x3007;
        public const int COMM_ALARM_ACS = 0x3008;
        public const int COMM_ID_INFO_ALARM = 0x3009;

        // Codes that NET_DVR_GetLastError returns.
        private const uint ERROR_NOT_STARTED = 1;
        private const uint ERROR_LOGIN_REFUSED = 2;
        private const uint ERROR_NO_ANSWER = 3;
        private const uint ERROR_BAD_HANDLE = 4;
        private const uint ERROR_FILE = 5;

        #endregion

        #region structures

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_ALARMER
        {
            public int lUserID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string sDeviceIP;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_ALARMINFO
        {
            public uint dwAlarmType;
            public uint dwAlarmInputNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNUM)]
            public uint[] dwAlarmRelateChannel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNUM)]
            public uint[] dwChannel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DISKNUM)]
            public uint[] dwDiskNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_ALARMINFO_V30
        {
            public uint dwAlarmType;
            public uint dwAlarmInputNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNUM_V30)]
            public byte[] byAlarmRelateChannel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNUM_V30)]
            public byte[] byChannel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DISKNUM_V30)]
            public byte[] byDiskNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_IPADDR
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string sIpV4;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_DEV_INFO
        {
            public NET_DVR_IPADDR struDevIP;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_TIME
        {
            public uint dwYear;
            public uint dwMonth;
            public uint dwDay;
            public uint dwHour;
            public uint dwMinute;
            public uint dwSecond;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_TIME_EX
        {
            public ushort wYear;
            public byte byMonth;
            public byte byDay;
            public byte byHour;
            public byte byMinute;
            public byte bySecond;
            public ushort wMilliSec;
        }

        public enum VCA_RULE_EVENT_TYPE_EX : ushort
        {
            ENUM_VCA_EVENT_TRAVERSE_PLANE = 1,
            ENUM_VCA_EVENT_ENTER_AREA = 2,
            ENUM_VCA_EVENT_EXIT_AREA = 3,
            ENUM_VCA_EVENT_INTRUSION = 4
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_POINT
        {
            public float fX;
            public float fY;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_POLYGON
        {
            public uint dwPointNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public NET_VCA_POINT[] struPos;
        }

        /// <summary>
        /// This structure has no fields in this stub, unlike the vendor's SDK, where it holds the
        /// rule's line.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_TRAVERSE_PLANE
        {
        }

        /// <summary>
        /// This structure has no fields in this stub, unlike the vendor's SDK, where it holds the
        /// rule's region.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_AREA
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_INTRUSION
        {
            public NET_VCA_POLYGON struRegion;
        }

        /// <summary>
        /// The rule's event parameters: a block that is read as NET_VCA_TRAVERSE_PLANE,
        /// NET_VCA_AREA or NET_VCA_INTRUSION, and is larger than each of them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_EVENT_UNION
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byRes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_RULE_INFO
        {
            public ushort wEventTypeEx;
            public NET_VCA_EVENT_UNION uEventParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_TARGET_INFO
        {
            public uint dwID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_RULE_ALARM
        {
            public uint dwAbsTime;
            public NET_VCA_DEV_INFO struDevInfo;
            public NET_VCA_RULE_INFO struRuleInfo;
            public NET_VCA_TARGET_INFO struTargetInfo;
            public uint dwPicDataLen;
            public IntPtr pImage;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PLATE_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] sLicense;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_VEHICLE_INFO
        {
            public uint dwIndex;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PLATE_RESULT
        {
            public byte byResultType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byAbsTime;
            public NET_DVR_PLATE_INFO struPlateInfo;
            public NET_DVR_VEHICLE_INFO struVehicleInfo;
            public uint dwPicLen;
            public uint dwPicPlateLen;
            public uint dwFarCarPicLen;
            public IntPtr pBuffer1;
            public IntPtr pBuffer2;
            public IntPtr pBuffer5;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_ITS_PICTURE_INFO
        {
            public uint dwDataLen;
            public byte byType;
            public IntPtr pBuffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_ITS_PLATE_RESULT
        {
            public NET_DVR_TIME_EX struSnapFirstPicTime;
            public NET_DVR_PLATE_INFO struPlateInfo;
            public NET_DVR_VEHICLE_INFO struVehicleInfo;
            public uint dwPicNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public NET_ITS_PICTURE_INFO[] struPicInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct UNION_STATFRAME
        {
            public uint dwRelativeTime;
            public uint dwAbsTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct UNION_STATTIME
        {
            public NET_DVR_TIME tmStart;
            public NET_DVR_TIME tmEnd;
        }

        /// <summary>
        /// The people count's statistics: a block that is read as UNION_STATFRAME or
        /// UNION_STATTIME, and is larger than each of them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_STAT_MODE_UNION
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byRes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PDC_ALRAM_INFO
        {
            public byte byMode;
            public NET_DVR_STAT_MODE_UNION uStatModeParam;
            public uint dwEnterNum;
            public uint dwLeaveNum;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_ITS_PARK_VEHICLE
        {
            public byte byParkError;
            public byte byParkingNo;
            public byte byLocationStatus;
            public NET_DVR_PLATE_INFO struPlateInfo;
            public uint dwPicNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public NET_ITS_PICTURE_INFO[] struPicInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DIAGNOSIS_UPLOAD
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string sStreamID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string sMonitorIP;
            public uint dwChanIndex;
            public NET_DVR_TIME struCheckTime;
            public byte byResult;
            public byte bySignalResult;
            public byte byBlurResult;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_FACESNAP_RESULT
        {
            public uint dwAbsTime;
            public NET_VCA_DEV_INFO struDevInfo;
            public uint dwBackgroundPicLen;
            public IntPtr pBuffer2;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_FACESNAP_INFO_ALARM
        {
            public uint dwAbsTime;
            public NET_VCA_DEV_INFO struDevInfo;
            public uint dwSnapFacePicLen;
            public IntPtr pBuffer1;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_BLACKLIST_INFO_ALARM
        {
            public uint dwBlackListPicLen;
            public IntPtr pBuffer1;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VCA_FACESNAP_MATCH_ALARM
        {
            public float fSimilarity;
            public NET_VCA_FACESNAP_INFO_ALARM struSnapInfo;
            public NET_VCA_BLACKLIST_INFO_ALARM struBlackListInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_FACE_DETECTION
        {
            public uint dwAbsTime;
            public NET_VCA_DEV_INFO struDevInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_CID_ALARM
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] sCIDCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] sCIDDescribe;
            public NET_DVR_TIME_EX struTriggerTime;
            public byte byReportType;
            public ushort wDefenceNo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_ACS_EVENT_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byCardNo;
            public uint dwCardReaderNo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_ACS_ALARM_INFO
        {
            public uint dwMajor;
            public uint dwMinor;
            public NET_DVR_TIME struTime;
            public NET_DVR_ACS_EVENT_INFO struAcsEventInfo;
            public uint dwPicDataLen;
            public IntPtr pPicData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_ID_CARD_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] byIDNum;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_ID_CARD_INFO_ALARM
        {
            public uint dwMajor;
            public uint dwMinor;
            public NET_DVR_ID_CARD_INFO struIDCardCfg;
            public NET_DVR_TIME_EX struSwipeTime;
            public uint dwPicDataLen;
            public IntPtr pPicData;
            public uint dwCapturePicDataLen;
            public IntPtr pCapturePicData;
            public uint dwFingerPrintDataLen;
            public IntPtr pFingerPrintData;
        }

        /// <summary>
        /// This structure has no fields in this stub, unlike the vendor's SDK, where it carries the
        /// device's details, such as its serial number and channel counts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEVICEINFO_V30
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_SETUPALARM_PARAM
        {
            public uint dwSize;
            public byte byLevel;
            public byte byAlarmInfoType;
            public byte byFaceAlarmDetection;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_JPEGPARA
        {
            public ushort wPicSize;
            public ushort wPicQuality;
        }

        #endregion

        public delegate bool MSGCallBack_V31(int lCommand, ref NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser);

        #region state

        private class Session
        {
            public string Ip;
            public ushort Port;
            public string Login;
            public string Password;
        }

        private class AlarmReader
        {
            public volatile bool Stopped;
            public Thread Thread;
        }

        private static readonly object sync = new object();
        private static bool started;
        private static uint lastError;
        private static uint validIpIndex;
        private static bool validIpEnabled;
        private static int logLevel;
        private static string logDirectory;
        private static bool logAutoDelete;
        private static MSGCallBack_V31 messageCallBack;
        private static IntPtr messageUser;
        private static int nextUserId;
        private static int nextAlarmHandle;
        private static readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        private static readonly Dictionary<int, AlarmReader> alarmReaders = new Dictionary<int, AlarmReader>();

        #endregion

        #region functions

        public static bool NET_DVR_Init()
        {
            lock (sync)
            {
                started = true;
                return true;
            }
        }

        /// <summary>
        /// Stops the SDK: every alarm reader and every session ends, and the ids start again at 0.
        /// </summary>
        public static bool NET_DVR_Cleanup()
        {
            List<AlarmReader> readers;
            lock (sync)
            {
                if (!started) return Fail(ERROR_NOT_STARTED);
                started = false;
                readers = new List<AlarmReader>(alarmReaders.Values);
                alarmReaders.Clear();
                sessions.Clear();
                messageCallBack = null;
                nextUserId = 0;
                nextAlarmHandle = 0;
            }
            foreach (AlarmReader reader in readers) Stop(reader);
            return true;
        }

        public static uint NET_DVR_GetLastError()
        {
            return lastError;
        }

        /// <summary>
        /// Writes this machine's IPv4 addresses into 16-byte slots of strIP and counts them.
        /// </summary>
        public static bool NET_DVR_GetLocalIP(byte[] strIP, ref uint pValidNum, ref bool pEnableBind)
        {
            lock (sync)
            {
                if (!started) return Fail(ERROR_NOT_STARTED);
                Array.Clear(strIP, 0, strIP.Length);
                pValidNum = 0;
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily != AddressFamily.InterNetwork || (pValidNum + 1) * 16 > strIP.Length) continue;
                        byte[] text = Encoding.ASCII.GetBytes(address.Address.ToString());
                        Array.Copy(text, 0, strIP, pValidNum * 16, Math.Min(text.Length, 15));
                        pValidNum++;
                    }
                }
                pEnableBind = validIpEnabled;
                return true;
            }
        }

        /// <summary>
        /// In this stub the index and flag are only stored and nothing reads them, so connections
        /// are not bound to a chosen local address, unlike the vendor's SDK, which binds to the
        /// chosen local IP when bEnableBind is set.
        /// </summary>
        public static bool NET_DVR_SetValidIP(uint dwIPIndex, bool bEnableBind)
        {
            lock (sync)
            {
                if (!started) return Fail(ERROR_NOT_STARTED);
                validIpIndex = dwIPIndex;
                validIpEnabled = bEnableBind;
                return true;
            }
        }

        /// <summary>
        /// In this stub the level, directory and flag are only stored and nothing reads them, so no
        /// log file is ever written, unlike the vendor's SDK, which writes its logs into strLogDir
        /// at the given level.
        /// </summary>
        public static bool NET_DVR_SetLogToFile(int nLogLevel, string strLogDir, bool bAutoDel)
        {
            lock (sync)
            {
                if (!started) return Fail(ERROR_NOT_STARTED);
                logLevel = nLogLevel;
                logDirectory = strLogDir;
                logAutoDelete = bAutoDel;
                return true;
            }
        }

        public static bool NET_DVR_SetDVRMessageCallBack_V31(MSGCallBack_V31 fMessageCallBack, IntPtr pUser)
        {
            lock (sync)
            {
                if (!started) return Fail(ERROR_NOT_STARTED);
                messageCallBack = fMessageCallBack;
                messageUser = pUser;
                return true;
            }
        }

        /// <summary>
        /// Asks the camera to check the login. Returns the new session's user id, or -1.
        /// </summary>
        public static int NET_DVR_Login_V30(string sDVRIP, short wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
        {
            lock (sync)
            {
                if (!started) return FailWith(ERROR_NOT_STARTED, -1);
            }
            Session session = new Session { Ip = sDVRIP, Port = (ushort)wDVRPort, Login = sUserName, Password = sPassword };
            try
            {
                Get(session, "/sdk/login", 5000).Close();
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                return FailWith(response != null && response.StatusCode == HttpStatusCode.Unauthorized ? ERROR_LOGIN_REFUSED : ERROR_NO_ANSWER, -1);
            }
            lock (sync)
            {
                if (!started) return FailWith(ERROR_NOT_STARTED, -1);
                int userId = nextUserId++;
                sessions[userId] = session;
                // lpDeviceInfo is left as it was passed in this stub, unlike the vendor's SDK,
                // which fills it with the device's details on a successful login.
                return userId;
            }
        }

        public static bool NET_DVR_Logout(int iUserID)
        {
            lock (sync)
            {
                if (!started) return Fail(ERROR_NOT_STARTED);
                return sessions.Remove(iUserID) || Fail(ERROR_BAD_HANDLE);
            }
        }

        /// <summary>
        /// Starts a reader that long-polls the session's camera for alarms and hands each one to
        /// the message callback. Returns the reader's handle, or -1.
        /// </summary>
        public static int NET_DVR_SetupAlarmChan_V41(int lUserID, ref NET_DVR_SETUPALARM_PARAM lpSetupParam)
        {
            lock (sync)
            {
                if (!started) return FailWith(ERROR_NOT_STARTED, -1);
                Session session;
                if (!sessions.TryGetValue(lUserID, out session)) return FailWith(ERROR_BAD_HANDLE, -1);
                // lpSetupParam is ignored in this stub, so its level, alarm info type and face
                // detection settings change nothing, unlike the vendor's SDK, which arms the alarm
                // channel according to them.
                AlarmReader reader = new AlarmReader();
                reader.Thread = new Thread(() => ReadAlarms(reader, lUserID, session)) { IsBackground = true };
                reader.Thread.Start();
                int handle = nextAlarmHandle++;
                alarmReaders[handle] = reader;
                return handle;
            }
        }

        public static bool NET_DVR_CloseAlarmChan_V30(int lAlarmHandle)
        {
            AlarmReader reader;
            lock (sync)
            {
                if (!started) return Fail(ERROR_NOT_STARTED);
                if (!alarmReaders.TryGetValue(lAlarmHandle, out reader)) return Fail(ERROR_BAD_HANDLE);
                alarmReaders.Remove(lAlarmHandle);
            }
            Stop(reader);
            return true;
        }

        /// <summary>
        /// This stand-in starts no listeners, so no handle is known to it.
        /// </summary>
        public static bool NET_DVR_StopListen_V30(int lListenHandle)
        {
            lock (sync)
            {
                return Fail(started ? ERROR_BAD_HANDLE : ERROR_NOT_STARTED);
            }
        }

        /// <summary>
        /// Fetches a JPEG from the session's camera and writes it to sPicFileName.
        /// </summary>
        public static bool NET_DVR_CaptureJPEGPicture(int lUserID, int lChannel, ref NET_DVR_JPEGPARA lpJpegPara, string sPicFileName)
        {
            Session session;
            lock (sync)
            {
                if (!started) return Fail(ERROR_NOT_STARTED);
                if (!sessions.TryGetValue(lUserID, out session)) return Fail(ERROR_BAD_HANDLE);
            }
            byte[] picture;
            try
            {
                // lpJpegPara is ignored in this stub and the request carries only the channel,
                // unlike the vendor's SDK, which captures at the picture size and quality it
                // holds.
                picture = ReadAll(Get(session, "/sdk/snapshot.jpg?channel=" + lChannel, 5000));
            }
            catch (WebException)
            {
                return Fail(ERROR_NO_ANSWER);
            }
            try
            {
                File.WriteAllBytes(sPicFileName, picture);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return Fail(ERROR_FILE);
            }
        }

        #endregion

        #region helpers

        private static bool Fail(uint error)
        {
            return FailWith(error, false);
        }

        private static T FailWith<T>(uint error, T result)
        {
            lastError = error;
            return result;
        }

        private static HttpWebResponse Get(Session session, string pathAndQuery, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + session.Ip + ":" + session.Port + pathAndQuery);
            request.Proxy = null;
            request.Timeout = timeout;
            request.Headers[HttpRequestHeader.Authorization] =
                "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(session.Login + ":" + session.Password));
            return (HttpWebResponse)request.GetResponse();
        }

        private static byte[] ReadAll(HttpWebResponse response)
        {
            using (response)
            using (MemoryStream body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }

        private static void Stop(AlarmReader reader)
        {
            reader.Stopped = true;
            if (reader.Thread != Thread.CurrentThread) reader.Thread.Join();
        }

        private static void ReadAlarms(AlarmReader reader, int userId, Session session)
        {
            while (!reader.Stopped)
            {
                byte[] alarm;
                try
                {
                    HttpWebResponse response = Get(session, "/sdk/alarms", 10000);
                    alarm = response.StatusCode == HttpStatusCode.OK ? ReadAll(response) : null;
                    response.Close();
                }
                catch (WebException)
                {
                    Thread.Sleep(200);
                    continue;
                }
                if (alarm != null && !reader.Stopped) Deliver(alarm, userId, session.Ip);
            }
        }

        /// <summary>
        /// An alarm arrives as its message code, the structure's length and bytes, then the number
        /// of pictures and, for each, the offset of its pointer field in the structure, its length
        /// and its bytes. The structure is copied to unmanaged memory with each pointer field set
        /// to a copy of its picture, handed to the callback, then freed.
        /// </summary>
        private static void Deliver(byte[] alarm, int userId, string ip)
        {
            BinaryReader data = new BinaryReader(new MemoryStream(alarm));
            int command = data.ReadInt32();
            int length = data.ReadInt32();
            List<IntPtr> blocks = new List<IntPtr>();
            try
            {
                IntPtr info = Marshal.AllocHGlobal(length);
                blocks.Add(info);
                Marshal.Copy(data.ReadBytes(length), 0, info, length);
                for (int pictures = data.ReadInt32(); pictures > 0; pictures--)
                {
                    int offset = data.ReadInt32();
                    byte[] picture = data.ReadBytes(data.ReadInt32());
                    IntPtr copy = Marshal.AllocHGlobal(picture.Length);
                    blocks.Add(copy);
                    Marshal.Copy(picture, 0, copy, picture.Length);
                    Marshal.WriteIntPtr(info, offset, copy);
                }
                NET_DVR_ALARMER alarmer = new NET_DVR_ALARMER { lUserID = userId, sDeviceIP = ip };
                MSGCallBack_V31 callBack = messageCallBack;
                if (callBack != null) callBack(command, ref alarmer, info, (uint)length, messageUser);
            }
            finally
            {
                foreach (IntPtr block in blocks) Marshal.FreeHGlobal(block);
            }
        }

        #endregion
    }
}
