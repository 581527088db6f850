// Stand-in for UnityEngine's WWWForm (plain: keeps the fields added, for UnityWebRequest's local handler).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class WWWForm
    {
        internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        public void AddField(string fieldName, string value) => fields[fieldName] = value;
    }
}
