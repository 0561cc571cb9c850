/*
 * Hosts a web portal in a WebView and, while the patient bioimpedance page is open, lets the user
 * find a Bluetooth LE scale, connect to it, collect one measurement and post it to the portal's
 * API. A 500 ms timer polls the WebView source; when the URL names the bioimpedance page with an
 * idP query value, it shows the scale button, checks the Bluetooth adapter and loads the patient.
 * A click starts the advertisement watcher with a 30 second timeout, and the first advertisement
 * with a matching name stops the scan and connects by address. ConnectDevice finds three
 * characteristics by UUID, subscribes to them, sends a first command and starts a keep-alive.
 * OnValueChanged answers one f1 packet with a command and collects f3 packets until one carries
 * the end flag, then parses, posts, resets and reloads the page. The scan flags, packet list,
 * patient and timers are shared by these callbacks, and closing the window disposes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BalancaTorreWinUI3.Helpers;
using BalancaTorreWinUI3.Model;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth;
using Windows.Storage.Streams;
using Windows.Storage;
using Windows.System;
using WinRT.Interop;
using Newtonsoft.Json;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Microsoft.UI.Dispatching;
using Windows.Devices.Radios;
using System.Threading;
using CommunityToolkit.WinUI;
using System.Web;
using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;


namespace BalancaTorreWinUI3
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Created once and reused by every scan; Received is wired in the constructor. Active
        /// scanning also requests scan responses, where the local name used for matching can
        /// appear.
        /// </summary>
        private BluetoothLEAdvertisementWatcher watcher = new BluetoothLEAdvertisementWatcher();
        private BluetoothLEDevice device;
        /// <summary>
        /// Characteristics picked by UUID in ConnectDevice: f1 takes commands and sends
        /// notifications, f3 sends the measurement packets, and f2 is subscribed but matches no
        /// branch in OnValueChanged. They stay null until a connection gets far enough to find
        /// them.
        /// </summary>
        private GattCharacteristic f1, f2, f3;
        /// <summary>
        /// One uppercase hex string per f3 packet of the current measurement, in arrival order,
        /// with no separators; cleared by ResetMeasurementData.
        /// </summary>
        private List<string> fff3HexPackets = new List<string>();
        /// <summary>
        /// Replaced each time the bioimpedance URL carries a valid idP GUID. It becomes an empty
        /// Paciente when the API call fails, and it is handed to the parser with the packets.
        /// </summary>
        private Paciente paciente = new Paciente();
        private Timer keepAliveTimer;
        /// <summary>
        /// Set by the first end-flag packet so that later end packets of the same measurement are
        /// not parsed and posted again; cleared by ResetMeasurementData.
        /// </summary>
        private bool leituraFinalizada = false;
        /// <summary>
        /// Set when a connection completes; the keep-alive timer writes only while it is true.
        /// </summary>
        private bool isConnected = false;
        private Timer urlCheckTimer;
        /// <summary>
        /// Last non-empty URL seen by the poll, so the page logic runs only when the URL changes.
        /// </summary>
        private string lastUrl = "";
        private Timer loadingTimer;
        /// <summary>
        /// Cycles 0 to 3 and gives the number of dots shown after the status text.
        /// </summary>
        private int loadingDots = 0;
        /// <summary>
        /// Set by StartLoadingAnimation for both the search and the connect phase. It blocks new
        /// clicks, lets the timeout act, and admits the first matching advertisement.
        /// </summary>
        private bool isScanning = false;
        /// <summary>
        /// Raised once per scan so a pending timeout can tell that a newer scan has started since
        /// it was scheduled.
        /// </summary>
        private int numeroDaBusca = 0;
        private bool isFirstActivation = true;
        /// <summary>
        /// bluetoothChecked records that a check has finished, and this field holds its result.
        /// </summary>
        private bool isBluetoothAvailable = false;
        private bool bluetoothChecked = false;

        public MainWindow()
        {
            // InitializeComponent has to run first because InitializeWebView uses the MyWebView
            // element it creates.
            InitializeComponent();  
            InitializeWebView();
            watcher.ScanningMode = BluetoothLEScanningMode.Active;
            watcher.Received += OnAdvertisementReceived;
            this.Activated += (sender, args) =>
            {
                // Activated also fires on later focus changes, so the window is maximized only on
                // the first one.
                if (isFirstActivation)
                {
                    isFirstActivation = false;
                    AppWindow appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(this)));
                    if (appWindow.Presenter is OverlappedPresenter presenter)
                    {
                        presenter.SetBorderAndTitleBar(true, true);
                        presenter.Maximize();
                    }
                }

            };
            this.Closed += (sender, args) =>
            {
                CloseDispose();
            };
            
            // Fire-and-forget: the check catches its own errors and only sets the two flags and
            // shows dialogs.
            _ = CheckBluetoothAvailability();
        }


        /// <summary>
        /// Gets the default adapter and then its radio. Every path sets both flags, the exception
        /// path included, so callers can compare the pair afterwards. A missing adapter or a radio
        /// that is not on opens an explanatory dialog. The method runs from the constructor, from
        /// the page check when Bluetooth is not known to be available, and from a click while it is
        /// unavailable.
        /// </summary>
        private async Task CheckBluetoothAvailability()
        {
            try
            {
                var adapter = await BluetoothAdapter.GetDefaultAsync();
                
                if (adapter == null)
                {
                    isBluetoothAvailable = false;
                    bluetoothChecked = true;
                    LogError("Bluetooth não disponível", new Exception("Nenhum adaptador Bluetooth foi encontrado neste dispositivo."));
                    // The dialog is built and shown on the window's dispatcher queue, and a
                    // ContentDialog needs the window's XamlRoot to appear.
                    await DispatcherQueue.EnqueueAsync(async () =>
                    {
                        var dialog = new ContentDialog
                        {
                            Title = "⚠️ Bluetooth não disponível",
                            Content = "Este dispositivo não possui adaptador Bluetooth BLE.\n\n" +
                                     "Para usar a balança, você precisa:\n" +
                                     "• Um adaptador Bluetooth BLE (versão 4.0 ou superior)\n" +
                                     "• Conectar um dongle USB Bluetooth\n" +
                                     "• Usar um dispositivo com Bluetooth integrado",
                            CloseButtonText = "Entendi",
                            XamlRoot = Content.XamlRoot
                        };

                        await dialog.ShowAsync();
                    });
                    return;
                }

                var adapterInfo = await adapter.GetRadioAsync();
                // A null radio is treated the same as a radio that is switched off.
                if (adapterInfo == null || adapterInfo.State != RadioState.On)
                {
                    isBluetoothAvailable = false;
                    bluetoothChecked = true;
                    LogError("Bluetooth desligado", new Exception("O Bluetooth está desligado."));
                    await DispatcherQueue.EnqueueAsync(async () =>
                    {
                        var dialog = new ContentDialog
                        {
                            Title = "⚠️ Bluetooth desligado",
                            Content = "O Bluetooth está desligado.\n\n" +
                                     "Por favor, ative o Bluetooth nas configurações do Windows para usar a balança.",
                            CloseButtonText = "Entendi",
                            XamlRoot = Content.XamlRoot
                        };

                        await dialog.ShowAsync();
                    });
                    return;
                }

                // Se chegou aqui, o Bluetooth está disponível E ativo
                isBluetoothAvailable = true;
                bluetoothChecked = true;
            }
            catch (Exception ex)
            {
                isBluetoothAvailable = false;
                bluetoothChecked = true;
                LogError("Erro ao verificar Bluetooth", ex);
            }
        }

        private void InitializeWebView()
        {
            // Polling starts before the source is set; the first poll runs 500 ms later.
            InitializeUrlMonitoring();
            MyWebView.Source = new Uri("https://portal.example");
        }

        private void InitializeUrlMonitoring()
        {
            // The Timer callback runs on a thread-pool thread, so reading MyWebView and updating
            // the controls is queued to the UI thread.
            urlCheckTimer = new Timer(async _ =>
            {
                await DispatcherQueue.EnqueueAsync(() =>
                {
                    try {
                        string currentUrl = MyWebView.Source?.ToString() ?? "";
                        
                        // An empty source is ignored, and lastUrl keeps its old value.
                        if (currentUrl != lastUrl && !string.IsNullOrEmpty(currentUrl))
                        {
                            lastUrl = currentUrl;
                            UpdateButtonVisibility(currentUrl);
                        }
                    }
                    catch (Exception ex) {
                        LogError("Erro ao verificar URL", ex);
                        ShowErrorDialog("Erro de Navegação", "Ocorreu um erro ao tentar verificar a URL atual.");
                    }
                });

            }, null, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(500));

        }

        /// <summary>
        /// The page is matched by substring, so idP has to be the first query parameter. For
        /// example, "...bioimpedancia?idP=&lt;guid&gt;&amp;x=1" matches, its Query is
        /// "?idP=&lt;guid&gt;&amp;x=1", and ParseQueryString returns the GUID text for "idP". Any
        /// other URL hides the controls and discards collected packets. The method is async void
        /// because the timer callback calls it without awaiting.
        /// </summary>
        private async void UpdateButtonVisibility(string currentUrl)
        {

            try
            {
                if (currentUrl.Contains("https://portal.example/bioimpedancia?idP"))
                {
                    buttonPopup.Visibility = Visibility.Visible;
                    StatusTextBlock.Visibility = Visibility.Visible;

                    if (!bluetoothChecked || !isBluetoothAvailable)
                    {
                        await CheckBluetoothAvailability();
                    }
                    
                    Uri uri = new Uri(currentUrl);
                    string idPacienteStr = HttpUtility.ParseQueryString(uri.Query).Get("idP");
                    // A missing or malformed idP leaves the previous patient in place.
                    if (Guid.TryParse(idPacienteStr, out Guid idPaciente))
                    {

                        paciente = await ObterPacienteAsync(idPaciente);
                    }
                }
                else
                {
                    buttonPopup.Visibility = Visibility.Collapsed;
                    StatusTextBlock.Visibility = Visibility.Collapsed;
                    ResetMeasurementData();
                }

            }
            catch (Exception ex) {
                LogError("Erro ao atualizar a visibilidade do botão", ex);
                ShowErrorDialog("Erro de Interface", "Ocorreu um erro ao tentar atualizar a interface do usuário.");
            }
        }

        /// <summary>
        /// The relative endpoint is resolved against the base address; the trailing slash there
        /// makes it append after "api/" and not replace that segment. A non-success status throws
        /// from EnsureSuccessStatusCode and is handled like any other failure.
        /// </summary>
        private async Task<Paciente> ObterPacienteAsync(Guid id)
        {
            try
            {
                using var client = new HttpClient();
                client.BaseAddress = new Uri("https://api.portal.example/api/");
                string endpoint = $"Win850/Paciente/{id}";
                var response = await client.GetAsync(endpoint);
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Paciente>(json);
            }
            catch (Exception ex)
            {
                LogError($"Erro ao obter paciente: {id}", ex);
                ShowErrorDialog("Erro de API", "Não foi possível obter os dados do paciente. Verifique a conexão e tente novamente.");
                // An empty object, not null, so later parsing still gets a patient instance.
                return new Paciente();
            }
        }

        private void UpdateStatus(string message)
        {
            // TryEnqueue lets timers, BLE callbacks and UI code all update the text without
            // waiting for it.
            DispatcherQueue.TryEnqueue(() =>
            {
                StatusTextBlock.Text = message;
            });
        }

        /// <summary>
        /// The timer ticks at once and then every 500 ms, replacing any earlier animation timer.
        /// Starting from 0, the ticks show one, two and three dots and then none, and the cycle
        /// repeats.
        /// </summary>
        private void StartLoadingAnimation(string baseMessage = "Procurando dispositivos")
        {
            isScanning = true;
            loadingDots = 0;
            
            loadingTimer?.Dispose();
            loadingTimer = new Timer(_ =>
            {
                // A tick already in progress after a stop returns here without overwriting the
                // status text.
                if (!isScanning) return;
                loadingDots = (loadingDots + 1) % 4;
                string dots = new string('.', loadingDots);
                UpdateStatus(baseMessage + dots);
            }, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
        }

        private void StopLoadingAnimation()
        {
            // Clearing isScanning here is what the timeout and the advertisement handler check.
            isScanning = false;
            loadingTimer?.Dispose();
            loadingTimer = null;
        }

        /// <summary>
        /// Ignored while a search or connection is running. When Bluetooth is not available it only
        /// starts a new check, and the user has to click again once it succeeds.
        /// </summary>
        private void Balanca_Click(object sender, RoutedEventArgs e)
        {
            if (isScanning) return;
            
            if (!isBluetoothAvailable)
            {
                // Re-check Bluetooth availability in case user turned it on while app was running
                _ = CheckBluetoothAvailability();
                return;
            }

            try
            {
                StartLoadingAnimation();
                watcher.Start();
                // The 30-second timeout acts only while isScanning is still set and no newer scan
                // has started. The advertisement handler clears it as soon as a matching device is
                // seen.
                int busca = ++numeroDaBusca;
                // For example, scan 1 takes busca = 1 and finds the scale. Scan 2 starts 20 s
                // later with busca = 2, so when scan 1's delay ends at 30 s the counters differ
                // and nothing happens.
                _ = Task.Delay(30000).ContinueWith(async _ =>
                {
                    if (isScanning && busca == numeroDaBusca)
                    {
                        await DispatcherQueue.EnqueueAsync(() =>
                        {
                            // The watcher is stopped before the animation so no advertisement is
                            // handled after the failure is reported.
                            watcher.Stop();
                            StopLoadingAnimation();
                            UpdateStatus("Nenhum dispositivo encontrado.");
                            ShowErrorDialog("Dispositivo não encontrado", "Não foi possível encontrar a balança. Verifique se ela está ligada e próxima.");
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                LogError("Falha ao iniciar o watcher do Bluetooth", ex);
                ShowErrorDialog("Erro de Bluetooth", "Não foi possível iniciar a busca por dispositivos. Verifique se o Bluetooth do seu computador está ativado.");
                StopLoadingAnimation();
            }
        }

        /// <summary>
        /// Called for every advertisement while the watcher runs. Names are compared in lower case,
        /// so "TORRE-01" matches "torre". An advertisement without a local name yields null in both
        /// tests and is skipped.
        /// </summary>
        private async void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            if (args.Advertisement.LocalName?.ToLower().Contains("xpro") == true || args.Advertisement.LocalName?.ToLower().Contains("torre") == true)
            {
                try
                {
                    // Stopping here and clearing isScanning keeps the timeout from reporting a
                    // failure after a match, and makes a repeated match of the same scan return.
                    lock (watcher)
                    {
                        // The lock lets only one of several concurrently delivered matches
                        // continue.
                        if (!isScanning) return;
                        watcher.Stop();
                        isScanning = false;
                    }

                    // StartLoadingAnimation("Conectando") sets isScanning again, so clicks are
                    // ignored until the connection attempt ends.
                    await DispatcherQueue.EnqueueAsync(async () =>
                    {
                        StopLoadingAnimation();
                        UpdateStatus("Dispositivo encontrado: " + args.Advertisement.LocalName);
                        StartLoadingAnimation("Conectando");
                        bool success = await ConnectDevice(args.BluetoothAddress);
                        StopLoadingAnimation();

                        if (success)
                            UpdateStatus("✅ Conectado com sucesso! Pronto para medir.");
                        else
                        {
                            UpdateStatus("❌ Falha na conexão. Tente novamente.");
                            ShowErrorDialog("Falha na Conexão", "Não foi possível conectar ao dispositivo. Tente novamente.");
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogError("Erro ao processar anúncio Bluetooth", ex);
                    ShowErrorDialog("Erro de Bluetooth", "Ocorreu um erro inesperado ao processar o sinal do dispositivo.");
                }
            }
        }

        /// <summary>
        /// Returns false when the device cannot be opened, when service discovery fails, or when f1
        /// or f2 is not found; exceptions are logged and also give false. On success it subscribes,
        /// marks the connection, waits 300 ms, sends the first command and starts the keep-alive.
        /// </summary>
        private async Task<bool> ConnectDevice(ulong address)
        {
            try
            {
                // A previous connection is released first, so its handlers and characteristics
                // are not reused.
                if (f1 != null) f1.ValueChanged -= OnValueChanged;
                if (f2 != null) f2.ValueChanged -= OnValueChanged;
                if (f3 != null) f3.ValueChanged -= OnValueChanged;
                f1 = f2 = f3 = null;
                device?.Dispose();
                device = await BluetoothLEDevice.FromBluetoothAddressAsync(address);
                // FromBluetoothAddressAsync gives null when no device can be opened for that
                // address.
                if (device == null) return false;

                // Uncached discovery reads services and characteristics from the device itself and
                // not from the system cache.
                var servicesResult = await device.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                if (servicesResult.Status != GattCommunicationStatus.Success) return false;

                foreach (var service in servicesResult.Services)
                {
                    var characteristicsResult = await service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                    // A service whose characteristics cannot be read is skipped; the search
                    // continues with the rest.
                    if (characteristicsResult.Status != GattCommunicationStatus.Success) continue;

                    foreach (var c in characteristicsResult.Characteristics)
                    {
                        // All services are scanned; if a UUID occurs more than once, the last
                        // match is kept.
                        if (c.Uuid == Guid.Parse("0000fff1-0000-1000-8000-00805f9b34fb")) f1 = c;
                        if (c.Uuid == Guid.Parse("0000fff2-0000-1000-8000-00805f9b34fb")) f2 = c;
                        if (c.Uuid == Guid.Parse("0000fff3-0000-1000-8000-00805f9b34fb")) f3 = c;
                    }
                }

                if (f1 == null || f2 == null) return false;

                // Handlers are attached before the descriptors are written, so values sent right
                // after enabling reach OnValueChanged.
                f1.ValueChanged += OnValueChanged;
                f2.ValueChanged += OnValueChanged;

                await f1.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                await f2.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                if (f3 != null)
                {
                    f3.ValueChanged += OnValueChanged;
                    // f3 is optional and is switched to indications, while f1 and f2 use
                    // notifications.
                    await f3.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Indicate);
                }

                isConnected = true;
                UpdateStatus("Iniciando comunicação...");

                await Task.Delay(300);
                await WriteToF1(new byte[] { 2, 0 });
                StartKeepAlive();
                return true;
            }
            catch (Exception ex)
            {
                LogError("Erro ao conectar no dispositivo", ex);
                return false;
            }
        }

        /// <summary>
        /// The first write comes 10 s after connecting and repeats every 10 s, replacing any
        /// earlier keep-alive timer. WriteToF1 catches its own errors, so a failed write does not
        /// end the timer.
        /// </summary>
        private void StartKeepAlive()
        {
            keepAliveTimer?.Dispose();
            keepAliveTimer = new Timer(async _ =>
            {
                if (!isConnected) return;
                await WriteToF1([0x01, 0x00]);
            }, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// One handler serves all three characteristics, told apart by sender. The bytes are copied
        /// out of the buffer before the work is queued to the UI thread. An exception thrown inside
        /// the queued work, such as one from the parser, comes back through EnqueueAsync to the
        /// catch below.
        /// </summary>
        private async void OnValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            try
            {
                var reader = DataReader.FromBuffer(args.CharacteristicValue);
                var data = new byte[reader.UnconsumedBufferLength];
                reader.ReadBytes(data);

                
                await DispatcherQueue.EnqueueAsync(async () =>
                {
                    // Only this exact four-byte f1 packet is answered, by writing 0x24 0x00; other
                    // f1 packets and all f2 packets are ignored.
                    if (sender == f1 && data.Length == 4 && data[0] == 0x02 && data[1] == 0x02 && data[2] == 0xF4 && data[3] == 0x00)
                    {
                        UpdateStatus("🔄 Iniciando medição...");
                        await WriteToF1([0x24, 0x00]);
                    }
                    else if (sender == f3)
                    {
                        // BitConverter gives "0A-FF", which becomes "0AFF".
                        string hex = BitConverter.ToString(data).Replace("-", "");
                        fff3HexPackets.Add(hex);

                        bool fim = false;
                        // The end flag is the high bit of the big-endian 16-bit value in bytes 2
                        // and 3 of packets starting with 0x01 or 0x11. For example, 11 xx 80 05
                        // gives 0x8005, which ends the measurement, while 01 xx 00 05 gives
                        // 0x0005, which does not. Packets with any other first byte are recorded
                        // but never end a measurement.
                        if (data[0] == 0x01 || data[0] == 0x11)
                        {
                            if (data.Length >= 4) {
                                ushort flags = (ushort)((data[2] << 8) | data[3]);
                                fim = (flags & 0x8000) == 0x8000;
                            }
                        }

                        if (fim && !leituraFinalizada)
                        {
                            leituraFinalizada = true;
                            UpdateStatus("⏳ Processando dados...");
                            // The order is parse, post, reset, reload. EnviarDadosParaAPI catches
                            // its own errors, so the reset and reload still run when the post
                            // fails. The reset also runs when parsing throws.
                            try
                            {
                                // The parser gets every packet collected since the last reset,
                                // including the end packet itself.
                                string json = JsonConvert.SerializeObject(BioDadosParser.Parse(fff3HexPackets,paciente), Formatting.Indented);
                                UpdateStatus("✅ Medição concluída com sucesso!");
                                await EnviarDadosParaAPI(json);
                            }
                            finally
                            {
                                ResetMeasurementData();
                            }
                            // When parsing throws, the finally block still resets the data, but
                            // this reload and the status below are skipped.
                            MyWebView.CoreWebView2.Reload();
                            UpdateStatus("✅ Pronto para nova medição");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LogError("Erro ao processar valor recebido do dispositivo", ex);
                ShowErrorDialog("Erro de Leitura", "Ocorreu um erro ao ler os dados da balança.");
            }
        }

        /// <summary>
        /// Does nothing before a connection has found f1. Errors are logged and shown in a dialog,
        /// and the caller is not told.
        /// </summary>
        private async Task WriteToF1(byte[] command)
        {
            try
            {
                if (f1 == null) return;
                DataWriter writer = new DataWriter();
                writer.WriteBytes(command);
                // DetachBuffer hands the written bytes over as the IBuffer that the GATT write
                // takes.
                await f1.WriteValueAsync(writer.DetachBuffer(), GattWriteOption.WriteWithResponse);
            }
            catch (Exception ex)
            {
                LogError("Erro ao enviar comando para o dispositivo", ex);
                ShowErrorDialog("Erro de Comunicação", "Não foi possível enviar o comando para a balança.");
            }
        }

        /// <summary>
        /// Posts the JSON as UTF-8 application/json. A non-success status throws from
        /// EnsureSuccessStatusCode and is reported in a dialog. No exception leaves this method, so
        /// the measurement flow goes on either way.
        /// </summary>
        private async Task EnviarDadosParaAPI(string json)
        {
            try
            {
                using var client = new HttpClient();
                client.BaseAddress = new Uri("https://api.portal.example/api/");
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync("Win850/Windows850", content);
                response.EnsureSuccessStatusCode();
                
                UpdateStatus("✅ Dados enviados com sucesso!");
            }
            catch (Exception ex)
            {
                LogError("Erro ao enviar dados para a API", ex);
                ShowErrorDialog("Erro de API", "Não foi possível enviar os dados da medição. Verifique sua conexão e tente novamente.");
            }
        }

        /// <summary>
        /// async void, so callers on any thread go on without waiting for the dialog to close.
        /// </summary>
        private async void ShowErrorDialog(string title, string message)
        {
            await DispatcherQueue.EnqueueAsync(async () =>
            {
                var dialog = new ContentDialog
                {
                    Title = title,
                    Content = message,
                    CloseButtonText = "Ok",
                    XamlRoot = this.Content.XamlRoot
                };

                try
                {
                    await dialog.ShowAsync();
                }
                catch (Exception ex)
                {
                    // Only one ContentDialog may be open at a time, so a second one throws here.
                    LogError("Erro ao exibir diálogo: " + title, ex);
                }
            });
        }

        /// <summary>
        /// Appends a timestamped entry to error_log.txt in a BalancaTorreWinUI3 folder under the
        /// user's local application data. CreateDirectory does nothing when the folder already
        /// exists. The exception text includes its stack trace. All failures are swallowed, because
        /// this method is called from other catch blocks.
        /// </summary>
        private void LogError(string message, Exception ex)
        {
            try
            {
                string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BalancaTorreWinUI3", "error_log.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(logPath)!);
                File.AppendAllText(logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}\nException: {ex}\n\n");
            }
            catch { /* Se o logging falhar, não temos mais onde reportar o erro */ }
        }

        /// <summary>
        /// Lets the next end-flag packet start a new measurement. It runs when the user leaves the
        /// page and after each measurement.
        /// </summary>
        private void ResetMeasurementData()
        {
            fff3HexPackets.Clear();
            leituraFinalizada = false;
        }
      
        /// <summary>
        /// Runs when the window closes. The timers are disposed and the watcher is stopped, the
        /// value handlers are detached, and the device is released. Any failure along the way is
        /// only logged.
        /// </summary>
        private void CloseDispose()
        {
            try
            {
                urlCheckTimer?.Dispose();
                keepAliveTimer?.Dispose();
                loadingTimer?.Dispose();
                watcher?.Stop();
                
                if (f1 != null) 
                {
                    f1.ValueChanged -= OnValueChanged;
                    f1 = null;
                }
                if (f2 != null) 
                {
                    f2.ValueChanged -= OnValueChanged;
                    f2 = null;
                }
                if (f3 != null) 
                {
                    f3.ValueChanged -= OnValueChanged;
                    f3 = null;
                }
                device?.Dispose();
                device = null;
            }
            catch (Exception ex)
            {
                LogError("Erro ao liberar recursos", ex);
            }
        }
    }
}
