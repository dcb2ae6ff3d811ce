/*
 * An integer value paired with a text; the parameterless constructor leaves Value at 0 and Text
 * null.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class ValueText
    {
        public ValueText()
        {

        }

        public ValueText(int value, string text)
        {
            Value = value;
            Text = text;
        }
        public int Value { get; set; }
        public string Text { get; set; }
    }
}
