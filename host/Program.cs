// The start: runs the game in real time at Application.targetFrameRate and takes one command a line
// from standard input (tap, type, key, wait, show, verify, pause, resume, rotate, quit), applied between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Main owns the only frame loop. The reader thread never touches the game and only queues
    /// lines, so every command runs on the loop's thread between Engine.Frame calls.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// An empty variable counts as unset. The fallback is a folder under the user's home; for
        /// example, GAME_DATA_DIR unset gives &lt;home&gt;/.idlecity/device.
        /// </summary>
        static string Folder(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".idlecity", fallback)
                : value;
        }

        public static int Main(string[] args)
        {
            Engine.Echo = true;
            var host = new GameHost();
            // "bot" or "runner" starts that extra scene of the host's (ScenesTools) instead of the game.
            string scene = args.Length == 0 ? null : args[0] == "bot" ? ScenesTools.BotName : args[0] == "runner" ? ScenesTools.RunnerName : null;
            // Boot gets the device data folder, the server folder and the scene name. A null scene
            // (no argument or an unknown one) starts the game itself.
            host.Boot(Folder("GAME_DATA_DIR", "device"), Folder("GAME_SERVER_DIR", "server"), scene);

            // Thread-safe queue between the stdin reader and the frame loop.
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) commands.Add(line);
                // When standard input ends, a quit is queued, so a piped script that runs out
                // still shuts the game down through the normal quit command.
                commands.Add("quit");
            });
            // Background, so a reader blocked on ReadLine does not keep the process alive after
            // Main returns.
            reader.IsBackground = true;
            reader.Start();

            var clock = Stopwatch.StartNew();
            // next is the real time, in seconds since the clock started, at which the next frame
            // is due; waitUntil is game time (Time.time) that holds back further commands.
            double next = 0;
            float waitUntil = 0;
            while (true)
            {
                // Checked at the top of each pass, so a quit requested during the last frame ends
                // the program after the engine is told.
                if (Engine.QuitRequested)
                {
                    Engine.SendQuit();
                    return 0;
                }
                // Recomputed every pass, because targetFrameRate can change while running. A value
                // of 0 or less falls back to 30; for example, 60 gives about 0.0167 s per frame.
                float dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
                // A "wait" runs its frames without the real-time pause; other commands wait for it.
                string command;
                // Drains every queued command before the frame, stopping once one starts a wait or
                // requests quit. After a quit, one more frame runs before the check at the loop's
                // top.
                while (Time.time >= waitUntil && commands.TryTake(out command))
                {
                    // Apply returns false only for quit, which ends the program at once.
                    if (!Apply(host, command.Trim(), ref waitUntil)) return 0;
                    if (Engine.QuitRequested) break;
                }
                Engine.Frame(dt);
                // While a wait is pending the frame is neither paced nor counted in next, so waits
                // run faster than real time.
                if (Time.time < waitUntil) continue;
                next += dt;
                // Milliseconds until the frame is due; for example, next 2.0 s with 1990 ms
                // elapsed sleeps 10 ms.
                double sleep = next * 1000 - clock.Elapsed.TotalMilliseconds;
                // Lags under a second, such as after a short wait, are caught up by skipping
                // sleeps. Running over a second late restarts the schedule from now instead of
                // running the backlog back to back.
                if (sleep > 0) Thread.Sleep((int)sleep);
                else if (sleep < -1000) next = clock.Elapsed.TotalMilliseconds / 1000;
            }
        }

        /// <summary>Applies one command; false ends the program.</summary>
        static bool Apply(GameHost host, string line, ref float waitUntil)
        {
            // Blank lines and lines starting with # are comments in a command script and do
            // nothing.
            if (line.Length == 0 || line.StartsWith("#")) return true;
            int space = line.IndexOf(' ');
            // Only the verb is case-insensitive. rest keeps its case and is trimmed, so "TAP
            // Canvas/MenuButton " gives verb tap and rest "Canvas/MenuButton".
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    host.Tap(rest);
                    break;
                case "type":
                    // The path ends at the first space and the text is everything after it, spaces
                    // included: "type A/B hello world" types "hello world" into A/B. With no text,
                    // Type gets an empty string.
                    int split = rest.IndexOf(' ');
                    if (split < 0) host.Type(rest, "");
                    else host.Type(rest.Substring(0, split), rest.Substring(split + 1));
                    break;
                case "key":
                    host.Key(rest);
                    break;
                case "wait":
                    float seconds;
                    // Invariant culture, so "0.5" parses the same on any locale. A zero or
                    // negative number leaves waitUntil at or before now, so nothing is held back.
                    if (float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                        waitUntil = Time.time + seconds;
                    else Console.WriteLine("wait needs a number of seconds");
                    break;
                case "show":
                    Console.Write(host.Show());
                    // The "--" line marks where show's output ends for whatever reads stdout.
                    Console.WriteLine("--");
                    break;
                case "verify":
                    host.Verify(rest);
                    break;
                case "pause":
                    host.Pause();
                    break;
                case "resume":
                    host.Resume();
                    break;
                case "rotate":
                    // rotate goes to the tools helper rather than the host and reports on stdout.
                    ScenesTools.Rotate(rest, Console.Out);
                    break;
                case "quit":
                    host.Quit();
                    // false makes Main return right away.
                    return false;
                default:
                    Console.WriteLine("commands: tap PATH | type PATH TEXT | key NAME | wait SECONDS | show | verify EMAIL | pause | resume | rotate portrait|landscape | quit");
                    break;
            }
            // Flushed after every command, so a process reading stdout sees replies without
            // waiting for a buffer to fill.
            Console.Out.Flush();
            return true;
        }
    }
}
