/*
 * Wraps WPF clipboard reads and writes in retry loops: each method tries up to MAX_ATTEMPTS times,
 * ignores any exception, and reports the outcome as a bool instead of throwing.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace zensaNix {
  public static class ClipboardHelper {
    private const int MAX_ATTEMPTS = 3;

    /// <summary>
    /// Returns true on the first read that does not throw, even if the text is empty; the
    /// plain-text format is tried only when the Unicode read gives null or empty.
    /// </summary>
    public static bool TryGetText(out string text) {
      for (int i = 0; i < MAX_ATTEMPTS; i++) {
        try {
          text = Clipboard.GetText(TextDataFormat.UnicodeText);
          if (string.IsNullOrEmpty(text)) {
            text = Clipboard.GetText(TextDataFormat.Text);
          }

          return true;
        } catch (Exception) {
        }
      }

      // Reached only after every attempt threw.
      text = null;
      return false;
    }

    public static bool TrySetText(string text) {
      for (int i = 0; i < MAX_ATTEMPTS; i++) {
        try {
          Clipboard.SetText(text);
          return true;
        } catch (Exception) {
        }
      }

      return false;
    }

    public static bool TrySetImage(BitmapSource image) {
      for (int i = 0; i < MAX_ATTEMPTS; i++) {
        try {
          Clipboard.SetImage(image);
          return true;
        } catch (Exception) {
        }
      }

      return false;
    }

    public static bool TryGetCustomData<T>(out T data) {
      for (int i = 0; i < MAX_ATTEMPTS; i++) {
        try {
          var dataObject = Clipboard.GetDataObject();
          if (dataObject != null && dataObject.GetDataPresent(typeof(T))) {
            data = (T)dataObject.GetData(typeof(T));
            return true;
          }

          // A read that finds no data of type T still returns true with default(T), so true means
          // the clipboard was reachable, not that data was found.
          data = default(T);
          return true;
        } catch (Exception) {
        }
      }

      data = default(T);
      return false;
    }

    public static bool TryGetCustomData<T>(this IDataObject dataObject, out T data) {
      for (int i = 0; i < MAX_ATTEMPTS; i++) {
        try {
          // A null dataObject also yields true with default(T).
          if (dataObject != null && dataObject.GetDataPresent(typeof(T))) {
            data = (T)dataObject.GetData(typeof(T));
            return true;
          }

          data = default(T);
          return true;
        } catch (Exception) {
        }
      }

      data = default(T);
      return false;
    }

    public static bool TrySetCustomData<T>(T data) {
      for (int i = 0; i < MAX_ATTEMPTS; i++) {
        try {
          // Passing true keeps the data on the clipboard after the application exits.
          Clipboard.SetDataObject(data, true);
          return true;
        } catch (Exception) {
        }
      }

      return false;
    }

  }   
}
