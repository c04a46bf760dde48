/*
 * A reusable tutorial step that fills the shared dialog with its own title, text and button
 * labels, shows it, and finishes on either button. The secondary button also sets ShouldSkip. The
 * three-argument constructor passes null as the secondary label.
 */
using System;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Tutorial
{
    public class ModalDialogAction : ScriptAction
    {
        private readonly string _title;

        private readonly string _text;

        private readonly string _primaryButtonText;
        private readonly string _secondaryButtonText;

        /// <summary>
        /// The handlers are stored because the factory methods build a new delegate on every call,
        /// and unsubscribing needs these exact instances.
        /// </summary>
        private EventHandler _primaryHandler;
        private EventHandler _secondaryHandler;

        public ModalDialogAction(string title, string text, string primaryButtonText)
            : this(title, text, primaryButtonText, null)
        {
        }

        public ModalDialogAction(string title, string text, string primaryButtonText, string secondaryButtonText)
        {
            _secondaryButtonText = secondaryButtonText;
            _primaryButtonText = primaryButtonText;
            _text = text;
            _title = title;
        }

        public override void StartAction(IScriptContext context)
        {
            var dialog = context.Dialog;
            dialog.Title = _title;
            dialog.Text = _text;
            dialog.PrimaryButtonText = _primaryButtonText;
            dialog.SecondaryButtonText = _secondaryButtonText;
            dialog.UpdateLayout(true);

            _primaryHandler = DialogOnPrimaryButtonClicked(dialog);
            _secondaryHandler = DialogOnSecondaryButtonClicked(dialog);
            dialog.PrimaryButtonClicked += _primaryHandler;
            dialog.SecondaryButtonClicked += _secondaryHandler;
            dialog.IsVisible = true;
        }

        private EventHandler DialogOnPrimaryButtonClicked(ModalDialog dialog)
        {
            return (s, e) =>
            {
                this.CloseDialog(dialog);
            };
        }

        private EventHandler DialogOnSecondaryButtonClicked(ModalDialog dialog)
        {
            return (s, e) =>
            {
                this.CloseDialog(dialog);
                // ShouldSkip is set right after IsDone, within the same click.
                ShouldSkip = true;
            };
        }

        /// <summary>
        /// Both handlers are removed whichever button was pressed, so later steps that reuse the
        /// dialog do not re-enter this one.
        /// </summary>
        private void CloseDialog(ModalDialog dialog)
        {
            dialog.PrimaryButtonClicked -= _primaryHandler;
            dialog.SecondaryButtonClicked -= _secondaryHandler;
            
            IsDone = true;
        }
    }
}
