using AppCommon;

namespace AppWindows
{
    /// <summary>
    /// Gives XAML the texts of <see cref="StringProvider"/> by key, as an indexer that bindings can
    /// read: <c>{Binding Source={StaticResource StringProvider}, Path=[SomeKey]}</c>.
    /// </summary>
    public class StringProviderResource
    {
        /// <summary>Gets the text of <paramref name="key"/>, or null when there is none.</summary>
        public string this[string key] => StringProvider.LoadString(key);
    }
}
