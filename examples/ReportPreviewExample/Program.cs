using Mitenia.Sdk.Reporting;
using Mitenia.Sdk.Reporting.Wpf;
using System.Windows;

namespace ReportPreviewExample;

/// <summary>
/// Exemple : ouvre l'aperçu d'un document ; le programme se termine à la
/// fermeture de l'aperçu, sa seule fenêtre.
/// </summary>
public static class Program
{
    /// <summary>
    /// WPF windows need a single-threaded apartment thread.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        var application = new Application();
        var a4 = new PageLayout(210, 297, Top: 20, Right: 15, Bottom: 20, Left: 15);
        var document = new ReportDocument("Relevé de démonstration", a4,
            "Ce document est composé par l'exemple.",
            "L'aperçu permet de l'imprimer, de l'exporter en PDF ou en Word, et de l'envoyer.");

        // Shown from Startup so a running application owns the preview; the default shutdown mode
        // ends Run when this only window closes.
        application.Startup += (_, _) => ReportPreview.Show(document, options: new ReportPreviewOptions
        {
            Send = (pdf, owner) =>
            {
                MessageBox.Show(owner, $"PDF à envoyer : {pdf}", "Envoi");
                return Task.CompletedTask;
            }
        });
        application.Run();
    }
}
