/*
 * Reads one SnapMirror relationship from a NetApp server and prints its state as PRTG channels.
 * Main registers and loads the configuration, creates the shared static logger, queries the
 * relationship into a string dictionary, then maps that dictionary to a Prtg result set; an
 * exception at any step becomes an error result instead. The logger must exist before
 * QuerySnapMirror, which hands it to NetAppServer by reference. Small switch helpers turn API
 * strings into integers for PRTG value lookups.
 */
using System;
using System.Collections.Generic;
using Paessler.Config;
using Paessler.Logging;
using Paessler.Xml;
using NetAppOntapAPI;
using NetAppUtils;

namespace NetAppSnapMirrorSensor
{
    internal class SnapMirrorSensor
    {
        private static Logger _log;

        private static void LoadConfig(string[] args)
        {
            // The "id" item is registered before Utils.LoadConfig parses args, so the relationship
            // id can be read from Config.Instance["id"] later.
            Config.Instance.Items.Add(new ConfigItem(
                "id",
                "id",
                "Relationship ID of the SnapMirror",
                true,
                true));

            Utils.LoadConfig(args);
        }

        private static Dictionary<string, string> QuerySnapMirror()
        {
            var server = new NetAppServer(ref _log);
            return server.GetSnapMirrorInfo(Config.Instance["id"] as string);
        }

        private static Prtg ParseAPIResult(Dictionary<string, string> snapmirror)
        {
            // Only the exact string "true" counts as healthy (1); any other value, including
            // "false" or empty, gives 2.
            var healthy = (snapmirror["is-healthy"] == "true") ? 1 : 2;
            // Divides by 3600, so a lag-time of 5400 becomes 1.5 for the hours channel.
            float lag = Utils.Convert<float>(snapmirror["lag-time"]) / 60f / 60f;
            int lastDuration = Utils.Convert<int>(snapmirror["last-transfer-duration"]);
            long lastSize = Utils.Convert<long>(snapmirror["last-transfer-size"]);
            string lastType = snapmirror["last-transfer-type"];
            int lastEndTimestamp = Utils.Convert<int>(snapmirror["last-transfer-end-timestamp"]);
            string lastError = snapmirror["last-transfer-error"];
            string transferStatus = snapmirror["relationship-status"];
            int resyncFailed = Utils.Convert<int>(snapmirror["resync-failed-count"]);
            int updateFailed = Utils.Convert<int>(snapmirror["update-failed-count"]);
            int policyType = PolicyTypeToLookup(snapmirror["policy-type"]);
            int mirrorState = MirrorStateToLookup(snapmirror["mirror-state"]);

            // The message prefers a transfer error over the unhealthy reason: error "timeout" with
            // type "update" yields "timeout (update)" even when unhealthy; with no error and
            // healthy 1 it stays "OK".
            string text = "OK";
            if (lastError != "")
            {
                text = lastError + " (" + lastType + ")";
            }
            else if (healthy == 2)
            {
                text = snapmirror["unhealthy-reason"];
            }

            Prtg prtg = new Prtg(text);

            // Always
            prtg.Results.Add(new Result("Healthy", healthy)
            {
                Unit = UnitType.Custom,
                ValueLookup = "prtg.standardlookups.yesno.stateyesok"
            });
            prtg.Results.Add(new Result("Relationship Type", policyType)
            {
                Unit = UnitType.Custom,
                ValueLookup = "prtg.standardlookups.netapp.relationshipstate"
            });
            prtg.Results.Add(new Result("Mirror State", mirrorState)
            {
                Unit = UnitType.Custom,
                ValueLookup = "prtg.standardlookups.netapp.mirrorstate"
            });
            prtg.Results.Add(new Result("Transfer Status", StatusToLookup(transferStatus))
            {
                Unit = UnitType.Custom,
                ValueLookup = "prtg.standardlookups.netapp.relationshipstatus"
            });

            // This channel and those below are added only when their converted values are not
            // negative.
            if (lag >= 0)
            {
                prtg.Results.Add(new Result("Lag", lag)
                {
                    Unit = UnitType.TimeHours,
                    DecimalMode = DecimalModeType.Always
                });
            }

            // Duration and size are added together; if either is negative, both channels are
            // dropped.
            if (lastDuration >= 0 && lastSize >= 0)
            {
                prtg.Results.Add(new Result("Last Transfer Duration", lastDuration) { Unit = UnitType.TimeSeconds });
                prtg.Results.Add(new Result("Last Transfer Size", lastSize) { Unit = UnitType.BytesDisk });
            }

            if (lastEndTimestamp >= 0)
            {
                prtg.Results.Add(new Result("Last Transfer Timestamp", lastEndTimestamp)
                {
                    Unit = UnitType.TimeHours,
                    DecimalMode = DecimalModeType.Always
                });
            }

            if (resyncFailed >= 0)
            {
                // Difference mode reports the change since the previous scan, so a failure counter
                // rising from 3 to 4 shows 1.
                prtg.Results.Add(new Result("Resync Fails", resyncFailed) { Mode = ModeType.Difference });
            }

            if (updateFailed >= 0)
            {
                prtg.Results.Add(new Result("Update Fails", updateFailed) { Mode = ModeType.Difference });
            }

            return prtg;
        }

        static void Main(string[] args)
        {
            Prtg prtg;
            try
            {
                LoadConfig(args);
                _log = Utils.CreateLogger(Config.Instance);

                var snapmirror = QuerySnapMirror();
                prtg = ParseAPIResult(snapmirror);
            }
            catch (Exception e)
            {
                // Whatever failed, the sensor still prints a result, marked as an error and
                // carrying the text from Utils.HandleException.
                prtg = new Prtg(Utils.HandleException(e, _log), true);
            }

            // Printing happens once, for either the success result or the error result.
            prtg.Print(null);
        }

        /// <summary>
        /// States other than the three listed, including empty, map to 0.
        /// </summary>
        private static int MirrorStateToLookup(string state)
        {
            switch (state)
            {
                case "snapmirrored": return 1;
                case "uninitialized": return 2;
                case "broken-off": return 3;
            }
            return 0;
        }

        private static int PolicyTypeToLookup(string policyType)
        {
            switch (policyType)
            {
                // Asynchronous and synchronous mirrors share value 1, so the Relationship Type
                // channel cannot tell them apart.
                case "async_mirror":
                case "sync_mirror": return 1;
                case "vault": return 2;
                case "mirror_vault": return 3;
            }
            return 0;
        }

        /// <summary>
        /// The ten known statuses map to 1 through 10 in order; anything else, such as an empty
        /// string, gives 0.
        /// </summary>
        private static int StatusToLookup(string status)
        {
            switch (status)
            {
                case "idle": return 1;
                case "transferring": return 2;
                case "checking": return 3;
                case "quiescing": return 4;
                case "quiesced": return 5;
                case "queued": return 6;
                case "preparing": return 7;
                case "finalizing": return 8;
                case "aborting": return 9;
                case "breaking": return 10;
            }
            return 0;
        }
    }
}
