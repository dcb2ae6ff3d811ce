/*
 * A mutable title and value pair with a parameterless constructor. Neither property is validated,
 * so both start null and can be set to anything.
 */
namespace Syretec.PaD.Domain
{
    public class R2Profile
    {
        private string _title;
        private string _value;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public R2Profile()
        {

        }
    }
}
