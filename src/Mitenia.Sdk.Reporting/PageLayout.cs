namespace Mitenia.Sdk.Reporting;

/// <summary>
/// Mise en page d'un document : format de la page et marges, en millimètres.
/// </summary>
/// <example>
/// <code>
/// var a4 = new PageLayout(210, 297, Top: 20, Right: 15, Bottom: 20, Left: 15);
/// </code>
/// </example>
public sealed record PageLayout(double Width, double Height, double Top, double Right, double Bottom, double Left);
