/*
 * Turns command-line arguments into a LaunchOption. Each recognised switch takes the argument that
 * follows it as its value, and the first usable switch decides the mode. If no switch is usable,
 * the result is Normal mode with an empty argument list.
 */
using Velretra.MireZo.Model.App;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velretra.MireZo.UI.App
{
    internal class CommandLineParser
    {
        public LaunchOption Parse(string[] args)
        {
            // Matching uses the default string comparer, so it is case-sensitive and "/Balloon" is
            // not recognised.
            var options = new HashSet<string>()
            {
                "/balloon", "/option", "/start_resident", "/imagefilecontextmenu=on", "/imagefilecontextmenu=off", "/upload_file", "/upload_file_teams"
            };

            var key = "";
            // The selector updates the captured key whenever it meets a switch, so the following
            // arguments fall into that switch's group, and arguments before any switch go under
            // "". Each group starts with the switch itself, so Skip(1).FirstOrDefault is the value
            // after it. For example, "/upload_file a.png" maps to "a.png". A repeated switch joins
            // the earlier group, so "/upload_file a /upload_file b" keeps "a".
            var argumentsByOption = args.GroupBy(s =>
            {
                if (!options.Contains(s)) return key;
                return key = s;
            }).ToDictionary(g => g.Key, g => g.Skip(1).FirstOrDefault());

            // Returns on the first key that gives a mode. The "" group and unknown text match no
            // case.
            foreach (var kv in argumentsByOption)
            {
                switch (kv.Key)
                {
                    case "/balloon":
                        return CreateLaunchOption(LaunchMode.Balloon, kv.Value);

                    case "/option":
                        return CreateLaunchOption(LaunchMode.Option, null);

                    case "/start_resident":
                        return CreateLaunchOption(LaunchMode.StartResident, null);

                    case "/imagefilecontextmenu=on":
                        return CreateLaunchOption(LaunchMode.ContextMenuOn, null);

                    case "/imagefilecontextmenu=off":
                        return CreateLaunchOption(LaunchMode.ContextMenuOff, null);

                    // A missing or blank path does not fail. The loop moves on to the other
                    // switches and can end in Normal mode.
                    case "/upload_file":
                        if (!string.IsNullOrWhiteSpace(kv.Value))
                        {
                            return CreateLaunchOption(LaunchMode.UploadFile, kv.Value);
                        }
                        break;

                    case "/upload_file_teams":
                        if (!string.IsNullOrWhiteSpace(kv.Value))
                        {
                            return CreateLaunchOption(LaunchMode.UploadFileTeams, kv.Value);
                        }
                        break;
                }
            }

            return new LaunchOption()
            {
                LaunchMode = LaunchMode.Normal,
                Arguments = new List<string>()
            };
        }

        /// <summary>
        /// A null value gives an empty Arguments list instead of a list that holds null.
        /// </summary>
        private static LaunchOption CreateLaunchOption(LaunchMode mode, string arg)
        {
            var list = new List<string>();
            if (arg != null)
            {
                list.Add(arg);
            }

            return new LaunchOption()
            {
                LaunchMode = mode,
                Arguments = list
            };
        }
    }
}
