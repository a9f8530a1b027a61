/*
 * Connects to a network camera through the CHCNetSDK native library, logs in, arms an alarm
 * channel, and turns the alarms the device pushes back into log lines, saved picture files and the
 * base class's LprPlate and CountPeople events. The constructor initialises the SDK and registers
 * one callback for the whole process. ConnectEthernet logs in and records the connector in a
 * static map keyed by SDK user id. MsgCallback_V31 finds the alarm's owner in that map and hands
 * it to AlarmMessageHandle, which marshals the native buffer as the struct for that command and
 * calls one Process method. Disconnect disarms, logs out, drops the map entry and cleans up the
 * SDK once the map is empty; door opening goes over HTTP instead of the SDK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using DeviceConnections;
using System.Data;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using AccessUtils;
using System.Configuration;

namespace LprConnector
{
    /// <summary>
    /// Each instance serves one device. Overrides whose body is a lone throw inside a try always
    /// land in their catch block. Each such call sets _lastError, fills _lastErrorString from
    /// GetStringFromLastError and raises ErrorConnectingDevice before it returns the value written
    /// in that catch.
    /// </summary>
    public class LprConnector : DeviceConnection
    {
        #region private properties
        /// <summary>
        /// Holds the code from NET_DVR_GetLastError after this instance's most recent failed SDK
        /// call. It is written and logged, and no branch reads it.
        /// </summary>
        uint iLastErr = 0;
        /// <summary>
        /// SDK login handle. It is -1 until ConnectEthernet succeeds and then holds the id
        /// NET_DVR_Login_V30 returned. It is also the key into m_connectors and the index into
        /// m_lAlarmHandle. PlateReceived and ScreenShot pass it to the JPEG capture call, so a
        /// capture before login passes -1.
        /// </summary>
        int m_lUserID = -1;
        /// <summary>
        /// Result of NET_DVR_Init in the constructor. When it is false, the constructor stops
        /// before any other SDK setup.
        /// </summary>
        bool m_bInitSDK = false;
        /// <summary>
        /// Local address text read from the SDK in the constructor. It stays null when the SDK
        /// reports no valid addresses or when the read call fails.
        /// </summary>
        string ipDestination = null;
        int iListenHandle = -1;
        /// <summary>
        /// Alarm channel handles indexed by SDK user id, so a user id has to be below 200 to have a
        /// slot. After a successful NET_DVR_Init the constructor sets every slot to -1.
        /// ConnectEthernet stores the arming result in the slot for m_lUserID, and Disconnect
        /// closes that handle only when it is non-negative.
        /// </summary>
        int[] m_lAlarmHandle = new int[200];

        /// <summary>
        /// Holds the delegate passed to the SDK (see the constructor). The SDK keeps one callback
        /// for the whole process, so the delegate is shared by every connector.
        /// </summary>
        static CHCNetSDK.MSGCallBack_V31 m_falarmData_V31 = null;

        /// <summary>
        /// The connected connectors by SDK user id. MsgCallback_V31 hands each alarm to the
        /// connector that owns the alarm's user id.
        /// </summary>
        static readonly Dictionary<int, LprConnector> m_connectors = new Dictionary<int, LprConnector>();

        /// <summary>
        /// Scratch copies of union payloads decoded by ProcessCommAlarm_RULE and
        /// ProcessCommAlarm_PDC. Each matching alarm overwrites them on the SDK callback thread, so
        /// they hold only the latest alarm of that kind.
        /// </summary>
        CHCNetSDK.NET_VCA_TRAVERSE_PLANE m_struTraversePlane = new CHCNetSDK.NET_VCA_TRAVERSE_PLANE();
        CHCNetSDK.NET_VCA_AREA m_struVcaArea = new CHCNetSDK.NET_VCA_AREA();
        CHCNetSDK.NET_VCA_INTRUSION m_struIntrusion = new CHCNetSDK.NET_VCA_INTRUSION();
        CHCNetSDK.UNION_STATFRAME m_struStatFrame = new CHCNetSDK.UNION_STATFRAME();
        CHCNetSDK.UNION_STATTIME m_struStatTime = new CHCNetSDK.UNION_STATTIME();

        #endregion 
        #region constructor

        /// <summary>
        /// Passes every setting to DeviceConnection except isLpr, which is used here, and puts a
        /// fixed false between communicationPassword and realTimePlatesRecognition in the base
        /// call. It then sets up the native SDK as part of construction, so creating an instance
        /// calls native code even if the instance never connects.
        /// </summary>
        public LprConnector(string idDevice, string name, string location, string ip, int port, bool enable,
                               string communicationLogin, string communicationPassword, bool realTimePlatesRecognition,
                               bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated,
                               bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool isLpr, bool useGroups,
                               int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime,
                               bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice,
                               int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs) :

            base(idDevice, name, location, ip, port, enable, communicationLogin, communicationPassword, false, realTimePlatesRecognition,
                timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, 
                numberToAddTwoCards, useGroups, addHoursInDaylightSavings, deviceTimeZone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice,
                exclusiveTaskDevice, secondsToIgnoreMovementsFromIntegrationDevice, realTimeMovs)

        {
            // isLpr only chooses which pair of device type values the base class reports. The SDK
            // setup below is the same for both.
            if (isLpr)
            {
                _deviceType = DevicesType.Lpr;
                _timeTrackDeviceType = TimeTrackDevicesType.Lpr;
            }
            else
            {
                _deviceType = DevicesType.LicensePlatesRecognizer;
                _timeTrackDeviceType = TimeTrackDevicesType.LicensePlatesRecognizer;
            }

            // NET_DVR_Init is called once per instance, so several connectors call it several
            // times. Disconnect calls NET_DVR_Cleanup only when the last registered connector
            // leaves.
            m_bInitSDK = CHCNetSDK.NET_DVR_Init();
            if (m_bInitSDK == false)
            {
                // On failure, this instance registers no alarm callback and does not read the
                // local IP.
                LogMessage("NET_DVR_Init error!");
                return;
            }
            else
            {
                //设置本地IP地址 Set local IP adderss

                byte[] stroutIp = new byte[16 * 16];
                uint dwValidNum = 0;
                bool bEnableBind = false;
                // The code treats stroutIp as 16 slots of 16 bytes each, and dwValidNum as the
                // number of filled slots that the SDK reports.
                if (CHCNetSDK.NET_DVR_GetLocalIP(stroutIp, ref dwValidNum, ref bEnableBind))
                {
                    //设置连接时的本地PC IP地址
                    if (dwValidNum > 0)
                    {
                        // Decodes 16 bytes per valid slot; with dwValidNum of 2 that is bytes 0 to
                        // 31. TrimEnd strips only the zero padding after the last address, so with
                        // several addresses the padding between slots stays inside the string.
                        ipDestination = System.Text.Encoding.UTF8.GetString(stroutIp, 0, 16 * System.Convert.ToInt32(dwValidNum)).TrimEnd(char.MinValue);
                        CHCNetSDK.NET_DVR_SetValidIP(0, true);
                    }
                }

                // Turns on SDK file logging into the given folder. The call's result is not
                // checked.
                CHCNetSDK.NET_DVR_SetLogToFile(3, @"C:\SdkLog\", true);

                // Every slot starts at -1, so Disconnect's non-negative test treats a user id that
                // was never armed as having no channel to close.
                for (int i = 0; i < 200; i++)
                {
                    m_lAlarmHandle[i] = -1;
                }

                // Only connectors created with real-time recognition register the callback. Alarms
                // reach this class only when at least one such connector has been constructed.
                if (RealTimePlatesRecognition)
                {
                    LogMessage(
                        "RealTimePlatesRecognition: " + RealTimePlatesRecognition);
                    // The null test makes the first real-time connector the target of the shared
                    // delegate. That target stays the same instance for the life of the process,
                    // even after that connector disconnects.
                    if (m_falarmData_V31 == null)
                    {
                        // The delegate is kept in a static field because the SDK holds only a
                        // native function pointer to it. If the delegate were a local, the garbage
                        // collector could reclaim it while the SDK still calls it, and the next
                        // alarm would jump into freed code. Do not inline this into the
                        // registration call.
                        m_falarmData_V31 = new CHCNetSDK.MSGCallBack_V31(MsgCallback_V31);
                    }

                    // Each real-time connector registers again with the same delegate. IntPtr.Zero
                    // is passed as the user data, so the callback finds its connector from
                    // pAlarmer.lUserID and not from pUser.
                    CHCNetSDK.NET_DVR_SetDVRMessageCallBack_V31(m_falarmData_V31, IntPtr.Zero);
                }
            }
        }


        #endregion constructor

        #region Device Methods

        /// <summary>
        /// Called from both plate handlers on the SDK callback thread. It sends strDevIP and plate
        /// to LprPlate listeners, together with the path of a snapshot taken at this moment from
        /// the device rather than the picture that came with the alarm.
        /// </summary>
        public void PlateReceived(String strAlarmTime, String strDevIP, String plate)
        {
            try
            {
                String path = "";
                // A missing pathScreenShot setting leaves path empty, so the picture is written
                // relative to the process's current directory.
                if (ConfigurationManager.AppSettings["pathScreenShot"] != null)
                {
                    path = ConfigurationManager.AppSettings["pathScreenShot"];
                }

                // The separator is added only to a non-empty path: "shots" becomes "shots\" and
                // the file becomes shots\<guid>.jpg, while an empty path stays empty.
                if (path != "" && !path.EndsWith("\\")) path += "\\";

                // A new Guid per call gives each capture its own file, so plates never overwrite
                // each other's snapshots.
                string picturePath = path + Guid.NewGuid() + ".jpg";
                int pic_id = 1;       //最新的报警id

                //配置保存成jpeg文件
                CHCNetSDK.NET_DVR_JPEGPARA PictureParam = new CHCNetSDK.NET_DVR_JPEGPARA();
                PictureParam.wPicQuality = 0;        //图像质量 Image quality
                PictureParam.wPicSize = 0xff;      //抓图分辨率 Picture size: 0xff-Auto(使用当前码流分辨率) 

                // The capture runs synchronously, so LprPlate below is raised only after the SDK
                // call has returned, whatever its outcome.
                LogMessage("PlateReceived: m_lUserID: " + m_lUserID + ", path: " + picturePath);
                //JEPG抓图，保存成文件 Capture a JPEG picture and save in a file
                if (!CHCNetSDK.NET_DVR_CaptureJPEGPicture(m_lUserID, pic_id, ref PictureParam, picturePath))
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    LogMessage("NET_DVR_CaptureJPEGPicture failed, error code= " + iLastErr);

                }
                else
                {
                    LogMessage("Successful to capture the JPEG file and the saved file is " + picturePath);
                }

                // The event is raised whether or not the capture succeeded, and listeners get the
                // same picturePath in both cases. ScreenShot is different: it clears its path on
                // failure.
                LprPlate(this,
                         new LprPlateReceived(_idDevice, plate, _name, picturePath, strDevIP));
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by an LprPlate handler, is logged and
                // swallowed here, so it never reaches the catch in MsgCallback_V31.
                LogMessage("Error processing plate: " + e.Message, e);
            }



        }

        /// <summary>
        /// Logs the counts and raises CountPeople on the calling thread. ProcessCommAlarm_PDC
        /// passes type 1 only when byMode is 1, and 0 in every other case.
        /// </summary>
        public void CountPeopleReceived(int numberEntries, int numberExits, int type, String str, String ip)
        {
            LogMessage(String.Format("CountPeopleReceived: numberEntries {0} | numberExits: {1} | type: {2}", numberEntries, numberExits, type));
            CountPeople(this,
                         new CountPeopleReceived(_idDevice, str, _name, numberEntries, numberExits, type, ip));
        }

        /// <summary>
        /// Every alarm other than plates and people counts ends here. It only writes the three
        /// strings to the log and raises no event.
        /// </summary>
        public void UpdateClientList(string strAlarmTime, string strDevIP, string strAlarmMsg)
        {
            LogMessage(string.Format("strAlarmTime: {0} | strDevIP: {1} | strAlarmMsg: {2}", strAlarmTime, strDevIP, strAlarmMsg));
        }

        //报警布防回调函数实现 - Implementation of alarm call back function 
        public bool MsgCallback_V31(int lCommand, ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            //以下代码仅供参考，实际使用请根据设备报警信息的初始化类型自行选择
            //The following code is just for reference, for more alarm info, please process it according to your real usage
            // The alarm goes to the connector logged in under its user id, or stays here when
            // none is.
            LprConnector connector;
            // ConnectEthernet and Disconnect change the map from other threads, so the lookup
            // takes the same lock. The lock is released before handling, so a slow alarm does not
            // hold up logins or logouts.
            lock (m_connectors)
            {
                // The static delegate is bound to the instance that created it, so this is that
                // first real-time connector and not necessarily the device that raised the alarm.
                // The lookup by user id corrects that. A user id with no entry, such as one
                // already removed by Disconnect, falls back to this instance.
                if (!m_connectors.TryGetValue(pAlarmer.lUserID, out connector)) connector = this;
            }
            connector.LogMessage("MsgCallback_V31: " + lCommand );
            // Runs on the thread the SDK uses for callbacks. All parsing, file writes and snapshot
            // capture happen before control returns to the SDK. A failure is logged here, so no
            // exception reaches the SDK's thread.
            try
            {
                // The handler runs on the chosen connector, so its files, events and log lines
                // belong to the device that sent the alarm.
                connector.AlarmMessageHandle(lCommand, ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
            }
            catch (Exception e)
            {
                // Exceptions from marshalling, file writes, text decoding and event handlers all
                // end here, and are logged by the connector chosen above.
                connector.LogMessage("Error processing alarm " + lCommand + ": " + e.Message, e);
            }
            // The callback reports success for every message, including types that are only
            // logged and messages whose handling failed.
            return true;
        }

        /// <summary>
        /// Routes one alarm by its command code to the handler that reads pAlarmInfo as the struct
        /// for that command. Each handler marshals the same pointer as a different type, so the
        /// case chosen fixes how the bytes are read.
        /// </summary>
        public void AlarmMessageHandle(int lCommand, ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            switch (lCommand)
            {
                case CHCNetSDK.COMM_ALARM: //DS-8000老报警信息(现在设备不再支持该信息，不代表设备不会上传报警，上传报警为COMM_ALARM_V30) - Old alarm info type(Current device does not support this type but devices will upload alarm info with the type of COMM_ALARM_V30)
                    ProcessCommAlarm(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                case CHCNetSDK.COMM_ALARM_V30:
                    ProcessCommAlarm_V30(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                case CHCNetSDK.COMM_ALARM_RULE:
                    ProcessCommAlarm_RULE(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;
                
                // Both plate layouts end in PlateReceived and therefore in the LprPlate event.
                case CHCNetSDK.COMM_UPLOAD_PLATE_RESULT:
                    ProcessCommAlarm_Plate(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                case CHCNetSDK.COMM_ITS_PLATE_RESULT:
                    ProcessCommAlarm_ITSPlate(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                // Only this case reaches CountPeopleReceived and the CountPeople event.
                case CHCNetSDK.COMM_ALARM_PDC:
                    ProcessCommAlarm_PDC(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                case CHCNetSDK.COMM_ITS_PARK_VEHICLE:
                    ProcessCommAlarm_PARK(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                // These cases use literal command values rather than CHCNetSDK constants. Changing
                // a literal reroutes that command to the default branch or to another handler.
                case 0x5100:
                    ProcessCommAlarm_VQD(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                case 0x1112:
                    ProcessCommAlarm_FaceSnap(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                case 0x2902:
                    ProcessCommAlarm_FaceMatch(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                case 0x4010:
                    ProcessCommAlarm_FaceDetect(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                case 0x1127:
                    ProcessCommAlarm_CIDAlarm(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                //for access control:
                case CHCNetSDK.COMM_ALARM_ACS:
                    ProcessCommAlarm_AcsAlarm(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                //IDC information
                case CHCNetSDK.COMM_ID_INFO_ALARM:
                    ProcessCommAlarm_IDInfoAlarm(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;

                // Unknown command codes are not marshalled at all. Only the device IP from
                // pAlarmer and the numeric code are logged.
                default:
                    String strDevIP = pAlarmer.sDeviceIP;
                    String stringAlarm = "upload alarm，alarm message type：" + lCommand;
                    UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
                    break;
            }
        }

        /// <summary>
        /// Decodes the oldest alarm layout, in which each affected channel or disk is an element of
        /// a uint flag array. Type 3 returns with nothing logged. Every other type ends in one
        /// UpdateClientList call stamped with the local time.
        /// </summary>
        public void ProcessCommAlarm(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            // PtrToStructure copies the native alarm into a managed struct, so the fields read
            // below no longer depend on pAlarmInfo.
            CHCNetSDK.NET_DVR_ALARMINFO struAlarmInfo = (CHCNetSDK.NET_DVR_ALARMINFO)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_ALARMINFO));

            string stringAlarm = "";
            string strDevIP = pAlarmer.sDeviceIP;

            switch (struAlarmInfo.dwAlarmType)
            {
                case 0:
                    stringAlarm = "IO alarm, alarm input number：" + struAlarmInfo.dwAlarmInputNumber + "，triggered recording channel：";
                    // Only a flag equal to exactly 1 counts, and positions print 1-based. For
                    // example, flags set at indexes 0 and 2 append "1 \ 3 \ " after the prefix.
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM; i++)
                    {
                        if (struAlarmInfo.dwAlarmRelateChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 1:
                    stringAlarm = "HDD full，alarm disk number：";
                    for (int i = 0; i < CHCNetSDK.MAX_DISKNUM; i++)
                    {
                        if (struAlarmInfo.dwDiskNumber[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 2:
                    stringAlarm = "video loss，alarm channel number：";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM; i++)
                    {
                        if (struAlarmInfo.dwChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                // Type 3 produces no log line at all.
                case 3:
                    return;

                case 4:
                    stringAlarm = "HDD unformatted, alarm disk number：";
                    for (int i = 0; i < CHCNetSDK.MAX_DISKNUM; i++)
                    {
                        if (struAlarmInfo.dwDiskNumber[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 5:
                    stringAlarm = "Read or Write HDD error，alarm disk number：";
                    for (int i = 0; i < CHCNetSDK.MAX_DISKNUM; i++)
                    {
                        if (struAlarmInfo.dwDiskNumber[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 6:
                    stringAlarm = "Tampering alarm，alarm channel：";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM; i++)
                    {
                        if (struAlarmInfo.dwChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 7:
                    stringAlarm = "Input or Output video standard mismatch,alarm channel:";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM; i++)
                    {
                        if (struAlarmInfo.dwChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 8:
                    stringAlarm = "illegal access";
                    break;

                default:
                    stringAlarm = "other unknown alarm info";
                    break;
            }

            // The time passed on is the local clock when the callback ran, not a time taken from
            // the alarm struct.
            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Same shape as ProcessCommAlarm, but over the V30 layout: its flag arrays are bytes,
        /// sized by the _V30 constants, and it has more alarm types.
        /// </summary>
        private void ProcessCommAlarm_V30(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_DVR_ALARMINFO_V30 struAlarmInfoV30 = (CHCNetSDK.NET_DVR_ALARMINFO_V30)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_ALARMINFO_V30));
            string strDevIP = pAlarmer.sDeviceIP;

            string stringAlarm = "";
            switch (struAlarmInfoV30.dwAlarmType)
            {
                case 0:
                    stringAlarm = "IO alarm，alarm input number：" + struAlarmInfoV30.dwAlarmInputNumber + "，triggered recording channel：";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byAlarmRelateChannel[i] == 1)
                        {
                            // This case joins channels with a bare backslash, giving "1\3\", and
                            // the HDD-full case uses a space. All other cases use " \ ", so
                            // anything that parses these lines sees all three forms.
                            stringAlarm += (i + 1) + "\\";
                        }
                    }
                    break;

                case 1:
                    stringAlarm = "HDD full，alarm disk number：";
                    for (int i = 0; i < CHCNetSDK.MAX_DISKNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byDiskNumber[i] == 1)
                        {
                            stringAlarm += (i + 1) + " ";
                        }
                    }
                    break;

                case 2:
                    stringAlarm = "Video loss，alarm channel：";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                // As in the older layout, type 3 is dropped without a log line.
                case 3:
                    return;

                case 4:
                    stringAlarm = "HDD unformatted, alarm disk number：";
                    for (int i = 0; i < CHCNetSDK.MAX_DISKNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byDiskNumber[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 5:
                    stringAlarm = "Read or Write HDD error，alarm disk number：";
                    for (int i = 0; i < CHCNetSDK.MAX_DISKNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byDiskNumber[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 6:
                    stringAlarm = "Tampering alarm，alarm channel：";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 7:
                    stringAlarm = "Input or Output video standard mismatch,alarm channel:";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 8:
                    stringAlarm = "illegal access";
                    break;

                case 9:
                    stringAlarm = "Video siganl exception, alarm channel:";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 10:
                    stringAlarm = "recording/capture is abnormal，alarm channel:";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 11:
                    stringAlarm = "Intelligent scene changed，alarm channel:";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 12:
                    stringAlarm = "RAID is abnormal";
                    break;

                case 13:
                    stringAlarm = "recording resolution does not match with which of front-end camera，alarm channel:";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                case 15:
                    stringAlarm = "VCA，alarm channel:";
                    for (int i = 0; i < CHCNetSDK.MAX_CHANNUM_V30; i++)
                    {
                        if (struAlarmInfoV30.byChannel[i] == 1)
                        {
                            stringAlarm += (i + 1) + " \\ ";
                        }
                    }
                    break;

                // Type 14 and any type above 15 reach this branch and log a generic line.
                default:
                    stringAlarm = "other unknown alarm info";
                    break;
            }

            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);

        }

        /// <summary>
        /// Reads a behaviour-analysis alarm. Its rule info carries a union, uEventParam, whose
        /// bytes mean a different struct for each event type. Each known case copies the union into
        /// an unmanaged buffer of the union's size and reads it back as the struct for that event.
        /// </summary>
        private void ProcessCommAlarm_RULE(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_VCA_RULE_ALARM struRuleAlarmInfo = (CHCNetSDK.NET_VCA_RULE_ALARM)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_VCA_RULE_ALARM));

            //报警信息 - Alarm information
            string stringAlarm = "";

            //进一步解析报警规则信息 - Further analyze the alarm information
            uint dwSize = (uint)Marshal.SizeOf(struRuleAlarmInfo.struRuleInfo.uEventParam);
            // wEventTypeEx decides how the union is read. An unlisted type skips the decode and
            // logs only the target id.
            switch (struRuleAlarmInfo.struRuleInfo.wEventTypeEx)
            {
                case (ushort)CHCNetSDK.VCA_RULE_EVENT_TYPE_EX.ENUM_VCA_EVENT_TRAVERSE_PLANE:
                    // PtrToStructure copies into a managed struct, so the buffer can be freed
                    // right after the read without affecting m_struTraversePlane.
                    IntPtr ptrTraverseInfo = Marshal.AllocHGlobal((Int32)dwSize);
                    Marshal.StructureToPtr(struRuleAlarmInfo.struRuleInfo.uEventParam, ptrTraverseInfo, false);
                    // The decoded traverse-plane struct is kept in the field, but only the target
                    // id goes into the message.
                    m_struTraversePlane = (CHCNetSDK.NET_VCA_TRAVERSE_PLANE)Marshal.PtrToStructure(ptrTraverseInfo, typeof(CHCNetSDK.NET_VCA_TRAVERSE_PLANE));
                    Marshal.FreeHGlobal(ptrTraverseInfo);
                    //以下显示检测画面参数信息，包括任务ID、规则类型、目标ID - Analyze and display the detection frame info (including task ID, rule type and target ID)
                    stringAlarm = "Line crossing，Object ID：" + struRuleAlarmInfo.struTargetInfo.dwID;
                    break;

                case (ushort)CHCNetSDK.VCA_RULE_EVENT_TYPE_EX.ENUM_VCA_EVENT_ENTER_AREA:
                    IntPtr ptrEnterInfo = Marshal.AllocHGlobal((Int32)dwSize);
                    Marshal.StructureToPtr(struRuleAlarmInfo.struRuleInfo.uEventParam, ptrEnterInfo, false);
                    m_struVcaArea = (CHCNetSDK.NET_VCA_AREA)Marshal.PtrToStructure(ptrEnterInfo, typeof(CHCNetSDK.NET_VCA_AREA));
                    Marshal.FreeHGlobal(ptrEnterInfo);
                    //以下显示检测画面参数信息，包括任务ID、规则类型、目标ID - Analyze and display the detection frame info (including task ID, rule type and target ID)
                    stringAlarm = "Target entering area，Object ID：" + struRuleAlarmInfo.struTargetInfo.dwID;
                    break;

                case (ushort)CHCNetSDK.VCA_RULE_EVENT_TYPE_EX.ENUM_VCA_EVENT_EXIT_AREA:
                    IntPtr ptrExitInfo = Marshal.AllocHGlobal((Int32)dwSize);
                    Marshal.StructureToPtr(struRuleAlarmInfo.struRuleInfo.uEventParam, ptrExitInfo, false);
                    m_struVcaArea = (CHCNetSDK.NET_VCA_AREA)Marshal.PtrToStructure(ptrExitInfo, typeof(CHCNetSDK.NET_VCA_AREA));
                    Marshal.FreeHGlobal(ptrExitInfo);
                    //以下显示检测画面参数信息，包括任务ID、规则类型、目标ID - Analyze and display the detection frame info (including task ID, rule type and target ID)
                    stringAlarm = "Target leaving area，Object ID：" + struRuleAlarmInfo.struTargetInfo.dwID;
                    break;

                case (ushort)CHCNetSDK.VCA_RULE_EVENT_TYPE_EX.ENUM_VCA_EVENT_INTRUSION:
                    IntPtr ptrIntrusionInfo = Marshal.AllocHGlobal((Int32)dwSize);
                    Marshal.StructureToPtr(struRuleAlarmInfo.struRuleInfo.uEventParam, ptrIntrusionInfo, false);
                    m_struIntrusion = (CHCNetSDK.NET_VCA_INTRUSION)Marshal.PtrToStructure(ptrIntrusionInfo, typeof(CHCNetSDK.NET_VCA_INTRUSION));
                    Marshal.FreeHGlobal(ptrIntrusionInfo);
                    //以下显示检测画面参数信息，包括任务ID、规则类型、目标ID、区域坐标 Analyze and display the detection frame info (including task ID, rule type , target ID and region coordinates)
                    int i = 0;
                    string strRegion = "";
                    // Prints each polygon vertex as (x,y) in order, for dwPointNum points; three
                    // points give "(x1,y1)(x2,y2)(x3,y3)".
                    for (i = 0; i < m_struIntrusion.struRegion.dwPointNum; i++)
                    {
                        strRegion = strRegion + "(" + m_struIntrusion.struRegion.struPos[i].fX + "," + m_struIntrusion.struRegion.struPos[i].fY + ")";
                    }
                    stringAlarm = "Intrusion detection，Object ID：" + struRuleAlarmInfo.struTargetInfo.dwID + "，Region range：" + strRegion;
                    break;

                default:
                    stringAlarm = "other behaviour analysis alarm，Object ID：" + struRuleAlarmInfo.struTargetInfo.dwID;
                    break;
            }

            //保存抓拍图片 - Save snapshot picture
            if (struRuleAlarmInfo.dwPicDataLen != 0)
            {
                // Every rule alarm that has a picture writes the same file name in the current
                // directory. FileMode.Create replaces an existing file, so only the newest picture
                // remains.
                FileStream fs = new FileStream("Behaviour analysis alarm capture.jpg", FileMode.Create);
                int iLen = (int)struRuleAlarmInfo.dwPicDataLen;
                byte[] by = new byte[iLen];
                // pImage is a native address held inside the managed copy. Marshal.Copy reads
                // dwPicDataLen bytes from that address.
                Marshal.Copy(struRuleAlarmInfo.pImage, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            //报警触发的时间 - Analyze and display alarm trigger time
            string strTime;
            // dwAbsTime packs the time into bit fields: the year offset from 2000 in bits 26 and
            // up, month in bits 22-25, day in 17-21, hour in 12-16, minute in 6-11 and second in
            // 0-5. For example, if the low 12 bits equal 197 (3*64+5), the minute is 197>>6 = 3
            // and the second is 197&63 = 5, printed "03" and "05".
            string strYear = ((struRuleAlarmInfo.dwAbsTime >> 26) + 2000).ToString();
            string strMonth = ((struRuleAlarmInfo.dwAbsTime >> 22) & 15).ToString("d2");
            string strDay = ((struRuleAlarmInfo.dwAbsTime >> 17) & 31).ToString("d2");
            string strHour = ((struRuleAlarmInfo.dwAbsTime >> 12) & 31).ToString("d2");
            string strMinute = ((struRuleAlarmInfo.dwAbsTime >> 6) & 63).ToString("d2");
            string strSecond = ((struRuleAlarmInfo.dwAbsTime >> 0) & 63).ToString("d2");
            // The result reads year-month-day hour:minute:second, with month through second
            // zero-padded to two digits.
            strTime = strYear + "-" + strMonth + "-" + strDay + " " + strHour + ":" + strMinute + ":" + strSecond;

            // Unlike the other handlers, this one takes the device IP from the alarm struct's own
            // device info rather than from pAlarmer, and passes on the device's packed time rather
            // than the local clock.
            string strDevIP = struRuleAlarmInfo.struDevInfo.struDevIP.sIpV4;

            UpdateClientList(strTime, strDevIP, stringAlarm);

        }

        /// <summary>
        /// Handles the older plate result. It saves up to three pictures under fixed names per user
        /// id in the current directory, decodes the plate text and hands it to PlateReceived, which
        /// takes its own snapshot.
        /// </summary>
        private void ProcessCommAlarm_Plate(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_DVR_PLATE_RESULT struPlateResultInfo = (CHCNetSDK.NET_DVR_PLATE_RESULT)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_PLATE_RESULT));

            string strFileName = "";

            //保存抓拍图片 - Save the picture to file
            if (struPlateResultInfo.byResultType == 1 && (struPlateResultInfo.dwPicLen != 0))
            {
                // The close-range picture is saved only when byResultType is 1 and its length is
                // non-zero. The plate and far-range pictures below depend only on their lengths.
                strFileName = "Plate_UserID_" + pAlarmer.lUserID + "_close-range picture.jpg";
                // FileMode.Create overwrites, so a later plate from the same user id replaces
                // these files.
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struPlateResultInfo.dwPicLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struPlateResultInfo.pBuffer1, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            if (struPlateResultInfo.dwPicPlateLen != 0)
            {
                strFileName = "Plate_UserID_" + pAlarmer.lUserID + "_license plate picture.jpg";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struPlateResultInfo.dwPicPlateLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struPlateResultInfo.pBuffer2, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            if (struPlateResultInfo.dwFarCarPicLen != 0)
            {
                strFileName = "Plate_UserID_" + pAlarmer.lUserID + "_far-range picture.jpg";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struPlateResultInfo.dwFarCarPicLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struPlateResultInfo.pBuffer5, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            string strDevIP = pAlarmer.sDeviceIP;
            string stringAbsTime = System.Text.Encoding.UTF8.GetString(struPlateResultInfo.byAbsTime);
            // The plate bytes are decoded as GBK and trailing zero bytes are trimmed.
            // Encoding.GetEncoding throws when the runtime has no GBK code page. That exception
            // leaves this method after the pictures are saved and is logged by MsgCallback_V31,
            // and PlateReceived is not called.
            string stringPlateLicense =
                System.Text.Encoding.GetEncoding("GBK").GetString(struPlateResultInfo.struPlateInfo.sLicense)
                      .TrimEnd(char.MinValue);


            // dwIndex is the vehicle serial number field of the result, and it appears only in
            // this log line.
            string stringAlarm = "ProcessCommAlarm_Plate: capture upload，license plate：" + stringPlateLicense + "，Serial number of vehicle：" + struPlateResultInfo.struVehicleInfo.dwIndex;

            LogMessage(stringAlarm);
            // The alarm time passed is the local clock. PlateReceived then raises LprPlate with
            // strDevIP and the decoded plate.
            PlateReceived(System.DateTime.Now.ToString(), strDevIP, stringPlateLicense);
        }

        /// <summary>
        /// Handles the ITS plate result, which carries a variable-length list of pictures rather
        /// than fixed buffers.
        /// </summary>
        private void ProcessCommAlarm_ITSPlate(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_ITS_PLATE_RESULT struITSPlateResultInfo = (CHCNetSDK.NET_ITS_PLATE_RESULT)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_ITS_PLATE_RESULT));

            //保存抓拍图片 - Save the picture to file
            for (int i = 0; i < struITSPlateResultInfo.dwPicNum; i++)
            {
                // dwPicNum bounds the loop, and entries of zero length are skipped. File names
                // carry the user id, the picture type and a 1-based position; for example, user 0,
                // type 1, first picture gives ITS_UserID_[0]_Pictype_1_Num1.jpg.
                if (struITSPlateResultInfo.struPicInfo[i].dwDataLen != 0)
                {
                    string strFileName = "ITS_UserID_[" + pAlarmer.lUserID + "]_Pictype_" + struITSPlateResultInfo.struPicInfo[i].byType + "_Num" + (i + 1) + ".jpg";
                    FileStream fs = new FileStream(strFileName, FileMode.Create);
                    int iLen = (int)struITSPlateResultInfo.struPicInfo[i].dwDataLen;
                    byte[] by = new byte[iLen];
                    Marshal.Copy(struITSPlateResultInfo.struPicInfo[i].pBuffer, by, 0, iLen);
                    fs.Write(by, 0, iLen);
                    fs.Close();
                }
            }

            string strDevIP = pAlarmer.sDeviceIP;
            string stringTime = "";
            stringTime = String.Format("{0:D4}", struITSPlateResultInfo.struSnapFirstPicTime.wYear) + String.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.byMonth) + String.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.byDay) + " " + String.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.byHour) + ":" + String.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.byMinute) + ":" + String.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.bySecond) + ":" + String.Format("{0:D3}", struITSPlateResultInfo.struSnapFirstPicTime.wMilliSec);

            stringTime = System.DateTime.Now.ToString();

            string stringPlateLicense =
                System.Text.Encoding.GetEncoding("GBK").GetString(struITSPlateResultInfo.struPlateInfo.sLicense)
                      .TrimEnd(char.MinValue);


            string stringAlarm = "ProcessCommAlarm_ITSPlate: capture upload，license plate：" + stringPlateLicense + "，Serial number of vehicle：" + struITSPlateResultInfo.struVehicleInfo.dwIndex;

            LogMessage(stringAlarm);
            // Both plate handlers end the same way, so LprPlate listeners cannot tell which result
            // layout produced the plate.
            PlateReceived(System.DateTime.Now.ToString(), strDevIP, stringPlateLicense);
        }

        /// <summary>
        /// Handles people counting. dwEnterNum and dwLeaveNum are reported as entries and exits.
        /// uStatModeParam is a union, read as frame statistics when byMode is 0 and as a start and
        /// end period when byMode is 1.
        /// </summary>
        private void ProcessCommAlarm_PDC(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_DVR_PDC_ALRAM_INFO struPDCInfo = (CHCNetSDK.NET_DVR_PDC_ALRAM_INFO)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_PDC_ALRAM_INFO));

            string stringAlarm;
            // The counts are uint values; they print unchanged here and are converted to int only
            // when passed on.
            stringAlarm = "People counting statistics，Enter number：" + struPDCInfo.dwEnterNum + "，Exit number：" + struPDCInfo.dwLeaveNum;

            // The union is copied to unmanaged memory once and read back as whichever struct
            // byMode selects.
            uint StatModeSize = (uint)Marshal.SizeOf(struPDCInfo.uStatModeParam);

            IntPtr StatModePtrInfo = Marshal.AllocHGlobal((Int32)StatModeSize);

            Marshal.StructureToPtr(struPDCInfo.uStatModeParam, StatModePtrInfo, false);

            // StatType stays 0 for any byMode other than 0 or 1, and then the message holds only
            // the two counts.
            int StatType = 0;

            if (struPDCInfo.byMode == 0)
            {
                StatType = 0;
                // Frame statistics carry a relative and an absolute time mark, printed here as raw
                // numbers.
                m_struStatFrame = (CHCNetSDK.UNION_STATFRAME)Marshal.PtrToStructure(StatModePtrInfo, typeof(CHCNetSDK.UNION_STATFRAME));
                stringAlarm = stringAlarm + "，single frame statistics，Counting relative time mark：" + m_struStatFrame.dwRelativeTime +
                    "，Counting absolute time mark：" + m_struStatFrame.dwAbsTime;
            }

            if (struPDCInfo.byMode == 1)
            {
                StatType = 1;
                m_struStatTime = (CHCNetSDK.UNION_STATTIME)Marshal.PtrToStructure(StatModePtrInfo, typeof(CHCNetSDK.UNION_STATTIME));
                string stringStartTime;
                string stringStopTime;
                // Period times print the year padded to 4 digits, then month and day with no
                // separators, a space, and two-digit hour, minute and second. For example, hour 7,
                // minute 5, second 9 print as 07:05:09.
                stringStartTime = String.Format("{0:D4}", m_struStatTime.tmStart.dwYear) + String.Format("{0:D2}", m_struStatTime.tmStart.dwMonth) + String.Format("{0:D2}", m_struStatTime.tmStart.dwDay) + " " + String.Format("{0:D2}", m_struStatTime.tmStart.dwHour) + ":" + String.Format("{0:D2}", m_struStatTime.tmStart.dwMinute) + ":" + String.Format("{0:D2}", m_struStatTime.tmStart.dwSecond);
                stringStopTime = String.Format("{0:D4}", m_struStatTime.tmEnd.dwYear) + String.Format("{0:D2}", m_struStatTime.tmEnd.dwMonth) + String.Format("{0:D2}", m_struStatTime.tmEnd.dwDay) + " " + String.Format("{0:D2}", m_struStatTime.tmEnd.dwHour) + ":" + String.Format("{0:D2}", m_struStatTime.tmEnd.dwMinute) + ":" + String.Format("{0:D2}", m_struStatTime.tmEnd.dwSecond);
                stringAlarm = stringAlarm + "，minimum period statistics，start time：" + stringStartTime + "，end time：" + stringStopTime;
            }

            // This free must stay after both reads from StatModePtrInfo. The struct read from it
            // above is already a managed copy by this point.
            Marshal.FreeHGlobal(StatModePtrInfo);

            string strDevIP = pAlarmer.sDeviceIP;

            // Convert.ToInt32 throws OverflowException for a count above int.MaxValue. That
            // exception reaches MsgCallback_V31, and CountPeople is not raised.
            CountPeopleReceived(Convert.ToInt32(struPDCInfo.dwEnterNum), Convert.ToInt32(struPDCInfo.dwLeaveNum), StatType, stringAlarm, strDevIP);
        }

        /// <summary>
        /// Handles a parking report: saves each picture, then logs the parking error, space number,
        /// status and plate text.
        /// </summary>
        private void ProcessCommAlarm_PARK(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_ITS_PARK_VEHICLE struParkInfo = (CHCNetSDK.NET_ITS_PARK_VEHICLE)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_ITS_PARK_VEHICLE));

            string strDevIP = pAlarmer.sDeviceIP;
            // The loop runs dwPicNum times over struPicInfo. A picture is saved only when it has
            // both a non-zero length and a non-null buffer.
            for (int i = 0; i < struParkInfo.dwPicNum; i++)
            {
                if (struParkInfo.struPicInfo[i].dwDataLen != 0)
                {
                    if (struParkInfo.struPicInfo[i].pBuffer != IntPtr.Zero)
                    {
                        // File names include the device IP, user id, picture type and 1-based
                        // position. Pictures from different devices therefore get different names,
                        // but the next report from the same device replaces them.
                        string strFileName = "Device_Park_[" + strDevIP + "]_lUerID_[" + pAlarmer.lUserID + "]_Pictype_" + struParkInfo.struPicInfo[i].byType + "_Num" + (i + 1) + ".jpg";
                        FileStream fs = new FileStream(strFileName, FileMode.Create);
                        int iLen = (int)struParkInfo.struPicInfo[i].dwDataLen;
                        byte[] by = new byte[iLen];
                        Marshal.Copy(struParkInfo.struPicInfo[i].pBuffer, by, 0, iLen);
                        fs.Write(by, 0, iLen);
                        fs.Close();
                    }
                }
            }
            string stringAlarm;
            // The plate text is GBK-decoded as in the plate handlers, so a runtime without that
            // code page throws here too, after the pictures are already saved.
            stringAlarm = "Parking data upload，Parking exception：" + struParkInfo.byParkError +
                "，Parking space No.：" + struParkInfo.byParkingNo + ", Parking space status：" + struParkInfo.byLocationStatus +
                "，License plate number：" + System.Text.Encoding.GetEncoding("GBK").GetString(struParkInfo.struPlateInfo.sLicense).TrimEnd(char.MinValue);

            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Logs a video quality diagnosis result. No picture is saved and no event is raised.
        /// </summary>
        private void ProcessCommAlarm_VQD(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_DVR_DIAGNOSIS_UPLOAD struDiagnosisInfo = (CHCNetSDK.NET_DVR_DIAGNOSIS_UPLOAD)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_DIAGNOSIS_UPLOAD));

            string strDevIP = pAlarmer.sDeviceIP;

            // The check time is built from the struct's separate calendar fields, as yyyyMMdd
            // HH:mm:ss with no separators in the date part.
            string stringTime = String.Format("{0:D4}", struDiagnosisInfo.struCheckTime.dwYear) +
                String.Format("{0:D2}", struDiagnosisInfo.struCheckTime.dwMonth) + String.Format("{0:D2}", struDiagnosisInfo.struCheckTime.dwDay)
                + " " + String.Format("{0:D2}", struDiagnosisInfo.struCheckTime.dwHour) + ":" + String.Format("{0:D2}", struDiagnosisInfo.struCheckTime.dwMinute) + ":" +
                String.Format("{0:D2}", struDiagnosisInfo.struCheckTime.dwSecond);

            string stringAlarm;
            stringAlarm = "VQD result，stream ID：" + struDiagnosisInfo.sStreamID + "，Monitor IP：" + struDiagnosisInfo.sMonitorIP + "，Monitor channel number：" + struDiagnosisInfo.dwChanIndex +
                "，checking time：" + stringTime + "，byResult：" + struDiagnosisInfo.byResult + "，bySignalResult：" + struDiagnosisInfo.bySignalResult +
                "，byBlurResult：" + struDiagnosisInfo.byBlurResult;
            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Logs a face capture. Only the background picture is saved, under a name fixed per device
        /// IP and user id, so each capture replaces the last one.
        /// </summary>
        private void ProcessCommAlarm_FaceSnap(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_VCA_FACESNAP_RESULT struFaceSnapInfo =
                (CHCNetSDK.NET_VCA_FACESNAP_RESULT)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_VCA_FACESNAP_RESULT));

            //保存抓拍图片 - Save the picture to file
            string strDevIP = pAlarmer.sDeviceIP;

            // Both a non-zero length and a non-null pointer are required before the copy.
            if (struFaceSnapInfo.dwBackgroundPicLen != 0 && struFaceSnapInfo.pBuffer2 != IntPtr.Zero)
            {
                string strFileName = "Device_FaceSnap_CapPic_[" + strDevIP + "]_lUerID_[" + pAlarmer.lUserID + "].jpg";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struFaceSnapInfo.dwBackgroundPicLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struFaceSnapInfo.pBuffer2, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            // Uses the same packed time layout as ProcessCommAlarm_RULE. Here the time only goes
            // into the message, and UpdateClientList receives the local clock as its time.
            string strTimeYear = ((struFaceSnapInfo.dwAbsTime >> 26) + 2000).ToString();
            string strTimeMonth = ((struFaceSnapInfo.dwAbsTime >> 22) & 15).ToString("d2");
            string strTimeDay = ((struFaceSnapInfo.dwAbsTime >> 17) & 31).ToString("d2");
            string strTimeHour = ((struFaceSnapInfo.dwAbsTime >> 12) & 31).ToString("d2");
            string strTimeMinute = ((struFaceSnapInfo.dwAbsTime >> 6) & 63).ToString("d2");
            string strTimeSecond = ((struFaceSnapInfo.dwAbsTime >> 0) & 63).ToString("d2");

            string stringTime = strTimeYear + "-" + strTimeMonth + "-" + strTimeDay + " " + strTimeHour + ":"
                         + strTimeMinute + ":"
                         + strTimeSecond;

            // The front-end address comes from the struct, while the strDevIP passed to
            // UpdateClientList comes from pAlarmer, so both addresses appear in the log.
            string stringAlarm = "Face capture result，Front-end Device：" + struFaceSnapInfo.struDevInfo.struDevIP.sIpV4 + "，Alarm time：" + stringTime;
            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Logs a face comparison. It saves the captured face and the matched list picture, each
        /// only when both its length and its pointer are set.
        /// </summary>
        private void ProcessCommAlarm_FaceMatch(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_VCA_FACESNAP_MATCH_ALARM struFaceMatch =
                (CHCNetSDK.NET_VCA_FACESNAP_MATCH_ALARM)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_VCA_FACESNAP_MATCH_ALARM));

            //保存抓拍图片 - Save the picture to file
            string strDevIP = pAlarmer.sDeviceIP;

            if (struFaceMatch.struSnapInfo.dwSnapFacePicLen != 0 && struFaceMatch.struSnapInfo.pBuffer1 != IntPtr.Zero)
            {
                string strFileName = "Device_FaceMatch_FacePic_[" + strDevIP + "]_lUerID_[" + pAlarmer.lUserID + "].jpg";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struFaceMatch.struSnapInfo.dwSnapFacePicLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struFaceMatch.struSnapInfo.pBuffer1, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            // This pBuffer1 belongs to struBlackListInfo, a different struct from the snapshot's
            // pBuffer1 used above.
            if (struFaceMatch.struBlackListInfo.dwBlackListPicLen != 0 && struFaceMatch.struBlackListInfo.pBuffer1 != IntPtr.Zero)
            {
                // The similarity value goes into the file name through float.ToString, so its text
                // follows the current culture's decimal separator.
                string strFileName = "Device_FaceMatch_BlackListPic_[" + strDevIP + "]_lUerID_[" + pAlarmer.lUserID + "]_fSimilarity["
                    + struFaceMatch.fSimilarity + "].jpg";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struFaceMatch.struBlackListInfo.dwBlackListPicLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struFaceMatch.struBlackListInfo.pBuffer1, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            // The capture time is unpacked from the snapshot info's own packed dwAbsTime, not from
            // a top-level field of the alarm.
            string strTimeYear = ((struFaceMatch.struSnapInfo.dwAbsTime >> 26) + 2000).ToString();
            string strTimeMonth = ((struFaceMatch.struSnapInfo.dwAbsTime >> 22) & 15).ToString("d2");
            string strTimeDay = ((struFaceMatch.struSnapInfo.dwAbsTime >> 17) & 31).ToString("d2");
            string strTimeHour = ((struFaceMatch.struSnapInfo.dwAbsTime >> 12) & 31).ToString("d2");
            string strTimeMinute = ((struFaceMatch.struSnapInfo.dwAbsTime >> 6) & 63).ToString("d2");
            string strTimeSecond = ((struFaceMatch.struSnapInfo.dwAbsTime >> 0) & 63).ToString("d2");

            string stringTime = strTimeYear + "-" + strTimeMonth + "-" + strTimeDay + " " + strTimeHour + ":"
                         + strTimeMinute + ":"
                         + strTimeSecond;

            string stringAlarm = "Face comparison alarm, capture deivces：" + struFaceMatch.struSnapInfo.struDevInfo.struDevIP.sIpV4
                + "，Capture time：" + stringTime + "，similarity：" + struFaceMatch.fSimilarity;
            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Logs a face detection with its unpacked device time. Nothing is saved and no event is
        /// raised.
        /// </summary>
        private void ProcessCommAlarm_FaceDetect(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_DVR_FACE_DETECTION struFaceDetect =
                (CHCNetSDK.NET_DVR_FACE_DETECTION)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_FACE_DETECTION));

            string strDevIP = pAlarmer.sDeviceIP;

            string strTimeYear = ((struFaceDetect.dwAbsTime >> 26) + 2000).ToString();
            string strTimeMonth = ((struFaceDetect.dwAbsTime >> 22) & 15).ToString("d2");
            string strTimeDay = ((struFaceDetect.dwAbsTime >> 17) & 31).ToString("d2");
            string strTimeHour = ((struFaceDetect.dwAbsTime >> 12) & 31).ToString("d2");
            string strTimeMinute = ((struFaceDetect.dwAbsTime >> 6) & 63).ToString("d2");
            string strTimeSecond = ((struFaceDetect.dwAbsTime >> 0) & 63).ToString("d2");

            string stringTime = strTimeYear + "-" + strTimeMonth + "-" + strTimeDay + " " + strTimeHour + ":"
                         + strTimeMinute + ":"
                         + strTimeSecond;

            string stringAlarm = "Face detection result, Front-end devices：" + struFaceDetect.struDevInfo.struDevIP.sIpV4 + "，Alarm time：" + stringTime;
            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Logs a CID event. Unlike the packed times above, struTriggerTime holds separate calendar
        /// fields.
        /// </summary>
        private void ProcessCommAlarm_CIDAlarm(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_DVR_CID_ALARM struCIDAlarm =
                (CHCNetSDK.NET_DVR_CID_ALARM)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_CID_ALARM));

            string strDevIP = pAlarmer.sDeviceIP;

            // ToString("d2") pads month through second to two digits; the year uses plain ToString
            // and has no padding.
            string strTimeYear = ((struCIDAlarm.struTriggerTime.wYear).ToString());
            string strTimeMonth = ((struCIDAlarm.struTriggerTime.byMonth).ToString("d2"));
            string strTimeDay = ((struCIDAlarm.struTriggerTime.byDay).ToString("d2"));
            string strTimeHour = ((struCIDAlarm.struTriggerTime.byHour).ToString("d2"));
            string strTimeMinute = ((struCIDAlarm.struTriggerTime.byMinute).ToString("d2"));
            string strTimeSecond = ((struCIDAlarm.struTriggerTime.bySecond).ToString("d2"));

            string stringTime = strTimeYear + "-" + strTimeMonth + "-" + strTimeDay + " " + strTimeHour + ":"
                         + strTimeMinute + ":"
                         + strTimeSecond;

            // The code and the description are decoded as UTF-8 with trailing zero bytes trimmed.
            // Zero bytes before the end stay in the string.
            string stringAlarm = "CID event number，sCIDCode：" + (System.Text.Encoding.UTF8.GetString(struCIDAlarm.sCIDCode)).TrimEnd(char.MinValue) + "，sCIDDescribe："
                + (System.Text.Encoding.UTF8.GetString(struCIDAlarm.sCIDDescribe)).TrimEnd(char.MinValue) + "，Report type：" + struCIDAlarm.byReportType
                + "，Zone number：" + struCIDAlarm.wDefenceNo + "，alarm triggering time：" + stringTime;

            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Logs an access controller event and saves its capture picture when both the length and
        /// the pointer are set.
        /// </summary>
        private void ProcessCommAlarm_AcsAlarm(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_DVR_ACS_ALARM_INFO struAcsAlarmInfo = (CHCNetSDK.NET_DVR_ACS_ALARM_INFO)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_ACS_ALARM_INFO));

            string strDevIP = pAlarmer.sDeviceIP;

            if (struAcsAlarmInfo.dwPicDataLen != 0 && struAcsAlarmInfo.pPicData != IntPtr.Zero)
            {
                string strFileName = "Device_Acs_CapturePic_[" + strDevIP + "]_lUerID_[" + pAlarmer.lUserID + "].jpg";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struAcsAlarmInfo.dwPicDataLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struAcsAlarmInfo.pPicData, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            // The access event time uses separate calendar fields, formatted like the CID time.
            string strTimeYear = ((struAcsAlarmInfo.struTime.dwYear).ToString());
            string strTimeMonth = ((struAcsAlarmInfo.struTime.dwMonth).ToString("d2"));
            string strTimeDay = ((struAcsAlarmInfo.struTime.dwDay).ToString("d2"));
            string strTimeHour = ((struAcsAlarmInfo.struTime.dwHour).ToString("d2"));
            string strTimeMinute = ((struAcsAlarmInfo.struTime.dwMinute).ToString("d2"));
            string strTimeSecond = ((struAcsAlarmInfo.struTime.dwSecond).ToString("d2"));

            string stringTime = strTimeYear + "-" + strTimeMonth + "-" + strTimeDay + " " + strTimeHour + ":"
                         + strTimeMinute + ":"
                         + strTimeSecond;

            // dwMajor and dwMinor print as raw numbers. The card number is the UTF-8 text of
            // byCardNo with trailing zero bytes removed.
            string stringAlarm = "Access controller alarm info，dwMajor：" + struAcsAlarmInfo.dwMajor +
                "，dwMinor：" + struAcsAlarmInfo.dwMinor + "，Card number：" + (System.Text.Encoding.UTF8.GetString(struAcsAlarmInfo.struAcsEventInfo.byCardNo)).TrimEnd(char.MinValue) +
                "，Card Reader number：" + struAcsAlarmInfo.struAcsEventInfo.dwCardReaderNo + "，Alarm triggering time：" + stringTime;

            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Logs an identity card swipe and saves up to three blobs, each only when its length is
        /// non-zero and its pointer is non-null. All file names are fixed per device IP and user
        /// id.
        /// </summary>
        private void ProcessCommAlarm_IDInfoAlarm(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            CHCNetSDK.NET_DVR_ID_CARD_INFO_ALARM struIDCardInfoAlarm = (CHCNetSDK.NET_DVR_ID_CARD_INFO_ALARM)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_ID_CARD_INFO_ALARM));

            string strDevIP = pAlarmer.sDeviceIP;

            if (struIDCardInfoAlarm.dwCapturePicDataLen != 0 && struIDCardInfoAlarm.pCapturePicData != IntPtr.Zero)
            {
                string strFileName = "Device_ID_CapturePic_[" + strDevIP + "]_lUerID_[" + pAlarmer.lUserID + "].jpg";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struIDCardInfoAlarm.dwCapturePicDataLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struIDCardInfoAlarm.pCapturePicData, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }
            if (struIDCardInfoAlarm.dwPicDataLen != 0 && struIDCardInfoAlarm.pPicData != IntPtr.Zero)
            {
                String strFileName = "Device_ID_IDPic_[" + strDevIP + "]_lUerID_[" + pAlarmer.lUserID + "].jpg";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struIDCardInfoAlarm.dwPicDataLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struIDCardInfoAlarm.pPicData, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }
            // The fingerprint blob is checked and written the same way, but with a .data extension
            // instead of .jpg.
            if (struIDCardInfoAlarm.dwFingerPrintDataLen != 0 && struIDCardInfoAlarm.pFingerPrintData != IntPtr.Zero)
            {
                String strFileName = "Device_ID_FingerPrint_[" + strDevIP + "]_lUerID_[" + pAlarmer.lUserID + "].data";
                FileStream fs = new FileStream(strFileName, FileMode.Create);
                int iLen = (int)struIDCardInfoAlarm.dwFingerPrintDataLen;
                byte[] by = new byte[iLen];
                Marshal.Copy(struIDCardInfoAlarm.pFingerPrintData, by, 0, iLen);
                fs.Write(by, 0, iLen);
                fs.Close();
            }

            string strTimeYear = ((struIDCardInfoAlarm.struSwipeTime.wYear).ToString());
            string strTimeMonth = ((struIDCardInfoAlarm.struSwipeTime.byMonth).ToString("d2"));
            string strTimeDay = ((struIDCardInfoAlarm.struSwipeTime.byDay).ToString("d2"));
            string strTimeHour = ((struIDCardInfoAlarm.struSwipeTime.byHour).ToString("d2"));
            string strTimeMinute = ((struIDCardInfoAlarm.struSwipeTime.byMinute).ToString("d2"));
            string strTimeSecond = ((struIDCardInfoAlarm.struSwipeTime.bySecond).ToString("d2"));

            string stringTime = strTimeYear + "-" + strTimeMonth + "-" + strTimeDay + " " + strTimeHour + ":"
                         + strTimeMinute + ":"
                         + strTimeSecond;

            // The ID number and the name are decoded as UTF-8 and both are written to the log.
            string stringAlarm = "Identity Card swiping info，dwMajor：" + struIDCardInfoAlarm.dwMajor +
                "，dwMinor：" + struIDCardInfoAlarm.dwMinor + "，Identity Card number：" + (System.Text.Encoding.UTF8.GetString(struIDCardInfoAlarm.struIDCardCfg.byIDNum).TrimEnd(char.MinValue))
                + "，Name：" + System.Text.Encoding.UTF8.GetString(struIDCardInfoAlarm.struIDCardCfg.byName).TrimEnd(char.MinValue)
                + "，Swiping card time：" + stringTime;

            UpdateClientList(System.DateTime.Now.ToString(), strDevIP, stringAlarm);
        }

        /// <summary>
        /// Logs in with the device's address and credentials, registers this connector for callback
        /// routing, and arms the alarm channel when real-time recognition is on. After a successful
        /// login it returns true even when arming fails, because arming errors are only logged.
        /// </summary>
        public override bool ConnectEthernet()
        {
            // Connected is cleared first, so a failed login leaves the property false.
            Connected = false;
            try
            {
                String sDeviceIP = Ip;
                short wDevicePort = (short)Port;
                string sUserName = CommunicationLogin;
                string sPassword = CommunicationPassword;
                CHCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();

                // The address, port and user name are logged as they are; only the password is
                // masked.
                LogMessage("DVRIPAddress : " + sDeviceIP);
                LogMessage("DVRPortNumber : " + wDevicePort);
                LogMessage("DVRUserName : " + sUserName);
                // The password itself is never logged. An empty or null password logs as an empty
                // string, and any other password as eight asterisks.
                LogMessage("DVRPassword : " + (string.IsNullOrEmpty(sPassword) ? "" : "********"));

                // The returned id is stored before it is checked, so after a failed login
                // m_lUserID holds the negative value.
                m_lUserID = CHCNetSDK.NET_DVR_Login_V30(sDeviceIP, wDevicePort, sUserName, sPassword, ref DeviceInfo);
                LogMessage("m_lUserID: " + m_lUserID);

                // A negative id means the login failed. The connector is then not registered,
                // nothing is armed, and ErrorConnectingDevice is not raised.
                if (m_lUserID < 0)
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    LogMessage("NET_DVR_Login_V30 failed, error code= " + iLastErr);
                    return false;
                }

                // Registration comes before arming, so alarms delivered once the channel is armed
                // already find this connector. A second connector that gets the same user id
                // replaces the earlier entry.
                lock (m_connectors)
                {
                    m_connectors[m_lUserID] = this;
                }

                // Arming is skipped when real-time recognition is off. The login stays registered
                // and the connector still reports that it is connected.
                if (RealTimePlatesRecognition)
                {
                    CHCNetSDK.NET_DVR_SETUPALARM_PARAM struAlarmParam = new CHCNetSDK.NET_DVR_SETUPALARM_PARAM();
                    struAlarmParam.dwSize = (uint)Marshal.SizeOf(struAlarmParam);
                    struAlarmParam.byLevel = 1;           //布防优先级：0- 一等级（高），1- 二等级（中）
                    struAlarmParam.byAlarmInfoType = 1;   //智能交通设备有效，新报警信息类型
                    struAlarmParam.byFaceAlarmDetection = 1;
                    //报警布防 Arm alarm
                    m_lAlarmHandle[m_lUserID] = CHCNetSDK.NET_DVR_SetupAlarmChan_V41(m_lUserID, ref struAlarmParam);

                    // A failed arm is logged but not treated as a connection failure. The slot
                    // then holds the negative value, and Disconnect skips closing it.
                    if (m_lAlarmHandle[m_lUserID] < 0)
                    {
                        iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                        LogMessage("Failed to arm, Error code:" + iLastErr);
                    }
                }

                // Both the property and the backing field are set, and the method returns the
                // field.
                Connected = true;
                _connected = true;
            }
            catch (Exception e)
            {
                // Only exceptions reach this path. A negative login id returns false above without
                // coming here.
                _lastError = LastError.LPREC_ERROR_CONNECTING;
                _lastErrorString = GetStringFromLastError() + "\n" + e.Message + "\nSource : " + e.Source;
                // ErrorConnectingDevice is raised on the caller's thread, with the exception's
                // message and source appended to the base error text.
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
            }

            return _connected;
        }

        /// <summary>
        /// Tears down in reverse order of ConnectEthernet: close the alarm channel, stop any
        /// listener, log out, unregister, and release the SDK if this was the last registered
        /// connector.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                // m_lUserID is checked first so that an instance that never connected does not
                // index the array with -1.
                if (m_lUserID >= 0 && m_lAlarmHandle[m_lUserID] >= 0)
                {
                    //撤销布防上传通道 Close the channel of arming 
                    if (!CHCNetSDK.NET_DVR_CloseAlarmChan_V30(m_lAlarmHandle[m_lUserID]))
                    {
                        // A failed disarm is logged and the teardown continues.
                        iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                        LogMessage("Failed to disarm, Error code:" + iLastErr);
                    }
                }

                //撤销监听上传通道 Cancel the monitor and upload channel
                if (iListenHandle >= 0)
                {
                    CHCNetSDK.NET_DVR_StopListen_V30(iListenHandle);
                }

                // Logout is called even when m_lUserID is -1, and its result is not checked.
                CHCNetSDK.NET_DVR_Logout(m_lUserID);

                // Cleanup releases the SDK as a whole, so it runs only when no other connector is
                // still logged in. NET_DVR_Init runs only in the constructor, so connecting again
                // after Cleanup needs a new instance.
                bool last;
                // The remove and the count happen under one lock, so when several connectors
                // disconnect together, only the one whose removal empties the map sees a count of
                // zero.
                lock (m_connectors)
                {
                    m_connectors.Remove(m_lUserID);
                    last = m_connectors.Count == 0;
                }
                // A connector that never logged in removes nothing, and it still triggers Cleanup
                // when no other connector is registered.
                if (last) CHCNetSDK.NET_DVR_Cleanup();

                Connected = false;
                _connected = false;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the SDK calls lands here. The connected flags keep their
                // previous values and false is returned.
                _lastError = LastError.LPREC_ERROR_DISCONNECTING;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                
                return false;
            }

        }

        public override bool Restart(string idDevices)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_RESTARTING;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool UnlockDoor(string idDevices, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Always reaches the catch, so the caller gets an empty string after ErrorConnectingDevice
        /// is raised with LPREC_ERROR_CONNECTING.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_CONNECTING;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a new empty DataTable, not null, after the error event.
        /// </summary>
        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_CONNECTING;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return new DataTable();
            }

        }

        /// <summary>
        /// Relay switching over HTTP lives in UnlockDoor(int, int). This override always raises
        /// ErrorConnectingDevice and returns false.
        /// </summary>
        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_CONNECTING;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// The SDK is initialised in the constructor. This override always raises the error event
        /// and returns false.
        /// </summary>
        public override bool InitSDK()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2,
                                                   DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_UPLOAD_SCHEDULES;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }

        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string after the error event, without querying the device.
        /// </summary>
        public override string FirmwareVersion()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Always raises the error event and returns false, without sending anything to the device.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Real-time alarms are armed in ConnectEthernet. This override always raises the error
        /// event and returns false.
        /// </summary>
        public override bool StartRealTimeReads()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool StopRealTimeReads()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This connector reaches the device only through ConnectEthernet. The serial path always
        /// raises the error event and returns false.
        /// </summary>
        public override bool ConnectCOM()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool CancelOperation()
        {
            return true;
        }

        public override bool StartIdentifyMode()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }


        /// <summary>
        /// This overload and the other two SetEnrollData overloads each raise ErrorConnectingDevice
        /// and return false.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege,
                                           string dwEnrollData, int dwPassword)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege,
                                           string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }


        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled,
                                         string RFIDCardnumber, string startTime, string endTime)
        {
            return true;
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled,
                                         string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            return true;
        }

        /// <summary>
        /// Returns null after the error event, so callers have to check for null.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return null;
            }
        }

        public override DataTable GetAllUserInfo()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, which returns null, this one returns the table from
        /// AccessUtils.GenerateUserInformationTable after the error event.
        /// </summary>
        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return AccessUtils.AccessUtils.GenerateUserInformationTable();
            }
        }

        /// <summary>
        /// Returns -1 after the error event.
        /// </summary>
        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return -1;
            }
        }

        public override bool Beep(int delayMS)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool PlaySound(int index)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool ClearLCD()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override string ProductCode()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return string.Empty;
            }
        }

        public override int GetDeviceStatus(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Returns null after raising the error event. GetNewRecords calls this method from its own
        /// catch block.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return null;
            }
        }

        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            return true;
        }

        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return null;
            }
        }


        /// <summary>
        /// ClearAdministrators, ClearLog, ClearAllData and EnableDevice return true without
        /// contacting the device.
        /// </summary>
        public override bool ClearAdministrators()
        {
            return true;
        }

        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            return true;
        }

        public override bool ClearAllData()
        {
            return true;
        }

        public override bool EnableDevice(bool enable)
        {
            return true;
        }

        /// <summary>
        /// This method has no return value, so the error event is the only signal the caller gets.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
            }
        }

        public override bool RefreshData()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            return true;
        }

        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }


        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            return true;
        }

        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }

        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            return true;
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege,
                                                uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled,
                                                 int privilege,
                                                uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }


        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled,
                                                 int privilege, string RFIDCardnumber, int numberOfFingers,
                                                 byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            return true;
        }

        public override DataTable GetNewRecords()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));

                // This call raises a second ErrorConnectingDevice from GetGeneralLogData, so each
                // call to GetNewRecords raises two events and returns null.
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        public override bool Restart()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }


        /// <summary>
        /// Pulses a relay over HTTP: one POST switches it, and after delay seconds a background
        /// thread sends the same POST again. The method returns the first POST's result as soon as
        /// that POST completes. The second POST's outcome is logged by doPost only when it fails.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            try
            {
                bool status = doPost(doorNumber);
                if (status)
                {
                    // The thread starts only after a successful first POST. IsBackground lets the
                    // process exit without waiting for the pending second POST.
                    new Thread(delegate()
                    {
                        Thread.CurrentThread.IsBackground = true;
                        // delay*1000 converts seconds to milliseconds: 5 sleeps 5000 ms, and 0
                        // sends the second POST at once.
                        Thread.Sleep(delay * 1000);
                        doPost(doorNumber);
                    }).Start();
                }

                return status;
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Sends an empty POST to the device's relays.cgi endpoint with the device login as network
        /// credentials. It returns true once GetResponse returns. WebRequest.GetResponse throws
        /// WebException for error status codes and network failures, and the catch turns those into
        /// false.
        /// </summary>
        private bool doPost(int doorNumber)
        {
            try
            {
                // The relay number goes straight into the query string; door 2 gives relay=2 on
                // the device's configured host and port.
                string HTTP_Req = "http://" + _ip + ":" + _port + "/relays.cgi?relay=" + doorNumber;

                WebRequest myWebRequest = WebRequest.Create(HTTP_Req);
                myWebRequest.Credentials = new NetworkCredential(_communicationLogin, _communicationPassword);
                myWebRequest.Method = "POST";
                myWebRequest.ContentType = "";
                myWebRequest.ContentLength = 0;

                // The body is never read. Opening and closing the reader only confirms that a
                // response came back.
                StreamReader sr = new StreamReader(myWebRequest.GetResponse().GetResponseStream(), Encoding.Default);

                sr.Close();
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("Error do post to device: " + _ip, ex);
                return false;
            }
        }


        public override bool ReadCard()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3,
                                         int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2,
                                         int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3,
                                         int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2,
                                         int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            return true;
        }

        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            return true;
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, 
            string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_CONNECTING;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override string setWorkCode(string workCodeId, string workCodeName)
        {
            return "";
        }

        public override bool CheckConnection()
        {
            return true;

        }

        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return "";
            }
        }

        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return null;
            }
        }

        public override string ReadCardWithReturn()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return "";
            }
        }

        public override string ReadSystemInfo()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return "";
            }

        }

        public override string ReadConfig()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return "";
            }
        }

        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress,
                                               string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return true;
            }
        }

        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                  new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                               _lastErrorString));
                return true;
            }


        }

        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                  new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                               _lastErrorString));
                return true;
            }
        }

        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }


        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            strResult = "";
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {

                _lastError = LastError.LPREC_ERROR_OTHER;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this,
                                      new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now,
                                                                   _lastErrorString));
                return false;
            }
        }

        public override bool SendInbioInformation()
        {
            return true;
        }

        /// <summary>
        /// Captures a JPEG into the given folder and returns its full path, or an empty string when
        /// the capture fails. path must not be null, because EndsWith is called on it.
        /// </summary>
        public override String ScreenShot(string path)
        {
            // An empty path becomes a lone backslash here, so the file goes to the root of the
            // current drive. In PlateReceived an empty path stays empty.
            if (!path.EndsWith("\\")) path += "\\";

            string picturePath = path + Guid.NewGuid() + ".jpg";
            LogMessage("path: " + picturePath);
            int pic_id = 1;       //最新的报警id

            //配置保存成jpeg文件
            CHCNetSDK.NET_DVR_JPEGPARA PictureParam = new CHCNetSDK.NET_DVR_JPEGPARA();
            PictureParam.wPicQuality = 0;        //图像质量 Image quality
            PictureParam.wPicSize = 0xff;      //抓图分辨率 Picture size: 0xff-Auto(使用当前码流分辨率) 

            // Uses the same SDK handle and picture settings as PlateReceived, but here the caller
            // chooses the folder.
            LogMessage("ScreenShot: m_lUserID: " + m_lUserID);
            //JEPG抓图，保存成文件 Capture a JPEG picture and save in a file
            if (!CHCNetSDK.NET_DVR_CaptureJPEGPicture(m_lUserID, pic_id, ref PictureParam, picturePath))
            {
                iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                LogMessage("ScreenShot: NET_DVR_CaptureJPEGPicture failed, error code= " + iLastErr);
                // The empty path tells the caller that nothing was saved.
                picturePath = "";
            }
            else
            {
                LogMessage("ScreenShot: Successful to capture the JPEG file and the saved file is " + picturePath);
            }

            return picturePath;
        }

        /// <summary>
        /// The LED panel, Suprema and people-count reset overrides from here to the end all return
        /// true without contacting the device.
        /// </summary>
        public override bool SendTextLedPanel(int window, string text, string color, int font)
        {
            return true;
        }

        public override bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height)
        {
            return true;
        }

        public override bool SendPictureLedPanel(int window, int width, int height, string picture)
        {
            return true;
        }

        public override bool SupremaRemoveDoor()
        {
            return true;
        }

        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            return true;
        }

        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            return true;
        }

        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode,
            bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            return true;
        }

        public override bool ClearCountPeople()
        {
            return true;
        }

        #endregion Device Methods
    }
}
