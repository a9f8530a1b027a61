// Stand-in for the plate-reading camera and its relay board, which cannot be had here. It answers
// the SDK stand-in in stubs/HCNetSDK (login check, alarm long poll, snapshot) and the relay posts
// that LprConnector.UnlockDoor sends, all over HTTP on 127.0.0.1 with Basic authentication.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LprConnector;

namespace Camera
{
    public class CameraServer : IDisposable
    {
        /// <summary>
        /// The blank grey picture that stands for every snapshot and every picture of an alarm.
        /// </summary>
        public static readonly byte[] PlaceholderJpeg = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQAAAQABAAD/2wCDEABQADcAPABGADwAMgBQAEYAQQBGAFoAVQBQAF8AeADIAIIAeABuAG4AeAD1AK8AuQCRAMgBIgD/ATEBLAEdAP8BGAETAUABaAHMAYYBQAFUAbMBWQETARgBkAIhAZUBswHbAeoCAwIIAgMBNgGBAjUCXQIwAfQCWAHMAfkC" +
            "AwHv/9sAgxEAVQBaAFoAeABpAHgA6wCCAIIA6wHvAUoBGAFKAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7wHvAe8B7//BABEIAAgACAMBIgAC" +
            "EQEDEQH/xAAfAAABBQEBAQEBAQAAAAAAAAAAAQIDBAUGBwgJCgv/xAC1EAACAQMDAgQDBQUEBAAAAX0BAgMABBEFEiExQQYTUWEHInEUMoGRoQgjQrHBFVLR8CQzYnKCCQoWFxgZGiUmJygpKjQ1Njc4OTpDREVGR0hJSlNUVVZXWFlaY2RlZmdoaWpzdHV2d3h5eoOE" +
            "hYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4eLj5OXm5+jp6vHy8/T19vf4+fr/xAAfAQADAQEBAQEBAQEBAAAAAAAAAQIDBAUGBwgJCgv/xAC1EQACAQIEBAMEBwUEBAABAncAAQIDEQQFITEGEkFRB2FxEyIygQgUQpGh" +
            "scEJIzNS8BVictEKFiQ04SXxFxgZGiYnKCkqNTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqCg4SFhoeIiYqSk5SVlpeYmZqio6Slpqeoqaqys7S1tre4ubrCw8TFxsfIycrS09TV1tfY2dri4+Tl5ufo6ery8/T19vf4+fr/2gAMAwEAAhEDEQA/" +
            "ACiiigD/2Q==");

        private readonly HttpListener listener = new HttpListener();
        private readonly BlockingCollection<byte[]> alarms = new BlockingCollection<byte[]>();
        private readonly HashSet<int> relaysOn = new HashSet<int>();
        private readonly string login;
        private readonly string password;

        public CameraServer(int port, string login, string password)
        {
            this.login = login;
            this.password = password;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)context.User.Identity;
                if (identity.Name != login || identity.Password != password)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                    return;
                }
                byte[] body = null;
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/sdk/login":
                        break;
                    case "/sdk/alarms":
                        if (!alarms.TryTake(out body, 500)) response.StatusCode = 204;
                        break;
                    case "/sdk/snapshot.jpg":
                        response.ContentType = "image/jpeg";
                        body = PlaceholderJpeg;
                        break;
                    case "/relays.cgi":
                        int relay;
                        if (context.Request.HttpMethod != "POST" || !int.TryParse(context.Request.QueryString["relay"], out relay))
                        {
                            response.StatusCode = 400;
                            break;
                        }
                        lock (relaysOn)
                        {
                            bool on = relaysOn.Add(relay) || !relaysOn.Remove(relay);
                            Console.WriteLine("relay " + relay + (on ? " on" : " off"));
                        }
                        break;
                    default:
                        response.StatusCode = 404;
                        break;
                }
                if (body != null) response.OutputStream.Write(body, 0, body.Length);
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
                {
                    // The client went away; there is nobody left to answer.
                }
            }
        }

        /// <summary>
        /// Queues an alarm: its message code, the structure's bytes as Marshal lays them out, and
        /// each picture with the offset of the pointer field that the SDK points at it.
        /// </summary>
        public void Queue(int command, object structure, params KeyValuePair<int, byte[]>[] pictures)
        {
            int length = Marshal.SizeOf(structure);
            MemoryStream message = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(message);
            writer.Write(command);
            writer.Write(length);
            writer.Write(Bytes(structure, length));
            writer.Write(pictures.Length);
            foreach (KeyValuePair<int, byte[]> picture in pictures)
            {
                writer.Write(picture.Key);
                writer.Write(picture.Value.Length);
                writer.Write(picture.Value);
            }
            alarms.Add(message.ToArray());
        }

        /// <summary>
        /// A plate read in the older format, with close-range, plate and far-range pictures.
        /// </summary>
        public void QueuePlate(string plate)
        {
            CHCNetSDK.NET_DVR_PLATE_RESULT result = new CHCNetSDK.NET_DVR_PLATE_RESULT();
            result.byResultType = 1;
            result.byAbsTime = Fixed(Encoding.ASCII.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssfff")), 32);
            result.struPlateInfo.sLicense = License(plate);
            result.dwPicLen = result.dwPicPlateLen = result.dwFarCarPicLen = (uint)PlaceholderJpeg.Length;
            Type type = typeof(CHCNetSDK.NET_DVR_PLATE_RESULT);
            Queue(CHCNetSDK.COMM_UPLOAD_PLATE_RESULT, result,
                  Picture(Offset(type, "pBuffer1")), Picture(Offset(type, "pBuffer2")), Picture(Offset(type, "pBuffer5")));
        }

        /// <summary>
        /// A plate read in the ITS format, with two pictures.
        /// </summary>
        public void QueueIts(string plate)
        {
            DateTime now = DateTime.Now;
            CHCNetSDK.NET_ITS_PLATE_RESULT result = new CHCNetSDK.NET_ITS_PLATE_RESULT();
            result.struSnapFirstPicTime = new CHCNetSDK.NET_DVR_TIME_EX
            {
                wYear = (ushort)now.Year, byMonth = (byte)now.Month, byDay = (byte)now.Day, byHour = (byte)now.Hour,
                byMinute = (byte)now.Minute, bySecond = (byte)now.Second, wMilliSec = (ushort)now.Millisecond
            };
            result.struPlateInfo.sLicense = License(plate);
            result.dwPicNum = 2;
            result.struPicInfo = new CHCNetSDK.NET_ITS_PICTURE_INFO[6];
            Type type = typeof(CHCNetSDK.NET_ITS_PLATE_RESULT);
            int size = Marshal.SizeOf(typeof(CHCNetSDK.NET_ITS_PICTURE_INFO));
            int pBuffer = Offset(type, "struPicInfo") + Offset(typeof(CHCNetSDK.NET_ITS_PICTURE_INFO), "pBuffer");
            for (int i = 0; i < 2; i++)
            {
                result.struPicInfo[i].dwDataLen = (uint)PlaceholderJpeg.Length;
                result.struPicInfo[i].byType = (byte)i;
            }
            Queue(CHCNetSDK.COMM_ITS_PLATE_RESULT, result, Picture(pBuffer), Picture(pBuffer + size));
        }

        /// <summary>
        /// A people count, of a single frame or of a period that ends now.
        /// </summary>
        public void QueueCount(uint entered, uint left, bool period)
        {
            CHCNetSDK.NET_DVR_PDC_ALRAM_INFO count = new CHCNetSDK.NET_DVR_PDC_ALRAM_INFO();
            count.dwEnterNum = entered;
            count.dwLeaveNum = left;
            count.byMode = (byte)(period ? 1 : 0);
            DateTime now = DateTime.Now;
            if (period)
            {
                CHCNetSDK.UNION_STATTIME time = new CHCNetSDK.UNION_STATTIME { tmStart = Time(now.AddMinutes(-1)), tmEnd = Time(now) };
                count.uStatModeParam.byRes = Bytes(time, 64);
            }
            else
            {
                CHCNetSDK.UNION_STATFRAME frame = new CHCNetSDK.UNION_STATFRAME
                {
                    dwRelativeTime = (uint)Environment.TickCount, dwAbsTime = (uint)(now - new DateTime(1970, 1, 1)).TotalSeconds
                };
                count.uStatModeParam.byRes = Bytes(frame, 64);
            }
            Queue(CHCNetSDK.COMM_ALARM_PDC, count);
        }

        /// <summary>
        /// A device alarm of the given type on one channel (numbered from 1).
        /// </summary>
        public void QueueAlarm(uint alarmType, int channel)
        {
            CHCNetSDK.NET_DVR_ALARMINFO_V30 alarm = new CHCNetSDK.NET_DVR_ALARMINFO_V30();
            alarm.dwAlarmType = alarmType;
            alarm.byAlarmRelateChannel = new byte[CHCNetSDK.MAX_CHANNUM_V30];
            alarm.byChannel = new byte[CHCNetSDK.MAX_CHANNUM_V30];
            alarm.byDiskNumber = new byte[CHCNetSDK.MAX_DISKNUM_V30];
            alarm.byAlarmRelateChannel[channel - 1] = 1;
            alarm.byChannel[channel - 1] = 1;
            Queue(CHCNetSDK.COMM_ALARM_V30, alarm);
        }

        private static KeyValuePair<int, byte[]> Picture(int offset)
        {
            return new KeyValuePair<int, byte[]>(offset, PlaceholderJpeg);
        }

        private static int Offset(Type type, string field)
        {
            return Marshal.OffsetOf(type, field).ToInt32();
        }

        private static byte[] License(string plate)
        {
            return Fixed(Encoding.GetEncoding("GBK").GetBytes(plate), 16);
        }

        private static byte[] Fixed(byte[] bytes, int size)
        {
            Array.Resize(ref bytes, size);
            return bytes;
        }

        /// <summary>
        /// The structure's bytes as Marshal lays them out, padded with zeros to size.
        /// </summary>
        public static byte[] Bytes(object structure, int size)
        {
            byte[] bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, bytes, 0, Marshal.SizeOf(structure));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        private static CHCNetSDK.NET_DVR_TIME Time(DateTime time)
        {
            return new CHCNetSDK.NET_DVR_TIME
            {
                dwYear = (uint)time.Year, dwMonth = (uint)time.Month, dwDay = (uint)time.Day,
                dwHour = (uint)time.Hour, dwMinute = (uint)time.Minute, dwSecond = (uint)time.Second
            };
        }
    }
}
