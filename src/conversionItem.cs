/*
 * One row of the conversion list. type picks the conversion, file is the source path, and
 * Converter rewrites status. The constructor takes status before file.
 */
namespace SimPad_Audio_Editor
{
    public class conversionItem
    {
        public string name { get; set; }
        public string size { get; set; }
        public string type { get; set; }
        public string file { get; set; }
        public string status { get; set; }

        public conversionItem(string _name, string _size, string _type, string _status, string _file)
        {
            name = _name;
            size = _size;
            type = _type;
            status = _status;
            file = _file;
        }
    }
}
