using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Mitenia.Sdk.Reporting.Html;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Mitenia.Sdk.Reporting.Wpf;

/// <summary>
/// Fenêtre d'aperçu avant impression d'un document, commune aux applications
/// Mitenia.
/// </summary>
/// <remarks>
/// Le document est donné déjà composé (<see cref="ReportDocument"/>) : rien ne
/// peut donc y être inséré, ni déplacé, par l'utilisateur. L'aperçu rend la mise
/// en page HTML telle qu'elle part à l'impression, via Microsoft Edge WebView2
/// — un composant préinstallé sur Windows 10 et 11 — pour l'impression et
/// l'export PDF ; l'export Word passe par <see cref="ReportDocument.Docx"/>.
/// </remarks>
public partial class ReportPreviewWindow : Window
{
    /// <summary>Un pouce, en millimètres.</summary>
    private const double MmPerInch = 25.4;

    private readonly ReportDocument _document;
    private readonly ReportPreviewOptions _options;
    private HtmlReport? _html;
    /// <summary>
    /// NavigationCompleted fires on every navigation, including reloads. This flag keeps SendOnOpen
    /// to a single automatic send.
    /// </summary>
    private bool _sendStarted;

    /// <summary>Dossier de travail de la prévisualisation, créé au chargement.</summary>
    private readonly string _tempFolder = Path.Combine(
        Path.GetTempPath(), "Mitenia.Reporting", "preview", Guid.NewGuid().ToString("N"));

    public ReportPreviewWindow(ReportDocument document, ReportPreviewOptions? options = null)
    {
        InitializeComponent();
        _document = document;
        // Null options fall back to the defaults: no Send, so the send button stays hidden.
        _options = options ?? new ReportPreviewOptions();

        Title = $"Aperçu — {document.Title}";
        if (_options.Send is not null)
        {
            SendButton.Content = _options.SendLabel;
            SendButton.Visibility = Visibility.Visible;
        }
        // Print, PDF and send stay disabled until the first successful navigation enables them.
        SetViewerReady(false);

        // LoadAsync catches its own exceptions, so nothing escapes this async handler.
        Loaded += async (_, _) => await LoadAsync();
        Closed += (_, _) => CleanUp();
    }

    /// <summary>
    /// Compose le rendu HTML du document puis l'affiche dans WebView2.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            // Composition du rendu HTML : travail long sur un gros document,
            // fait hors du thread d'interface.
            _html = await Task.Run(() => _document.Html);

            Directory.CreateDirectory(_tempFolder);
            var page = Path.Combine(_tempFolder, "apercu.html");
            await File.WriteAllTextAsync(page, _html.Html);

            // One fixed user data folder, shared by every preview window, unlike the per-window
            // temp folder.
            var userData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Mitenia", "WebView2");
            var environment = await CoreWebView2Environment.CreateAsync(userDataFolder: userData);
            await Viewer.EnsureCoreWebView2Async(environment);

            // Page d'aperçu : pas d'outils de développement, pas de menu
            // contextuel navigateur.
            Viewer.CoreWebView2.Settings.AreDevToolsEnabled = false;
            Viewer.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            // Subscribed before Source is set, so the first navigation cannot be missed. A failed
            // navigation leaves the buttons disabled.
            Viewer.CoreWebView2.NavigationCompleted += async (_, e) =>
            {
                SetViewerReady(e.IsSuccess);
                if (e.IsSuccess && _options.SendOnOpen && !_sendStarted)
                {
                    // Ouverte directement pour être envoyée : partage du PDF
                    // une fois la mise en page rendue, sans rien demander de
                    // plus. Le PDF repasse par le même chemin que l'export
                    // manuel.
                    await SendAsync();
                }
            };
            Viewer.Source = new Uri(page);

            Viewer.Visibility = Visibility.Visible;
            MessageText.Visibility = Visibility.Collapsed;
        }
        catch (WebView2RuntimeNotFoundException)
        {
            // Word export does not use WebView2 and stays available.
            ShowMessage(
                "L'aperçu demande le composant Microsoft Edge WebView2, absent de ce poste.\n\n"
                + "Le document peut tout de même être exporté au format Word.");
        }
        catch (Exception ex)
        {
            ShowMessage($"L'aperçu n'a pas pu être généré : {ex.GetBaseException().Message}");
        }
    }

    // ------------------------------------------------------------------
    // Actions
    // ------------------------------------------------------------------

    /// <summary>
    /// Affiche le dialogue d'impression du navigateur de WebView2 : le document
    /// part à l'impression exactement tel qu'il est rendu à l'écran.
    /// </summary>
    private void OnPrint(object sender, RoutedEventArgs e)
    {
        // CoreWebView2 exists only after initialization. The enabled button shows that navigation
        // succeeded.
        if (!PrintButton.IsEnabled) return;
        try { Viewer.CoreWebView2.ShowPrintUI(CoreWebView2PrintDialogKind.Browser); }
        catch (Exception ex) { ShowError($"L'impression a échoué : {ex.GetBaseException().Message}"); }
    }

    /// <summary>Enregistre le document en PDF.</summary>
    private async void OnExportPdf(object sender, RoutedEventArgs e)
    {
        if (_html is null) return;
        var path = AskPath("Document PDF (*.pdf)|*.pdf", "pdf");
        if (path is null) return;

        try
        {
            // PrintToPdfAsync reports failure by returning false, not only by throwing.
            if (!await ExportPdfAsync(path))
                ShowError("Le PDF n'a pas pu être créé.");
        }
        catch (Exception ex)
        {
            ShowError($"L'export PDF a échoué : {ex.GetBaseException().Message}");
        }
    }

    /// <summary>
    /// Transmet le document à <see cref="ReportPreviewOptions.Send"/> sous forme
    /// d'un PDF créé dans le dossier temporaire. Le PDF repasse par le même
    /// chemin <c>PrintToPdfAsync</c> que l'export manuel, pour une fidélité
    /// identique à l'impression.
    /// </summary>
    private async void OnSend(object sender, RoutedEventArgs e) => await SendAsync();

    private async Task SendAsync()
    {
        // The disabled button also blocks re-entry: a second click, or SendOnOpen after a manual
        // send, returns here.
        if (_options.Send is null || _html is null || !SendButton.IsEnabled) return;
        // Set before any await, so a NavigationCompleted arriving during the send does not start
        // another one.
        _sendStarted = true;
        SendButton.IsEnabled = false;

        try
        {
            // Repeated sends overwrite the same file name in this window's temp folder.
            var path = Path.Combine(_tempFolder, _document.FileName("pdf"));
            if (!await ExportPdfAsync(path))
            {
                ShowError("Le PDF n'a pas pu être créé.");
                return;
            }

            // The preview is passed as the parent window for any dialog opened by Send.
            await _options.Send(path, this);
        }
        catch (Exception ex)
        {
            ShowError($"L'envoi a échoué : {ex.GetBaseException().Message}");
        }
        finally
        {
            // Le PDF reste dans le dossier temporaire, nettoyé à la fermeture.
            SendButton.IsEnabled = PdfButton.IsEnabled;
        }
    }

    /// <summary>
    /// Rend le document en PDF aux dimensions et aux marges de la mise en page,
    /// données en millimètres et converties en pouces pour WebView2.
    /// </summary>
    private Task<bool> ExportPdfAsync(string path)
    {
        // Non-null because callers return early while _html is null.
        var layout = _html!.Layout;
        var settings = Viewer.CoreWebView2.Environment.CreatePrintSettings();
        settings.ShouldPrintHeaderAndFooter = false; // pas d'URL ni de n° de page du navigateur
        settings.ShouldPrintBackgrounds = true;
        // Example: A4 is 210 × 297 mm, which gives 8.27 × 11.69 in; a 20 mm margin gives 0.79 in.
        settings.PageWidth = layout.Width / MmPerInch;
        settings.PageHeight = layout.Height / MmPerInch;
        settings.MarginTop = layout.Top / MmPerInch;
        settings.MarginRight = layout.Right / MmPerInch;
        settings.MarginBottom = layout.Bottom / MmPerInch;
        settings.MarginLeft = layout.Left / MmPerInch;
        return Viewer.CoreWebView2.PrintToPdfAsync(path, settings);
    }

    /// <summary>Enregistre le document en Word, mise en page fournie comprise.</summary>
    private async void OnExportWord(object sender, RoutedEventArgs e)
    {
        var path = AskPath("Document Word (*.docx)|*.docx", "docx");
        if (path is null) return;
        // No _html check: the DOCX comes straight from the document, even when the viewer failed
        // to load.
        try { await File.WriteAllBytesAsync(path, _document.Docx); }
        catch (Exception ex) { ShowError($"L'export Word a échoué : {ex.GetBaseException().Message}"); }
    }

    private void OnClose(object sender, RoutedEventArgs e) => Close();

    // ------------------------------------------------------------------
    // Services
    // ------------------------------------------------------------------

    private void SetViewerReady(bool ready)
    {
        PrintButton.IsEnabled = ready;
        PdfButton.IsEnabled = ready;
        SendButton.IsEnabled = ready;
    }

    /// <param name="extension">Extension imposée au nom de fichier suggéré.</param>
    private string? AskPath(string filter, string extension)
    {
        var dialog = new SaveFileDialog
        {
            Filter = filter,
            DefaultExt = extension,
            FileName = _document.FileName(extension),
            AddExtension = true,
            OverwritePrompt = true
        };
        // ShowDialog returns bool?. A cancelled or closed dialog gives null, meaning "do nothing".
        return dialog.ShowDialog(this) == true
            ? dialog.FileName
            : null;
    }

    /// <summary>Affiche un message à la place de la visionneuse.</summary>
    private void ShowMessage(string message)
    {
        Viewer.Visibility = Visibility.Collapsed;
        MessageText.Visibility = Visibility.Visible;
        MessageText.Text = message;
    }

    private void ShowError(string message) =>
        MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);

    private void CleanUp()
    {
        // The viewer is disposed before its files are deleted. If loading failed before the folder
        // was created, the resulting DirectoryNotFoundException is an IOException and is
        // swallowed.
        Viewer.Dispose();
        try { Directory.Delete(_tempFolder, recursive: true); }
        catch (IOException) { /* le PDF est encore consulté */ }
        catch (UnauthorizedAccessException) { /* idem */ }
    }
}
