// Stand-in for Simple File Browser (plain: no dialog opens, a load dialog ends at once without success).
using System.Collections;

namespace SimpleFileBrowser
{
    public static partial class FileBrowser
    {
        public enum PickMode { Files }

        public partial class Filter
        {
            readonly string name;
            readonly string[] extensions;
            public Filter(string name, params string[] extensions) { this.name = name; this.extensions = extensions; }
        }

        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) { }

        public static IEnumerator WaitForLoadDialog(PickMode pickMode, bool allowMultiSelection = false, string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            Success = false;
            Result = null;
            yield break;
        }
    }
}
