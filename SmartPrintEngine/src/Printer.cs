/*
 * Holds a printer's name, status and default or network flags, and shows as its name.
 */
namespace SmartPrintEngine
{
    public class Printer
    {
        public string Name { get; set; }
        public object Status { get; set; }
        public bool IsDefault { get; set; }
        public bool IsNetwork { get; set; }

        public override string ToString()
        {
            // Returns null while Name is unset.
            return Name;
        }
    }
}
