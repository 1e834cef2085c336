/*
 * Checks KeyScanner on small inline texts and on a temporary folder tree, asserting exactly which
 * keys come out of C#, Razor and Windows Forms designer sources.
 */
using LocalizationScan;

namespace LocalizationScan.Tests;

public class KeyScannerTests
{
    [Fact]
    public void ScanFolder_CollectsKeysOfSourceFilesOutsideIgnoredFolders()
    {
        // The finally block deletes this fresh folder even when the assertion fails.
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // The expected result has one Hello and no blank key, so HELLO and the whitespace-only
            // key add nothing.
            Write(root, "App/Service.cs", """var a = Localize("Hello"); var b = Localize("HELLO"); var c = Localize("  ");""");
            Write(root, "App/Views/Index.cshtml", """<p>@Localize("Welcome")</p>""");
            Write(root, "App/Form1.Designer.cs", """
                private System.Windows.Forms.Label label1;
                this.label1.Text = "Caption";
                """);
            // Keys in the bin folder, the App.Tests folder and the .txt file must not appear.
            Write(root, "App/bin/Debug/Generated.cs", """Localize("FromBin")""");
            Write(root, "App.Tests/ServiceTests.cs", """Localize("FromTests")""");
            Write(root, "App/notes.txt", """Localize("FromText")""");

            // Ordinal sorting makes the check independent of the order in which ScanFolder returns
            // keys.
            Assert.Equal(new[] { "Caption", "Hello", "Welcome" }, KeyScanner.ScanFolder(root).Order(StringComparer.Ordinal));
        }
        finally
        {
            Directory.Delete(root, recursive: true);
        }
    }

    [Fact]
    public void ExtractKeys_ReadsRegularAndVerbatimLiteralsOutsideComments()
    {
        // The expected first key holds a real line break, while the verbatim one keeps its
        // backslash and turns doubled quotes into one.
        var code = """
            Localize("Line\nTwo", arg);
            Localize(@"Say ""hi"" \n");
            // Localize("LineComment")
            /* Localize("BlockComment") */
            """;

        Assert.Equal(new[] { "Line\nTwo", "Say \"hi\" \\n" }, KeyScanner.ExtractKeys(code));
    }

    [Fact]
    public void ExtractKeys_InRazorBlanksMarkupCommentsOnly()
    {
        var markup = """
            @* @Localize("RazorComment") *@
            <!-- @Localize("HtmlComment") -->
            @{ // Localize("CodeComment")
            }
            <p>@Localize("Shown")</p>
            """;

        // Only Razor and HTML comments are blanked, so a C# line comment inside a code block still
        // yields CodeComment.
        Assert.Equal(new[] { "CodeComment", "Shown" }, KeyScanner.ExtractKeys(markup, isRazor: true));
        // The comment text vanishes but its two line breaks stay.
        Assert.Equal("a\n\nb", KeyScanner.StripRazorComments("a@* one\ntwo\n *@b"));
    }

    [Fact]
    public void ExtractDesignerKeys_ReadsCaptionOfDeclaredControl()
    {
        var designer = """
            private System.Windows.Forms.Button saveButton;
            this.saveButton.Text = "Save \"all\"";
            this.Text = "Orders";
            """;

        // Escaped quotes are decoded, the form's own this.Text counts, and keys keep source order.
        Assert.Equal(new[] { "Save \"all\"", "Orders" }, KeyScanner.ExtractDesignerKeys(designer));
    }

    [Fact]
    public void ExtractDesignerKeys_KeepsOnlyCaptionsOfTheRightOwnerTypeThatAreTranslatable()
    {
        var designer = """
            private System.Windows.Forms.TextBox nameBox;
            private Label countLabel;
            private Panel panel1;
            this.nameBox.PlaceholderText = "Your name";
            this.nameBox.Text = "Typed";
            this.countLabel.PlaceholderText = "Wrong type";
            this.panel1.Text = "Not a caption";
            this.missing.Text = "Undeclared";
            Text = "Main window";
            PlaceholderText = "Unqualified hint";
            this.countLabel.Text = "0";
            this.countLabel.Text = "...";
            this.countLabel.Text = "-";
            this.countLabel.Text = " ";
            """;

        // The Label texts with no letter are dropped, and the undeclared field yields nothing.
        Assert.Equal(new[] { "Your name", "Main window" }, KeyScanner.ExtractDesignerKeys(designer));
    }

    [Fact]
    public void StripComments_LeavesEveryLiteralKindWholeAndKeepsLineBreaks()
    {
        var code = """"
            a = "x // \" /* y";// gone
            b = @"C:\ "" // z\";/* gone
            still gone */
            c = """raw " // w"""; d = '"'; e = '\'';// gone
            """";
        var expected = """"
            a = "x // \" /* y";
            b = @"C:\ "" // z\";

            c = """raw " // w"""; d = '"'; e = '\'';
            """";

        // Comment markers inside every literal kind stay, and the multi-line block comment leaves
        // an empty line.
        Assert.Equal(expected, KeyScanner.StripComments(code));
    }

    private static void Write(string root, string relativePath, string content)
    {
        var path = Path.Combine(root, relativePath);
        // File.WriteAllText needs the parent folders to exist.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }
}
