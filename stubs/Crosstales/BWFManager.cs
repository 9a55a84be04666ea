// Stand-in for the Crosstales Bad Word Filter (Crosstales.BWF.BWFManager): checks text against the word list BadWords.txt.
using System;
using System.IO;
using System.Linq;
using Crosstales.BWF.Model;

namespace Crosstales.BWF.Model {
    [Flags]
    public enum ManagerMask { None = 0, BadWord = 1 }
}

namespace Crosstales.BWF {
    public static class BWFManager {
        static string[] _badWords;

        /// <summary>True when a listed word appears in the text, case-insensitive, alone or inside a run of letters.</summary>
        public static bool Contains(string text, ManagerMask mask = ManagerMask.BadWord) {
            if (string.IsNullOrEmpty(text) || (mask & ManagerMask.BadWord) == 0) return false;
            if (_badWords == null)
                using (var reader = new StreamReader(typeof(BWFManager).Assembly.GetManifestResourceStream("BadWords.txt")))
                    _badWords = reader.ReadToEnd().Split('\n').Select(w => w.Trim()).Where(w => w.Length > 0).ToArray();
            return _badWords.Any(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
