using System.Windows;

namespace Mitenia.Sdk.Reporting.Wpf;

/// <summary>
/// Options de l'aperçu avant impression d'un document.
/// </summary>
/// <remarks>
/// Les options portées par les boutons de l'aperçu, utilisées telles quelles
/// par la fenêtre.
/// </remarks>
public sealed class ReportPreviewOptions
{
    /// <summary>
    /// Envoi du document depuis l'aperçu : reçoit le chemin du PDF à joindre.
    /// <c>Send = null</c> cache le bouton. <c>owner</c> sert de fenêtre parente
    /// pour tout dialogue ouvert par l'envoi. Une exception levée par l'envoi
    /// est signalée dans l'aperçu au lieu de fermer la fenêtre.
    /// </summary>
    public Func<string, Window, Task>? Send { get; init; }

    /// <summary>
    /// Intitulé du bouton d'envoi.
    /// </summary>
    public string SendLabel { get; init; } = "Envoyer…";

    /// <summary>
    /// Lance l'envoi automatiquement dès que le rendu est prêt (après le
    /// premier <c>NavigationCompleted</c>), sans attendre un clic de
    /// l'utilisateur : l'appelant ouvre l'aperçu pour l'envoi, pas pour le
    /// lire. Ignoré sans <see cref="Send"/>.
    /// </summary>
    public bool SendOnOpen { get; init; }
}
