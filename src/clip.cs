/*
 * Wraps jagged row data in a serializable object and registers a clipboard format under the
 * class's full name, for use with the Windows Forms clipboard.
 */
using System;
using System.Windows.Forms;

namespace Igotrackexplorer
{
    [Serializable()]
    public class clip
    {
        private object[][] rowdata;
        private static DataFormats.Format format;
        static clip()
        {
            // GetFormat registers this name with the system if it is new, giving one shared format
            // id.
            format = DataFormats.GetFormat(typeof(clip).FullName);
        }
        public static DataFormats.Format Format
        {
            get
            {
                return format;
            }
        }

        public clip(object[][] row)
        {
            // A null argument leaves rowdata null.
            if (row != null)
            {
                rowdata = row;
            }
        }

        public object[][] datarow
        {
            get
            {
                return rowdata;
            }
            set
            {
                rowdata = value;
            }
        }
    }
}
