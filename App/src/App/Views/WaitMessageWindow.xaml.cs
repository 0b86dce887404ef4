/*
 * Shows a modal wait window, owned by the main window, while an operation of one of three types
 * runs. Each Show overload creates the window, attaches a handler that closes it when the
 * operation signals, calls an operation member, and blocks in ShowDialog. After the window closes,
 * it checks whether the close came from the operation and, if not, calls a further member on it.
 */
#pragma warning disable 1591

using System;

namespace App.Views {
    
    public sealed partial class WaitMessageWindow : System.Windows.Window {
        
        private WaitMessageWindow()
        {
            InitializeComponent();
        }
        
        internal static void Show(bhs operation, string message)
        {
            var win = Create(message);
            
            // Closing the window from this handler is what ends ShowDialog below.
            EventHandler<ys> handler = (a,b) =>
                                       {
                                           win.Close();
                                       };
            
            // Attached before __n78598752c21094a73f958317 is called, so an event raised during
            // that call still reaches the handler.
            operation.vjw(handler);
            
            operation.__n78598752c21094a73f958317();
            
            win.ShowDialog();

            // Here the outcome is read from the operation through vjp, rather than from a local
            // flag as in the other overloads.
            if (!operation.vjp())
            {
                operation.__n959e86f2a30ef83cca9a7d46();
            }
        }
        
        internal static void Show(aqz operation, string message)
        {
            var win = Create(message);
            
            // Set only by the handler, so it stays false when the window is closed any other way,
            // such as by the user; __n12008844ae76755c5e914c09 is then called.
            bool Continue = false;
            
            EventHandler handler = (a,b) =>
                                       {
                                           Continue = true;
                                           win.Close();
                                           
                                       };
            
            operation.qdu(handler);
                                       
            operation.__n78598752c21094a73f958317();
            
            win.ShowDialog();

            if (!Continue)
            {
                operation.__n12008844ae76755c5e914c09();
            }
        }        
        
        internal static void Show(atj operation, string message)
        {
            var win = Create(message);
            
            bool Continue = false;
                
            EventHandler handler = (a,b) =>
                                       {
                                           Continue = true;
                                           win.Close();
                                           
                                       };
            
            operation.qwv(handler);
                                       
            operation.qxj();
            
            win.ShowDialog();

            if (!Continue)
            {
                operation.qxh();
            }
        }
        
        private static WaitMessageWindow Create(string message)
        {
            // grab the main window
            var mw = System.Windows.Application.Current.MainWindow;
            
            var startWindow = new WaitMessageWindow{Owner = mw};
            
            var win = startWindow;
            
            // if we have a message, set it
            if(!string.IsNullOrEmpty(message))
            {
                win.MessageText.Text = message;                
            }
            
            return win;
        }
        
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            
            // focus the parent
            if (Owner != null) Owner.Focus();
        }
    }
}

#pragma warning restore 1591
