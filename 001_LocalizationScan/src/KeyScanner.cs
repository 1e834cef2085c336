using System.Text;
using System.Text.RegularExpressions;

namespace LocalizationScan
{
    /// <summary>
    /// Extracts localizable string keys from C# (*.cs) and Razor (*.cshtml, *.razor) source.
    /// </summary>
    public static partial class KeyScanner
    {
        #region Captures the literal in an *Localize(...)* call, with or without verbatim prefix.

        [GeneratedRegex(@"\bLocalize\(\s*""((?:[^""\\]|\\.)*)""\s*[,)]", RegexOptions.Singleline)]
        private static partial Regex RegularString();

        [GeneratedRegex("""\bLocalize\(\s*@"((?:[^"]|"")*)"\s*[,)]""", RegexOptions.Singleline)]
        private static partial Regex VerbatimString();

        #endregion

        #region Control fields and the caption / placeholder assignments made in designer files.

        private static readonly HashSet<string> _textControls = new(StringComparer.Ordinal)
        {
            "Label", "LinkLabel", "Button", "CheckBox", "RadioButton", "GroupBox",
            "TabPage", "ColumnHeader",
            "ToolStripMenuItem", "ToolStripLabel", "ToolStripButton", "ToolStripStatusLabel",
            "ToolStripDropDownButton", "ToolStripSplitButton",
        };

        [GeneratedRegex(@"private\s+(?:[\w.]+\.)?(\w+)\s+(\w+)\s*;")]
        private static partial Regex ControlField();

        /// <summary>
        /// Matches both plain assignments (Text = "..."; or this.Text = "...";) and the member-access
        /// form (this.name.Text = "...";).
        /// </summary>
        [GeneratedRegex(@"^\s*(?:this\.)?(?:(\w+)\.)?(Text|PlaceholderText)\s*=\s*""((?:[^""\\]|\\.)*)""\s*;", RegexOptions.Multiline)]
        private static partial Regex TextAssignment();

        /// <summary>
        /// Yields the translatable keys assigned in a Designer.cs source.
        /// </summary>
        public static IEnumerable<string> ExtractDesignerKeys(string designerCode)
        {
            var typeByControl = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (Match match in ControlField().Matches(designerCode))
            {
                // A later declaration of the same field name overwrites the earlier one. The type
                // is the last dotted segment, so "System.Windows.Forms.Label" maps to "Label".
                typeByControl[match.Groups[2].Value] = match.Groups[1].Value;
            }

            foreach (Match match in TextAssignment().Matches(designerCode))
            {
                var owner = match.Groups[1].Value;
                var property = match.Groups[2].Value;
                // Designer literals are regular C# strings, so escapes like \n or \" are decoded
                // before the key is tested.
                var value = UnescapeLiteral(match.Groups[3].Value);

                // The form's own assignment (Text = or this.Text =) counts only for Text. A qualified
                // one counts only when the owner was declared as a field: PlaceholderText requires
                // TextBox, while Text requires one of the caption control types. Owners not declared
                // in the same file never count.
                var translatable = owner.Length == 0
                    ? property == "Text"
                    : typeByControl.TryGetValue(owner, out var type)
                        && (property == "PlaceholderText" ? type == "TextBox" : _textControls.Contains(type));

                if (translatable && NTDLS.Localization.Phrases.IsTranslatable(value))
                {
                    yield return value;
                }
            }
        }

        #endregion

        #region Razor comments are blanked out rather than removed so line numbers
        // remain aligned with the source file.

        [GeneratedRegex(@"@\*.*?\*@|<!--.*?-->", RegexOptions.Singleline)]
        private static partial Regex RazorComments();

        /// <summary>
        /// Replaces any Razor or HTML comments in markup with the newlines they contained.
        /// </summary>
        public static string StripRazorComments(string markup)
        {
            // Each comment becomes one '\n' per line break it spanned, so a three-line comment
            // becomes "\n\n".
            return RazorComments().Replace(markup, m => new string('\n', m.Value.Count(c => c == '\n')));
        }

        #endregion

        #region Code comment strippers

        /// <summary>
        /// Removes line and block comments from C# code, leaving string and character literals intact.
        /// </summary>
        public static string StripComments(string code)
        {
            var result = new StringBuilder(code.Length);

            for (var i = 0; i < code.Length; i++)
            {
                var current = code[i];

                if (current == '/' && i + 1 < code.Length && code[i + 1] == '/')
                {
                    while (i < code.Length && code[i] != '\n') i++;
                    // Step back so the loop's increment lands on the '\n', which is then copied by
                    // the final else; line breaks survive, so later line positions stay the same.
                    i--;
                }
                else if (current == '/' && i + 1 < code.Length && code[i + 1] == '*')
                {
                    i += 2;
                    while (i + 1 < code.Length && !(code[i] == '*' && code[i + 1] == '/'))
                    {
                        if (code[i] == '\n') result.Append('\n');
                        i++;
                    }
                    // Jump past the closing "/" as well. An unterminated block comment consumes
                    // the rest of the input and keeps only its newlines.
                    i++;
                }
                else if (current == '"' && i + 2 < code.Length && code[i + 1] == '"' && code[i + 2] == '"')
                {
                    // Raw string literal: copied through verbatim, no escape handling at all as
                    // quotes are allowed in it.
                    var quotes = 0;
                    while (i + quotes < code.Length && code[i + quotes] == '"') quotes++;
                    var terminator = new string('"', quotes);
                    // Search for the closing run only after the opening run, which has the same
                    // length; an unterminated raw literal is copied to the end of the input.
                    var end = code.IndexOf(terminator, i + quotes, StringComparison.Ordinal);
                    var copyTo = end < 0 ? code.Length : end + quotes;
                    result.Append(code, i, copyTo - i);
                    i = copyTo - 1;
                }
                else if (current == '"')
                {
                    // A quote preceded by "@" or "@$" opens a verbatim string, where backslash is
                    // an ordinary character and "" is an embedded quote. "$@" is not recognised
                    // here and is read as a regular string.
                    var verbatim = i > 0 && (code[i - 1] == '@' || (i > 1 && code[i - 2] == '@' && code[i - 1] == '$'));
                    result.Append(current);
                    i++;
                    while (i < code.Length)
                    {
                        result.Append(code[i]);
                        if (verbatim)
                        {
                            if (code[i] == '"')
                            {
                                // A doubled quote inside a verbatim string is an escaped quote,
                                // not the end, so both are copied and scanning continues.
                                if (i + 1 < code.Length && code[i + 1] == '"')
                                {
                                    result.Append('"');
                                    i += 2;
                                    continue;
                                }
                                break;
                            }
                        }
                        else if (code[i] == '\\' && i + 1 < code.Length)
                        {
                            // Copy the escaped character with its backslash so an escaped quote or
                            // backslash cannot end the literal early.
                            result.Append(code[i + 1]);
                            i += 2;
                            continue;
                        }
                        else if (code[i] == '"')
                        {
                            break;
                        }
                        i++;
                    }
                }
                else if (current == '\'')
                {
                    result.Append(current);
                    i++;
                    while (i < code.Length)
                    {
                        result.Append(code[i]);
                        if (code[i] == '\\' && i + 1 < code.Length)
                        {
                            result.Append(code[i + 1]);
                            i += 2;
                            continue;
                        }
                        if (code[i] == '\'') break;
                        i++;
                    }
                }
                else
                {
                    result.Append(current);
                }
            }

            return result.ToString();
        }

        #endregion

        /// <summary>
        /// Yields the localizable keys present in a source of C# or Razor code.
        /// </summary>
        public static IEnumerable<string> ExtractKeys(string sourceCode, bool isRazor = false)
        {
            // Comments are stripped before matching so Localize calls inside comments are not
            // collected. Razor files only lose markup comments, so C# comments inside code blocks
            // still count.
            sourceCode = isRazor ? StripRazorComments(sourceCode) : StripComments(sourceCode);

            foreach (Match match in RegularString().Matches(sourceCode))
            {
                yield return UnescapeLiteral(match.Groups[1].Value);
            }

            foreach (Match match in VerbatimString().Matches(sourceCode))
            {
                // Verbatim keys use "" for a quote and have no backslash escapes, so only the
                // doubled quotes are collapsed.
                yield return match.Groups[1].Value.Replace("\"\"", "\"");
            }
        }

        [GeneratedRegex(@"\\(?:x([0-9A-Fa-f]{1,4})|U([0-9A-Fa-f]{8})|.)", RegexOptions.Singleline)]
        private static partial Regex CSharpEscape();

        /// <summary>
        /// Decodes the escapes of a regular C# literal. C# reads \x with one to four hex digits and has
        /// \U with eight, which Regex.Unescape does not, so those become \u escapes first.
        /// </summary>
        private static string UnescapeLiteral(string literal)
        {
            return Regex.Unescape(CSharpEscape().Replace(literal, m =>
                m.Groups[1].Success ? $@"\u{Convert.ToInt32(m.Groups[1].Value, 16):X4}"
                : m.Groups[2].Success ? string.Concat(char.ConvertFromUtf32(Convert.ToInt32(m.Groups[2].Value, 16)).Select(c => $@"\u{(int)c:X4}"))
                : m.Value));
        }

        #region Files to scan

        private static readonly string[] _ignoredFolders =
        [
            "bin", "obj", ".git", ".vs", ".idea", "packages", "node_modules", "TestResults", "Tests", "LocalizationScan", "Translations", "publish"
        ];

        private static readonly string[] _sourceExtensions = [".cs", ".cshtml", ".razor"];

        /// <summary>
        /// Yields every file eligible for localization scanning.
        /// </summary>
        public static IEnumerable<string> FindSourceFiles(string rootPath)
        {
            var root = Path.GetFullPath(rootPath);

            // Every file under the root is enumerated, including those under ignored folders; the
            // filtering happens afterwards.
            return Directory.EnumerateFiles(root, "*.*", SearchOption.AllDirectories)
                .Where(file => _sourceExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                .Where(file => !Path.GetRelativePath(root, file)
                    .Split(Path.DirectorySeparatorChar)
                    .SkipLast(1)
                    .Any(folder => _ignoredFolders.Contains(folder, StringComparer.OrdinalIgnoreCase)
                        || folder.EndsWith(".Tests", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Returns every possible key known in a folder of code.
        /// </summary>
        public static HashSet<string> ScanFolder(string rootPath)
        {
            // Keys that differ only by case are merged; the spelling seen first is kept.
            var keys = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var file in FindSourceFiles(rootPath))
            {
                var code = File.ReadAllText(file);
                // Anything not ending in .cs is treated as Razor, given the extensions
                // FindSourceFiles allows.
                foreach (var key in ExtractKeys(code, isRazor: !file.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)))
                {
                    // Blank and whitespace-only keys are dropped here; designer keys are filtered
                    // by Phrases.IsTranslatable instead.
                    if (!string.IsNullOrWhiteSpace(key)) keys.Add(key);
                }

                // Designer files assign control texts directly rather than through Localize().
                if (file.EndsWith(".designer.cs", StringComparison.OrdinalIgnoreCase))
                {
                    // Designer files are also scanned as ordinary C# above, so their Localize
                    // calls count too.
                    foreach (var key in ExtractDesignerKeys(code))
                    {
                        keys.Add(key);
                    }
                }
            }

            return keys;
        }

        #endregion
    }
}
