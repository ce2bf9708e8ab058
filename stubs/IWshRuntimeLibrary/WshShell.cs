// Stand-in for Windows Script Host's COM class WshShell; there is no COM here. CreateShortcut gives
// a shortcut whose Save writes a plain text file at its path with its target, icon and window style.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            public Shortcut(string fullName)
            {
                FullName = fullName;
            }

            public string FullName { get; private set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }
            public int WindowStyle { get; set; }

            public void Save()
            {
                File.WriteAllText(FullName, string.Format("[Shortcut]\nTargetPath={0}\nIconLocation={1}\nWindowStyle={2}\n",
                    TargetPath, IconLocation, WindowStyle));
            }
        }
    }
}
