using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CynoVio.Tests
{
    /// <summary>
    /// Answers the message boxes that the code under test opens on this thread, in order, and
    /// records their texts. Under Xvfb a message box waits for a click, so a WinForms timer
    /// closes it with the wanted result.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly Queue<DialogResult> answers;
        private readonly Timer timer = new Timer();

        public Dialogs(params DialogResult[] answers)
        {
            this.answers = new Queue<DialogResult>(answers);
            timer.Interval = 100;
            timer.Tick += delegate {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                {
                    if (form.InvokeRequired || !form.Modal || form.DialogResult != DialogResult.None)
                        continue;
                    FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Texts.Add(field != null ? (string)field.GetValue(form) : form.Text);
                    form.DialogResult = this.answers.Count > 0 ? this.answers.Dequeue() : DialogResult.OK;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    internal static class FormsExtensions
    {
        public static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
                yield return form;
        }
    }
}
