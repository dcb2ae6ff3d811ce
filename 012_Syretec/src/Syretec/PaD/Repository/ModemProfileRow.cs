/*
 * Plain mutable data holder for one modem profile: an integer id, a comment and two command
 * strings, each exposed through a get/set property over a private field with no checks on the
 * values.
 */
namespace Syretec.PaD.Repository {
    public class ModemProfileRow {
        private int _id;
        private string _comment;
        private string _command1;
        private string _command2;

        public int Id {
            get { return this._id; }
            set { this._id = value; }
        }

        public string Comment {
            get { return this._comment; }
            set { this._comment = value; }
        }

        public string Command1 {
            get { return this._command1; }
            set { this._command1 = value; }
        }

        public string Command2 {
            get { return this._command2; }
            set { this._command2 = value; }
        }
    }
}
