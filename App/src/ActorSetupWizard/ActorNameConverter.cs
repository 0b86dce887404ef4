using System;
using System.Globalization;
using System.Windows.Data;

namespace ActorSetupWizard {
    internal sealed class ActorNameConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var actor = (ActorInfo) value;

            if (actor != null) {
                return actor.IsAvailable() ? actor.Name : (ResourceStrings4.GetString(-1721273389) + actor.Name + ResourceStrings4.GetString(-1721321744));
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
