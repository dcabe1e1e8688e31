using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Stratosphere.Tests
{
    /// <summary>
    /// What a user does in the windows that the add-in opens, from another thread while the add-in waits on them.
    /// </summary>
    public static class User
    {
        /// <summary>Waits for a window other than those given, then posts the answer to it; returns the window.</summary>
        public static Form Answer(Action<Form> answer, params Form[] except)
        {
            for (var i = 0; i < 200; i++)
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.IsHandleCreated && !except.Contains(f));
                if (form != null)
                {
                    form.BeginInvoke(answer, form);
                    return form;
                }

                Thread.Sleep(50);
            }

            throw new TimeoutException("No window opened");
        }

        public static void Click(Form form, string button) => ((Button)form.Controls[button]).PerformClick();

        /// <summary>Types the token into the sign-in dialog and presses OK.</summary>
        public static Task SignIn(string token) => Task.Run(() => Answer(f =>
        {
            f.Controls["txtToken"].Text = token;
            Click(f, "btnOK");
        }));

        /// <summary>Runs an action that shows a message box and closes the box; returns whether one opened.</summary>
        public static bool ClosesMessageBox(Action action)
        {
            var closing = Task.Run(() => Answer(f => f.Close()));
            action();
            return closing.Wait(10000);
        }
    }
}
