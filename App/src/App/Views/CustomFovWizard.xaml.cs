/*
 * Modal window that hosts a chain of IObservableItem wizard steps, all editing one ProjectDocument
 * built from the constructor arguments. The constructor passes the window and the video layout to
 * a script engine loaded from a resource stream. Next either accepts the dialog when the current
 * step reports IsActive, or moves to that step's Duplicate and pushes the previous step onto a
 * stack. Back and Escape pop that stack, or cancel the dialog when it is empty. The current step's
 * finished and state events keep the Next button's enabled state and label in step with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.Video;
using ixmeDex.MruList;

namespace App.Views
{
    public sealed partial class CustomFovWizard : Window
    {
        /// <summary>
        /// Built in the internal constructor from its arguments; stays null when the public
        /// constructor is used.
        /// </summary>
        private ProjectDocument _calibration_data;

        /// <summary>
        /// The current calibration wizard.
        /// </summary>
        /// <remarks>
        /// The current calibration wizard is set via <see cref="SetCurrentSubCalibrationWizard"/>.
        /// </remarks>
        private IObservableItem _current_wizard;
        
        public CustomFovWizard()
        {
            InitializeComponent();
            // A window-level PreviewKeyDown sees Escape before focused child controls can handle
            // it.
            PreviewKeyDown += window__PreviewKeyDown;
        }

        internal CustomFovWizard(string path, VideoLayout layout, SemanticVersion calibration, int color_camera_index, ActorAppearance actor, ActorHeightSelector bvhExport, RecentFileList<MruListEntry> mruList)
            : this()
        {
            _calibration_data = new ProjectDocument(path, layout, calibration, color_camera_index, actor, bvhExport, mruList);
            // Appends the file name taken from path, formatted by a resource string, to the window
            // title.
            Title += String.Format(ResourceStrings4.GetString(-194581605), Path.GetFileName(path));
            SetTopLevelCalibrationWizard(layout);
        }

        internal ProjectDocument CalibrationData
        {
            get { return _calibration_data; }
        }
        
        private void window__PreviewKeyDown(object p_sender, KeyEventArgs p_e)
        {
            if (p_e.Key == Key.Escape)
            {
                // Escape behaves exactly like Back: it returns to the previous step, or cancels
                // the dialog when no step is stacked.
                back_button__Click(this, p_e);
            }
        }

        /// <summary>
        /// Sets the top level calibration wizard.
        /// </summary>
        /// <param name="p_video_layout">The video layout.</param>
        private void SetTopLevelCalibrationWizard(VideoLayout p_video_layout)
        {
            // The script entry point receives this window and the layout as its two arguments.
            object[] args = new object[2];
            args[0] = this;
            args[1] = p_video_layout;
            ScriptEngine engine = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetResourceStream();
            engine.Invoke(stream, "Ha^AlYd(Jg", args);
        }
        
        /// <summary>
        /// Holds earlier steps for Back, never the current one; its Count decides the Back label
        /// and whether Back cancels.
        /// </summary>
        private readonly Stack<IObservableItem> calibration_wizard_stack = new Stack<IObservableItem>();

        /// <summary>
        /// Sets the current sub calibration wizard.
        /// </summary>
        /// <param name="p_wizard"></param>
        /// <param name="p_bypass_stack"></param>
        private void SetCurrentSubCalibrationWizard(IObservableItem p_wizard, bool p_bypass_stack)
        {
            if (p_wizard == null)
            {
                // A null step, such as the null the field-of-view panels return from Duplicate,
                // only beeps and leaves the current step in place.
                System.Console.Beep();
                return;
            }

            if (_current_wizard != null)
            {
                // Detaches from the outgoing step so its later events no longer drive this
                // window's buttons.
                _current_wizard.RemoveFinished(WizardCanGoForward);
                _current_wizard.RemoveStateChanged(WizardIsLastChanged);
                // Back passes true here, so a step restored from the stack is not pushed again and
                // the stack shrinks by one.
                if (!p_bypass_stack)
                {
                    calibration_wizard_stack.Push(_current_wizard);
                }
            }

            _current_wizard = p_wizard;

            _current_wizard.AddFinished(WizardCanGoForward);
            _current_wizard.AddStateChanged(WizardIsLastChanged);
            SetupCalibrationForCurrentWizard();
        }

        /// <summary>
        /// Setups the calibration for current wizard.
        /// </summary>
        private void SetupCalibrationForCurrentWizard()
        {
            // With an empty stack Back cancels the dialog, so it gets a different label than when
            // there is a step to return to.
            back_button.Content = calibration_wizard_stack.Count == 0
                ? ResourceStrings4.GetString(-194520981)
                : ResourceStrings4.GetString(-194581592);

            wizard_content.Content = _current_wizard;

            next_button.IsEnabled = _current_wizard.IsRunning();

            // Sets the Next label directly, because a step is not required to raise a state
            // change; this runs before Start, so it reads IsActive before the step starts.
            WizardIsLastChanged(null, EventArgs.Empty);

            _current_wizard.Start();

            wizard_description.Text = _current_wizard.GetLabel2();
        }

        /// <summary>
        /// wizards the can go forward.
        /// </summary>
        /// <param name="p_sender">The p_sender.</param>
        /// <param name="p_e">The p_e.</param>
        private void WizardCanGoForward(object p_sender, EventArgs p_e)
        {
            // Runs when the current step raises finished; it re-reads IsRunning to enable or
            // disable Next.
            next_button.IsEnabled = _current_wizard.IsRunning();
        }

        private void WizardIsLastChanged(object p_sender, EventArgs p_e)
        {
            // One resource label is used when IsActive is true, the case where Next accepts the
            // dialog, and another when Next will advance.
            next_button.Content = _current_wizard.IsActive()
                ? ResourceStrings4.GetString(-194581595)
                : ResourceStrings4.GetString(-194513751);
        }

        /// <summary>
        /// next_buttons the click.
        /// </summary>
        /// <param name="p_sender">The p_sender.</param>
        /// <param name="p_e">The p_e.</param>
        private void next_button__Click(object p_sender, RoutedEventArgs p_e)
        {
            if (_current_wizard.IsActive())
            {
                // Setting DialogResult to true reports acceptance to the ShowDialog caller.
                DialogResult = true;
                Close();
                return;
            }

            try
            {
                Cursor wait_cursor = Cursors.Wait;
                // The wait cursor stays while the next step is built and installed, and both the
                // success path and the error path reset it.
                Mouse.OverrideCursor = wait_cursor;
                // Passing false pushes the previous step onto the stack so Back can return to it.
                SetCurrentSubCalibrationWizard(_current_wizard.Duplicate(), false);
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // Shows the message of the exception after UnwrapOne; the current step stays
                // active.
                global::MessageDialog.ShowError(this, ResourceStrings4.GetString(-194552319), ExceptionExtensions.UnwrapOne(ex).Message);
            }
        }

        /// <summary>
        /// back_buttons the click.
        /// </summary>
        /// <param name="p_sender">The p_sender.</param>
        /// <param name="p_e">The p_e.</param>
        private void back_button__Click(object p_sender, RoutedEventArgs p_e)
        {
            if (calibration_wizard_stack.Count == 0)
            {
                // With no earlier step, Back cancels the dialog with a false result.
                DialogResult = false;
                Close();
                return;
            }

            IObservableItem popped = calibration_wizard_stack.Pop();
            // When the popped step is already current, it is stopped and its view set up again
            // rather than reinstalled, which would attach its handlers a second time.
            if (popped == _current_wizard)
            {
                _current_wizard.Stop();
                SetupCalibrationForCurrentWizard();
                return;
            }
            // Bypassing the stack keeps the step being left from being pushed, so repeated Back
            // walks toward the first step.
            SetCurrentSubCalibrationWizard(popped, true);
        }
    }
}
