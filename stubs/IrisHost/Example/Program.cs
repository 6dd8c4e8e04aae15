// Stand-in for the Iris desktop program that loads the synchronizer plug-in: opens the plug-in's
// dialog over its main window for the collection id of its command line and prints the result.
using System;
using System.Drawing;
using System.Windows.Forms;
using Iris.Synchronizer;

namespace IrisHostExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var collectionId = int.Parse(args[0]);
            Application.EnableVisualStyles();
            using (var owner = new Form { Text = "Iris", Size = new Size(800, 600), StartPosition = FormStartPosition.CenterScreen })
            {
                owner.Shown += (sender, e) =>
                {
                    var result = new DataSynchronizer().Synchronize(owner, Environment.UserName, collectionId, out var inboxJobId);
                    Console.WriteLine($"Synchronize returned {result}, inbox job id {inboxJobId}");
                    owner.Close();
                };
                Application.Run(owner);
            }
        }
    }
}
