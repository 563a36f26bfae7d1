// Stand-in for the TaskDialogInterop WPF dialog library, which no package registry serves.
// Holds only the members that ZEROShared.Zero uses: the dialog is shown as a Windows Forms
// MessageBox with the options' title, text and common buttons, and the pressed button is returned.
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace TaskDialogInterop
{
    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogSimpleResult
    {
        None,
        Ok,
        Yes,
        No,
        Cancel,
        Retry,
        Close
    }

    public enum VistaTaskDialogIcon
    {
        None,
        Information,
        Warning,
        Error
    }

    public interface IActiveTaskDialog
    {
    }

    public class VistaTaskDialogNotificationArgs : EventArgs
    {
    }

    public delegate bool TaskDialogCallback(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData);

    public class TaskDialogResult
    {
        public static readonly TaskDialogResult Empty = new TaskDialogResult(TaskDialogSimpleResult.None);

        public TaskDialogResult(TaskDialogSimpleResult result)
        {
            Result = result;
        }

        public TaskDialogSimpleResult Result { get; private set; }
    }

    public class TaskDialogOptions
    {
        public Window Owner;
        public string Title;
        public string MainInstruction;
        public string Content;
        public string ExpandedInfo;
        public string VerificationText;
        public string[] CustomButtons;
        public VistaTaskDialogIcon MainIcon;
        public string FooterText;
        public VistaTaskDialogIcon FooterIcon;
        public bool AllowDialogCancellation;
        public string[] CommandButtons;
        public TaskDialogCommonButtons CommonButtons;
        public Icon CustomFooterIcon;
        public Icon CustomMainIcon;
        public int? DefaultButtonIndex;
        public bool EnableCallbackTimer;
        public TaskDialogCallback Callback;
        public object CallbackData;
        public bool ExpandToFooter;
        public bool ExpandedByDefault;
        public string[] RadioButtons;
        public bool ShowMarqueeProgressBar;
        public bool ShowProgressBar;
        public bool VerificationByDefault;
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Only the title, main instruction, content, common buttons and main icon are used. Unlike
        /// the library, which shows them, this stub ignores the owner, custom, command and radio
        /// buttons, footer, expanded text and callback.
        /// </summary>
        public static TaskDialogResult Show(TaskDialogOptions options)
        {
            var text = string.IsNullOrEmpty(options.MainInstruction)
                ? options.Content
                : options.MainInstruction + Environment.NewLine + Environment.NewLine + options.Content;
            return new TaskDialogResult(Show(text, options.Title, options.CommonButtons, options.MainIcon));
        }

        public static TaskDialogSimpleResult ShowMessage(Window owner, string text, string title,
                                                         TaskDialogCommonButtons buttons, VistaTaskDialogIcon icon)
        {
            return Show(text, title, buttons, icon);
        }

        private static TaskDialogSimpleResult Show(string text, string title, TaskDialogCommonButtons buttons,
                                                   VistaTaskDialogIcon icon)
        {
            var boxButtons = MessageBoxButtons.OK;
            if (buttons.HasFlag(TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No))
                boxButtons = buttons.HasFlag(TaskDialogCommonButtons.Cancel) ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
            else if (buttons.HasFlag(TaskDialogCommonButtons.Retry))
                boxButtons = MessageBoxButtons.RetryCancel;
            else if (buttons.HasFlag(TaskDialogCommonButtons.Cancel))
                boxButtons = MessageBoxButtons.OKCancel;

            var boxIcon = icon == VistaTaskDialogIcon.Information ? MessageBoxIcon.Information
                : icon == VistaTaskDialogIcon.Warning ? MessageBoxIcon.Warning
                : icon == VistaTaskDialogIcon.Error ? MessageBoxIcon.Error
                : MessageBoxIcon.None;

            switch (MessageBox.Show(text, title, boxButtons, boxIcon))
            {
                case DialogResult.Yes:
                    return TaskDialogSimpleResult.Yes;
                case DialogResult.No:
                    return TaskDialogSimpleResult.No;
                case DialogResult.Cancel:
                    return TaskDialogSimpleResult.Cancel;
                case DialogResult.Retry:
                    return TaskDialogSimpleResult.Retry;
                case DialogResult.OK:
                    return buttons.HasFlag(TaskDialogCommonButtons.Close) ? TaskDialogSimpleResult.Close : TaskDialogSimpleResult.Ok;
                default:
                    return TaskDialogSimpleResult.None;
            }
        }
    }
}
