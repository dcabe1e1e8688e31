using System;
using System.IO;
using System.Threading;
using Stratosphere.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stratosphere.Tests
{
    /// <summary>
    /// Excel's part, as the example does it (one workbook, the add-in started, its ribbon loaded), against the stand-in
    /// server on port 5081.
    /// </summary>
    public static class Host
    {
        public const string Token = "demotoken1001";

        public static readonly ExcelHost App;

        static Host()
        {
            // Mono's settings provider does not read applicationSettings from a test assembly's config
            Properties.Settings.Default["ApiUrl"] = "http://localhost:5081/api";
            Properties.Settings.Default["BaseUrl"] = "http://localhost:5081/app";
            Environment.SetEnvironmentVariable("PUBNUB_ORIGIN", "localhost:5081");
            StratosphereServer.Program.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), 5081);
            GlobalClass.SetJsonWebToken("");
            App = new ExcelHost("Book1");
        }

        public static Workbook Workbook => GlobalClass.FindWorkbook(GlobalClass.currentWorkbookId);

        /// <summary>Signed out, with no token kept.</summary>
        public static void SignOut()
        {
            GlobalClass.PubSubUnsubscribe();
            GlobalClass.SetJsonWebToken("");
            GlobalClass.isLoggedIn = false;
        }

        /// <summary>Signed in with the shipped token, as after the sign-in dialog, and no project in the workbook yet.</summary>
        public static void NewWorkbookSignedIn()
        {
            GlobalClass.PubSubUnsubscribe();
            GlobalClass.SetJsonWebToken(Token);
            GlobalClass.isLoggedIn = true;
            Workbook.Projects.Clear();
        }

        /// <summary>As NewWorkbookSignedIn, and subscribed to the account's channel.</summary>
        public static void SignIn()
        {
            NewWorkbookSignedIn();
            var connected = GlobalClass.debugLog.Length;
            GlobalClass.PubSubSubscribe();
            WaitFor(() => GlobalClass.debugLog.IndexOf("[Connected]: acct1001", connected) >= 0);
        }

        /// <summary>Types a formula into a cell, as a user would; returns the value shown.</summary>
        public static object Type(string address, string formula)
        {
            App.Excel.Select(address);
            App.Excel.ActiveCell.Formula = formula;
            return App.Excel.ActiveCell.Value;
        }

        public static Api.Layer Layer(string projectId, string layerId) => GlobalClass.FindLayer(GlobalClass.currentWorkbookId, projectId, layerId);

        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }

            Assert.True(condition());
        }
    }

    /// <summary>Every test class starts the host first.</summary>
    public abstract class HostTest
    {
        protected HostTest() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle);
    }
}
