/*
 * Registers the sensor's command-line options in the shared Config and fills their values from
 * args. Helpers then build a logger from the parsed log option, log an exception while returning
 * its short message, and parse reply strings with a fallback for empty values.
 */
using System;
using System.Globalization;
using Paessler.Config;
using Paessler.Logging;

namespace NetAppUtils
{
    public static class Utils
    {
        public static void LoadConfig(string[] args)
        {
            var items = Config.Instance.Items;
            items.Add(new ConfigItem("host", "host", "Cluster address", true, true));
            items.Add(new ConfigItem("user", "user", "User name", true, true));
            items.Add(new ConfigItem("password", "password", "Password", true, true));
            items.Add(new ConfigItem("log", "log", "Log file", false, true));
            foreach (var item in items)
            {
                // An option matches only as the exact "--name" token, and its value is the next
                // argument. An option given last with no value makes args[index + 1] throw
                // IndexOutOfRangeException.
                var index = Array.IndexOf(args, "--" + item.Option);
                if (index >= 0)
                {
                    item.Value = args[index + 1];
                }
                else if (item.Required)
                {
                    throw new ArgumentException("Missing parameter --" + item.Option + ": " + item.Description);
                }
            }
        }

        public static Logger CreateLogger(Config config)
        {
            // Without --log the value is null, so the returned Logger discards every message.
            return new Logger(config["log"] as string);
        }

        public static string HandleException(Exception e, Logger log)
        {
            log?.Log(e.ToString());
            return e.Message;
        }

        public static T Convert<T>(string value)
        {
            // Empty strings, such as fields missing from the reply, become -1, so Convert<int>("")
            // returns -1. The invariant culture makes "1.5" parse as 1.5 on any locale.
            return (T)System.Convert.ChangeType(value == "" ? "-1" : value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
