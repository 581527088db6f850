// Stand-in for Simple File Browser (plain: no dialog opens; a load dialog ends at once, with the file the host chose for it,
// see StandIn.FileDialog, or else without success).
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
            var chosen = StandIn.FileDialog.Take();
            Success = chosen != null;
            Result = Success ? new[] { chosen } : null;
            yield break;
        }
    }
}

namespace StandIn
{
    // The host's part: the file the next load dialog returns, once (none chosen: the dialog ends without a file).
    public static class FileDialog
    {
        static string chosen;

        public static void Choose(string path) => chosen = path;

        internal static string Take()
        {
            var path = chosen;
            chosen = null;
            return path;
        }
    }
}
