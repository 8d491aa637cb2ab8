/*
 * Subscribes actions to property-change notifications filtered by property name, and returns the
 * handlers so that off can remove them later; bind also runs the action once straight away.
 */
using System;
using System.ComponentModel;

namespace CALTADEX.Kit
{
    public static class TLEXT_INotifyPropertyChanged
    {
        public static PropertyChangedEventHandler on(this INotifyPropertyChanged self, string propertyName, Action action)
        {
            PropertyChangedEventHandler handler = (_, e) =>
            {
                // Only notifications naming this exact property run the action, and the ==
                // comparison is case-sensitive.
                if (e.PropertyName == propertyName)
                    action();
            };

            self.PropertyChanged += handler;
            return handler;
        }

        public static PropertyChangedEventHandler[] on(this INotifyPropertyChanged self, string[] propertyNames, Action action)
        {
            // Each name gets its own subscribed handler, and all of them are returned so off can
            // detach them.
            return propertyNames.map((n) => self.on(n, action));
        }

        public static PropertyChangedEventHandler bind(this INotifyPropertyChanged self, string propertyName, Action action)
        {
            var h = self.on(propertyName, action);
            // Runs the action once after subscribing, so anything that depends on the property is
            // set up before the first change arrives.
            action();
            return h;
        }

        public static PropertyChangedEventHandler[] bind(this INotifyPropertyChanged self, System.Collections.Generic.IEnumerable<string> propertyNames, Action action)
        {
            var h = propertyNames.map((n) => self.on(n, action)).array();
            action();
            return h;
        }

        public static void off(this INotifyPropertyChanged self, PropertyChangedEventHandler h)
        {
            self.PropertyChanged -= h;
        }

        public static void off(this INotifyPropertyChanged self, System.Collections.Generic.IEnumerable<PropertyChangedEventHandler> h)
        {
            foreach (var handler in h)
                self.off(handler);
        }
    }
}
