/*
 * Drives the Bluetooth tab: buttons pick, connect, disconnect or rename a panel through the
 * CommManager singleton, and a background thread polls the panel about once per second while
 * connected. Connecting resets the packet counters and asks MainActivity to connect.
 * StartLoopTimer then starts the poll thread, but only if CommManager reports a connection. Each
 * poll turn holds CommManager.CommLock, sends any pending one-shot writes, reads the current-data
 * block and posts counter and signal updates to the UI thread. The static toggle and generation
 * counter are shared by every instance, so disconnecting, or starting a newer loop, ends a running
 * poll thread at its next loop check.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Threading;
using Android.App;
using Android.Content;
using EzConnectMobile_Base;
using Android.Graphics;

namespace EzConnectMobile_Droid
{
    class BlueToothSignalViewPagerFragment : BaseViewPagerFragment
    {
        /// <summary>
        /// Pause between poll turns in milliseconds; with the clock read on every 60th turn, clock
        /// reads come roughly a minute apart plus the time spent reading.
        /// </summary>
        const int READ_BLUETOOTH_SLEEP_INTERVAL = 1000;
        /// <summary>
        /// True while polling is wanted; being static it outlives a recreated view and seeds the
        /// button state in OnCreateView, and it is cleared by disconnect, select and the error
        /// path.
        /// </summary>
        static bool _readLoopToggle = false;
        /// <summary>
        /// Generation number of the newest poll thread; each thread keeps its own copy and exits
        /// once a newer thread raises this.
        /// </summary>
        static int _readLoopCount = 0;

        /// <summary>
        /// Counters shown on screen; reset on each connect and changed only inside the UI-thread
        /// delegate of the poll loop.
        /// </summary>
        int _packetSentCount = 0;
        int _packetFailedCount = 0;
        int _packetSucceededCount = 0;
        /// <summary>
        /// Smoothed success rate from 0 to 1, not reset on connect; each poll multiplies it by 0.9
        /// and adds 0.1 on success.
        /// </summary>
        double _packetPercent = 0;

        TextView _packetsSentTextView;
        TextView _packetsFailedTextView;
        TextView _packetsSucceededTextView;
        TextView _bluetoothConnectionTextView;
        TextView _selectedPanelTextView;

        Button _connectButton;
        Button _disconnectButton;
        Button _renameButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.BlueToothSignal, container, false);

            // Both singleton events refresh this page; OnDestroyView removes the same handler so
            // the singleton stops calling into a destroyed view.
            EzConnectStatus.Instance.StatusChanged += Instance_Changed;
            EzConnectStatus.Instance.DataChanged += Instance_Changed;

            var button = view.FindViewById<Button>(Resource.Id.selectButton);

            //Set all caps to false so we can have a name as the buttons
            button.SetAllCaps(false);

            button.Click += (sender, e) => {
                SelectButtonClickHandler();
            };

            _renameButton = view.FindViewById<Button>(Resource.Id.renameButton);
            _renameButton.SetAllCaps(false);
            // Seeded from the static toggle, then overridden by SetButtons below from the actual
            // connection state.
            _renameButton.Enabled = _readLoopToggle;
            _renameButton.Click += _renameButton_Click;

            _connectButton = view.FindViewById<Button>(Resource.Id.connectButton);
            _connectButton.SetAllCaps(false);
            _connectButton.Click += (sender, e) =>
            {
                ConnectButtonClickHandler();
            };

            _disconnectButton = view.FindViewById<Button>(Resource.Id.disconnectButton);
            _disconnectButton.SetAllCaps(false);
            _disconnectButton.Enabled = _readLoopToggle;
            _disconnectButton.Click += (sender, e) =>
            {
                DisconnectButtonClickHandler();
            };

            _packetsSentTextView = view.FindViewById<TextView>(Resource.Id.packetsSentTextView);
            _packetsFailedTextView = view.FindViewById<TextView>(Resource.Id.packetsFailedTextView);
            _packetsSucceededTextView = view.FindViewById<TextView>(Resource.Id.packetsSucceededTextView);
            _bluetoothConnectionTextView = view.FindViewById<TextView>(Resource.Id.bluetoothConnectionPercentTextView);
            _selectedPanelTextView = view.FindViewById<TextView>(Resource.Id.SelectedPanel);

            // Shows the remembered panel name even before any connection is made.
            _selectedPanelTextView.Text = CommManager.Instance.ActiveName;
            SetButtons();

            UpdateViewPagerFragment();

            return view;
        }

        private void _renameButton_Click(object sender, EventArgs e)
        {
            // The dialog is built on the main activity and prefilled with the current name; only
            // OK writes the edited text back to CommManager and the label, and Cancel leaves both
            // unchanged.
            EditText input = new EditText(MainActivity.currentMainActivity);
            input.SetSingleLine();
            input.Text = CommManager.Instance.ActiveName;

            AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity.currentMainActivity)
                .SetTitle("Rename Panel")
                .SetMessage("Panel name:")
                .SetView(input)
                .SetNegativeButton("Cancel", (o2, e2) =>
                {
                })
                .SetPositiveButton("Ok", (o2, e2) =>
                {
                    CommManager.Instance.ActiveName = input.Text;
                    _selectedPanelTextView.Text = input.Text;
                });

            builder.Create();
            builder.Show();
        }

        void Instance_Changed(object sender, EventArgs e)
        {
            UpdateViewPagerFragment();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            EzConnectStatus.Instance.DataChanged -= Instance_Changed;
            EzConnectStatus.Instance.StatusChanged -= Instance_Changed;
        }

        void SetButtons()
        {
            // Connect needs a non-empty selected name and no open connection; disconnect and
            // rename are allowed only while connected. The null checks let this run before
            // OnCreateView has found the buttons.
            if (_connectButton != null)
                _connectButton.Enabled = CommManager.Instance.Name != null && CommManager.Instance.Name.Length > 0 && !CommManager.IsConnected;

            if (_disconnectButton != null)
                _disconnectButton.Enabled = CommManager.IsConnected;

            if (_renameButton != null)
                _renameButton.Enabled = CommManager.IsConnected;
        }

        void UpdateViewPagerFragment()
        {
        }

        public override void UpdateControls() { UpdateViewPagerFragment(); }

        private void SelectButtonClickHandler()
        {
            //stop any reading loops and disconnect before selecting
            DisconnectButtonClickHandler();

            // DeviceListActivity hands back the picked device's name and address as result extras,
            // answered under request code 1.
            Intent intent = new Intent(Activity, typeof(DeviceListActivity));

            MainActivity.currentMainActivity._bIgnorePause = true;
            StartActivityForResult(intent, 1);
        }

        private void DisconnectButtonClickHandler()
        {
            // Clearing the toggle first makes the poll thread end at its next loop check instead
            // of starting another turn on the closed connection.
            _readLoopToggle = false;
            MainActivity.currentMainActivity.SettingsChanged(false);
            CommManager.Instance.Close();
            SetButtons();
        }

        private void ConnectButtonClickHandler()
        {
            // Counters restart for each connect, but _packetPercent keeps its last value.
            _packetSentCount = 0;
            _packetFailedCount = 0;
            _packetSucceededCount = 0;

            MainActivity.currentMainActivity.ConnectPanel(true);

            StartLoopTimer();
        }

        public void StartLoopTimer()
        {
            _readLoopToggle = true;
            SetButtons();

            // If no connection exists yet, the toggle stays set but no thread starts; switching to
            // navigation item 1 happens only on success.
            if (CommManager.IsConnected)
            {
                _selectedPanelTextView.Text = CommManager.Instance.ActiveName;
                UpdateThread();
                MainActivity.currentMainActivity.ActionBar.SetSelectedNavigationItem(1);
            }
        }

        public void StopLoopTimer()
        {
            _readLoopToggle = false;

            if (CommManager.Instance.Name == null)
                _selectedPanelTextView.Text = CommManager.Instance.Name;

            SetButtons();
        }

        /// <summary>
        /// Start update thread loop in a new thread
        /// </summary>
        private void UpdateThread()
        {
            // A loop started before the last one ends at its next turn
            int loop = ++_readLoopCount;
            // The thread captures loop; once a later UpdateThread call raises _readLoopCount, the
            // while condition fails and this older thread exits.
            new Thread(new ThreadStart(delegate()
            {
                // start is the setting id of the current-data block; its field length decides how
                // many following settings get translated after each read.
                int start = (int)SettingIdEnum.CurrentData;
                int time = 0;
                bool bClockSynced = false;

                while (_readLoopToggle && loop == _readLoopCount)
                {
                    // While CommManager is loading data the turn is skipped, but the thread still
                    // sleeps and no packet is counted.
                    if (!CommManager.Instance.LoadingData)
                    {
                        // Every write and read of one turn happens under CommLock, so they cannot
                        // interleave with other code that takes the same lock.
                        lock (CommManager.Instance.CommLock)
                        {
                            bool readResult = false;

                            // Pending one-shot requests set on CommManager are written here, each
                            // followed by ResetOperatingMode and a flag reset, so each is sent
                            // once per request.
                            if (CommManager.Instance.SendHOA)
                            {
                                CommManager.Instance.Write((int)SettingIdEnum.Pump1HOA, 0);
                                CommManager.Instance.ResetOperatingMode();
                                CommManager.Instance.SendHOA = false;
                            }

                            if (CommManager.Instance.ErasePumpValue != 0)
                            {
                                CommManager.Instance.Write(CommManager.Instance.ErasePumpValue, 0);
                                CommManager.Instance.ResetOperatingMode();
                                CommManager.Instance.ErasePumpValue = 0;
                            }

                            if (CommManager.Instance.SyncClock)
                            {
                                CommManager.Instance.Write((int)SettingIdEnum.CurrentDateTime, 0);
                                CommManager.Instance.ResetOperatingMode();
                                // Forces a clock read on this turn and later ones until a read
                                // succeeds.
                                bClockSynced = true;
                                CommManager.Instance.SyncClock = false;
                            }

                            // Because of short-circuit evaluation, ++time runs only when
                            // bClockSynced is false; time then goes 1, 2, 3, and the clock is read
                            // at 1, 61, 121, which is the first turn and every 60th after it.
                            if (bClockSynced || ++time % 60 == 1)
                            {
                                readResult = CommManager.Instance.Read((int)SettingIdEnum.CurrentDateTime);

                                if (readResult)
                                {
                                    CommManager.Instance.TranslateRegistryToSetting((int)SettingIdEnum.CurrentDateTime);
                                    bClockSynced = false;
                                }
                            }

                            // readResult is overwritten here, so the UI step below reflects only
                            // the current-data read, not the clock read.
                            readResult = CommManager.Instance.Read(start);

                            if (readResult)
                            {
                                // Translates the settings that follow start: if aFieldLen[start]
                                // is 3, i runs from start+1 to start+4, which is four settings.
                                for (int i = start + 1; i < start + 2 + CommManager.Instance.aFieldLen[start]; i++)
                                    CommManager.Instance.TranslateRegistryToSetting(i);
                            }

                            // A detached fragment has no Activity; the read still happened, but
                            // nothing is shown or counted for that turn.
                            if (Activity != null)
                                Activity.RunOnUiThread(delegate
                                {
                                    // This delegate runs on the UI thread, so the counters and
                                    // views are touched only there.
                                    if (readResult)
                                    {
                                        EzConnectStatus.Instance.DataUpdated();
                                    }
                                    else if (CommManager.Instance.readErrors > 9)
                                    {
                                        // Reached only when the read failed and readErrors is
                                        // above 9. The user is told, the connection is closed,
                                        // polling is stopped and navigation goes back to item 0.
                                        AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity.currentMainActivity)
                                                    .SetTitle("Error Communicating with Panel")
                                                    .SetMessage("Unable to get current data: " + CommManager.Instance.ActiveName)
                                                    .SetNeutralButton("Ok", (o, e) =>
                                                    {
                                                    });
                                        builder.Show();

                                        CommManager.Instance.Close();
                                        StopLoopTimer();
                                        MainActivity.currentMainActivity.ActionBar.SetSelectedNavigationItem(0);
                                    }

                                    _packetSentCount++;
                                    // Exponential average: starting from 0, three successes give
                                    // 0.1, 0.19 and 0.271, shown as 27; a failure then gives
                                    // 0.2439, shown as 24.
                                    _packetPercent *= 0.9;

                                    if (readResult)
                                    {
                                        _packetPercent += 0.1;
                                        _packetSucceededCount++;
                                    }
                                    else
                                    {
                                        _packetFailedCount++;
                                    }

                                    _packetsSentTextView.Text = Convert.ToString(_packetSentCount);
                                    _packetsFailedTextView.Text = Convert.ToString(_packetFailedCount);
                                    _packetsSucceededTextView.Text = Convert.ToString(_packetSucceededCount);
                                    // F0 formats the percentage as a whole number with no
                                    // decimals.
                                    _bluetoothConnectionTextView.Text = (_packetPercent * 100).ToString("F0");
                                });
                        }
                    }

                    // The thread sleeps even on skipped turns, so polling never runs faster than
                    // once per interval.
                    Thread.Sleep(READ_BLUETOOTH_SLEEP_INTERVAL);
                }

                // Only a stopped loop closes the connection; a thread that ended because a newer
                // loop started leaves it open for that loop.
                if (!_readLoopToggle)
                    CommManager.Instance.Close();
            })).Start();
        }
    }
}
