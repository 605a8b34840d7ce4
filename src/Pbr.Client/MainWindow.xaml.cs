/*
 * Sends connect and disconnect requests through `TriggerService` with `PingTransport`, and shows
 * the outcome in the window. `_busy` allows one request at a time, and `_nextEnable` records which
 * action the connect button sends next. `_lifetime` and `_closed` stop pending work and UI updates
 * once the window closes. An unacknowledged reply or an error shows the state as unknown and
 * leaves `_nextEnable` unchanged.
 */
using Pbr.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Pbr.Client;

public partial class MainWindow : Window
{
    private readonly ClientSettings _settings;
    private readonly TriggerService _service;
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Starts true, so the first tap sends connect. It flips only after an acknowledged request.
    /// </summary>
    private bool _nextEnable = true;
    private bool _busy;
    private bool _closed;

    public MainWindow(ClientSettings settings)
    {
        InitializeComponent();
        _settings = settings;
        _service = new TriggerService(settings, new PingTransport());
        EnableIpText.Text = settings.EnableTriggerIp;
        DisableIpText.Text = settings.DisableTriggerIp;
    }

    private async void ConnectButton_Click(object sender, RoutedEventArgs e)
    {
        await ExecuteAsync(_nextEnable);
    }

    private async void DisconnectButton_Click(object sender, RoutedEventArgs e)
    {
        await ExecuteAsync(false);
    }

    private async Task ExecuteAsync(bool enable)
    {
        // Clicks that arrive while a request is in flight, or after the window has closed, are
        // dropped here. The buttons are also disabled just below.
        if (_busy || _closed) return;
        _busy = true;
        ConnectButton.IsEnabled = DisconnectButton.IsEnabled = false;
        StatusText.Text = enable ? "Sending connect..." : "Sending disconnect...";
        DetailText.Text = "Waiting for an ICMP echo reply.";

        try
        {
            var result = await _service.SendAsync(enable, _lifetime.Token);
            // The window may have closed during the await, so no controls are touched after that.
            if (_closed) return;
            if (!result.Acknowledged)
            {
                // Because `_nextEnable` is left unchanged, `ShowUnknown` labels the retry with the
                // same action that was just attempted.
                ShowUnknown($"{result.Address}: {result.Detail}\nRequest may have reached the router. You can retry or send disconnect.");
                return;
            }

            // Only an acknowledged disconnect with a positive grace value waits here. For example,
            // a value of 1500 keeps both buttons disabled for an extra 1.5 s before the final
            // status appears.
            if (!enable && _settings.DisconnectGraceMs > 0)
            {
                StatusText.Text = "Disconnect request acknowledged...";
                DetailText.Text = "Allowing time for the router's removal scheduler.";
                await Task.Delay(_settings.DisconnectGraceMs, _lifetime.Token);
            }
            if (_closed) return;
            // After an acknowledged connect, the next tap on the connect button sends disconnect,
            // and the reverse.
            _nextEnable = !enable;
            ConnectButton.Background = Brush(enable ? "#288760" : "#695374");
            StatusText.Foreground = Brush(enable ? "#79DEAF" : "#BDA4CD");
            StatusText.Text = enable ? "Connect requested" : "Disconnect requested";
            ActionText.Text = enable ? "Tap to disconnect" : "Tap to connect";
            DetailText.Text = $"{result.Address} replied in {result.RoundtripMs} ms.\nRouter state remains unverified.";
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
            // Only cancellation caused by closing the window exits silently. Any other
            // cancellation reaches the general handler and is shown as unknown.
            return;
        }
        catch (Exception ex)
        {
            if (!_closed) ShowUnknown("Unable to complete the request: " + ex.Message);
        }
        finally
        {
            // Runs on every path, including the early returns, so `_busy` is always cleared.
            _busy = false;
            if (!_closed) ConnectButton.IsEnabled = DisconnectButton.IsEnabled = true;
        }
    }

    private void ShowUnknown(string detail)
    {
        StatusText.Text = "State unknown";
        StatusText.Foreground = Brush("#EDB975");
        ConnectButton.Background = Brush("#776043");
        ActionText.Text = _nextEnable ? "Retry connect" : "Retry disconnect";
        DetailText.Text = detail;
    }

    private static SolidColorBrush Brush(string value)
    {
        // Parses hex strings such as `#288760`. Each call allocates a new brush.
        return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
    }

    protected override void OnClosed(EventArgs e)
    {
        // This is set before cancelling, so code resuming after a cancelled await sees the window
        // as closed and skips UI updates.
        _closed = true;
        _lifetime.Cancel();
        base.OnClosed(e);
    }
}
