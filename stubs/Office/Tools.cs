// Stand-in for the VSTO runtime (Microsoft.Office.Tools): what it does when Excel loads an add-in.
namespace Microsoft.Office.Tools
{
    using System;
    using Microsoft.Office.Core;

    public abstract class AddInBase
    {
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Excel.ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        protected virtual void Initialize()
        {
        }

        protected internal virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected internal virtual object RequestComAddInAutomationService()
        {
            return null;
        }

        protected T GetHostItem<T>(Type type, string cookie)
        {
            return (T)this.serviceProvider.GetService(type);
        }

        /// <summary>The host's part: initialize the add-in, hand its automation object to Excel, raise Startup.</summary>
        public void Start()
        {
            this.Initialize();
            var application = (Interop.Excel.Application)this.serviceProvider.GetService(typeof(Interop.Excel.Application));
            application.AutomationObject = this.RequestComAddInAutomationService();
            this.Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The host's part: the ribbon object that Excel asks the add-in for.</summary>
        public IRibbonExtensibility RibbonExtensibility => this.CreateRibbonExtensibilityObject();
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        public Ribbon.RibbonFactory GetRibbonFactory()
        {
            return new Ribbon.RibbonFactory();
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory
    {
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.Factory = factory;
        }

        public RibbonFactory Factory { get; }
    }
}
