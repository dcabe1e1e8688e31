using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Stratosphere.Example;

namespace Stratosphere.Tests
{
    /// <summary>
    /// What a user does in the windows that the add-in opens, from another thread while the add-in waits on them.
    /// </summary>
    public static class User
    {
        /// <summary>Waits for a window other than those given, then has the answer done in it; returns the window.</summary>
        public static Form Answer(Action<Form> answer, params Form[] except)
        {
            var form = Windows.Top(10000, except) ?? throw new TimeoutException("No window opened");
            answer(form);
            return form;
        }

        /// <summary>Waits for the sign-in dialog, types the token and presses OK; returns the dialog.</summary>
        public static Form TypeToken(string token) => Answer(f =>
        {
            Windows.Fill(f, "txtToken", token);
            Windows.Press(f, "OK");
        });

        public static Task SignIn(string token) => Task.Run(() => TypeToken(token));

        /// <summary>Runs an action that shows a message box and presses its OK; returns what the box said.</summary>
        public static string MessageOf(Action action)
        {
            var reading = Task.Run(() =>
            {
                var message = string.Empty;
                Answer(f =>
                {
                    message = Windows.Describe(f);
                    Windows.Press(f, "OK");
                });
                return message;
            });
            action();
            return reading.Result;
        }
    }
}
