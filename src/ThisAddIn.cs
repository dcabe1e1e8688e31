/*
 * Ties the add-in into Excel. Startup hooks WorkbookActivate, so each activated workbook gets one
 * entry in GlobalClass.activeWorkbooks, keyed by its name, and becomes currentWorkbookId. It
 * subscribes to pub/sub only when a user is already signed in. Excel is handed CustomUI as the
 * ribbon and MeasurementDataInterface as the automation object that workbook functions call.
 * InternalStartup, run from Initialize, is what attaches the Startup handler.
 */
using System.Collections.Generic;
using Stratosphere.Api;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace Stratosphere
{
    public partial class ThisAddIn
    {
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            this.Application.WorkbookActivate += this.Application_WorkbookActivate;

            // A workbook that is already open raises no activate event, so it is handled here. In
            // the example host, Book1 is added before the add-in exists and is registered only by
            // this call.
            if (this.Application.ActiveWorkbook != null)
            {
                this.Application_WorkbookActivate(this.Application.ActiveWorkbook);
            }

            if (GlobalClass.IsLoggedIn())
            {
                GlobalClass.PubSubSubscribe();
            }
        }

        /// <summary>
        /// Track the workbook that Excel activates, keyed by its name
        /// </summary>
        private void Application_WorkbookActivate(Excel.Workbook wb)
        {
            // Re-activating a known name keeps its entry and its projects and only switches the
            // current workbook.
            if (GlobalClass.FindWorkbook(wb.Name) == null)
            {
                GlobalClass.activeWorkbooks.Add(new Workbook { Id = wb.Name, Projects = new List<Project>() });
            }

            GlobalClass.currentWorkbookId = wb.Name;
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new CustomUI();
        }

        protected override object RequestComAddInAutomationService()
        {
            return new MeasurementDataInterface();
        }

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
        }
    }
}
