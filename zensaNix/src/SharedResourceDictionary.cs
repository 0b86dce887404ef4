namespace zensaNix
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// A resource dictionary that loads each source only once: every later dictionary with the same
    /// source merges the dictionary already loaded instead of loading it again.
    /// </summary>
    public class SharedResourceDictionary : ResourceDictionary
    {
        private static readonly Dictionary<Uri, ResourceDictionary> loadedDictionaries = new Dictionary<Uri, ResourceDictionary>();

        private Uri source;

        public new Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                ResourceDictionary dictionary;
                if (!loadedDictionaries.TryGetValue(value, out dictionary))
                {
                    dictionary = new ResourceDictionary { Source = value };
                    loadedDictionaries.Add(value, dictionary);
                }

                MergedDictionaries.Add(dictionary);
            }
        }
    }
}
