/*
 * Runs the Overdrive.Proxy entry point through ProgramRun.Main with command and option arguments.
 * The tests check the exit codes, the text on standard error, and the files and SQLite rows that
 * the commands leave behind. Each test points DATAEXCHANGE_HOME at its own temporary folder and
 * sets GroupMetadata.CurrentMachineIdentifier to this machine. The cloud copy of each dataset lies
 * under home, where the tests read and edit it to act as the server side. LinkedShop (sign in,
 * create "shop", link it) is the usual starting point. Exit codes depend on the command: Backup
 * reports success with 1, most other commands with 0, and failures use negative or larger codes.
 */
using Sage.Core.Common;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests.Overdrive
{
    public class ProgramTests : IDisposable
    {
        private static readonly Assembly Program = Assembly.Load("Overdrive.Proxy");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "overdrive-" + Guid.NewGuid());

        public ProgramTests()
        {
            // The environment variable applies to the whole process, so Dispose clears it again.
            Environment.SetEnvironmentVariable("DATAEXCHANGE_HOME", Path.Combine(folder, "home"));
            GroupMetadata.CurrentMachineIdentifier = Environment.MachineName;
            Directory.CreateDirectory(Path.Combine(folder, "shop"));
            // This content is what BackupSavesAndRestoresTheDatasetFolder expects to read back
            // after a restore.
            File.WriteAllText(Path.Combine(folder, "shop", "a.txt"), "hello");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DATAEXCHANGE_HOME", null);
            Directory.Delete(folder, true);
        }

        private static ProgramRun Run(params string[] args) => ProgramRun.Main(Program, args);

        private static int Exit(params string[] args) => Run(args).ExitCode;

        /// <summary>
        /// A dataset's cloud copy is home/cloud/&lt;identifier&gt;; tests write verbs.json there to
        /// act as the server.
        /// </summary>
        private string Cloud(string file) => Path.Combine(folder, "home", "cloud", "shop", file);

        /// <summary>
        /// Every dataset created in these tests, including "empty" in
        /// RestoreCountsEachDatasetWithoutBackup, uses this one sync database.
        /// </summary>
        private string SyncDb => Path.Combine(folder, "sync", "shop.db");

        /// <summary>
        /// Signs in, creates the dataset "shop" and links it to this machine.
        /// </summary>
        private void LinkedShop()
        {
            Assert.Equal(0, Exit("Authentication", "--login"));
            Assert.Equal(0, Exit("Dataset", "--create", "shop", "Shop", Path.Combine(folder, "shop"), SyncDb));
            Assert.Equal(0, Exit("Dataset", "--link", "shop"));
        }

        /// <summary>
        /// Each row comes back as "Id:State" in Id order, for example "v1:Complete". Each call
        /// builds a new connection, because Query disposes the one it is given.
        /// </summary>
        private string[] Verbs() =>
            new System.Data.SQLite.SQLiteConnection("Data Source=" + SyncDb).Query("SELECT Id || ':' || State FROM Verbs ORDER BY Id");

        [Fact]
        public void AuthenticationSignsInAndOut()
        {
            // Before any login, --first_time returns 1. After a login it returns 0, and so does
            // its short form -ft. After --clear it returns 1 again, and --relogin signs in once
            // more.
            Assert.Equal(1, Exit("authentication", "--first_time"));
            Assert.Equal(0, Exit("Authentication", "--login"));
            Assert.Equal(0, Exit("Authentication", "-ft"));
            Assert.Equal(0, Exit("Authentication", "--clear"));
            Assert.Equal(1, Exit("Authentication", "--first_time"));
            Assert.Equal(0, Exit("Authentication", "--relogin"));
            Assert.Equal(0, Exit("Authentication", "--first_time"));
        }

        [Fact]
        public void DatasetIsCreatedAndLinkedToTheCloud()
        {
            Assert.Equal(0, Exit("Authentication", "--login"));
            // --has_remote returns 0 before the dataset is linked and 1 after.
            Assert.Equal(0, Exit("Dataset", "--has_remote"));
            LinkedShop();
            Assert.Equal(1, Exit("Dataset", "--has_remote"));
        }

        [Fact]
        public void DataSyncPullsUpdatesPushesAndResetsVerbs()
        {
            LinkedShop();
            File.WriteAllText(Cloud("verbs.json"), "[{\"Id\":\"v1\",\"State\":\"New\",\"Data\":\"x\"},{\"Id\":\"v2\",\"State\":\"New\"}]");
            string result = Path.Combine(folder, "result");

            // On success, --verbs leaves a single file named Done in the result folder; on failure
            // the file is named Error instead.
            Assert.Equal(0, Exit("DataSync", "--verbs", "shop", result));
            Assert.Equal(new[] { "Done" }, Directory.GetFiles(result).Select(Path.GetFileName));
            Assert.Equal(0, Exit("DataSync", "--verbresult", "shop", "v1", "Complete"));
            // Only v1 changed state locally; v2 is still New.
            Assert.Equal(new[] { "v1:Complete", "v2:New" }, Verbs());
            Assert.Equal(0, Exit("DataSync", "--data", "shop"));
            // --data pushes the local states into the cloud verbs.json. The check relies on the
            // spacing of indented JSON.
            Assert.Contains("\"State\": \"Complete\"", File.ReadAllText(Cloud("verbs.json")));

            // --reset empties the local Verbs table. --hard_reset then pulls again, and because
            // the cloud copy now holds v1 as Complete from the earlier push, both rows come back
            // with those states.
            Assert.Equal(0, Exit("DataSync", "--reset", "shop"));
            Assert.Empty(Verbs());
            Assert.Equal(0, Exit("DataSync", "--hard_reset", "shop"));
            Assert.Equal(new[] { "v1:Complete", "v2:New" }, Verbs());
        }

        [Fact]
        public void BackupSavesAndRestoresTheDatasetFolder()
        {
            LinkedShop();
            // Backup commands report success with 1, not 0.
            Assert.Equal(1, Exit("Backup", "--save", "shop"));
            string target = Path.Combine(folder, "restore");
            Assert.Equal(1, Exit("Backup", "--restore", target));
            string restored = Directory.GetDirectories(target).Single();
            Assert.EndsWith("shop", restored);
            // The restored folder's name is a DateTime.ToBinary value followed by the dataset
            // identifier. The test strips "shop", parses the number, and requires a time within
            // the last minute.
            Assert.True(DateTime.FromBinary(long.Parse(Path.GetFileName(restored).Replace("shop", ""))) > DateTime.UtcNow.AddMinutes(-1));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(restored, "a.txt")));
        }

        [Fact]
        public void ArgumentErrors()
        {
            // No arguments gives 1, a command without an option gives 1, and an unknown command
            // gives 2.
            Assert.Equal((1, 1, 2), (Exit(), Exit("Dataset"), Exit("Nothing", "--login")));
            var missing = Run("DataSync", "--verbs", "shop");
            Assert.Equal(1, missing.ExitCode);
            Assert.Contains("Missing arguments", missing.Error);
            // An unknown option gives 2 and an extra argument gives 1.
            Assert.Equal((2, 2, 1), (Exit("DataSync", "--pull", "shop"), Exit("Authentication", "--logout"), Exit("Authentication", "--login", "x")));
            // --delete is expected to return 10. --Save is not taken as --save and gives -1.
            Assert.Equal((10, -1), (Exit("Dataset", "--delete", "shop"), Exit("Backup", "--Save", "shop")));
        }

        [Fact]
        public void OwnerStatusTellsOwnerNoOwnerNotOwnerAndNotFound()
        {
            LinkedShop();
            // --owner_status returns 1 when this machine owns the dataset and 0 after
            // --clear_owner. --clear_owner writes NotSet into the cloud dataset.json, and swapping
            // that for another machine's name gives 2. An unknown dataset gives 3.
            Assert.Equal(1, Exit("Dataset", "--owner_status", "shop"));
            Assert.Equal(0, Exit("Dataset", "--clear_owner", "shop"));
            Assert.Equal(0, Exit("Dataset", "--owner_status", "shop"));
            File.WriteAllText(Cloud("dataset.json"), File.ReadAllText(Cloud("dataset.json")).Replace("NotSet", "other-machine"));
            Assert.Equal(2, Exit("Dataset", "--owner_status", "shop"));
            Assert.Equal(3, Exit("Dataset", "--owner_status", "elsewhere"));
            Assert.Equal(-1, Exit("Dataset", "--link", "elsewhere"));
        }

        [Fact]
        public void CloudCallsFailWhenSignedOut()
        {
            // Before any sign-in, cloud commands return -1.
            Assert.Equal(-1, Exit("Dataset", "--has_remote"));
            LinkedShop();
            // --clear empties the token cache, and AcquireTokenAsyncForUser fails on an empty
            // cache, so the cloud calls after this fail.
            Assert.Equal(0, Exit("Authentication", "--clear"));
            Assert.Equal(-1, Exit("Dataset", "--link", "shop"));
            Assert.Equal(-1, Exit("Backup", "--save", "shop"));
            Assert.Equal(-1, Exit("Backup", "--restore", Path.Combine(folder, "restore")));

            string result = Path.Combine(folder, "result");
            // Even when it fails, --verbs writes its marker, named Error. It reports the cause on
            // standard error and exits 5.
            var pull = Run("DataSync", "--verbs", "shop", result);
            Assert.Equal(new[] { "Error" }, Directory.GetFiles(result).Select(Path.GetFileName));
            Assert.Contains("Not signed in", pull.Error);
            Assert.Equal(5, pull.ExitCode);
        }

        [Fact]
        public void VerbResultOfAnUnknownVerbChangesNothing()
        {
            LinkedShop();
            File.WriteAllText(Cloud("verbs.json"), "[{\"Id\":\"v1\",\"State\":\"New\"}]");
            Exit("DataSync", "--verbs", "shop", Path.Combine(folder, "result"));
            var run = Run("DataSync", "--verbresult", "shop", "v9", "Complete");
            // An unknown verb id exits 7 and leaves the local table as it was.
            Assert.Contains("Failed to update verb 'v9'", run.Error);
            Assert.Equal(7, run.ExitCode);
            Assert.Equal(new[] { "v1:New" }, Verbs());
        }

        [Fact]
        public void RestoreCountsEachDatasetWithoutBackup()
        {
            LinkedShop();
            Assert.Equal(0, Exit("Dataset", "--create", "empty", "Empty", Path.Combine(folder, "empty"), SyncDb));
            Assert.Equal(0, Exit("Dataset", "--link", "empty"));
            // Neither dataset was ever saved, so restore returns -2, the negative of the count of
            // datasets that have no backup.
            Assert.Equal(-2, Exit("Backup", "--restore", Path.Combine(folder, "restore")));
        }
    }

    internal static class SQLiteQuery
    {
        /// <summary>
        /// Disposes the connection it is given, so a connection can be passed only once.
        /// GetString(0) needs a text first column, and the || concatenation in Verbs produces one.
        /// </summary>
        public static string[] Query(this System.Data.SQLite.SQLiteConnection connection, string sql)
        {
            using (connection)
            using (var command = new System.Data.SQLite.SQLiteCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    var rows = new System.Collections.Generic.List<string>();
                    while (reader.Read())
                    {
                        rows.Add(reader.GetString(0));
                    }
                    return rows.ToArray();
                }
            }
        }
    }
}
