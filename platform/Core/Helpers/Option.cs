/*
 * Holds one autocomplete choice: the text shown, the value selected, and an optional extra data
 * string that defaults to null.
 */
namespace Ellano.Core.Helpers.AutoComplete
{
    public class Option
    {
        public Option(string selectText, string selectValue, string data = null)
        {
            SelectText = selectText;
            SelectValue = selectValue;
            Data = data;
        }

        public string SelectText { get; set; }
        public string SelectValue { get; set; }
        public string Data { get; set; }
    }
}
