// The example host: one workbook on the Excel stand-in, the add-in loaded, and commands read from standard input.
// Windows that the add-in opens (sign-in dialog, message boxes) are real windows; window/fill/press act in them.
namespace Stratosphere.Example
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Runs the console on two threads. The reader thread takes input, and the main thread runs
    /// ribbon and cell commands one at a time, in order.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Commands that the reader has queued; it is compared with finished to tell whether the
        /// main thread is still busy.
        /// </summary>
        private static int sent;

        private static int finished;

        public static void Main()
        {
            var host = new ExcelHost("Book1");
            Console.WriteLine("Workbook Book1 open, add-in loaded. Commands: controls, click ID, menu ID, select A1 [A2 ...], type TEXT, cells,");
            Console.WriteLine("window, fill NAME TEXT, press BUTTON, quit");
            var commands = new BlockingCollection<string>();
            // Background, so a reader blocked in Console.ReadLine does not keep the process alive
            // after Main returns.
            new Thread(() => Read(commands)) { IsBackground = true }.Start();
            foreach (var line in commands.GetConsumingEnumerable())
            {
                try
                {
                    Run(host, line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }

                // Counted after errors too. Otherwise the reader's wait below would only end when
                // a window opened.
                Interlocked.Increment(ref finished);
            }
        }

        /// <summary>Reads commands; those for the ribbon go to the main thread, those for windows are done at once.</summary>
        private static void Read(BlockingCollection<string> commands)
        {
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // At most three parts, so fill keeps spaces: "fill txtToken a b" fills txtToken
                // with "a b".
                var words = line.Trim().Split(new[] { ' ' }, 3);
                Form window = null;
                try
                {
                    // These run on this thread because a ribbon command that shows a modal dialog
                    // holds the main thread inside it.
                    if (words[0] == "window" || words[0] == "fill" || words[0] == "press")
                    {
                        // Waits up to ten seconds, which covers a window that a click is still
                        // opening.
                        window = Windows.Top(10000) ?? throw new InvalidOperationException("No window is open");
                        if (words[0] == "window")
                        {
                            Console.WriteLine(Windows.Describe(window));
                            continue;
                        }

                        if (words[0] == "fill")
                        {
                            Windows.Fill(window, words[1], words.Length > 2 ? words[2] : "");
                            continue;
                        }

                        // Unlike window and fill, press falls through to the wait below, since its
                        // click can end a pending command or open another window.
                        Windows.Press(window, string.Join(" ", words.Skip(1)));
                    }
                    else
                    {
                        Interlocked.Increment(ref sent);
                        commands.Add(line);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    continue;
                }

                // Wait until the command is done or a window (other than the one pressed) asks for the user
                Form opened = null;
                // The pressed window is skipped because it can stay on top while it closes. With
                // nothing queued, finished equals sent and there is no wait.
                while (finished < sent && ((opened = Windows.Top(0)) == null || opened == window))
                {
                    Thread.Sleep(50);
                }

                // The command is still running, so a window is blocking it; describing that window
                // shows the user what to fill or press.
                if (finished < sent)
                {
                    Console.WriteLine(Windows.Describe(opened));
                }
            }

            commands.CompleteAdding();
        }

        private static void Run(ExcelHost host, string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var argument = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "controls":
                    // Lists only the ribbon's own controls; items of an opened menu are shown by
                    // the menu command.
                    foreach (var control in host.RibbonXml.Descendants().Where(e => e.Attribute("id") != null))
                    {
                        Console.WriteLine($"{control.Attribute("id").Value}  label=\"{host.Label(control)}\"  visible={host.Visible(control)}  enabled={host.Enabled(control)}");
                    }

                    break;
                case "click":
                    host.Click(argument);
                    Console.WriteLine("clicked " + argument);
                    break;
                case "menu":
                    var items = host.OpenMenu(argument);
                    // Indents two spaces per level. Ancestors counts the menu root, so an item
                    // directly under it gets no indent and an item in a submenu gets two spaces.
                    items.ForEach(i => Console.WriteLine($"{new string(' ', 2 * (i.Ancestors().Count() - 1))}{i.Name.LocalName} {i.Attribute("id")?.Value}  label=\"{i.Attribute("label")?.Value}\"  tag=\"{i.Attribute("tag")?.Value}\""));
                    Console.WriteLine(items.Count == 0 ? "(empty menu)" : $"({items.Count} items)");
                    break;
                case "select":
                    host.Excel.Select(argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    Console.WriteLine("selected " + host.Excel.Selection.Address);
                    break;
                case "type":
                    host.Excel.ActiveCell.Formula = argument;
                    Console.WriteLine($"{host.Excel.ActiveCell.Address} = {host.Excel.ActiveCell.Value}");
                    break;
                case "cells":
                    // Only cells with a formula or text, in sorted string order, so A10 comes
                    // before A2.
                    foreach (Excel.Range cell in host.Excel.UsedRange)
                    {
                        Console.WriteLine($"{cell.Address}  {cell.Formula}  = {cell.Value}");
                    }

                    break;
                default:
                    Console.WriteLine("error: unknown command " + words[0]);
                    break;
            }
        }
    }

    /// <summary>Finds the window on top and acts in it, as a user would.</summary>
    public static class Windows
    {
        /// <summary>
        /// Returns the visible, created form that comes last in Application.OpenForms, polling
        /// every 50 ms. The body runs at least once, so Top(0) checks once and sleeps 50 ms before
        /// giving null.
        /// </summary>
        public static Form Top(int waitMilliseconds, params Form[] except)
        {
            var until = DateTime.UtcNow.AddMilliseconds(waitMilliseconds);
            do
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.IsHandleCreated && !except.Contains(f));
                if (form != null)
                {
                    return form;
                }

                Thread.Sleep(50);
            }
            while (DateTime.UtcNow < until);
            return null;
        }

        /// <summary>
        /// Runs on the form's thread through Invoke, where its controls can be read.
        /// </summary>
        public static string Describe(Form form) => (string)form.Invoke((Func<string>)(() =>
        {
            // The message is taken only where the form's type has a private field named
            // msgbox_text. Lists only direct child controls.
            var message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
            return $"window \"{form.Text}\"" + (message == null ? "" : $": {message}") + string.Concat(
                form.Controls.Cast<Control>().Select(c => $"{Environment.NewLine}  {c.GetType().Name} {c.Name} \"{c.Text}\""));
        }));

        public static void Fill(Form form, string name, string text) => form.Invoke((Action)(() => Find(form, name).Text = text));

        /// <summary>Clicks a button, found by name or caption; it does not wait for what the click does.</summary>
        public static void Press(Form form, string button)
        {
            var target = (Button)form.Invoke((Func<Control>)(() => Find(form, button)));
            // The click is posted rather than invoked, so the reader is not blocked when it opens
            // a modal dialog. A match that is not a Button makes the cast above throw.
            form.BeginInvoke((Action)target.PerformClick);
        }

        /// <summary>
        /// Only direct children, in order; the first whose name or caption matches wins.
        /// </summary>
        private static Control Find(Form form, string nameOrText) =>
            form.Controls.Cast<Control>().FirstOrDefault(c => c.Name == nameOrText || c.Text == nameOrText) ?? throw new ArgumentException("No control " + nameOrText);
    }
}
