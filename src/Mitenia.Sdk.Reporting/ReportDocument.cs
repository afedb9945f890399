using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Mitenia.Sdk.Reporting.Html;
using System.Net;
using System.Text;

namespace Mitenia.Sdk.Reporting;

/// <summary>
/// Document déjà composé : un titre, une mise en page et ses paragraphes.
/// Rien n'y est ajouté ensuite.
/// </summary>
/// <example>
/// <code>
/// var document = new ReportDocument("Relevé", layout, "Premier paragraphe.", "Second paragraphe.");
/// </code>
/// </example>
public sealed class ReportDocument
{
    /// <summary>Un pouce, en millimètres.</summary>
    private const double MmPerInch = 25.4;

    private readonly PageLayout _layout;
    private readonly string[] _paragraphs;

    public ReportDocument(string title, PageLayout layout, params string[] paragraphs)
    {
        Title = title;
        _layout = layout;
        _paragraphs = paragraphs;
    }

    /// <summary>Titre du document.</summary>
    public string Title { get; }

    /// <summary>
    /// Rendu HTML du document : une page complète en UTF-8 dont la règle
    /// <c>@page</c> porte le format et les marges de la mise en page, pour que
    /// l'impression du navigateur suive la même mise en page que l'export PDF.
    /// </summary>
    public HtmlReport Html
    {
        get
        {
            // Encoded once and used in both title and h1, so markup in the title shows as text.
            var title = WebUtility.HtmlEncode(Title);
            var html = new StringBuilder()
                .AppendLine("<!DOCTYPE html>")
                .AppendLine("<html>")
                .AppendLine("<head>")
                .AppendLine("<meta charset=\"utf-8\">")
                .AppendLine($"<title>{title}</title>")
                // Culture invariante : « 12,5mm » casserait la règle CSS.
                .AppendLine(FormattableString.Invariant(
                    $"<style>@page {{ size: {_layout.Width}mm {_layout.Height}mm; margin: {_layout.Top}mm {_layout.Right}mm {_layout.Bottom}mm {_layout.Left}mm; }}</style>"))
                .AppendLine("</head>")
                .AppendLine("<body>")
                .AppendLine($"<h1>{title}</h1>");
            foreach (var paragraph in _paragraphs)
            {
                // « & » becomes « &amp; », « < » becomes « &lt; ».
                html.AppendLine($"<p>{WebUtility.HtmlEncode(paragraph)}</p>");
            }
            html.AppendLine("</body>").AppendLine("</html>");
            return new HtmlReport(html.ToString(), _layout);
        }
    }

    /// <summary>
    /// Document Word : le titre, chaque paragraphe, et une section aux
    /// dimensions et aux marges de la mise en page.
    /// </summary>
    public byte[] Docx
    {
        get
        {
            // The title opens the body as a plain paragraph, as the h1 does in the HTML.
            var body = new Body(new Paragraph(new Run(new Text(Title))));
            foreach (var paragraph in _paragraphs)
            {
                body.Append(new Paragraph(new Run(new Text(paragraph))));
            }
            // The body-level section properties must be the body's last child and apply to the
            // whole document. 210 mm gives 210 / 25.4 × 1440 ≈ 11905.5, rounded to 11906.
            // PageMargin takes signed top and bottom values and unsigned sides, hence the casts.
            body.Append(new SectionProperties(
                new PageSize { Width = Twips(_layout.Width), Height = Twips(_layout.Height) },
                new PageMargin
                {
                    Top = (int)Twips(_layout.Top),
                    Right = Twips(_layout.Right),
                    Bottom = (int)Twips(_layout.Bottom),
                    Left = Twips(_layout.Left)
                }));

            using var stream = new MemoryStream();
            // Disposing the package writes it into the stream, so ToArray must come after this
            // block.
            using (var word = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                word.AddMainDocumentPart().Document = new Document(body);
            }
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Nom de fichier tiré du titre : chaque caractère interdit dans un nom de
    /// fichier est remplacé par « _ ».
    /// </summary>
    /// <param name="extension">Extension du fichier, sans point.</param>
    public string FileName(string extension)
    {
        // The invalid set depends on the platform, but « / » is always in it, so the title cannot
        // add a folder.
        var invalid = Path.GetInvalidFileNameChars();
        var name = string.Concat(Title.Select(c => invalid.Contains(c) ? '_' : c));
        return $"{name}.{extension}";
    }

    /// <summary>Millimètres en vingtièmes de point.</summary>
    private static uint Twips(double mm) => (uint)Math.Round(mm / MmPerInch * 1440);
}
