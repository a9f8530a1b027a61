/*
 * Drives each connector job against a local camera server and checks the results that reach the
 * host. The tests cover login, plates with their snapshots, people counts, logged alarms,
 * screenshots, door relays, disconnect and unsupported operations. Events are collected in
 * BlockingCollections and read back with Take, while log-only effects are awaited with
 * WaitForOutput or checked in Output. Plate picture names include the login user ID, which is read
 * from the log after connecting, so connecting must come before any check on those names.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using Camera;
using DeviceConnections;
using Xunit;

namespace LprConnector.Tests
{
    /// <summary>
    /// One test for each job, driven as the host drives the driver, against the camera stand-in.
    /// </summary>
    public class JobTests : CameraTest
    {
        /// <summary>
        /// Checks that the file starts with the two-byte JPEG start-of-image marker FF D8. A
        /// missing file throws from File.ReadAllBytes instead of failing the assertion.
        /// </summary>
        private static void AssertJpeg(string path)
        {
            // Read rather than File.Exists: Mono's MONO_IOMAP maps the backslashes of a relative
            // path when a file is opened, not when File.Exists looks for it.
            byte[] picture = File.ReadAllBytes(path);
            Assert.True(picture.Length > 2 && picture[0] == 0xFF && picture[1] == 0xD8, "not a JPEG: " + path);
        }

        [Fact]
        public void ConnectLogsInWithTheCamerasLogin()
        {
            LprConnector connector = Connector();
            Assert.True(connector.ConnectEthernet());
            Assert.True(connector.Connected);

            // A connector built with "wrong" is refused by the server, and Connected stays false.
            LprConnector refused = Connector("wrong");
            Assert.False(refused.ConnectEthernet());
            Assert.False(refused.Connected);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PlateReachesTheHostWithASnapshot(bool its)
        {
            string folder = ConfigurationManager.AppSettings["pathScreenShot"];
            // The screenshot folder from the configuration must exist before the plate arrives, or
            // the snapshot cannot be written there.
            Directory.CreateDirectory(folder);
            LprConnector connector = Connector();
            BlockingCollection<LprPlateReceived> plates = new BlockingCollection<LprPlateReceived>();
            connector.LprPlate += (sender, e) => plates.Add(e);
            Assert.True(connector.ConnectEthernet());
            // The plate picture files are named after the login user ID, so it is read from the
            // "m_lUserID" line that the connector logged while connecting.
            string userId = Regex.Match(Output, @"m_lUserID: (\d+)").Groups[1].Value;

            if (its) Camera.QueueIts("XY987ZZ");
            else Camera.QueuePlate("AB123CD");
            LprPlateReceived plate = Take(plates);

            Assert.Equal(its ? "XY987ZZ" : "AB123CD", plate.Plate);
            // The device ID and name come from the settings that Connector() passes in.
            Assert.Equal("7", plate.IdDevice);
            Assert.Equal("Gate camera", plate.Name);
            Assert.Equal("127.0.0.1", plate.Ip);
            // The snapshot path is the folder joined with a backslash, whatever the platform's
            // separator.
            Assert.StartsWith(folder + "\\", plate.PicturePath);
            AssertJpeg(plate.PicturePath);
            if (its)
            {
                // Traffic (ITS) results write one file for each picture, numbered from 1, into the
                // working directory.
                AssertJpeg("ITS_UserID_[" + userId + "]_Pictype_0_Num1.jpg");
                AssertJpeg("ITS_UserID_[" + userId + "]_Pictype_1_Num2.jpg");
            }
            else
            {
                // Plate results write the close-range, plate and far-range pictures, each under a
                // fixed name.
                AssertJpeg("Plate_UserID_" + userId + "_close-range picture.jpg");
                AssertJpeg("Plate_UserID_" + userId + "_license plate picture.jpg");
                AssertJpeg("Plate_UserID_" + userId + "_far-range picture.jpg");
            }
        }

        [Fact]
        public void PlatesOfTwoCamerasReachTheirOwnConnector()
        {
            // A second server on a free port gives the second connector a camera of its own.
            int otherPort = FreePort();
            using (CameraServer other = new CameraServer(otherPort, Login, Password))
            {
                other.Start();
                LprConnector first = Connector();
                LprConnector second = Connector(port: otherPort);
                BlockingCollection<LprPlateReceived> firstPlates = new BlockingCollection<LprPlateReceived>();
                BlockingCollection<LprPlateReceived> secondPlates = new BlockingCollection<LprPlateReceived>();
                first.LprPlate += (sender, e) => firstPlates.Add(e);
                second.LprPlate += (sender, e) => secondPlates.Add(e);
                Assert.True(first.ConnectEthernet());
                Assert.True(second.ConnectEthernet());

                Camera.QueuePlate("AB123CD");
                Assert.Equal("AB123CD", Take(firstPlates).Plate);
                // The plate went only to the first connector, so the second collection stays
                // empty.
                Assert.Empty(secondPlates);

                // Disconnecting the first camera leaves the second one's alarms running.
                Assert.True(first.Disconnect());
                // The second camera's plate must still arrive after the first connector has
                // disconnected.
                other.QueuePlate("XY987ZZ");
                Assert.Equal("XY987ZZ", Take(secondPlates).Plate);
            }
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void PeopleCountReachesTheHost(bool period, int type)
        {
            LprConnector connector = Connector();
            BlockingCollection<CountPeopleReceived> counts = new BlockingCollection<CountPeopleReceived>();
            connector.CountPeople += (sender, e) => counts.Add(e);
            Assert.True(connector.ConnectEthernet());

            // The flag sets whether the server sends a period count, which the host sees as type
            // 1, or a count that the host sees as type 0.
            Camera.QueueCount(5, 2, period);
            CountPeopleReceived count = Take(counts);

            Assert.Equal(5, count.NumberEntries);
            Assert.Equal(2, count.NumberExits);
            Assert.Equal(type, count.Type);
            Assert.Equal("127.0.0.1", count.Ip);
        }

        [Fact]
        public void OtherAlarmsAreLogged()
        {
            Assert.True(Connector().ConnectEthernet());
            Camera.QueueAlarm(2, 3);
            // This alarm reaches only the log, and it arrives asynchronously, so the test waits
            // for the line.
            WaitForOutput("strDevIP: 127.0.0.1 | strAlarmMsg: Video loss，alarm channel：3 \\ ");
        }

        [Fact]
        public void ScreenShotWritesAJpegUntilTheCameraIsGone()
        {
            LprConnector connector = Connector();
            Assert.True(connector.ConnectEthernet());
            // A unique temporary folder keeps this screenshot apart from the files of other tests.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            string path = connector.ScreenShot(folder);
            Assert.StartsWith(folder + "\\", path);
            AssertJpeg(path);

            Camera.Dispose();
            // Once the camera is gone, ScreenShot returns an empty string rather than throwing.
            Assert.Equal("", connector.ScreenShot(folder));
        }

        [Fact]
        public void UnlockDoorSwitchesTheRelayOnThenOff()
        {
            // UnlockDoor returns after switching the relay on and switches it off later, so "off"
            // is absent at first and then awaited.
            Assert.True(Connector().UnlockDoor(1, 2));
            Assert.Contains("relay 2 on", Output);
            Assert.DoesNotContain("relay 2 off", Output);
            WaitForOutput("relay 2 off");

            // When login fails, the relay is never switched.
            Assert.False(Connector("wrong").UnlockDoor(1, 3));
            Assert.DoesNotContain("relay 3", Output);
        }

        [Fact]
        public void DisconnectEndsTheConnection()
        {
            LprConnector connector = Connector();
            Assert.True(connector.ConnectEthernet());
            Assert.True(connector.Disconnect());
            Assert.False(connector.Connected);
        }

        [Fact]
        public void UnsupportedOperationsReportAnError()
        {
            LprConnector connector = Connector();
            BlockingCollection<DeviceConnErrorEventArgs> errors = new BlockingCollection<DeviceConnErrorEventArgs>();
            connector.ErrorConnectingDevice += (sender, e) => errors.Add(e);

            // ReadCard fails, and the failure raises ErrorConnectingDevice with the device ID and
            // the same text that GetStringFromLastError returns.
            Assert.False(connector.ReadCard());
            DeviceConnErrorEventArgs error = Take(errors);
            Assert.Equal("7", error.IdDevice);
            Assert.Equal(connector.GetStringFromLastError(), error.Error);
            Assert.False(string.IsNullOrEmpty(error.Error));
        }
    }
}
