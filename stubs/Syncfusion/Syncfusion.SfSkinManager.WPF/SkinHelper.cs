// Stand-in for Syncfusion's SfSkinManager SkinHelper (not served here): the abstract base that a
// theme assembly derives from to list the pack URIs of its resource dictionaries.
using System.Collections.Generic;

namespace Syncfusion.SfSkinManager
{
    public abstract class SkinHelper
    {
        public virtual List<string> GetDictonaries(string type, string style)
        {
            return new List<string>();
        }

        public virtual List<string> GetDictionaries(string type, string style)
        {
            return new List<string>();
        }
    }
}
