using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZERO.Tests
{
    /// <summary>
    /// Runs the forms on one message loop thread, answers their modal dialogs and reaches their
    /// private members, as a user would through the window.
    /// </summary>
    internal static class Ui
    {
        private static Thread _thread;
        private static Control _invoker;

        /// <summary>Button pressed on the next message boxes.</summary>
        public static DialogResult Answer = DialogResult.Yes;

        /// <summary>Fills any other modal dialog before it is accepted with OK.</summary>
        public static Action<Form> FillDialog;

        /// <summary>Captions of the message boxes shown so far.</summary>
        public static readonly List<string> Captions = new List<string>();

        public static string RunFolder
        {
            get { return Environment.GetEnvironmentVariable("ZERO_RUN"); }
        }

        public static T Run<T>(Func<T> func)
        {
            Start();
            if (!_invoker.InvokeRequired)
                return func();
            var call = _invoker.BeginInvoke(func);
            Assert.True(call.AsyncWaitHandle.WaitOne(60000), "the window thread did not answer");
            return (T)_invoker.EndInvoke(call);
        }

        public static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        /// <summary>Waits for the loop thread to end, as it does when a programme exits.</summary>
        public static bool Ended(int milliseconds)
        {
            return _thread.Join(milliseconds);
        }

        /// <summary>
        /// Waits for the condition, read on the loop thread. A read that meets a collection being
        /// changed meanwhile counts as not met yet: under Mono, the grids of hidden tabs are bound
        /// from the worker that filled them.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int milliseconds = 15000, Func<string> state = null)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!Met(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting for the condition" + (state == null ? string.Empty : ": " + Run(state)));
                Thread.Sleep(100);
            }
        }

        private static bool Met(Func<bool> condition)
        {
            try
            {
                return Run(condition);
            }
            catch (Exception ex) when ((ex.InnerException ?? ex) is InvalidOperationException)
            {
                // EndInvoke passes the condition's exception on inside a TargetInvocationException.
                return false;
            }
        }

        /// <summary>Calls a private event handler of the form on the loop thread.</summary>
        public static void Fire(object form, string handler, EventArgs e = null)
        {
            Run(() => Call(form, handler, form, e));
        }

        public static T Get<T>(object owner, string name)
        {
            var type = owner as Type ?? owner.GetType();
            var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            return (T)field.GetValue(owner is Type ? null : owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            var method = owner.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(owner, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>What the recording stand-ins of stubs/bin were started with.</summary>
        public static string Started()
        {
            var log = Path.Combine(RunFolder, "started.log");
            return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
        }

        /// <summary>What a command prints, trimmed.</summary>
        public static string Output(string command, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                return output.Trim();
            }
        }

        public static void ForgetStarted()
        {
            File.Delete(Path.Combine(RunFolder, "started.log"));
        }

        private static void Start()
        {
            if (_thread != null && _thread.IsAlive && _invoker.IsHandleCreated)
                return;
            var ready = new ManualResetEvent(false);
            _thread = new Thread(() =>
            {
                _invoker = new Control();
                _invoker.CreateControl();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) => AnswerDialogs();
                timer.Start();
                ready.Set();
                Application.Run();
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            ready.WaitOne();
        }

        private static void AnswerDialogs()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Captions.Add(form.Text);
                    form.DialogResult = Answer;
                }
                else if (form.Modal && FillDialog != null)
                {
                    FillDialog(form);
                    form.DialogResult = DialogResult.OK;
                }
                else if (form.Modal)
                {
                    Captions.Add(form.Text);
                    form.DialogResult = DialogResult.Cancel;
                }
            }
        }
    }
}
