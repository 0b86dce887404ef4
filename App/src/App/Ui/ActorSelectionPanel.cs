using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using evveTix.CharacterAnimation;

namespace App.Ui
{
    public sealed partial class ActorSelectionPanel : ComponentWindowBase, ICameraSession
    {
        /// <summary>
        /// This is the zero-based step position, kept between 0 and ActorCount - 1 by GetNextStep
        /// and GoBack.
        /// </summary>
        int CurrentActorIndex = 0;
        bool _contentLoaded;
        ActorViewModel viewModel;

        internal ActorSelectionPanel(ActorViewModel actorViewModel) : this()
        {
            SetViewModel(actorViewModel);

            DataContext = actorViewModel;
        }

        internal ActorViewModel GetViewModel()
        {
            return viewModel;
        }

        private void SetViewModel(ActorViewModel value)
        {
            viewModel = value;
        }

        string ICameraSession.GetTitle()
        {
            string text = "Choose Actor";

            // The one-based actor number is shown only when there is more than one actor. The
            // second actor shows "2".
            if (GetViewModel().ActorCount != NumberWord.One)
            {
                text += " - " + (CurrentActorIndex + 1) + LookupStrings.Get(-1053623157);
            }

            return text;
        }

        bool ICameraSession.IsLastStep()
        {
            return IsLastActor();
        }

        void ICameraSession.Apply()
        {
            GetViewModel().SelectedActorIndex = CurrentActorIndex;

            // Without a custom appearance, the actor at CurrentActorIndex gets the file at the
            // same position, in the order Directory.GetFiles returns the files in the last
            // appearance file's directory.
            if (!GetViewModel().IsCustomActorAppearance)
            {
                // If there is some hint on the last appearance file that was used, use the appearance file with the actor's index from the same directory
                string dir = System.IO.Path.GetDirectoryName(GetViewModel().LastActorAppearanceFile);
                string[] actor_filenames;
                try
                {
                    actor_filenames = System.IO.Directory.GetFiles(dir, "*" + ActorAppearance.FileExtension);
                }
                catch
                {
                    // A missing or empty hint path, or an unreadable directory, silently leaves
                    // the appearance unchanged.
                    return;
                }

                if (actor_filenames.Length > CurrentActorIndex)
                {
                    // false keeps load failures from being shown to the user during this automatic
                    // pick.
                    LoadActorAppearanceFile(actor_filenames[CurrentActorIndex], false);
                }
            }
        }

        ICameraSession ICameraSession.GetNextStep()
        {
            // The same panel is reused as the next step with the index advanced. null ends the
            // sequence.
            if (IsLastActor())
            {
                return null;
            }
            else
            {
                CurrentActorIndex++;

                return this;
            }
        }

        bool ICameraSession.IsValid()
        {
            return true;
        }

        /// <summary>
        /// IsValid always returns true, so there is no validity change to report.
        /// </summary>
        void ICameraSession.AddValidityChangedHandler(EventHandler handler)
        {
        }

        void ICameraSession.RemoveValidityChangedHandler(EventHandler handler)
        {
        }

        void ICameraSession.GoBack()
        {
            if (CurrentActorIndex > 0)
            {
                CurrentActorIndex--;
            }
        }

        // Load the actor appearance from the specified file and use it
        private void LoadActorAppearanceFile(string _filename, bool _isUserInitiated)
        {
            ActorAppearance appearance;
            try
            {
                using (FileStream fs = File.OpenRead(_filename))
                {
                    appearance = ActorAppearance.CreateFromStream(fs);
                    fs.Close();
                }
            }
            catch (Exception)
            {
                // Only loads the user started show an error. Automatic loads fail silently.
                if (_isUserInitiated)
                {
                    Dialogs.ShowError(Window.GetWindow(this), "Error: can't load character appearance file", "Failed to load character appearance file");
                }
                return;
            }

            // Apply the loaded appearance to the actor
            GetViewModel().LoadActorAppearance(appearance);
        }

        private bool IsLastActor()
        {
            // The integer value of ActorCount is used as the number of actors.
            return CurrentActorIndex == (int)GetViewModel().ActorCount - 1;
        }

        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            Button chooseButton = new Button();
            chooseButton.Click += ChooseBtnClickHandler;

            RepeatButton decreaseHeightButton = new RepeatButton();
            decreaseHeightButton.Click += DecreaseHeightBtnClickHandler;

            RepeatButton increaseHeightButton = new RepeatButton();
            increaseHeightButton.Click += IncreaseHeightBtnClickHandler;

            StackPanel panel = new StackPanel();
            panel.Children.Add(chooseButton);
            panel.Children.Add(decreaseHeightButton);
            panel.Children.Add(increaseHeightButton);

            Content = panel;
        }

        private void ChooseBtnClickHandler(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;
            using (FileDialog dialog = new FileDialog())
            {
                dialog.Title = "Error: can't load character appearance file";
                dialog.SetFilter(string.Format(LookupStrings.Get(-1053679371), ActorAppearance.FileExtension));
                dialog.SetDefaultExtension(ActorAppearance.FileExtension);
                result = dialog.ShowDialog(Window.GetWindow(this));
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                LoadActorAppearanceFile(fileName, true);
            }
        }

        private void DecreaseHeightBtnClickHandler(object sender, RoutedEventArgs e)
        {
            // Each click, or each repeat while the button is held, changes the height by 0.01.
            GetViewModel().ActorHeight -= 0.01f;
        }

        private void IncreaseHeightBtnClickHandler(object sender, RoutedEventArgs e)
        {
            GetViewModel().ActorHeight += 0.01f;
        }
    }
}
