// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): one sheet of cells, the workbooks, the
// selection. A cell holds a formula and the value Excel would show; =Stratosphere<Name>("p", "l") is computed
// through the add-in's automation object, as the workbook's functions do in Excel, on entry and on CalculateFull.
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);

    public class Workbook
    {
        public string Name { get; set; }
    }

    public class Application : IServiceProvider
    {
        private static readonly Regex AddInFunction = new Regex("^=Stratosphere(\\w+)\\(\"([^\"]*)\",\\s*\"([^\"]*)\"\\)$");

        internal readonly SortedDictionary<string, string> Formulas = new SortedDictionary<string, string>();

        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        public Workbook ActiveWorkbook { get; private set; }

        public Range Selection { get; private set; }

        public Range ActiveCell => this.Selection == null ? null : this.Range(this.Selection.Addresses[0]);

        /// <summary>What the add-in hands to Excel from RequestComAddInAutomationService.</summary>
        public object AutomationObject { get; set; }

        public Application()
        {
            this.Select("A1");
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Application) ? this : null;
        }

        /// <summary>Opens a new workbook and activates it.</summary>
        public Workbook AddWorkbook(string name)
        {
            this.ActiveWorkbook = new Workbook { Name = name };
            this.WorkbookActivate?.Invoke(this.ActiveWorkbook);
            return this.ActiveWorkbook;
        }

        /// <summary>The cells that hold a formula or text.</summary>
        public Range UsedRange => this.Range(this.Formulas.Keys.ToArray());

        public Range Range(params string[] addresses)
        {
            return new Range(this, addresses.Select(a => a.ToUpperInvariant()).ToList());
        }

        /// <summary>Selects cells; the first one is the active cell.</summary>
        public void Select(params string[] addresses)
        {
            this.Selection = this.Range(addresses);
        }

        /// <summary>Recalculates every cell; as in Excel, one call at a time, whichever thread it comes from.</summary>
        public void CalculateFull()
        {
            lock (this.Formulas)
            {
                foreach (var address in this.Formulas.Keys)
                {
                    this.Calculate(address);
                }
            }
        }

        internal void Calculate(string address)
        {
            var formula = this.Formulas[address];
            var match = AddInFunction.Match(formula);
            object value;
            if (!match.Success)
            {
                // Text without "=" stays a string, so "5" gives "5" where Excel stores the number
                // 5. Any other formula gives #NAME?, where Excel would compute =1+1 as 2.
                value = formula.StartsWith("=") ? "#NAME?" : formula;
            }
            else
            {
                var name = match.Groups[1].Value;
                var method = this.AutomationObject?.GetType().GetMethod(name == "Title" ? "LayerTitle" : "MeasurementValue");
                var arguments = new List<object> { match.Groups[2].Value, match.Groups[3].Value };
                if (name != "Title" && method != null)
                {
                    var types = method.GetParameters()[2].ParameterType;
                    arguments.Add(Enum.IsDefined(types, name) ? Enum.Parse(types, name) : null);
                }

                try
                {
                    value = method == null || arguments.Contains(null) ? "#NAME?" : method.Invoke(this.AutomationObject, arguments.ToArray());
                }
                catch (TargetInvocationException)
                {
                    value = "#VALUE!";
                }
            }

            this.Values[address] = value;
        }
    }

    public class Range : IEnumerable
    {
        private readonly Application application;

        internal Range(Application application, List<string> addresses)
        {
            this.application = application;
            this.Addresses = addresses;
        }

        internal List<string> Addresses { get; }

        /// <summary>
        /// Joins addresses as typed, so A1 gives "A1" where Excel's Address gives "$A$1". A name
        /// such as A1:B2 is kept as one key, not split into cells.
        /// </summary>
        public string Address => string.Join(",", this.Addresses);

        public int Count => this.Addresses.Count;

        public Range Cells => this;

        public string Formula
        {
            get
            {
                return this.application.Formulas.TryGetValue(this.Addresses[0], out var formula) ? formula : "";
            }

            set
            {
                lock (this.application.Formulas)
                {
                    foreach (var address in this.Addresses)
                    {
                        this.application.Formulas[address] = value;
                        this.application.Calculate(address);
                    }
                }
            }
        }

        public object Value => this.application.Values.TryGetValue(this.Addresses[0], out var value) ? value : null;

        public IEnumerator GetEnumerator()
        {
            return this.Addresses.Select(a => this.application.Range(a)).GetEnumerator();
        }
    }
}
