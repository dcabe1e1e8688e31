// The host's part: what Excel does with the add-in. Builds the Excel stand-in with a workbook, creates and starts
// ThisAddIn, loads the ribbon XML from GetCustomUI and calls its callbacks by the names that the XML gives them.
namespace Stratosphere.Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Microsoft.Office.Core;
    using Microsoft.Office.Tools.Excel;
    using Excel = Microsoft.Office.Interop.Excel;

    public class ExcelHost : IRibbonUI
    {
        public readonly Excel.Application Excel = new Excel.Application();

        public readonly IRibbonExtensibility Ribbon;

        public readonly XDocument RibbonXml;

        public ExcelHost(string workbook)
        {
            this.Excel.AddWorkbook(workbook);
            var addIn = new ThisAddIn(new ApplicationFactory(), this.Excel);
            addIn.Start();
            this.Ribbon = addIn.RibbonExtensibility;
            this.RibbonXml = XDocument.Parse(this.Ribbon.GetCustomUI("Microsoft.Excel.Workbook"));
            this.Call(this.RibbonXml.Root, "onLoad", this);
        }

        /// <summary>The items of the menu opened last.</summary>
        public List<XElement> Menu { get; private set; } = new List<XElement>();

        public int Invalidations { get; private set; }

        /// <summary>Every ribbon and cell-menu control, then the items of the menu opened last.</summary>
        public IEnumerable<XElement> Controls => this.RibbonXml.Descendants().Concat(this.Menu).Where(e => e.Attribute("id") != null);

        public void Invalidate() => this.Invalidations++;

        public XElement Control(string id) => this.Controls.LastOrDefault(e => (string)e.Attribute("id") == id) ?? throw new ArgumentException("No control " + id);

        /// <summary>Calls the callback that the control's attribute names; null where it names none.</summary>
        public object Call(XElement control, string attribute, object argument = null)
        {
            var name = (string)control.Attribute(attribute);
            try
            {
                return name == null ? null : this.Ribbon.GetType().GetMethod(name).Invoke(this.Ribbon, new[] { argument ?? new RibbonControl(control) });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public object Call(string id, string attribute) => this.Call(this.Control(id), attribute);

        public void Click(string id) => this.Call(id, "onAction");

        /// <summary>Opens a dynamic menu: its items become clickable.</summary>
        public List<XElement> OpenMenu(string id)
        {
            var content = (string)this.Call(id, "getContent");
            this.Menu = string.IsNullOrEmpty(content) ? new List<XElement>() : XElement.Parse(content).Descendants().ToList();
            return this.Menu;
        }

        public bool Visible(XElement control) => (bool?)this.Call(control, "getVisible") ?? (bool?)control.Attribute("visible") ?? true;

        public bool Enabled(XElement control) => (bool?)this.Call(control, "getEnabled") ?? (bool?)control.Attribute("enabled") ?? true;

        public string Label(XElement control) => (string)this.Call(control, "getLabel") ?? (string)control.Attribute("label");

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(XElement control)
            {
                this.Id = (string)control.Attribute("id");
                this.Tag = (string)control.Attribute("tag");
            }

            public string Id { get; }

            public string Tag { get; }
        }
    }
}
