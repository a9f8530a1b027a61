// Console front of the camera stand-in: Camera.exe <port> <login> <password>, then one alarm a
// line on standard input.
using System;
using LprConnector;

namespace Camera
{
    public static class Program
    {
        private const string Usage =
            "commands: plate <text> | its <text> | count <entered> <left> [period] | alarm <type> <channel>";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Camera.exe <port> <login> <password>");
                return 1;
            }
            using (CameraServer camera = new CameraServer(port, args[1], args[2]))
            {
                camera.Start();
                Console.WriteLine("camera listening on 127.0.0.1:" + port);
                Console.WriteLine(Usage);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    uint first, second;
                    if (words.Length == 2 && words[0] == "plate")
                        camera.QueuePlate(words[1]);
                    else if (words.Length == 2 && words[0] == "its")
                        camera.QueueIts(words[1]);
                    else if ((words.Length == 3 || (words.Length == 4 && words[3] == "period")) && words[0] == "count"
                             && uint.TryParse(words[1], out first) && uint.TryParse(words[2], out second))
                        camera.QueueCount(first, second, words.Length == 4);
                    else if (words.Length == 3 && words[0] == "alarm" && uint.TryParse(words[1], out first)
                             && uint.TryParse(words[2], out second) && second >= 1 && second <= CHCNetSDK.MAX_CHANNUM_V30)
                        camera.QueueAlarm(first, (int)second);
                    else
                    {
                        if (words.Length > 0) Console.WriteLine(Usage);
                        continue;
                    }
                    Console.WriteLine("queued: " + line.Trim());
                }
            }
            return 0;
        }
    }
}
