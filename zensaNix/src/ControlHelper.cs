using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace zensaNix {
    public static class ControlHelper {
        /// <summary>
        /// Capture screen area covered by specified <see cref="Visual"/> (and its descendants).
        /// </summary>
        /// <param name="target">Control whose descendants are to be captured</param>
        public static BitmapSource CaptureScreen(Visual target) {
            if (target == null) {
                return null;
            }

            // Get size of the area to capture
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            if (bounds.IsEmpty) {
                return null;
            }

            // Get dimensions in pixels
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                (int)bounds.Width,
                (int)bounds.Height,
                96, 96,     // WPF DIP resolution
                PixelFormats.Pbgra32);

            // Render in memory
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen()) {
                // Drawing through a VisualBrush captures the target without its own offset within
                // its parent.
                VisualBrush vb = new VisualBrush(target);
                ctx.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
            }

            rtb.Render(dv);

            return rtb;
        }
        /// <summary>
        /// Подписывает обработчик на изменение значения зависимого свойства.
        /// </summary>
        /// <param name="o">Зависимый объект.</param>
        /// <param name="p">Зависимое свойство.</param>
        /// <param name="handler">Функция-обработчик.</param>
        public static void AddPropertyValueChangedHandler(DependencyObject o, DependencyProperty p, EventHandler handler) {
            // The descriptor keeps the object and handler referenced until
            // RemovePropertyValueChangedHandler is called, so every add needs a matching remove.
            DependencyPropertyDescriptor.FromProperty(p, o.GetType()).AddValueChanged(o, handler);
        }

        /// <summary>
        /// Отписывает обработчик изменения значения зависимого свойства.
        /// </summary>
        /// <param name="o">Зависимый объект.</param>
        /// <param name="p">Зависимое свойство.</param>
        /// <param name="handler">Функция-обработчик.</param>
        public static void RemovePropertyValueChangedHandler(DependencyObject o, DependencyProperty p, EventHandler handler) {
            DependencyPropertyDescriptor.FromProperty(p, o.GetType()).RemoveValueChanged(o, handler);
        }

        /// <summary>
        /// Поиск предка логического дерева.
        /// </summary>
        /// <typeparam name="T">Тип предка.</typeparam>
        /// <param name="o">Объект, с которого начинается поиск.</param>
        /// <returns>Предок.</returns>
        public static T FindLogicalAncestor<T>(this DependencyObject o) where T : DependencyObject {
            // The search starts at the parent, so o itself is never returned even if it is a T.
            // Returns null when no ancestor matches.
            do {
                o = LogicalTreeHelper.GetParent(o);
            } while (o != null && !(o is T));

            return o as T;
        }

        /// <summary>
        /// Поиск предка в визуальном дереве.
        /// </summary>
        /// <typeparam name="T">Тип предка.</typeparam>
        /// <param name="o">Объект, с которого начинается поиск.</param>
        /// <returns>Предок.</returns>
        public static T FindVisualAncestor<T>(this DependencyObject o) where T : DependencyObject {
            // VisualTreeHelper.GetParent throws for objects that are neither Visual nor Visual3D.
            // As in the logical search, o itself is skipped.
            do {
                o = VisualTreeHelper.GetParent(o);
            } while (o != null && !(o is T));

            return o as T;
        }

        /// <summary>
        /// Рекурсивно итерирует визуальное дерево <see
        /// cref="DependencyObject"/>, возвращая все объекты, преобразуемые к
        /// типу <see typeparamref="T"/>, затем углубляется вволь ветвей
        /// дерева и рекурсивно вызывает себя для дочерних.
        /// </summary>
        /// <typeparam name="T">Тип дочернего объекта.</typeparam>
        /// <param name="o">Проверяемый объект.</param>
        /// <returns>Перечисленные объекты.</returns>
        public static IEnumerable<T> EnumerateVisualDescendants<T>(this DependencyObject o) where T : DependencyObject {

            // Yields all direct children of type T first, then descends into each child in turn. o
            // itself is never yielded. children is a lazy query, so GetChild runs again for the
            // second loop.
            int count = VisualTreeHelper.GetChildrenCount(o);
            IEnumerable<DependencyObject> children = Enumerable.Range(0, count).Select(i => VisualTreeHelper.GetChild(o, i));
            foreach (T row in children.OfType<T>()) {
                yield return row;
            }

            foreach (T descendant in children.SelectMany(c => c.EnumerateVisualDescendants<T>())) {
                yield return descendant;
            }
        }

        /// <summary>
        /// Whether the current process is running in Visual Studio Designer.
        /// </summary>
        /// <param name="o">Любой объект (вроде как для того, чтобы был это метод расширения.</param>
        /// <returns>Inside VSDesigner.</returns>
        public static bool IsInDesignMode(this DependencyObject o) {
            return DesignerProperties.GetIsInDesignMode(o);
        }

        /// <summary>
        /// Checks if the <see cref="DependencyObject"/> has a validation error,
        /// either directly or by checking its children.
        /// </summary>
        /// <param name="o">Любой объект (вроде как для того, чтобы был это метод расширения.</param>
        /// <param name="checkChildren">Specifies whether we should recursively check children too if
        /// the validation error is not set directly.</param>
        /// <returns>There's a validation error.</returns>
        public static bool HasValidationError(this DependencyObject o, bool checkChildren = true) {
            if (Validation.GetHasError(o)) {
                return true;
            }

            if (checkChildren) {
                // Logical children can include strings and other non-DependencyObject content,
                // which OfType skips. Any stops at the first error found.
                return LogicalTreeHelper.GetChildren(o).OfType<DependencyObject>().Any(c => c.HasValidationError(true));
            }

            return false;
        }

        /// <summary>
        /// Enumerates all windows of the application.
        /// </summary>
        /// <param name="app">Приложуха.</param>
        /// <returns>Set of windows.</returns>
        public static IEnumerable<Window> GetAllWindows(this Application app) {
            return app.Windows.OfType<Window>();
        }

        /// <summary>
        /// Returns the currently active window, it it exists.
        /// </summary>
        /// <param name="app">Приложуха.</param>
        /// <returns>The active window.</returns>
        public static Window GetActiveWindow(this Application app) {
            // Null when no window of this application is active, for example while another
            // application has focus.
            return app.GetAllWindows().Where((Window w) => w.IsActive).FirstOrDefault();
        }
    }
}
