namespace TormeNia.Main
{
    /// <summary>
    /// Key/value item of a ComboBox; the pages bind "_Key" as SelectedValuePath and "_Value" as
    /// DisplayMemberPath.
    /// </summary>
    public class ComboBoxPairs
    {
        public string _Key { get; set; }
        public string _Value { get; set; }

        public ComboBoxPairs(string key, string value)
        {
            _Key = key;
            _Value = value;
        }
    }
}
