/*
 * Shows whether a game client was found and which login host and port will be used, and lets the
 * player check that port, launch the client, open the website, or edit settings in an overlay. The
 * Portal property picks the host, and the display, the port check, the launch and the settings
 * form all use it. RefreshClient and Portal dereference _brand, so it must be set before either
 * runs. Saving settings replaces _state and _client together, and only after the new state has
 * been saved.
 */
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Garrivex;

/// <summary>Finds the Forever client and launches it against the login portal.</summary>
public partial class MainWindow : Window {
    LauncherBrand? _brand;
    /// <summary>
    /// Loaded when the window is constructed. SaveSettings replaces it only after the new state
    /// saves successfully.
    /// </summary>
    LauncherState _state = LauncherState.Load();
    ClientInstallation? _client;

    public MainWindow() {
        InitializeComponent();
        // A missing, malformed or invalid launcher.json leaves _brand null, which the handlers'
        // guards expect.
        try {
            _brand = LauncherBrand.Load();
        } catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException) {
            ActionStatus.Text = ex.Message;
            return;
        }
        Title = BrandLabel.Text = _brand.Product;
        RealmTitle.Text = _brand.Realm;
        Artwork.Source = new BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, _brand.Artwork)));
        _client = ClientInstallation.Find(_state.GameFolder) ?? ClientInstallation.Detect();
        RefreshClient();
    }

    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(nint window, int attribute, ref int value, int size);

    /// <summary>
    /// A saved override is used only if it passes IsValidHost. Otherwise the brand's host is used,
    /// which then requires _brand to be non-null.
    /// </summary>
    string Portal => ClientInstallation.IsValidHost(_state.PortalOverride)
        ? _state.PortalOverride!
        : _brand!.PortalHost;

    protected override void OnSourceInitialized(EventArgs e) {
        base.OnSourceInitialized(e);
        // Dark titlebar; older Windows simply keeps its default frame.
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 18985, 0)) {
            var dark = 1;
            _ = DwmSetWindowAttribute(new WindowInteropHelper(this).Handle, 20, ref dark, sizeof(int));
        }
    }

    void RefreshClient() {
        ClientStatus.Text = _client is null ? "Клиент Forever не найден" : "Клиент Forever найден";
        ClientPath.Text = _client?.Folder ?? "Укажите папку World of Warcraft";
        ClientPath.ToolTip = _client?.Executable;
        PlayButton.Content = _client is null ? "Выбрать папку игры" : "Играть";
        PortalLabel.Text = $"{Portal}:{_brand!.LoginPort}";
        PortalLabel.ToolTip = PortalLabel.Text;
        // The host may have changed, so any earlier check result no longer applies.
        NetworkStatus.Text = "Порт входа не проверен";
    }

    async void CheckConnection(object sender, RoutedEventArgs e) {
        if (_brand is null) return;
        // Captured before the await. If settings change the host during the check, the comparisons
        // below drop the stale result instead of showing it.
        var host = Portal;
        CheckButton.IsEnabled = false;
        NetworkStatus.Text = "Проверка порта…";
        // After four seconds the token cancels the connect. The resulting
        // OperationCanceledException is reported like a refused connection.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(4));
        try {
            using var socket = new TcpClient();
            await socket.ConnectAsync(host, _brand.LoginPort, timeout.Token);
            if (host == Portal) NetworkStatus.Text = "Порт входа отвечает";
        } catch (Exception ex) when (ex is SocketException or OperationCanceledException) {
            if (host == Portal) NetworkStatus.Text = "Порт входа недоступен";
        } finally {
            // Runs on success and on every caught failure, so the button is re-enabled in each of
            // these cases.
            CheckButton.IsEnabled = true;
        }
    }

    void Play(object sender, RoutedEventArgs e) {
        // With no client, the overlay opens and the folder dialog starts at once. The choice takes
        // effect only when the player saves.
        if (_client is null) {
            OpenSettings(sender, e);
            BrowseGame(sender, e);
            return;
        }
        try {
            _client.Launch(Portal);
            ActionStatus.Text = "Игровой клиент запущен.";
        } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or Win32Exception or InvalidOperationException) {
            ActionStatus.Text = ex.Message;
        }
    }

    void OpenWebsite(object sender, RoutedEventArgs e) {
        if (_brand is null) return;
        try {
            // The using block disposes the returned Process object straight away. Shell execution
            // opens the URI with its default handler.
            using (Process.Start(new ProcessStartInfo(_brand.Website.AbsoluteUri) { UseShellExecute = true })) { }
        } catch (Win32Exception ex) {
            ActionStatus.Text = "Не удалось открыть сайт. " + ex.Message;
        }
    }

    void OpenSettings(object sender, RoutedEventArgs e) {
        if (_brand is null) return;
        FolderBox.Text = _client?.Folder ?? _state.GameFolder ?? "";
        HostBox.Text = Portal;
        SettingsError.Text = "";
        // Disabling the main grid keeps its buttons from being used while the overlay covers them.
        LauncherContent.IsEnabled = false;
        SettingsOverlay.Visibility = Visibility.Visible;
        FolderBox.Focus();
    }

    void CloseSettings(object sender, RoutedEventArgs e) => HideSettings();

    protected override void OnPreviewKeyDown(KeyEventArgs e) {
        base.OnPreviewKeyDown(e);
        // Escape is consumed only while the overlay is shown. In every other case the key passes
        // through unhandled.
        if (e.Key != Key.Escape || SettingsOverlay.Visibility != Visibility.Visible) return;
        HideSettings();
        e.Handled = true;
    }

    void HideSettings() {
        SettingsOverlay.Visibility = Visibility.Collapsed;
        LauncherContent.IsEnabled = true;
        PlayButton.Focus();
    }

    void BrowseGame(object sender, RoutedEventArgs e) {
        var dialog = new OpenFolderDialog {
            Title = "Выберите папку World of Warcraft"
        };
        // A missing or non-existent folder leaves the dialog at its default starting folder.
        if (Directory.Exists(FolderBox.Text)) dialog.InitialDirectory = FolderBox.Text;
        if (dialog.ShowDialog(this) == true) FolderBox.Text = dialog.FolderName;
    }

    void SaveSettings(object sender, RoutedEventArgs e) {
        // Strips the quotes from pasted paths, so "C:\Games\WoW" in quotes becomes C:\Games\WoW.
        var folder = FolderBox.Text.Trim().Trim('"');
        var host = HostBox.Text.Trim().ToLowerInvariant();
        if (!ClientInstallation.IsValidHost(host)) {
            SettingsError.Text = "Укажите домен или IPv4 без схемы и порта.";
            HostBox.Focus();
            return;
        }

        try {
            var discovered = ClientInstallation.Find(folder);
            // A blank folder skips this check, so saving with the field empty is accepted.
            if (folder.Length > 0 && discovered is null) {
                SettingsError.Text = "В выбранной папке не найден клиент Forever.";
                FolderBox.Focus();
                return;
            }

            var nextState = new LauncherState(discovered?.Folder,
                string.Equals(host, _brand!.PortalHost, StringComparison.OrdinalIgnoreCase) ? null : host);
            // Save runs before any field is replaced. If it throws, the old state and client stay
            // in effect.
            nextState.Save();
            _state = nextState;
            _client = discovered;
            ActionStatus.Text = "";
            RefreshClient();
            HideSettings();
        } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException) {
            SettingsError.Text = "Не удалось сохранить настройки. " + ex.Message;
        }
    }
}
