/*
 * TextBox that validates edits as they are typed and commits them explicitly. EndInit captures the
 * Text binding, and each text change validates without writing to the source. Enter writes to the
 * source, and Escape rolls the text back to the value saved on focus or on the last accepted
 * Enter. While the binding has a validation error, moving keyboard focus away is cancelled and a
 * popup above the box shows ValidValueDescription. The popup closes once the text validates again.
 */
namespace zensaNix.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Implements an in-place editor for text values.
    /// The editor is implemented as a TextBox that when the source's value becomes invalid,
    /// a popup is displayed (when the user tries to leave the editor) that tells the user about the error.
    /// </summary>
    public class InPlaceEditor : TextBox
    {
        /// <summary>
        /// Loaded once for all editors in the static constructor; the pack URI requires the
        /// resource file to be compiled into the zensaNix assembly.
        /// </summary>
        private static readonly DataTemplate defaultValidationMessageTemplate;

        public static readonly DependencyProperty ValidValueDescriptionProperty;

        static InPlaceEditor()
        {
            ValidValueDescriptionProperty = DependencyProperty.Register("ValidValueDescription",
                                                 typeof(string), typeof(InPlaceEditor));

            defaultValidationMessageTemplate = (DataTemplate)new SharedResourceDictionary
            {
                Source = new System.Uri("pack://application:,,,/zensaNix;component/Controls/InPlaceEditorTemplates.xaml")
            }["DefaultValidationMessageTemplate"];
        }

        /// <summary>
        /// gets/sets the string shown that describes what a valid value is.
        /// </summary>
        public string ValidValueDescription
        {
            get { return (string)GetValue(ValidValueDescriptionProperty); }
            set { SetValue(ValidValueDescriptionProperty, value); }
        }

        private object prevValue;
        private BindingExpression valueBindingExp;
        private Popup validationPopup;

        public bool KeepFocusOnEnter { get; set; }

        public InPlaceEditor()
        {
            PreviewTextInput += CheckInput;
            KeepFocusOnEnter = false;
        }

        public override void EndInit()
        {
            // The binding expression is read only here, so a Text binding must already exist when
            // initialization ends; without one, Enter, validation and the popup do nothing.
            valueBindingExp = GetBindingExpression(TextProperty);

            base.EndInit();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Rollback point for Escape, taken on every focus so it holds the text as editing
            // began.
            prevValue = GetValue(TextProperty);

            base.OnGotFocus(e);
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if ((valueBindingExp != null) && (valueBindingExp.HasValidationError))
            {
                // Handling the preview event cancels the focus change, keeping the user in the box
                // until the value validates.
                e.Handled = true;
                EnsureValidationPopupIsCreated();
                validationPopup.IsOpen = true;
            }

            base.OnPreviewLostKeyboardFocus(e);
        }

        void CheckInput(object sender, TextCompositionEventArgs e)
        {
            char inputChar = e.Text[0];

            if (e.Text[0] == '\r')  // Enter?
            {
                if (valueBindingExp == null)
                    return;
                // UpdateSource runs the binding's validation rules, and only when they pass does
                // the text become the new rollback point.
                valueBindingExp.UpdateSource();

                // No error?
                if (valueBindingExp.ValidationError == null)
                {
                    prevValue = GetValue(TextProperty);

                    if (!KeepFocusOnEnter)
                        MoveFocusToNextUIElement();
                }
            }
            else if (inputChar == 27) // Escape?
            {
                if (prevValue != null)
                {
                    SetValue(TextProperty, prevValue);
                }
                else
                {
                    // With no snapshot, undoing every recorded edit returns the text toward its
                    // initial content.
                    while (CanUndo)
                        Undo();
                }

                Focus();
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (valueBindingExp != null)
            {
                // Checks the new text against the binding's rules without pushing it to the
                // source; this only ever closes the popup, which opens solely on a blocked focus
                // change.
                valueBindingExp.ValidateWithoutUpdate();
                if (!valueBindingExp.HasValidationError && validationPopup != null)
                {
                    validationPopup.IsOpen = false;
                }
            }

            base.OnTextChanged(e);
        }

        void MoveFocusToNextUIElement()
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            MoveFocus(tRequest);
        }

        /// <summary>
        /// Built on the first blocked focus change and reused afterwards; its content binds to
        /// ValidValueDescription and is drawn with the shared template.
        /// </summary>
        void EnsureValidationPopupIsCreated()
        {
            if (validationPopup != null)
                return;

            var validationMessage = new ContentControl { ContentTemplate = defaultValidationMessageTemplate };
            validationMessage.SetBinding(
                ContentControl.ContentProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath(ValidValueDescriptionProperty.Name)
                });

            validationPopup = new Popup
            {
                Child = validationMessage,
                Placement = PlacementMode.Top,
                PlacementTarget = this,
                AllowsTransparency = true
            };
        }
    }
}
