// Does the access-control program's part for one camera: LprHost.exe <ip> <port> <login> <password>,
// then shot <folder>, unlock <door> <seconds> or quit on standard input.
using System;

namespace LprHost
{
    public static class Program
    {
        /// <summary>
        /// Returns 1 when the arguments are wrong and 0 once the command loop ends, even if
        /// ConnectEthernet or Disconnect returned false.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            // Exactly four arguments are needed and the port must parse as an int. "8080x" or a
            // fifth argument prints the usage text to standard error and nothing is connected; the
            // port's range is not checked here.
            if (args.Length != 4 || !int.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("usage: LprHost.exe <ip> <port> <login> <password>");
                return 1;
            }
            // Only the four command-line values vary. Every other setting is a constant of this
            // host, with real-time plate recognition on and isLpr set.
            LprConnector.LprConnector camera = new LprConnector.LprConnector(
                idDevice: "1", name: "LPR camera", location: "Gate", ip: args[0], port: port, enable: false,
                communicationLogin: args[2], communicationPassword: args[3], realTimePlatesRecognition: true,
                timeDevice: false, accessDevice: false, deleteMovimentsAfterImport: false, isIntegrated: false,
                needCardConversion: false, needSentTwoCards: false, numberToAddTwoCards: 0, isLpr: true, useGroups: false,
                addHoursInDaylightSavings: 0, deviceTimeZone: 0, valueAddInSummerTime: 0,
                timeAndAccessMovementDefinedInDevice: false, exclusiveTaskDevice: false,
                secondsToIgnoreMovementsFromIntegrationDevice: 0, realTimeMovs: false);
            // The three handlers are attached before ConnectEthernet is called, so anything raised
            // while connecting is already printed; each handler only formats its arguments to
            // standard output.
            camera.LprPlate += (sender, e) => Console.WriteLine(
                "LprPlate: plate {0}, device {1} ({2}), ip {3}, picture {4}", e.Plate, e.IdDevice, e.Name, e.Ip, e.PicturePath);
            camera.CountPeople += (sender, e) => Console.WriteLine(
                "CountPeople: {0} entered, {1} left, type {2}, device {3} ({4}), ip {5}: {6}",
                e.NumberEntries, e.NumberExits, e.Type, e.IdDevice, e.Name, e.Ip, e.Information);
            camera.ErrorConnectingDevice += (sender, e) => Console.WriteLine(
                "ErrorConnectingDevice: device {0} ({1}), ip {2}, at {3}: {4}", e.IdDevice, e.Name, e.Ip, e.Date, e.Error);

            Console.WriteLine("ConnectEthernet: " + camera.ConnectEthernet());
            Console.WriteLine("commands: shot <folder> | unlock <door> <seconds> | quit");
            string line;
            // ReadLine gives null at end of input, so closing standard input ends the loop like
            // quit does and still reaches Disconnect.
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries drops repeated and edge spaces, so "  shot  out " gives two
                // words. A folder path containing a space becomes three words and only gets the
                // command list.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int door, seconds;
                if (words.Length == 1 && words[0] == "quit")
                    break;
                // An empty line gives no words and prints nothing. For unlock the typed order is
                // door then seconds, but UnlockDoor takes the delay first, so "unlock 2 5" calls
                // UnlockDoor(5, 2). A number that fails to parse, as in "unlock A 5", falls
                // through to the command list.
                if (words.Length == 2 && words[0] == "shot")
                    Console.WriteLine("ScreenShot: " + camera.ScreenShot(words[1]));
                else if (words.Length == 3 && words[0] == "unlock" && int.TryParse(words[1], out door)
                         && int.TryParse(words[2], out seconds))
                    Console.WriteLine("UnlockDoor: " + camera.UnlockDoor(seconds, door));
                else if (words.Length > 0)
                    Console.WriteLine("commands: shot <folder> | unlock <door> <seconds> | quit");
            }
            // Disconnect runs once, after quit or end of input, whatever ConnectEthernet returned
            // earlier.
            Console.WriteLine("Disconnect: " + camera.Disconnect());
            return 0;
        }
    }
}
