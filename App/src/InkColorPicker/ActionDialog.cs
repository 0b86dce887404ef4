/*
 * Runs a sequence of wizard steps in a modal window and reports how the sequence ended. The static
 * entry points check a feature gate (all except ConfirmExport), create the dialog, show the first
 * step, block in ShowDialog until the window closes, and then read the stored result. ShowStep
 * makes a step current, moves the change subscription to it, and sets button text and visibility
 * from the step's result. The primary button either closes the window on a terminal step or
 * advances to the step's next one, and OnStepChanged can trigger that advance automatically.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InkColorPicker { internal sealed partial class
ActionDialog : Window, System.Windows.Markup.IComponentConnector
{
    internal TextBlock descriptionText;
    internal System.Windows.Controls.Grid contentGrid;
    internal System.Windows.Controls.Image previewImage;
    internal System.Windows.Controls.UserControl contentHost;
    internal System.Windows.Controls.Button primaryButton;
    internal System.Windows.Controls.Button secondaryButton;

    private IWizardStep currentStep;
    private bool contentLoaded;
    /// <summary>
    /// Stays at its default value until ShowStep displays a Finished or Skipped step, so closing
    /// the window earlier leaves the default.
    /// </summary>
    private ActionDialog.DialogChoice result;

    internal static bool ConfirmCameraSetup(Window owner)
	{
		// When the gate is off, no window opens and the caller gets false, the same as a dialog
		// closed without finishing.
		if (!FeatureGate.IsEnabled(ResourceStrings4.GetString(-1668443466)))
		    return false;

        var dialog = new ActionDialog();
        dialog.Owner = owner;
        dialog.ShowStep(new CameraSetupPage());
        var shown = dialog;
        shown.ShowDialog();
        // Only a Finished step makes this true; a Skipped step or an early close returns false.
        return shown.GetResult() == ActionDialog.DialogChoice.Finished;
    }

    internal static bool ConfirmExport(Window owner)
	{
        var dialog = new ActionDialog();
        dialog.Owner = owner;
        dialog.ShowStep(new RegistrationPage());
        var shown = dialog;
        shown.ShowDialog();
        return shown.GetResult() == ActionDialog.DialogChoice.Finished;
    }

    internal static bool ConfirmImport(Window owner)
	{
		if (!FeatureGate.IsEnabled(ResourceStrings4.GetString(-1668443503)))
		    return false;

        var dialog = new ActionDialog();
        dialog.Owner = owner;
        dialog.ShowStep(new ImportPage());
        var shown = dialog;
        shown.ShowDialog();
        return shown.GetResult() == ActionDialog.DialogChoice.Finished;
    }

    /// <summary>
    /// Unlike the Confirm methods, this returns the raw choice so callers can tell Skipped from
    /// Finished; a disabled gate yields None.
    /// </summary>
    internal static ActionDialog.DialogChoice ShowCalibration(Window owner)
	{
		if (!FeatureGate.IsEnabled(ResourceStrings4.GetString(-1668443401)))
		    return ActionDialog.DialogChoice.None;

        var dialog = new ActionDialog();
        dialog.Owner = owner;
        dialog.ShowStep(new CalibrationPage());
        var shown = dialog;
        shown.ShowDialog();
        return shown.GetResult();
    }

    public ActionDialog.DialogChoice GetResult()
    {
        var dialog = this;
        return dialog.result;
    }

    private void SetResult(ActionDialog.DialogChoice choice)
	{
		this.result = choice;
	}

    private void OnPrimaryButtonClick(object sender, RoutedEventArgs e)
	{
		// Finished and Skipped steps are terminal, so here the primary button closes the window
		// instead of advancing.
		if (GetCurrentStep().GetStepResult() == StepResult.Finished || GetCurrentStep().GetStepResult() == StepResult.Skipped)
		{
			Close();
			return;
		}
		Exception error=null;
		try
		{
    		// The wait cursor covers GetNextStep, which may be slow, and it is cleared both after
    		// success and in the catch.
    		Mouse.OverrideCursor = Cursors.Wait;
    		ShowStep(GetCurrentStep().GetNextStep());
    		Mouse.OverrideCursor = null;
		}
		catch(Exception ex)
		{
    		error=ex;
    		// Walks down to the innermost exception so the message box shows the root cause rather
    		// than a wrapper's message.
    		while(error.InnerException!=null)
    		{
    		    var inner=error.InnerException;
    		    error=inner;
    		}
    		Mouse.OverrideCursor = null;
			MessageBox.Show(error.Message, ResourceStrings4.GetString(-1668443348), MessageBoxButton.OK, MessageBoxImage.Hand);
		}
	}

    private IWizardStep GetCurrentStep()
    {
        var dialog = this;
        return dialog.currentStep;
    }

    private void ShowStep(IWizardStep step)
	{
		// A null next step leaves the current step on screen and only beeps.
		if (step==null)
		{
			Console.Beep();
			return;
		}

		// Unhooks the old step first so its later change events no longer reach this dialog.
		if (currentStep!=null)
		    currentStep.RemoveChangedHandler(this.OnStepChanged);
		currentStep = step;
		currentStep.AddChangedHandler(this.OnStepChanged);

		contentHost.Content = currentStep;
		descriptionText.Text = currentStep.GetDescription();
		primaryButton.IsEnabled = currentStep.CanContinue();

		// A Waiting step hides the primary button and advances through OnStepChanged once
		// CanContinue turns true; any other unlisted result throws.
		switch (currentStep.GetStepResult())
		{
			case StepResult.Next:
			{
				primaryButton.Visibility = Visibility.Visible;
				primaryButton.Content = ResourceStrings4.GetString(-1668443336);
				secondaryButton.Visibility = Visibility.Visible;
				break;
			}
			case StepResult.Finished:
			{
				// The result is recorded when the terminal step is shown, not when the window
				// closes.
				SetResult(ActionDialog.DialogChoice.Finished);
				primaryButton.Visibility = Visibility.Visible;
				primaryButton.Content = ResourceStrings4.GetString(-1668443339);
				secondaryButton.Visibility = Visibility.Collapsed;
				break;
			}
			case StepResult.Skipped:
			{
				SetResult(ActionDialog.DialogChoice.Skipped);
				primaryButton.Visibility = Visibility.Visible;
				primaryButton.Content = ResourceStrings4.GetString(-1668443392);
				secondaryButton.Visibility = Visibility.Collapsed;
				break;
			}
			case StepResult.Waiting:
			{
				primaryButton.Visibility = Visibility.Collapsed;
				secondaryButton.Visibility = Visibility.Visible;
				break;
			}
			default: throw new NotSupportedException();
		}
		currentStep.Activate();
	}

    /// <summary>
    /// For a non-waiting step this only refreshes the button; for a waiting step, a change that
    /// makes CanContinue true acts as a primary click and advances without user input.
    /// </summary>
    private void OnStepChanged(object sender, System.EventArgs e)
	{
        if (GetCurrentStep().GetStepResult() != StepResult.Waiting)
		    primaryButton.IsEnabled = GetCurrentStep().CanContinue();
		else if (GetCurrentStep().CanContinue())
		    OnPrimaryButtonClick(primaryButton, new System.Windows.RoutedEventArgs());
	}

	[System.Diagnostics.DebuggerNonUserCode()]
	public void InitializeComponent()
	{
    	if (contentLoaded)
    	    return;

        contentLoaded = true;
        System.Uri resourceLocator = new System.Uri(ResourceStrings4.GetString(-1668443364), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocator);
    }

	[System.Diagnostics.DebuggerNonUserCode()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        // Maps XAML connection ids to fields; id 5 also wires the primary button's click handler.
        switch (connectionId)
        {
        	case 1: descriptionText = (System.Windows.Controls.TextBlock)target; break;
        	case 2: contentGrid = (System.Windows.Controls.Grid)target; break;
        	case 3: previewImage = (System.Windows.Controls.Image)target; break;
        	case 4: contentHost = (System.Windows.Controls.UserControl)target; break;
        	case 5: primaryButton = (System.Windows.Controls.Button)target;
            primaryButton.Click += OnPrimaryButtonClick; break;
        	case 6: secondaryButton = (System.Windows.Controls.Button)target; break;

        	default: contentLoaded = true; break;
        }
    }
}}
