using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using System.Windows.Forms;
using WELLANO.GSatMicroToolkit;
using WELLANO.Shared;

// The main window keeps a static reference to itself, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GSatMicroToolkit.Tests
{
    /// <summary>Opens the main window as Main does and reaches its members by name.</summary>
    static class Ui
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Opens the window as Main does, started with the given command line. The form parses the
        /// process command line, which here is the test host's own (--port N --endpoint ...): the
        /// error dialog that CommandLineOptions shows for it is answered No, and the options are
        /// parsed again from <paramref name="args"/> before the window loads.
        /// </summary>
        public static GSatMicroToolkitMainForm NewForm(params string[] args)
        {
            GSatMicroToolkitMainForm form = null;
            ModalDialog.AnswerMessageBox(DialogResult.No, () =>
            {
                form = new GSatMicroToolkitMainForm();
                var options = (ShellLineOptions)FormatterServices.GetUninitializedObject(typeof(ShellLineOptions));
                typeof(CommandLineOptions).GetConstructor(new[] { typeof(string[]) }).Invoke(options, new object[] { args.Length == 0 ? null : args });
                form.GetType().GetField("_shellCommandLineOptions", All).SetValue(form, options);
            });
            // The form's own shell timers are not in its components, so a pending one would tick
            // on after the form is disposed, in the next test's window.
            form.Disposed += (sender, e) =>
            {
                Get<Timer>(form, "_partialLineTimer").Stop();
                Get<Timer>(form, "_scrollLockTimer").Stop();
            };
            form.Show();
            Pump();
            return form;
        }

        public static void Pump(int ms = 50)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            do Application.DoEvents(); while (DateTime.Now < end);
        }

        /// <summary>Pumps the message loop until the condition holds or the time runs out.</summary>
        public static bool WaitUntil(Func<bool> condition, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Pump(20);
            }
            return true;
        }

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, All).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(name, All).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    /// <summary>
    /// Answers modal dialogs the way a person would while an action runs: a timer finds the open
    /// modal form and hands it to a handler that fills it in and closes it.
    /// </summary>
    static class ModalDialog
    {
        public static void Handle(Func<Form, bool> handler, Action action)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    if (form.Modal && handler(form))
                        return;
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
        }

        /// <summary>Answers a MessageBox with the result and returns its text (null if none came).</summary>
        public static string AnswerMessageBox(DialogResult result, Action action)
        {
            string text = null;
            Handle(form =>
            {
                // Mono's MessageBox form keeps its text in this field.
                var field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (field == null)
                    return false;
                text = (string)field.GetValue(form);
                form.DialogResult = result;
                return true;
            }, action);
            return text;
        }

        /// <summary>
        /// Answers Mono's file dialog, whose form keeps the dialog object in its owner field, as a
        /// user would: types the path into the file name box and presses Open or Save.
        /// </summary>
        public static bool AnswerFileDialog(Form form, string path)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic;
            var dialog = form.GetType().GetField("owner", all)?.GetValue(form) as FileDialog;
            if (dialog == null)
                return false;
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", all).GetValue(dialog)).Text = path;
            ((Button)typeof(FileDialog).GetField("openSaveButton", all).GetValue(dialog)).PerformClick();
            return true;
        }
    }
}
