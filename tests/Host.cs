using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stratosphere.Tests
{
    /// <summary>
    /// Excel's part, as example/ does it: one workbook, the add-in started, its ribbon loaded; the stand-in server on 5081
    /// (App.config points the PubNub stand-in there).
    /// </summary>
    public static class Host
    {
        public const string Token = "demotoken1001";

        public static readonly Excel.Application Excel = new Excel.Application();

        public static readonly RibbonUI RibbonUI = new RibbonUI();

        public static readonly CustomUI Ribbon;

        public static readonly XDocument RibbonXml;

        static Host()
        {
            // Mono's settings provider does not read applicationSettings from a test assembly's config
            Properties.Settings.Default["ApiUrl"] = "http://localhost:5081/api";
            Properties.Settings.Default["BaseUrl"] = "http://localhost:5081/app";
            StratosphereServer.Program.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), 5081);
            GlobalClass.SetJsonWebToken("");
            Excel.AddWorkbook("Book1");
            var addIn = new ThisAddIn(new ApplicationFactory(), Excel);
            addIn.Start();
            Ribbon = (CustomUI)addIn.RibbonExtensibility;
            RibbonXml = XDocument.Parse(Ribbon.GetCustomUI("Microsoft.Excel.Workbook"));
            Ribbon.RibbonLoad(RibbonUI);
        }

        /// <summary>Signed out, with no token kept.</summary>
        public static void SignOut()
        {
            GlobalClass.PubSubUnsubscribe();
            GlobalClass.SetJsonWebToken("");
            GlobalClass.isLoggedIn = false;
        }

        public static IRibbonControl Control(string id, string tag = null) => new RibbonControl { Id = id, Tag = tag };

        private class RibbonControl : IRibbonControl
        {
            public string Id { get; set; }

            public string Tag { get; set; }
        }
    }

    /// <summary>Every test class starts the host first.</summary>
    public abstract class HostTest
    {
        protected HostTest() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle);
    }

    public class RibbonUI : IRibbonUI
    {
        public int Invalidations { get; private set; }

        public void Invalidate() => this.Invalidations++;
    }
}
