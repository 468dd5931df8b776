// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParsePush. Subscribing records the
// channel for this device's installation on the server stand-in and in the device log.
using System;
using System.IO;
using System.Threading.Tasks;
using Parse.Server;
using UnityEngine;

namespace Parse
{
    public static class ParsePush
    {
        private const string InstallationFileName = "ParseInstallationId.txt";

        public static Task SubscribeAsync(string channel)
        {
            string installationId = InstallationId();
            Engine.Log("ParsePush.SubscribeAsync: channel " + channel);
            return ParseClient.Run(token => LocalServer.Subscribe(installationId, channel));
        }

        private static string InstallationId()
        {
            string folder = Application.persistentDataPath;
            if (string.IsNullOrEmpty(folder))
                return "no-device";
            string path = Path.Combine(folder, InstallationFileName);
            if (File.Exists(path))
                return File.ReadAllText(path).Trim();
            string id = Guid.NewGuid().ToString();
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, id);
            return id;
        }
    }
}
