namespace Mitenia.Sdk.Reporting.Html;

/// <summary>
/// Rendu HTML d'un document, tel qu'il est affiché et part à l'impression.
/// </summary>
/// <param name="Html">Page HTML complète, en UTF-8.</param>
/// <param name="Layout">Mise en page du document, en millimètres.</param>
public sealed record HtmlReport(string Html, PageLayout Layout);
