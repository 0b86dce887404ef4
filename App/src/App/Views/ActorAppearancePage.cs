using System;
using System.IO;
using System.Linq;
using System.Windows;

using Microsoft.Win32;

namespace App.Views
{
    public sealed partial class ActorAppearancePage : ContentBase, IHostedContent
    {
        private int currentActor;
        private ActorEditorModel actorModel;

        public ActorAppearancePage()
        {
            InitializeComponent();
        }

        internal ActorAppearancePage(ActorEditorModel a): this()
        {
            SetActorModel(a);
            this.DataContext = a;
        }

        internal ActorEditorModel GetActorModel()
        {
            return actorModel;
        }

        private void SetActorModel(ActorEditorModel a)
        {
            actorModel = a;
        }

        /// <summary>
        /// The actor number is added only when there is more than one actor, shown one-based.
        /// </summary>
        string IHostedContent.__n015354fe97a18c83360a298f()
        {
            string title = StringTable.pxg(1110998272);
            if (GetActorModel().ActorCount != DigitLevel.One)
            {
                title += StringTable.pxg(1110998295) + (currentActor + 1) + StringTable.pxg(1111044664);
            }
            return title;
        }

        bool IHostedContent.__n97cc54bf7b46dbf5db2e9f65() { return IsLastActor(); }
        void IHostedContent.__n9ab7ed1f5b14561b502bacc2(System.EventHandler a) { }
        void IHostedContent.__nc6c49f9c547b4bce343ad5c4(System.EventHandler a) { }

        /// <summary>
        /// Without a custom appearance, the file at the current actor's position in the folder
        /// listing is loaded, errors suppressed; a failed listing or too few files leaves the
        /// appearance as it is.
        /// </summary>
        void IHostedContent.__nbe09f361c25be0913bff77eb()
        {
            GetActorModel().SelectedActorIndex = currentActor;

            if (GetActorModel().IsCustomActorAppearance == false)
            {
                var actorFilesFolder = System.IO.Path.GetDirectoryName(GetActorModel().meb);
                string[] files = null;
                try
                {
                    // Files of the first type are listed before those of the second, which fixes
                    // which file each actor index gets.
                    files = Directory.GetFiles(actorFilesFolder, StringTable.pxg(1111032744) + FileTypes.pcs.Extension).Concat(Directory.GetFiles(actorFilesFolder, StringTable.pxg(1111032744) + FileTypes.pct.Extension)).ToArray();
                }
                catch
                {
                    return;
                }

                if (files.Length > currentActor)
                {
                    LoadActorAppearanceFromFile(files[currentActor], false);
                }
            }
        }

        /// <summary>
        /// Stays on this same page and moves to the next actor; returns null after the last actor.
        /// </summary>
        IHostedContent IHostedContent.__ne4d4508e6812d7a2d632d141()
        {
            if (IsLastActor()) return null;

            currentActor++;
            return this;
        }

        bool IHostedContent.__n2b81e47eba8416533a741b20() { return true; }
        void IHostedContent.__n3c12ee12bd11846a5b658019(System.EventHandler a) { }
        void IHostedContent.__n4bdb2824e88b2317527df9c3(System.EventHandler a) { }

        void IHostedContent.__n48fe55c6d2832e839afaff60()
        {
            if (currentActor > 0) currentActor--;
        }

        /// <summary>
        /// Each click or repeat step changes the height by 0.01.
        /// </summary>
        private void OnDecreaseHeightClick(object sender, RoutedEventArgs e)
        {
            GetActorModel().ActorHeight -= 0.01f;
        }

        private void OnLoadFromFileClick(object sender, RoutedEventArgs e)
        {
            string fileName;
            bool? result;
            using (var dialog = FileSelectionDialog.dqm<cytaRia.FileType>(FileTypes.pcu, StringTable.pxg(1110998247)))
            {
                result = dialog.dqt(Window.GetWindow(this));
                fileName = dialog.dqn();
            }
            if (result == true)
            {
                LoadActorAppearanceFromFile(fileName, true);
            }
        }

        /// <summary>
        /// Any read or parse failure leaves the model unchanged; a dialog is shown only when
        /// showErrors is set.
        /// </summary>
        private void LoadActorAppearanceFromFile(string a, bool showErrors)
        {
            evveTix.CharacterAnimation.ActorAppearance appearance;

            try
            {
                FileStream openedStream = File.OpenRead(a);
                using (FileStream stream = openedStream)
                {
                    appearance = evveTix.CharacterAnimation.ActorAppearance.CreateFromStream(stream);
                    stream.Close();
                }
            }
            catch (Exception)
            {
                if (showErrors) DialogService.xxi(Window.GetWindow(this), StringTable.pxg(1110998234), StringTable.pxg(1110998187));
                return;
            }

            GetActorModel().mes(appearance);
        }

        private void OnIncreaseHeightClick(object a, RoutedEventArgs b)
        {
            GetActorModel().ActorHeight += 0.01f;
        }

        private bool IsLastActor()
        {
            return currentActor == (int)GetActorModel().ActorCount - 1;
        }
    }
}
