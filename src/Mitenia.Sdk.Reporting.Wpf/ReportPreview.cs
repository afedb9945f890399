using System.Windows;

namespace Mitenia.Sdk.Reporting.Wpf;

/// <summary>
/// Ouvre un aperçu avant impression d'un <see cref="ReportDocument"/>, de
/// manière non modale : l'appelant continue immédiatement, l'aperçu reste
/// ouvert à son propre rythme.
///
/// La fenêtre possède ses propres temporaires : plusieurs aperçus peuvent
/// coexister sans se marcher dessus.
/// </summary>
/// <example>
/// <code>
/// ReportPreview.Show(document, window);
/// </code>
/// </example>
public static class ReportPreview
{
    /// <summary>
    /// Crée l'aperçu d'un document et l'affiche.
    /// </summary>
    /// <param name="document">
    /// Document à présenter.
    /// </param>
    /// <param name="owner">
    /// Fenêtre de l'application à l'origine de l'impression, pour le centrage ;
    /// <c>null</c> prend par défaut la fenêtre active de l'application, sinon sa
    /// fenêtre principale.
    /// </param>
    /// <param name="options">
    /// Options de l'aperçu : bouton d'envoi du document, ouverture directe pour
    /// l'envoi… Voir <see cref="ReportPreviewOptions"/>.
    /// </param>
    public static void Show(ReportDocument document, Window? owner = null, ReportPreviewOptions? options = null)
    {
        // The window is created before the owner is resolved, so the comparison below can exclude
        // it.
        var window = new ReportPreviewWindow(document, options);
        // Prefer the active window, then the main window. Without a WPF Application, owner stays
        // null and the preview is centred on the screen.
        owner ??= System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            ?? System.Windows.Application.Current?.MainWindow;
        // Fenêtre chargée : son aperçu est centré sur elle. Sinon
        // CenterOwner n'aurait rien à centrer : l'aperçu est alors centré
        // à l'écran.
        if (owner is not null && owner.IsLoaded && owner != window)
        {
            // WPF refuses an Owner that has never been shown, and a window cannot own itself;
            // hence the IsLoaded and identity checks.
            window.Owner = owner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        // Show, not ShowDialog: this call returns at once and the preview has its own lifetime.
        window.Show();
    }
}
