/*
 * Runs the sync console executable as a child process against a fresh host folder and checks the
 * inbox job XML it leaves there; it also checks how batch arguments are parsed. Synch is shared by
 * the process tests. It builds the command line, points the child at the folder through an
 * environment variable, feeds the password on standard input and returns the exit code with the
 * folder. The class shares the "LOCAL connection" xUnit collection, so its tests never run in
 * parallel with the others in that collection.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SolbeTo.Batch;
using Xunit;

namespace AppManager.Tests
{
    /// <summary>
    /// The console helper as the App Manager starts it: IrisMobileSync.exe SYNCH file user, with the
    /// password on standard input (or as the README's fourth argument), and the Iris host
    /// stand-in's folder in a temp folder. Its users come from the exe's config.
    /// </summary>
    [Collection("LOCAL connection")]
    public class InboxSyncTests
    {
        private static (int ExitCode, string Folder) Synch(string file, string user, string password, bool passwordAsArgument = false)
        {
            // Each call gets its own folder named by a new GUID, so no job file from another run
            // can satisfy an assertion; the folder is not deleted afterwards.
            var folder = Path.Combine(Path.GetTempPath(), "irishost-" + Guid.NewGuid().ToString("N"));
            var exe = Path.Combine(Path.GetDirectoryName(typeof(InboxSyncTests).Assembly.Location), "IrisMobileSync.exe");
            // The Mono.Runtime type exists only under Mono, where the exe is started through the
            // mono launcher and the exe path becomes its first argument.
            var onMono = Type.GetType("Mono.Runtime") != null;
            // For example, file a.db3, user JD and an argument password give SYNCH "a.db3" JD
            // secret; without passwordAsArgument the password stays off the command line.
            var start = new ProcessStartInfo(onMono ? "mono" : exe, $"{(onMono ? "\"" + exe + "\" " : "")}SYNCH \"{file}\" {user}{(passwordAsArgument ? " " + password : "")}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            // The assertions look for the inbox under this folder, so the child is pointed at it
            // through its environment.
            start.EnvironmentVariables["IRISHOST_FOLDER"] = folder;
            using (var process = Process.Start(start))
            {
                // The password goes to standard input even when it is also an argument; closing
                // input gives the child end-of-file, so a read cannot wait forever.
                process.StandardInput.WriteLine(password);
                process.StandardInput.Close();
                // Draining standard output before WaitForExit keeps the child from blocking on a
                // full output pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, folder);
            }
        }

        [Fact]
        public void SynchPostsTheChangedRowsAsOneInboxJobWhoseIdIsTheExitCode()
        {
            var (exitCode, folder) = Synch(PostSessionTests.MakeUpload("1.1"), "JD", "secret");

            // In a fresh folder the first job has id 1, which is both the exit code and the number
            // in job_1.xml.
            Assert.Equal(1, exitCode);
            var job = new DataSet();
            job.ReadXml(Path.Combine(folder, "inbox", "job_1.xml"));
            Assert.Equal("Upload", job.Tables["ExJob"].Rows[0]["StatusInfo"]);
            var accession = job.Tables["ExCollObject"].Rows.Cast<DataRow>().Single();
            Assert.Equal("Seen again", accession["Comment"]);
            var items = job.Tables["ExCollItem"].Rows.Cast<DataRow>().ToDictionary(i => i["ItemID"].ToString());
            // 1 marks the new item, whose id -1 is still negative, and 2 marks the changed item
            // 301.
            Assert.Equal("1", items["-1"]["ExUpdKind"].ToString());
            Assert.Equal("2", items["301"]["ExUpdKind"].ToString());
            // FieldMatching turns the handheld's condition text into the server's condition value.
            Assert.Equal("5", items["301"]["Condition"].ToString());
            Assert.Single(job.Tables["ExImage"].Rows);
            Assert.Single(job.Tables["ExCollInsp"].Rows);
        }

        [Fact]
        public void AWrongPasswordGivesExitCodeZeroAndNoJob()
        {
            // passwordAsArgument puts the wrong password on the command line; it is also written
            // to standard input.
            var (exitCode, folder) = Synch(PostSessionTests.MakeUpload("1.1"), "JD", "wrong", true);

            Assert.Equal(0, exitCode);
            // Passes when the inbox folder was never made, or when it exists but holds no files.
            Assert.False(Directory.Exists(Path.Combine(folder, "inbox")) && Directory.EnumerateFiles(Path.Combine(folder, "inbox")).Any());
        }

        [Fact]
        public void BatchArgumentsAreTheOperationAndTheCollectionInAnyOrder()
        {
            // Each argument is a KEY:value pair, the order does not matter, and the collection
            // value comes back as an int.
            Assert.Equal(("SYNC", 42), BatchEntryPoint.Parse(new[] { "OP:SYNC", "C:42" }));
            Assert.Equal(("CLOUDDATASETS", 7), BatchEntryPoint.Parse(new[] { "C:7", "OP:CLOUDDATASETS" }));
            // An operation outside the accepted ones, or a missing collection argument, throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => BatchEntryPoint.Parse(new[] { "OP:DELETE", "C:7" }));
            Assert.Throws<ArgumentException>(() => BatchEntryPoint.Parse(new[] { "OP:SYNC" }));
        }
    }
}
