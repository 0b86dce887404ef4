/*
 * Shows error, information and warning messages and custom task dialogs for a WPF application
 * through the TaskDialogInterop library, and also defines a pixel-format holder. The Show* helpers
 * resolve an owner window, build a DialogOptions with one button, and pass it to ShowTaskDialog.
 * ShowTaskDialog turns it into TaskDialogInterop options, attaches OnCallback and returns the
 * index of the clicked button. A shared volatile flag lets callers suppress display;
 * ShowTaskDialog then returns the first button marked by SetCommandButton without showing
 * anything. DialogOptions and DialogButton are mutable holders the caller fills before the call,
 * and PixelFormat2 stores a bit depth and channel count and computes alignment padding from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using cytaRia.Imaging;

/// <summary>
/// TaskDialogを使ったメッセージ表示を提供します。
/// </summary>
public static partial class MessageDialog
{
    #region メッセージウィンドウの表示処理

    /// <summary>
    /// Shared by all callers and marked volatile, so a write on one thread is seen by reads on
    /// others without a lock; only ShowTaskDialog consults it, so ConfirmYesNo still shows its box
    /// while suppressed.
    /// </summary>
    static volatile bool suppressed;

    /// <summary>
    /// メッセージ表示が抑止されているかどうかを取得します。
    /// </summary>
    /// <returns>メッセージ表示が抑止されているかどうか。</returns>
    public static bool IsSuppressed()
    {
        return suppressed;
    }

    /// <summary>
    /// メッセージ表示を抑止するかどうかを設定します。
    /// 抑止すると表示せず既定の結果を返します。
    /// </summary>
    /// <param name="yes">抑止するかどうか(true:する, false:しない)。</param>
    public static void SetSuppressed(bool yes)
    {
        // Suppression does not stop ShowError from raising MessageShown, because that event fires
        // before ShowDialog reaches the check in ShowTaskDialog.
        suppressed = yes;
    }

    /// <summary>
    /// エラーメッセージを表示する前に発生するイベントです。
    /// </summary>
    public static EventHandler<MessageEventArgs> MessageShown;

    /// <summary>
    /// エラーメッセージを表示します。
    /// </summary>
    /// <param name="title">エラーのタイトル。</param>
    /// <param name="text">エラーの説明。</param>
    public static void ShowError(string title, string text)
    {
        // Resolving the owner first means MessageShown gets the active or main window as its
        // sender, rather than the null that the other overload passes on when given null.
        ShowError(GetOwnerWindow(), title, text);
    }

    /// <summary>
    /// エラーメッセージを表示するか、例外を送出します。
    /// </summary>
    /// <param name="title">エラーのタイトル。</param>
    /// <param name="text">エラーの説明。</param>
    /// <param name="error">例外を送出するならtrue、メッセージを表示するならfalse。</param>
    public static void ThrowOrShowError(string title, string text, bool error)
    {
        // When error is true nothing is shown and MessageShown is not raised; text becomes the
        // exception message and title is dropped.
        if (error)
            throw new ApplicationException(text);
        else
            ShowError(title, text);
    }

    /// <summary>
    /// エラーのためにオーナーウィンドウ付きでメッセージウィンドウを表示します。
    /// </summary>
    /// <param name="owner">オーナーウィンドウ。nullの場合はメインウィンドウが使用されます。</param>
    /// <param name="title">エラーのタイトル。</param>
    /// <param name="text">エラーの説明。</param>
    public static void ShowError(Window owner, string title, string text)
    {
        // Copying the delegate to a local before the null check means an unsubscribe between check
        // and call cannot cause a NullReferenceException; the sender is the caller's owner, which
        // may still be null because the fallback happens later in ShowDialog.
        EventHandler<MessageEventArgs> fa = MessageShown;
        if (fa != null) fa(owner, new MessageEventArgs(text));

        // The button label is the same resource string that ShowInformation and ShowWarning use;
        // only the icon differs among the three.
        ShowDialog(owner, title, text, MessageIcon.Error, ResourceStrings4.GetString(-194530069));
    }

    /// <summary>
    /// お知らせメッセージを表示します。
    /// </summary>
    /// <param name="title">お知らせのタイトル。</param>
    /// <param name="text">お知らせの説明。</param>
    public static void ShowInformation(string title, string text)
    {
        ShowInformation(GetOwnerWindow(), title, text);
    }

    /// <summary>
    /// お知らせのためにオーナーウィンドウ付きでメッセージウィンドウを表示します。
    /// </summary>
    /// <param name="owner">オーナーウィンドウ。nullの場合はメインウィンドウが使用されます。</param>
    /// <param name="title">お知らせのタイトル。</param>
    /// <param name="text">お知らせの説明。</param>
    public static void ShowInformation(Window owner, string title, string text)
    {
        ShowDialog(owner, title, text, MessageIcon.Information, ResourceStrings4.GetString(-194530069));
    }

    /// <summary>
    /// 警告メッセージを表示します。
    /// </summary>
    /// <param name="title">警告のタイトル。</param>
    /// <param name="text">警告の説明。</param>
    public static void ShowWarning(string title, string text)
    {
        ShowWarning(GetOwnerWindow(), title, text);
    }

    /// <summary>
    /// 警告のためにオーナーウィンドウ付きでメッセージウィンドウを表示します。
    /// </summary>
    /// <param name="owner">オーナーウィンドウ。nullの場合はメインウィンドウが使用されます。</param>
    /// <param name="title">警告のタイトル。</param>
    /// <param name="text">警告の説明。</param>
    public static void ShowWarning(Window owner, string title, string text)
    {
        ShowDialog(owner, title, text, MessageIcon.Warning, ResourceStrings4.GetString(-194530069));
    }

    /// <summary>
    /// イエスノー形式の質問メッセージを表示します。
    /// </summary>
    /// <param name="title">お知らせのタイトル。</param>
    /// <param name="text">説明。</param>
    public static bool ConfirmYesNo(string title, string text)
    {
        // Uses the WPF MessageBox directly with no owner, so neither the suppression flag,
        // MessageShown nor the task-dialog path applies; every result other than Yes gives false.
        var result = MessageBox.Show(text, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
        return result == MessageBoxResult.Yes;
    }

    /// <summary>
    /// メッセージ ウィンドウを表示します。
    /// </summary>
    /// <param name="owner">オーナーウィンドウ。nullの場合はメインウィンドウが使用されます。</param>
    /// <param name="title">メッセージ ウィンドウのタイトルを指定する文字列。</param>
    /// <param name="text">メッセージを表示する文字列。</param>
    /// <param name="icon">メッセージ ウィンドウに表示するアイコン。</param>
    /// <param name="buttonText">ボタンの表示名。</param>
    public static void ShowDialog(Window owner, string title, string text, MessageIcon icon, string buttonText)
    {
        var dic = new DialogOptions();
        // Even if this fallback returns null, ShowTaskDialog tries GetOwnerWindow again through
        // its own ?? fallback.
        if ((owner == null))
            owner = GetOwnerWindow();
        dic.SetOwner(owner);
        dic.SetTitle(title);
        dic.SetContent(text);
        dic.SetMainIcon(icon);
        // The string becomes a DialogButton through the implicit operator, so it has no
        // description and is not marked by SetCommandButton; the dialog therefore uses custom
        // buttons and gets default index 0.
        dic.GetButtons().Add((DialogButton)buttonText);
        // The returned index is discarded, since a single button leaves nothing to choose.
        ShowTaskDialog(dic);
    }

    /// <summary>
    /// メッセージダイアログを表示します。
    /// </summary>
    /// <param name="dlg">TaskDialog表示用のデータ。</param>
    /// <returns>選択されたボタンの番号。</returns>
    public static int? ShowTaskDialog(DialogOptions dlg)
    {
        // The null check comes before the suppression check, so a null argument throws even while
        // display is suppressed.
        if ((dlg == null))
            throw new ArgumentNullException(ResourceStrings4.GetString(-194530076));

        // Pairs each button with its position and keeps the positions of those marked by
        // SetCommandButton; for buttons [A, B marked, C marked] the query yields 1 and 2, so def
        // becomes 1. With no marked button def stays null.
        var list = from kv in dlg.GetButtons().Select((button, index) => new { Button = button, Index = index })
                   where kv.Button.IsCommandButton()
                   select kv.Index;
        int? def = null;
        if (list.Any())
            def = list.First();

        // While suppressed the dialog is never built, and the caller gets def, which is null when
        // no button is marked.
        if (IsSuppressed())
            return def;

        // No common buttons are requested, so every button comes from DialogOptions; the
        // DialogOptions itself travels as CallbackData so OnCallback can read the enabled states
        // once the dialog is constructed.
        var options = new TaskDialogInterop.TaskDialogOptions
        {
            Owner = dlg.GetOwner() ?? GetOwnerWindow(),
            Title = dlg.GetTitle(),
            Content = dlg.GetContent(),
            MainInstruction = dlg.GetMainInstruction(),
            MainIcon = GetIcon(dlg.GetMainIcon()),
            FooterText = dlg.GetFooterText(),
            FooterIcon = GetIcon(dlg.GetFooterIcon()),
            AllowDialogCancellation = dlg.GetAllowCancellation(),

            CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.None,
            Callback = OnCallback,
            CallbackData = dlg
        };
        // A single button with a non-empty description switches every button to a command button
        // labelled description, then a separator from the resources, then text; a button with no
        // description then gets a label starting with the separator, since null concatenates as
        // empty. Otherwise the texts alone become custom buttons.
        if (dlg.HasCommandButtons())
            options.CommandButtons = dlg.GetButtons().Select(b => b.GetDescription() + ResourceStrings4.GetString(-194560952) + b.GetText()).ToArray();
        else
            options.CustomButtons = dlg.GetButtons().Select(b => b.GetText()).ToArray();

        // With no buttons the default index is left unset; with buttons but none marked, index 0
        // is the default.
        if (dlg.GetButtons().Any())
            options.DefaultButtonIndex = def ?? 0;

        var res = TaskDialogInterop.TaskDialog.Show(options);
        // Reads the result property that matches the button kind chosen above, using the same
        // HasCommandButtons test.
        if (!dlg.HasCommandButtons())
            return res.CustomButtonResult;

        return res.CommandButtonResult;
    }


    /// <summary>
    /// メッセージを表示するときの親ウィンドウを取得します。
    /// </summary>
    /// <returns>親となるウィンドウ。</returns>
    private static Window GetOwnerWindow()
    {
        // Application.Current is null when no WPF Application exists; null is then returned and
        // the owner stays unset.
        var app = Application.Current;
        if ((app != null))
        {
            // The window from zensaNix.ControlHelper.GetActiveWindow is preferred, and MainWindow
            // is used only when that returns null.
            var w = zensaNix.ControlHelper.GetActiveWindow(app);
            if ((w == null))
                return app.MainWindow;
            return w;
        }
        return null;
    }

    /// <summary>
    /// TaskDialogのコールバック。
    /// </summary>
    private static bool OnCallback(TaskDialogInterop.IActiveTaskDialog dlg, TaskDialogInterop.VistaTaskDialogNotificationArgs e, object data)
    {
        // Only two notifications are handled; every other notification, and DialogConstructed,
        // returns false.
        switch (e.Notification)
        {
            // ハイパーリンククリック
            case TaskDialogInterop.VistaTaskDialogNotification.HyperlinkClicked:
                // The outcome of opening the link is passed back as the callback's return value.
                return OpenHyperlink(e.Hyperlink);

            // ダイアログが構築された
            case TaskDialogInterop.VistaTaskDialogNotification.DialogConstructed:
                // Runs at DialogConstructed, when the live dialog dlg is available for changing
                // button states; data is the DialogOptions set as CallbackData in ShowTaskDialog.
                DisableButtons(dlg, (DialogOptions)data);
                break;
        }

        return false;
    }

    /// <summary>
    /// TaskDialogの中のハイパーリンクをクリックしたときの挙動です。
    /// </summary>
    static bool OpenHyperlink(string u)
    {
        // A malformed string is swallowed and leaves uri null, so the method returns false instead
        // of throwing.
        Uri uri = null;
        try
        {
            uri = new Uri(u);
        }
        catch (UriFormatException)
        {
        }

        // Relative URIs, and schemes other than the two read from the resources, are refused;
        // Uri.Scheme is always lower case, so a match needs the resource strings in lower case.
        if (uri != null && uri.IsAbsoluteUri)
        {
            if ((uri.Scheme == ResourceStrings4.GetString(-194530049)) || (uri.Scheme == ResourceStrings4.GetString(-194529526)))
            {
                try
                {
                    // The URI is passed to Process.Start; a Win32Exception from that call falls
                    // through to false.
                    System.Diagnostics.Process.Start(uri.ToString());
                    return true;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }
        }
        return false;
    }

    /// <summary>
    /// ダイアログが構築された際の処理。
    /// </summary>
    private static void DisableButtons(TaskDialogInterop.IActiveTaskDialog dlg, DialogOptions d)
    {
        // 無効なボタンがあったら無効にする
        var btns = d.GetButtons();
        // Uses the same index pairing as ShowTaskDialog, so position i here is position i in the
        // button array given to TaskDialogInterop, because both come from this list in order.
        var disabled = from kv
                       in btns.Select((button, index) => new { Button = button, Index = index })
                       where !kv.Button.IsEnabled
                       select kv.Index;
        foreach (var index in disabled)
        {
            // The setter must match the button kind chosen in ShowTaskDialog, which is why the
            // same HasCommandButtons test is used.
            if (d.HasCommandButtons())
                dlg.SetCommandButtonEnabledState(index, false);
            else
                dlg.SetButtonEnabledState(index, false);
        }
    }

    /// <summary>
    /// メッセージの種類に合ったアイコンを決めて返します。
    /// </summary>
    /// <param name="a">メッセージの種類。</param>
    /// <returns>アイコン。</returns>
    private static TaskDialogInterop.VistaTaskDialogIcon GetIcon(MessageIcon a)
    {
        // Each value maps to the library icon of the same name; None, and any value outside the
        // enum, give VistaTaskDialogIcon.None.
        switch (a)
        {
            case MessageIcon.Information: return TaskDialogInterop.VistaTaskDialogIcon.Information;
            case MessageIcon.Warning: return TaskDialogInterop.VistaTaskDialogIcon.Warning;
            case MessageIcon.Error: return TaskDialogInterop.VistaTaskDialogIcon.Error;
            case MessageIcon.Shield: return TaskDialogInterop.VistaTaskDialogIcon.Shield;
        }
        return TaskDialogInterop.VistaTaskDialogIcon.None;
    }

    #endregion

    #region メッセージウィンドウの情報を管理するクラス

    /// <summary>
    /// The icon shown in the dialog's main or footer area.
    /// </summary>
    public enum MessageIcon
    {
        /// <summary>
        /// GetIcon maps each member one-to-one onto a TaskDialogInterop icon; None means no icon.
        /// </summary>
        None,
        Information,
        Warning,
        Error,
        Shield
    }

    /// <summary>
    /// メッセージ表示イベントのデータ。
    /// </summary>
    public sealed class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Holds only the message text; the title is not included, and the owner arrives as the
        /// event sender.
        /// </summary>
        public readonly string Message;

        public MessageEventArgs(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// TaskDialog表示用データ。
    /// </summary>
    public sealed class DialogOptions
    {
        /// <summary>
        /// A null owner is allowed; ShowTaskDialog replaces it with GetOwnerWindow at display time.
        /// </summary>
        private Window owner;
        private string title;
        private string content;
        private string mainInstruction;
        private MessageIcon mainIcon;
        private string footerText;
        private MessageIcon footerIcon;
        private bool allowCancellation;
        /// <summary>
        /// The reference is readonly but the contents are not: callers add, remove or reorder
        /// buttons through GetButtons, and that order defines the indices ShowTaskDialog returns.
        /// </summary>
        private readonly IList<DialogButton> buttons = new List<DialogButton>();

        public DialogOptions()
        {
            // Defaults are an information main icon, no footer icon and cancellation allowed; the
            // text fields stay null until set.
            SetMainIcon(MessageIcon.Information);
            SetFooterIcon(MessageIcon.None);
            SetAllowCancellation(true);
        }

        /// <summary>
        /// オーナーウィンドウを取得します。
        /// </summary>
        /// <returns>オーナーウィンドウ。</returns>
        public Window GetOwner()
        {
            return owner;
        }

        /// <summary>
        /// オーナーウィンドウを設定します。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ。</param>
        public void SetOwner(Window owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// タイトルを取得します。
        /// </summary>
        /// <returns>タイトル。</returns>
        public string GetTitle()
        {
            return title;
        }

        /// <summary>
        /// タイトルを設定します。
        /// </summary>
        /// <param name="title">タイトル。</param>
        public void SetTitle(string title)
        {
            this.title = title;
        }

        /// <summary>
        /// 説明を取得します。
        /// </summary>
        /// <returns>説明。</returns>
        public string GetContent()
        {
            return content;
        }

        /// <summary>
        /// 説明を設定します。
        /// </summary>
        /// <param name="text">説明。</param>
        public void SetContent(string text)
        {
            content = text;
        }

        /// <summary>
        /// メインの指示を取得します。
        /// </summary>
        /// <returns>メインの指示。</returns>
        public string GetMainInstruction()
        {
            return mainInstruction;
        }

        /// <summary>
        /// メインの指示を設定します。
        /// </summary>
        /// <param name="instruction">メインの指示。</param>
        public void SetMainInstruction(string instruction)
        {
            mainInstruction = instruction;
        }

        /// <summary>
        /// メインコンテンツに表示するアイコンを取得します。
        /// </summary>
        /// <returns>メインコンテンツに表示するアイコン。</returns>
        public MessageIcon GetMainIcon()
        {
            return mainIcon;
        }

        /// <summary>
        /// メインコンテンツに表示するアイコンを設定します。
        /// </summary>
        /// <param name="icon">メインコンテンツに表示するアイコン。</param>
        public void SetMainIcon(MessageIcon icon)
        {
            mainIcon = icon;
        }

        /// <summary>
        /// フッターを取得します。
        /// </summary>
        /// <returns>フッター。</returns>
        public string GetFooterText()
        {
            return footerText;
        }

        /// <summary>
        /// フッターを設定します。
        /// </summary>
        /// <param name="footer">フッター。</param>
        public void SetFooterText(string footer)
        {
            footerText = footer;
        }

        /// <summary>
        /// フッター用に表示するアイコンを取得します。
        /// </summary>
        /// <returns>フッター用に表示するアイコン。</returns>
        public MessageIcon GetFooterIcon()
        {
            return footerIcon;
        }

        /// <summary>
        /// フッター用に表示するアイコンを設定します。
        /// </summary>
        /// <param name="icon">フッター用に表示するアイコン。</param>
        public void SetFooterIcon(MessageIcon icon)
        {
            footerIcon = icon;
        }

        /// <summary>
        /// ダイアログをキャンセルするのを許可するかどうかを取得します。
        /// </summary>
        /// <returns>ダイアログをキャンセルするのを許可するかどうか。</returns>
        public bool GetAllowCancellation()
        {
            return allowCancellation;
        }

        /// <summary>
        /// ダイアログをキャンセルするのを許可するかどうかを設定します。
        /// </summary>
        /// <param name="allow">ダイアログをキャンセルするのを許可するかどうか(true:許可する, false:許可しない)。</param>
        public void SetAllowCancellation(bool allow)
        {
            allowCancellation = allow;
        }

        /// <summary>
        /// ボタンの設定リストを取得します。
        /// </summary>
        /// <returns>ボタンの設定リスト。</returns>
        public IList<DialogButton> GetButtons()
        {
            return buttons;
        }

        /// <summary>
        /// One button with a non-empty description puts the whole dialog in command-button mode; an
        /// empty list gives false.
        /// </summary>
        internal bool HasCommandButtons()
        {
            var list = GetButtons();
            return list.Any(n => !string.IsNullOrEmpty(n.GetDescription()));
        }
    }

    /// <summary>
    /// ダイアログに表示するボタンの情報。
    /// </summary>
    public sealed class DialogButton
    {
        private string text;
        private string description;
        /// <summary>
        /// Marks the button whose position ShowTaskDialog uses as the default and as the result
        /// while suppressed, and the first marked button wins; whether command buttons are used
        /// depends on the description instead.
        /// </summary>
        private bool commandButton;
        /// <summary>
        /// Starts true through the parameterless constructor, to which every other constructor
        /// chains; buttons left false are disabled by DisableButtons once the dialog is built.
        /// </summary>
        private bool isEnabled;

        public DialogButton()
        {
            IsEnabled = true;
        }

        public DialogButton(string text)
            : this()
        {
            SetText(text);
        }

        /// <summary>
        /// Chains through DialogButton(string) to the parameterless constructor, so IsEnabled is
        /// true and text is set before the description.
        /// </summary>
        public DialogButton(string description, string text)
            : this(text)
        {
            SetDescription(description);
        }

        /// <summary>
        /// ボタンの表示名を取得します。
        /// </summary>
        /// <returns>ボタンの表示名。</returns>
        public string GetText()
        {
            return text;
        }

        /// <summary>
        /// ボタンの表示名を設定します。
        /// </summary>
        /// <param name="buttonLabel">ボタンの表示名。</param>
        public void SetText(string buttonLabel)
        {
            text = buttonLabel;
        }

        /// <summary>
        /// ボタンの説明を取得します。
        /// </summary>
        /// <returns>ボタンの説明。</returns>
        public string GetDescription()
        {
            return description;
        }

        /// <summary>
        /// ボタンの説明を設定します。
        /// </summary>
        /// <param name="description">ボタンの説明。</param>
        public void SetDescription(string description)
        {
            this.description = description;
        }

        /// <summary>
        /// ボタンを初期状態で選択されたボタンにするかどうかを取得します。
        /// </summary>
        /// <returns>初期状態で選択されたボタンにするかどうか。</returns>
        public bool IsCommandButton()
        {
            return commandButton;
        }

        /// <summary>
        /// ボタンを初期状態で選択されたボタンにするかどうかを設定します。
        /// </summary>
        /// <param name="default">初期状態で選択されたボタンにするかどうか。</param>
        public void SetCommandButton(bool @default)
        {
            commandButton = @default;
        }

        /// <summary>
        /// 有効かどうかを参照または設定します。
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }


        /// <summary>
        /// 初期状態で選択されたボタンを作成します。
        /// </summary>
        /// <param name="buttonLabel">ボタンの表示名。</param>
        /// <returns>作成されたボタン。</returns>
        public static DialogButton CreateCommandButton(string buttonLabel)
        {
            var button = new DialogButton(buttonLabel);
            button.SetCommandButton(true);
            return button;
        }

        /// <summary>
        /// 初期状態で選択されたボタンを作成します。
        /// </summary>
        /// <param name="description">ボタンの説明。</param>
        /// <param name="buttonLabel">ボタンの表示名。</param>
        /// <returns>作成されたボタン。</returns>
        public static DialogButton CreateCommandButton(string description, string buttonLabel)
        {
            // Setting a non-empty description here puts the whole dialog into command-button mode,
            // besides marking this button as the default.
            var res = CreateCommandButton(buttonLabel);
            res.SetDescription(description);
            return res;
        }


        /// <summary>
        /// 指定された文字列から <see cref="DialogButton"/> クラスのインスタンスを作成します。
        /// </summary>
        /// <param name="text">ボタンの表示名。</param>
        /// <returns>作成された<see cref="DialogButton"/> クラスのインスタンス。</returns>
        public static implicit operator DialogButton(string text)
        {
            // Lets a plain string be added to GetButtons or passed where a DialogButton is
            // expected; the result is enabled, unmarked and has no description.
            return new DialogButton(text);
        }
    }
    #endregion
}

/// <summary>
/// ピクセルの形式の情報。
/// </summary>
public class PixelFormat2
{
    /// <summary>
    /// ビット深度。
    /// </summary>
    protected int bitDepth;

    /// <summary>
    /// チャンネル数。
    /// </summary>
    protected int channelCount;

    /// <summary>
    /// 初期化する。
    /// </summary>
    /// <param name="w">ビット深度。</param>
    /// <param name="sz">チャンネル数。</param>
    public PixelFormat2(int w, int sz)
    {
        // Both values are stored unchecked; GetUnit derives its value from bitDepth.
        bitDepth = w;
        channelCount = sz;
    }

    /// <summary>
    /// 境界に揃えるためのパディングを計算する。
    /// </summary>
    protected int PadToAlignment(int x, bool fmt)
    {
        int res;
        if (!fmt)
        {
            // x is divided by the unit, reduced modulo the number of units that fit in 8, and
            // scaled back, giving the remainder a in the same measure as x. With unit 1 and x 10,
            // a is 2 and the padding is 6; with unit 2 and x 10, 5 % 4 is 1, so a is 2 and the
            // padding is 6. A unit of 0 or above 8 makes a divisor zero and throws
            // DivideByZeroException.
            int a = x / GetUnit() % (8 / GetUnit()) * GetUnit();
            // An already aligned x gives 0 rather than 8, so this branch returns 0 to 7.
            int msk = (a == 0) ? 0 : (8 - a);
            res = msk;
        }
        else
        {
            // Same steps with 4 in place of 8: unit 1 and x 10 give a = 2 and padding 2, results
            // range 0 to 3, and a unit of 0 or above 4 throws DivideByZeroException.
            int a = x / GetUnit() % (4 / GetUnit()) * GetUnit();
            int msk = (a == 0) ? 0 : (4 - a);
            res = msk;
        }
        return res;
    }

    public override string ToString()
    {
        // Joins three resource strings, the name JointHelpers.GetJointName gives for bitDepth, and
        // the channel count.
        return ResourceStrings4.GetString(-194557574) + JointHelpers.GetJointName(bitDepth) + ResourceStrings4.GetString(-194557577) + channelCount.ToString() + ResourceStrings4.GetString(-194556714);
    }

    /// <summary>
    /// ビット深度に対応する単位を取得する。
    /// </summary>
    /// <returns>単位。</returns>
    public int GetUnit()
    {
        // Recomputed on every call; PadToAlignment calls it three times per branch.
        return JointHelpers.GetLevelWeight(bitDepth);
    }

    /// <summary>
    /// ビット深度を取得する。
    /// </summary>
    /// <returns>ビット深度。</returns>
    public int GetBitDepth()
    {
        return bitDepth;
    }

    /// <summary>
    /// チャンネル数を取得する。
    /// </summary>
    public int GetChannelCount()
    {
        return channelCount;
    }
}
