/*
 * Tests check the HTML, Word and file-name output of ReportDocument, using one A4 layout whose
 * bottom margin has a fractional part.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Globalization;

namespace Mitenia.Sdk.Reporting.Tests;

public sealed class ReportDocumentTests
{
    /// <summary>
    /// The 12.5 mm bottom margin exposes a decimal comma in the HTML and rounding in the Word
    /// margins.
    /// </summary>
    private static readonly PageLayout A4 = new(210, 297, Top: 20, Right: 15, Bottom: 12.5, Left: 15);

    [Fact]
    public void Html_EncodesTextAndWritesPageRuleInInvariantCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under fr-FR, 12.5 would format as "12,5"; the finally block restores the previous
        // culture for other tests.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            var html = new ReportDocument("Note <1>", A4, "Dupont & fils").Html;

            Assert.Contains("<meta charset=\"utf-8\">", html.Html);
            Assert.Contains("<title>Note &lt;1&gt;</title>", html.Html);
            Assert.Contains("<h1>Note &lt;1&gt;</h1>", html.Html);
            Assert.Contains("<p>Dupont &amp; fils</p>", html.Html);
            Assert.Contains("size: 210mm 297mm; margin: 20mm 15mm 12.5mm 15mm;", html.Html);
            Assert.Equal(A4, html.Layout);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Docx_HoldsTextPageSizeAndMargins()
    {
        var document = new ReportDocument("Relevé", A4, "Premier", "Second");

        using var word = WordprocessingDocument.Open(new MemoryStream(document.Docx), false);
        var body = word.MainDocumentPart!.Document!.Body!;
        Assert.Equal(["Relevé", "Premier", "Second"], body.Elements<Paragraph>().Select(p => p.InnerText));
        var section = body.GetFirstChild<SectionProperties>()!;
        var size = section.GetFirstChild<PageSize>()!;
        // 210 / 25.4 × 1440 = 11905.5 rounds to 11906; 297 mm gives 16837.8, so 16838.
        Assert.Equal((11906u, 16838u), (size.Width!.Value, size.Height!.Value));
        var margin = section.GetFirstChild<PageMargin>()!;
        // 20 mm → 1133.9 → 1134, 15 mm → 850.4 → 850, 12.5 mm → 708.7 → 709; Top and Bottom are
        // int, Right and Left uint.
        Assert.Equal((1134, 850u, 709, 850u),
            (margin.Top!.Value, margin.Right!.Value, margin.Bottom!.Value, margin.Left!.Value));
    }

    [Fact]
    public void FileName_StaysInItsFolder()
    {
        var folder = Path.GetTempPath();
        // The "/" in the title must become "_", or the file would land in a subfolder.
        var path = Path.Combine(folder, new ReportDocument("Relevé 2026/12", A4).FileName("pdf"));

        Assert.Equal(Path.GetFullPath(folder), Path.GetDirectoryName(path) + Path.DirectorySeparatorChar);
        Assert.EndsWith(".pdf", path);
    }
}
