/*
 * Allows only one running client per session by holding a named local mutex, then loads
 * `appsettings.json` from the executable's folder, validates it and opens the main window. If the
 * settings file is absent, default settings are used. Read, parse or validation failures show an
 * error and shut down with exit code 1. `OnExit` releases the mutex only when this instance
 * acquired it.
 */
using Pbr.Core;
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Windows;

namespace Pbr.Client;

public partial class App : Application
{
    private Mutex? _instanceMutex;
    private bool _ownsMutex;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Initial ownership is requested. `_ownsMutex` comes back false when another process in
        // the same session already holds this name, so this instance shows a message and shuts
        // down.
        _instanceMutex = new Mutex(true, @"Local\MikroTikPBRClient-1", out _ownsMutex);
        if (!_ownsMutex)
        {
            MessageBox.Show(
                "PBR Client is already running. Use its open window.",
                "PBR Client");
            Shutdown();
            return;
        }

        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            // A file whose JSON deserializes to null, such as the literal `null`, is rejected as
            // invalid data rather than replaced by defaults.
            var settings = File.Exists(path)
                ? JsonSerializer.Deserialize<ClientSettings>(File.ReadAllText(path)) ??
                  throw new InvalidDataException("appsettings.json is empty.")
                : new ClientSettings();
            settings.Validate();
            MainWindow = new MainWindow(settings);
            MainWindow.Show();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                    or InvalidDataException or JsonException or ArgumentException)
        {
            MessageBox.Show(
                "Cannot start the client:\n" + ex.Message + "\n\nFix appsettings.json and restart.",
                "PBR Client",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            Shutdown(1);
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Releasing a mutex this thread does not own throws, so the second instance only disposes
        // its handle.
        if (_ownsMutex) _instanceMutex?.ReleaseMutex();
        _instanceMutex?.Dispose();
        base.OnExit(e);
    }
}
