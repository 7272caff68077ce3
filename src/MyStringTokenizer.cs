/*
 * Stores a delimiter set and a mode chosen by the constructor, with getters for the delimiter and
 * the remainder; the input text is kept as remainder in only one case. The delimiter defaults to
 * space, tab, newline, carriage return and form feed.
 */
using TormeNia;

namespace TormeNia.Main
{
    public class MyStringTokenizer
    {
        public const int NO_RETURN_DELIMS = 0x0000000;
        public const int RETURN_DELIMS = 0x0000001;
        public const int NO_CONSECUTIVE_DELIMS = 0x0000002;
        public int mode { get; set; }
        protected int iMode = 2;
        protected string iDelimiter = " \t\n\r\f";
        protected string iRemainder = "";

        public MyStringTokenizer(string str)
        {
            this.mode = MyStringTokenizer.NO_RETURN_DELIMS;
        }

        public MyStringTokenizer(string str, string delim)
        {
            this.mode = MyStringTokenizer.NO_RETURN_DELIMS;
            this.setDelimiter(delim);
        }

        public MyStringTokenizer(string str, string delim, bool returnDelims)
        {
            if (returnDelims)
            {
                this.mode = MyStringTokenizer.RETURN_DELIMS;
            }
            else
            {
                this.mode = MyStringTokenizer.NO_RETURN_DELIMS;
            }
            this.setDelimiter(delim);
        }

        /// <summary>
        /// Returns early for modes 0 and 1, so only NO_CONSECUTIVE_DELIMS or a value outside the
        /// three constants stores str as the remainder; the other constructors never store it and
        /// leave the remainder "".
        /// </summary>
        public MyStringTokenizer(string str, string delim, int mode)
        {
            this.mode = mode;
            setDelimiter(delim);
            switch (mode)
            {
                case NO_RETURN_DELIMS:
                    return;
                case RETURN_DELIMS:
                    return;
                case NO_CONSECUTIVE_DELIMS:
                    break;
            }
            this.myInit(str);
        }

        private void myInit(string str)
        {
            this.setRemainder(str);
        }

        protected void setDelimiter(string delim)
        {
            this.iDelimiter = delim;
        }

        public string getDelimiter()
        {
            return (this.iDelimiter);
        }

        protected void setRemainder(string str)
        {
            this.iRemainder = str;
        }

        public string getRemainder()
        {
            return (this.iRemainder);
        }

        /// <summary>
        /// Builds one tokenizer in NO_CONSECUTIVE_DELIMS mode with a tab delimiter and discards it.
        /// </summary>
        public static void main(string[] a)
        {
            new MyStringTokenizer("a\tb\tc\td", "\t", MyStringTokenizer.NO_CONSECUTIVE_DELIMS);
        }
    }
}
