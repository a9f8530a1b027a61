/*
 * Checks how the connector turns each alarm structure into log lines and host events, and how
 * login and picture capture fail. Each test builds the structure an alarm carries, sets only the
 * fields the decoder reads, and hands it to the connector under a command code through Raise.
 * Results are read back from the shared Output log, or from events that the handler adds to a
 * BlockingCollection and Take reads back. PackedTime is shared by the rule and face tests, so both
 * assert the same rendered time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Camera;
using DeviceConnections;
using Xunit;

namespace LprConnector.Tests
{
    /// <summary>
    /// The decoding of each alarm kind, handed to MsgCallback_V31 as the SDK hands it, and the
    /// error paths of login and capture.
    /// </summary>
    public class DecodingTests : CameraTest
    {
        // 2026-03-05 14:30:07 in the packed layout that the rule and face alarms use.
        private const uint PackedTime = (26u << 26) | (3u << 22) | (5u << 17) | (14u << 12) | (30u << 6) | 7u;

        /// <summary>
        /// Builds a device-info block with only its IPv4 text set, which the rule and face decoders
        /// report as the front-end address.
        /// </summary>
        private static CHCNetSDK.NET_VCA_DEV_INFO Device(string ip)
        {
            return new CHCNetSDK.NET_VCA_DEV_INFO { struDevIP = new CHCNetSDK.NET_DVR_IPADDR { sIpV4 = ip } };
        }

        [Theory]
        [InlineData(CHCNetSDK.VCA_RULE_EVENT_TYPE_EX.ENUM_VCA_EVENT_INTRUSION, "Intrusion detection，Object ID：9，Region range：(1,2)(3,4)")]
        [InlineData(CHCNetSDK.VCA_RULE_EVENT_TYPE_EX.ENUM_VCA_EVENT_TRAVERSE_PLANE, "Line crossing，Object ID：9")]
        [InlineData(CHCNetSDK.VCA_RULE_EVENT_TYPE_EX.ENUM_VCA_EVENT_ENTER_AREA, "Target entering area，Object ID：9")]
        [InlineData(CHCNetSDK.VCA_RULE_EVENT_TYPE_EX.ENUM_VCA_EVENT_EXIT_AREA, "Target leaving area，Object ID：9")]
        [InlineData((CHCNetSDK.VCA_RULE_EVENT_TYPE_EX)99, "other behaviour analysis alarm，Object ID：9")]
        public void RuleAlarmLogsItsEventTheDeviceTimeAndTheFrontEndAddress(CHCNetSDK.VCA_RULE_EVENT_TYPE_EX type, string text)
        {
            // Only the first two points are filled and dwPointNum is 2, so the intrusion text
            // should list exactly the region (1,2)(3,4).
            CHCNetSDK.NET_VCA_POINT[] points = new CHCNetSDK.NET_VCA_POINT[10];
            points[0] = new CHCNetSDK.NET_VCA_POINT { fX = 1, fY = 2 };
            points[1] = new CHCNetSDK.NET_VCA_POINT { fX = 3, fY = 4 };
            CHCNetSDK.NET_VCA_INTRUSION intrusion = new CHCNetSDK.NET_VCA_INTRUSION
            {
                struRegion = new CHCNetSDK.NET_VCA_POLYGON { dwPointNum = 2, struPos = points }
            };
            CHCNetSDK.NET_VCA_RULE_ALARM alarm = new CHCNetSDK.NET_VCA_RULE_ALARM { dwAbsTime = PackedTime, struDevInfo = Device("127.0.0.5") };
            alarm.struRuleInfo.wEventTypeEx = (ushort)type;
            // The intrusion parameters are serialized into the 128 raw bytes of the event union;
            // the expected texts show the region only for the intrusion type, and only the object
            // ID for every other type, including the unknown type 99.
            alarm.struRuleInfo.uEventParam.byRes = CameraServer.Bytes(intrusion, 128);
            alarm.struTargetInfo.dwID = 9;

            // Raise hands the alarm to the connector's callback under the rule-alarm command code.
            Raise(Connector(), CHCNetSDK.COMM_ALARM_RULE, alarm);

            // Ending the expected text with Environment.NewLine checks that nothing follows the
            // event text on that log line.
            Assert.Contains("strAlarmTime: 2026-03-05 14:30:07 | strDevIP: 127.0.0.5 | strAlarmMsg: " + text + Environment.NewLine, Output);
        }

        [Fact]
        public void FaceDetectionLogsTheFrontEndAddress()
        {
            CHCNetSDK.NET_DVR_FACE_DETECTION detection = new CHCNetSDK.NET_DVR_FACE_DETECTION { dwAbsTime = PackedTime, struDevInfo = Device("127.0.0.6") };

            Raise(Connector(), 0x4010, detection);

            Assert.Contains("Face detection result, Front-end devices：127.0.0.6，Alarm time：2026-03-05 14:30:07", Output);
        }

        [Fact]
        public void UnknownCodeIsLoggedWithItsNumber()
        {
            // 0x7777 is not a decoded code, so only its number appears in the log, in decimal:
            // 7·4096 + 7·256 + 7·16 + 7 = 30583. The payload struct is never interpreted.
            Raise(Connector(), 0x7777, new CHCNetSDK.NET_DVR_JPEGPARA());

            Assert.Contains("strDevIP: 127.0.0.1 | strAlarmMsg: upload alarm，alarm message type：30583", Output);
        }

        [Fact]
        public void OldAlarmListsItsChannelsAndTypeThreeIsDropped()
        {
            CHCNetSDK.NET_DVR_ALARMINFO alarm = new CHCNetSDK.NET_DVR_ALARMINFO
            {
                dwAlarmInputNumber = 2,
                dwAlarmRelateChannel = new uint[CHCNetSDK.MAX_CHANNUM],
                dwChannel = new uint[CHCNetSDK.MAX_CHANNUM],
                dwDiskNumber = new uint[CHCNetSDK.MAX_DISKNUM]
            };
            // Related channels 0 and 3 hold 1 and are listed one-based as 1 and 4, while channel 5
            // holds 2 and is left out of the expected list.
            alarm.dwAlarmRelateChannel[0] = alarm.dwAlarmRelateChannel[3] = 1;
            alarm.dwAlarmRelateChannel[5] = 2;
            LprConnector connector = Connector();

            Raise(connector, CHCNetSDK.COMM_ALARM, alarm);
            Assert.Contains("strAlarmMsg: IO alarm, alarm input number：2，triggered recording channel：1 \\ 4 \\ " + Environment.NewLine, Output);

            // With alarm type 3, the same alarm should add nothing to the log.
            alarm.dwAlarmType = 3;
            Raise(connector, CHCNetSDK.COMM_ALARM, alarm);
            // Splitting on the marker leaves one piece starting with ':' for each logged message,
            // so a single such piece proves that the second raise logged nothing.
            Assert.Single(Output.Split(new[] { "strAlarmMsg" }, StringSplitOptions.None), part => part.StartsWith(":"));
        }

        [Fact]
        public void PeopleCountOfAnotherModeHasTypeZeroAndNoDetail()
        {
            LprConnector connector = Connector();
            BlockingCollection<CountPeopleReceived> counts = new BlockingCollection<CountPeopleReceived>();
            connector.CountPeople += (sender, e) => counts.Add(e);
            // Mode 2 is neither mode that the expected result details, so the event keeps type 0
            // and only the enter and exit numbers.
            CHCNetSDK.NET_DVR_PDC_ALRAM_INFO count = new CHCNetSDK.NET_DVR_PDC_ALRAM_INFO { byMode = 2, dwEnterNum = 4, dwLeaveNum = 1 };
            // The mode union is all zeros, so none of its mode-specific fields add to the text.
            count.uStatModeParam.byRes = new byte[64];

            Raise(connector, CHCNetSDK.COMM_ALARM_PDC, count);

            CountPeopleReceived received = Take(counts);
            Assert.Equal(0, received.Type);
            Assert.Equal("People counting statistics，Enter number：4，Exit number：1", received.Information);
        }

        [Fact]
        public void PlateIsDecodedFromGbkAndRaisedEvenWhenTheSnapshotFails()
        {
            LprConnector connector = Connector();
            BlockingCollection<LprPlateReceived> plates = new BlockingCollection<LprPlateReceived>();
            connector.LprPlate += (sender, e) => plates.Add(e);
            // Resizing to 16 pads the GBK bytes with zeros, so the decoder must stop at the
            // padding when it turns the bytes back into text.
            byte[] license = Encoding.GetEncoding("GBK").GetBytes("京A12345");
            Array.Resize(ref license, 16);
            CHCNetSDK.NET_DVR_PLATE_RESULT plate = new CHCNetSDK.NET_DVR_PLATE_RESULT { byAbsTime = new byte[32] };
            plate.struPlateInfo.sLicense = license;

            // Not logged in, so the snapshot cannot be taken.
            Raise(connector, CHCNetSDK.COMM_UPLOAD_PLATE_RESULT, plate);

            // The plate event is still raised after the capture call has failed.
            LprPlateReceived received = Take(plates);
            Assert.Equal("京A12345", received.Plate);
            Assert.Contains("NET_DVR_CaptureJPEGPicture failed", Output);
            // No picture was written, so reading PicturePath fails with an IOException or one of
            // its subclasses.
            Assert.ThrowsAny<IOException>(() => File.ReadAllBytes(received.PicturePath));
        }

        [Fact]
        public void PlateWhosePictureCannotBeWrittenIsLoggedNotThrown()
        {
            // A folder in the way of the fixed picture name makes the write fail.
            string picture = "Plate_UserID_0_close-range picture.jpg";
            // File.Delete clears a leftover picture with that name; it does not throw when the
            // file is absent.
            File.Delete(picture);
            Directory.CreateDirectory(picture);
            try
            {
                // A result type of 1 with a picture length of 1 should make the decoder try to
                // write the close-range picture into the blocked name.
                CHCNetSDK.NET_DVR_PLATE_RESULT plate = new CHCNetSDK.NET_DVR_PLATE_RESULT { byResultType = 1, dwPicLen = 1 };
                Raise(Connector(), CHCNetSDK.COMM_UPLOAD_PLATE_RESULT, plate);
                // The write failure is caught and logged together with the command code, so Raise
                // returns without throwing.
                Assert.Contains("Error processing alarm " + CHCNetSDK.COMM_UPLOAD_PLATE_RESULT, Output);
            }
            finally
            {
                // Removes the blocking folder so that later tests can write the picture under that
                // name.
                Directory.Delete(picture);
            }
        }

        [Fact]
        public void LoginFailsWhenTheCameraDoesNotAnswer()
        {
            // Stopping the camera server leaves the login attempt with nothing to answer it.
            Camera.Dispose();
            LprConnector connector = Connector();

            Assert.False(connector.ConnectEthernet());
            Assert.False(connector.Connected);
            Assert.Contains("NET_DVR_Login_V30 failed", Output);
        }
    }
}
