/*
 * Hosts the app's tabbed screen: a pager of fragments for the panel connection, status, pump
 * status (only when the smallest screen width is under 600 dp), pump settings and level settings,
 * with tabs added in that same order so tab index equals page index. Connecting runs on a worker
 * thread that asks for a PIN when none is stored, retries the link and the PIN, and can read all
 * panel settings; applying settings also runs on a worker, under CommManager's lock. The shared
 * _settingsHaveChange flag, set through SettingsChanged, decides whether the settings pages show
 * the warning bar with cancel/apply or the load/save buttons. Load and save keep the two settings
 * objects as paired XML files in the documents folder, and the last panel's name and address
 * persist in shared preferences between launches.
 */
#region Using Statements
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Text;
using EzConnectMobile_Base;

#endregion

namespace EzConnectMobile_Droid
{
    
    /// <summary>
    /// Orientation and screen-size changes are declared here, so Android calls
    /// OnConfigurationChanged instead of recreating the activity, which keeps the connection and
    /// the fragments' state.
    /// </summary>
    [Activity (Label = "EZ Connect", MainLauncher = true, ConfigurationChanges=(ConfigChanges.Orientation | ConfigChanges.ScreenSize))]
    public class MainActivity : FragmentActivity, GestureDetector.IOnGestureListener
    {

        /// <summary>
        /// PIN length in characters; the PIN prompt limits input to it and pads a shorter entry
        /// with NUL characters up to it.
        /// </summary>
        public const int pin_length = 6;
        /// <summary>
        /// Set to the running instance in OnCreate so other classes can reach the activity
        /// statically.
        /// </summary>
        public static MainActivity currentMainActivity = null;

        /// <summary>
        /// PIN handed between threads in ConnectPanel: the worker waits while it is empty, the
        /// prompt's handlers fill it, and a single NUL means the prompt was cancelled.
        /// </summary>
        public string pin = "";
        /// <summary>
        /// Whether a panel was connected at the last pause; when true, OnResume reconnects without
        /// reloading settings.
        /// </summary>
        public bool _bWasConnect;
        /// <summary>
        /// When true, the next OnPause neither stops the loop timer nor arranges a reconnect;
        /// OnPause clears it each time, so it covers one pause only.
        /// </summary>
        public bool _bIgnorePause;

        private TextView _warningBarTextView { get; set; }
        private LinearLayout _loadSaveSettingsButtonsLayout { get; set; }
        private LinearLayout _cancelSaveSettingsButtonLayout { get; set; }

        private GestureDetector _gestureDetector;
        CustomViewPager pager;
        GenericFragmentPagerAdaptor adaptor;
        BlueToothSignalViewPagerFragment _blueToothSignalViewPagerFragment;
        PumpStatusViewPagerFragment _pumpStatusViewPagerFragment;
        PumpViewPagerFragment _pumpViewPagerFragment;
        PumpSettingsViewPagerFragment _pumpSettingsViewPagerFragment;
        CLevelSettingsViewPagerFragment _cLevelSettingsViewPagerFragment;
        /// <summary>
        /// True while edits on the settings pages have not been applied; SettingsChanged writes it
        /// and picks which bar shows.
        /// </summary>
        bool _settingsHaveChange;
        public static Android.Graphics.Color[] bgColorArray = { Android.Graphics.Color.Red, Android.Graphics.Color.Orange, Android.Graphics.Color.DarkGreen };

        /// <summary>
        /// Exposes the detector built in OnCreate, which reports to the gesture listener methods at
        /// the end of this class.
        /// </summary>
        public GestureDetector GestureDetector
        {
            get
            {
                return _gestureDetector;
            }
        }

        //Settings changed property
        public bool SettingsHaveChanged
        {
            get
            {
                return _settingsHaveChange;
            }
            set
            {
                _settingsHaveChange = value;
            }
        }

        /// <summary>
        /// Wires the bottom buttons, restores the last panel from preferences, then fills the pager
        /// and the tabs in matching order.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            //SoftInput mode
            Window.SetSoftInputMode(SoftInput.AdjustPan);
            // Published before the views exist, so static callers reach this instance from here
            // on.
            currentMainActivity = this;

            SetContentView(Resource.Layout.Main);

            // Tabs navigation mode must be set before the AddTab calls below.
            ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;

            _gestureDetector = new GestureDetector(this);

            _warningBarTextView = FindViewById<TextView>(Resource.Id.WarningBar);
            _loadSaveSettingsButtonsLayout = FindViewById<LinearLayout>(Resource.Id.loadSaveButtons);
            _cancelSaveSettingsButtonLayout = FindViewById<LinearLayout>(Resource.Id.cancelApplyButtons);

            // Cancel notifies EzConnectStatus of a settings update and then clears the changed
            // flag, which on a settings page swaps the warning bar and cancel/apply row back to
            // load/save and refreshes the current page's controls.
            var restoreButton = FindViewById<Button>(Resource.Id.cancelSettingsButton);
            restoreButton.SetAllCaps(false);
            restoreButton.Click += delegate
            {
				EzConnectStatus.Instance.SettingsUpdated();
				SettingsChanged(false);
            };

            var applyButton = FindViewById<Button>(Resource.Id.applySettingsButton);
            applyButton.SetAllCaps(false);
            applyButton.Click += applyButton_Click;

            var saveButton = FindViewById<Button>(Resource.Id.saveSettingsButton);
            saveButton.SetAllCaps(false);
            saveButton.Click += saveButton_Click;

            var loadButton = FindViewById<Button>(Resource.Id.loadSettingsButton);
            loadButton.SetAllCaps(false);
            loadButton.Click += loadButton_Click;

			// Restores the last panel name and address into CommManager before any fragment is
			// created.
			retrieveset();

			pager = FindViewById<CustomViewPager>(Resource.Id.pager);
            adaptor = new GenericFragmentPagerAdaptor(SupportFragmentManager);

            // Page order here must match the tab order below; other methods fetch the connection
            // fragment as item 0 and index pages by pager.CurrentItem.
            _blueToothSignalViewPagerFragment = new BlueToothSignalViewPagerFragment();
            adaptor.AddFragment(_blueToothSignalViewPagerFragment);

            _pumpStatusViewPagerFragment = new PumpStatusViewPagerFragment();
            adaptor.AddFragment(_pumpStatusViewPagerFragment);


            // The pump status page exists only when the smallest width is under 600 dp, so on
            // wider screens each later page moves down one index (pump settings is 2 instead of
            // 3).
            if (Resources.Configuration.SmallestScreenWidthDp < 600)
            {
                _pumpViewPagerFragment = new PumpViewPagerFragment();
                adaptor.AddFragment(_pumpViewPagerFragment);
            }

            _pumpSettingsViewPagerFragment = new PumpSettingsViewPagerFragment();
            adaptor.AddFragment(_pumpSettingsViewPagerFragment);

            _cLevelSettingsViewPagerFragment = new CLevelSettingsViewPagerFragment();
            adaptor.AddFragment(_cLevelSettingsViewPagerFragment);

            pager.Adapter = adaptor;

            ActionBar.SetHomeButtonEnabled(false);
            // Tabs are added in the same order as the pages, so
            // SetSelectedNavigationItem(pager.CurrentItem) in pager_PageSelected picks the
            // matching tab.
            ActionBar.AddTab(pager.GetViewPageTab(ActionBar, "Panel Connection"));
            ActionBar.AddTab(pager.GetViewPageTab(ActionBar, "Status"));
            if (Resources.Configuration.SmallestScreenWidthDp < 600)
            {
                ActionBar.AddTab(pager.GetViewPageTab(ActionBar, "Pump Status"));
            }
            ActionBar.AddTab(pager.GetViewPageTab(ActionBar, "Pump Settings"));
            ActionBar.AddTab(pager.GetViewPageTab(ActionBar, "Level Settings"));

            pager.PageSelected += pager_PageSelected;

            // Page 0 is always at or below the cutoff in SettingsChanged, so this first call hides
            // the warning bar and both button rows.
            SettingsChanged(_settingsHaveChange);
        }

        //Apply settings changes
        private void applyButton_Click(object sender, EventArgs e)
        {
            // LoadingData is raised before the work starts and lowered at the end of the worker on
            // either outcome.
            CommManager.Instance.LoadingData = true;
			// A non-cancelable spinner holds the screen until the worker dismisses it on the UI
			// thread.
			var dialog = new ProgressDialog(this);
			dialog.SetMessage("Applying Settings...");
			dialog.Indeterminate = true;
			dialog.SetCancelable(false);
			dialog.Show();

			    // Pump settings are sent first; because of &&, level settings are applied only if
			    // the pump settings succeed, and a failure of either shows the same error.
			    ThreadStart start = delegate
			    {
				    // The panel link is held for the whole apply
				    lock(CommManager.Instance.CommLock)
				    if (_pumpSettingsViewPagerFragment.ApplyChanges() && _cLevelSettingsViewPagerFragment.ApplyChanges())
				    {
                        // After a successful apply the whole panel is read back, then the flag is
                        // cleared and the bar refreshed on the UI thread.
                        CommManager.Instance.ReadAll();
					    _settingsHaveChange = false;

					    RunOnUiThread(() =>
					    {
						    SettingsChanged(_settingsHaveChange);
						    dialog.Dismiss();
					    });

				    }


				    else
				    {
					    RunOnUiThread(() =>
					    {
						    dialog.Dismiss();

						    var alert = new AlertDialog.Builder(this);
						    alert.SetTitle("Apply Setting Changes");
						    alert.SetMessage("Error sending settings to panel.");
						    alert.SetNegativeButton("Ok", (o, e3) =>
						    {
						    });

						    alert.Show();
					    });
				    }
			        // These follow the lock statement, which covers only the if/else, so they run
			        // after the lock is released on both outcomes.
			        CommManager.Instance.ResetOperatingMode();
                    CommManager.Instance.LoadingData = false;
				    
			    };
			    // A plain thread keeps the panel traffic off the UI thread; every view change
			    // inside goes through RunOnUiThread.
			    new Thread(start).Start();
        }

        /// <summary>
        /// Rebuilds the adaptor because the pump status page depends on the smallest width; the
        /// connection, pump settings and level settings fragments are reused with their state,
        /// while the status and pump pages are created anew.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // The current index is kept and reapplied without animation once the new adaptor is
            // set.
            int page = pager.CurrentItem;

            adaptor = new GenericFragmentPagerAdaptor(SupportFragmentManager);

            adaptor.AddFragment(_blueToothSignalViewPagerFragment);

            _pumpStatusViewPagerFragment = new PumpStatusViewPagerFragment();
            adaptor.AddFragment(_pumpStatusViewPagerFragment);

            if (Resources.Configuration.SmallestScreenWidthDp < 600)
            {
                _pumpViewPagerFragment = new PumpViewPagerFragment();
                adaptor.AddFragment(_pumpViewPagerFragment);
            }

            adaptor.AddFragment(_pumpSettingsViewPagerFragment);

            adaptor.AddFragment(_cLevelSettingsViewPagerFragment);

            pager.Adapter = adaptor;

            pager.SetCurrentItem(page, false);

           
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Unless this pause is flagged to ignore, records whether the panel is connected and
            // stops the connection page's loop timer; an ignored pause records false so OnResume
            // does not reconnect.
            if (!_bIgnorePause)
            {
                _bWasConnect = CommManager.IsConnected;
                if (_bWasConnect)
                {
                    BlueToothSignalViewPagerFragment f = (BlueToothSignalViewPagerFragment)adaptor.GetItem(0);
                    f.StopLoopTimer();
                }
            }

            else
            {
                _bWasConnect = false;
            }
            // Cleared on every pause so an ignore request applies to exactly one pause.
            _bIgnorePause = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Reconnects with the stored PIN and skips the full settings read; ConnectPanel
            // prompts only when no PIN is stored.
            if (_bWasConnect)
                ConnectPanel(false);


        }

        //Load settings
        private void loadButton_Click(object sender, EventArgs e)
        {
            // Settings live in the documents folder as pairs named <base>_CLevelSettings.EZI and
            // <base>_PumpSettings.EZI.
            string documents = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);


            var directoryInfo = new DirectoryInfo(documents);

            FileSystemInfo[] fileSystemInfoArray = directoryInfo.GetFileSystemInfos("*.EZI");

            List<string> _selectionArray = new List<string>();

            string filename = "";

            foreach (var fileSystemInfo in fileSystemInfoArray)
            {
                // Only level-settings files are listed; the base name is every '_' segment but the
                // last, so 'Pump A_x_CLevelSettings.EZI' splits into three parts and rejoins as
                // 'Pump A_x'.
                if (fileSystemInfo.Name.Contains("_CLevelSettings"))
                {
                    string[] fileName = fileSystemInfo.Name.Split('_');

                    _selectionArray.Add(string.Join("_", fileName, 0, fileName.Length - 1));

                }
            }

            // With no files, a notice is shown and the method stops, since the choice list below
            // needs at least one entry.
            if (_selectionArray.Count == 0)
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle("Load Settings File");
                alert.SetMessage("No settings files to load.");
                alert.SetNegativeButton("Ok", (o, e3) =>
				{
				});

                alert.Show();
                return;
            }

            // Index of the chosen entry, starting at the preselected first item and updated by the
            // single-choice callback; Delete and Load both read it.
            int selection = 0;

            var alert_menu = new AlertDialog.Builder(this);
            alert_menu.SetTitle("Load Settings");
            alert_menu.SetNegativeButton("Cancel", (o, e2) =>
			{
			});


            // Delete asks for confirmation, then removes both files of the chosen pair;
            // File.Delete does not throw when a file is already gone.
            alert_menu.SetNeutralButton("Delete", (o, e2) =>
            {

                var alert_delete = new AlertDialog.Builder(this);

                alert_delete.SetTitle("Delete Settings File");
                alert_delete.SetMessage("Are you sure you want to delete the file: " + _selectionArray[selection]);
                alert_delete.SetNegativeButton("No", (o3, e3) =>
                {
                });

                alert_delete.SetPositiveButton("Yes", (o3, e3) =>
                {
                    filename = Path.Combine(documents, _selectionArray[selection] + "_CLevelSettings.EZI");
                    File.Delete(filename);

                    filename = Path.Combine(documents, _selectionArray[selection] + "_PumpSettings.EZI");
                    File.Delete(filename);

                });

                alert_delete.Show();
            });

            // Load reads both XML files into the two settings fragments, level first, then sets
            // the changed flag so the cancel/apply bar appears; nothing reaches the panel until
            // Apply.
            alert_menu.SetPositiveButton("Load", (o2, e2) =>
            {
                StreamReader sr = null;
                try
                {
                    filename = Path.Combine(documents, _selectionArray[selection] + "_CLevelSettings.EZI");
                    sr = new StreamReader(filename);
                    XmlSerializer ser = new XmlSerializer(typeof(CLevelSettingsClass));
                    // If the pump file then fails, the level settings have already been replaced
                    // while the changed flag keeps its earlier value.
                    _cLevelSettingsViewPagerFragment.LevelSettings = (CLevelSettingsClass)ser.Deserialize(sr);
                    sr.Close();

                    filename = Path.Combine(documents, _selectionArray[selection] + "_PumpSettings.EZI");
                    sr = new StreamReader(filename);
                    ser = new XmlSerializer(typeof(PumpSettingsClass));
                    _pumpSettingsViewPagerFragment.PumpSettings = (PumpSettingsClass)ser.Deserialize(sr);
                    sr.Close();

                    SettingsChanged(true);

                }
                catch (Exception e3)
                {
                    // filename names whichever file was being read when the error arose, and the
                    // reader is closed before the alert.
                    if (sr != null) sr.Close();
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Load Settings Error");
                    alert.SetMessage("Error " + e3.Message + "trying to load file: " + filename);
                    alert.SetNeutralButton("Ok", (o, e4) =>
					{
					});

                    alert.Show();
                }
            });

            // Preselects item 0, matching the starting value of selection.
            alert_menu.SetSingleChoiceItems(_selectionArray.ToArray(), 0, (o2, e2) =>
			{
				selection = e2.Which;
			});

            alert_menu.Create();
            alert_menu.Show();
        }

        //Save settings
        private void saveButton_Click(object sender, EventArgs e)
        {
            string documents = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

            var input = new EditText(this);
            input.SetSingleLine();
            // The default name is the panel's ProductID setting, a space, then today's date as
            // yyyyMMdd.
            input.Text = EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum(SettingIdEnum.ProductID).StringValue + " " + DateTime.Now.ToString("yyyyMMdd");
            var alert = new AlertDialog.Builder(this);
            alert.SetTitle("Save Settings");
            alert.SetMessage("File name:");
            alert.SetView(input);
            alert.SetNegativeButton("Cancel", (o2, e2) =>
			{
			});
            alert.SetPositiveButton("Save", (o2, e2) =>
            {
                string filename = "";

                string text = input.Text;

                // Characters invalid in file names are removed, not replaced, so the typed name
                // may shrink; a name made only of such characters leaves an empty base.
                var invalids = Path.GetInvalidFileNameChars();

                foreach (var c in invalids)
                {
                    text = text.Replace(c.ToString(), "");
                }

                filename = Path.Combine(documents, text + "_CLevelSettings.EZI");

                // Only the level file's existence is checked; the pump file with the same base is
                // overwritten along with it.
                if (File.Exists(filename))
                {
                    var alert2 = new AlertDialog.Builder(this);
                    alert2.SetTitle("Save Settings File");
                    alert2.SetMessage("The file: " + text + "already exists. Do you want to overwrite it?");
                    alert2.SetNegativeButton("No", (o3, e3) =>
                    {
                    });

                    alert2.SetPositiveButton("Yes", (o3, e3) =>
                    {
                        SaveSettingsFile(filename,text);

                    });
                    alert2.Show();

                    // Returning here leaves the write to the Yes handler.
                    return;
                }

                SaveSettingsFile(filename, text);
            });

            alert.Create();
            alert.Show();
        }

        /// <summary>
        /// filename is the full level-settings path and text the cleaned base used to build the
        /// pump path; the level file is written first, so a failure on the pump file leaves the
        /// level file already saved.
        /// </summary>
        private void SaveSettingsFile(string filename, string text)
        {
            string documents = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(filename, false);
                XmlSerializer serializer = new XmlSerializer(typeof(CLevelSettingsClass));
                serializer.Serialize(sw, _cLevelSettingsViewPagerFragment.LevelSettings);
                sw.Close();

                // documents is read again here so the pump path can be built from the base name.
                filename = Path.Combine(documents, text + "_PumpSettings.EZI");
                sw = new StreamWriter(filename, false);
                serializer = new XmlSerializer(typeof(PumpSettingsClass));
                serializer.Serialize(sw, _pumpSettingsViewPagerFragment.PumpSettings);
                sw.Close();
            }
            catch (Exception e3)
            {
                if (sw != null) sw.Close();
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle("Save Settings Error");
                // filename holds whichever path was being written when the error arose.
                alert.SetMessage("Error " + e3.Message + " trying to create file: " + filename);
                alert.SetNeutralButton("Ok", (o, e4) =>
					{
					});

                alert.Show();
            }

        }
        //Fragment changed
        void pager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            //If keypad is visible, hide it

            if (CurrentFocus != null)
            {
                // When the soft keyboard is taking text, both settings fragments are told to
                // finish editing before the new page is shown.
                InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);

                if (imm.IsAcceptingText)
                {
                    _pumpSettingsViewPagerFragment.FinishEditing();
                    _cLevelSettingsViewPagerFragment.FinishEditing();
                }
            }
            // Refreshes the new page, moves the tab bar to match the pager, then recomputes bar
            // visibility; SettingsChanged refreshes the page's controls once more.
            UpdateControls();
            ActionBar.SetSelectedNavigationItem(pager.CurrentItem);

            SettingsChanged(_settingsHaveChange);
           
            
            
        }

        public void SetNextTab()
        {
            // Moves to the next tab by index, relying on tab and page indexes being equal.
            ActionBar.SetSelectedNavigationItem(pager.CurrentItem+1);
        }


        //Reset status messages in a control view
        private void UpdateControls()
        {
            // Every page in the adaptor must derive from BaseViewPagerFragment, or this cast
            // throws.
            BaseViewPagerFragment fragment = (BaseViewPagerFragment)adaptor.GetItem(pager.CurrentItem);
            fragment.UpdateControls();
        }
        
        protected override void OnDestroy()
        {
            
            // Persists the current panel name and address before the connection closes, so the
            // next launch's retrieveset restores them.
            saveset();
            
            base.OnDestroy();
            if (CommManager.HasInstance()) CommManager.Instance.Close();
				
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // A chosen device is taken only when the result is Ok, no panel is connected and
            // extras are present; it is stored and then connected with a full settings read.
            if ((resultCode == Result.Ok) && !CommManager.IsConnected && data != null && data.Extras != null)
            {
                var name = data.Extras.GetString("device_name");
                var address = data.Extras.GetString("device_address");

                CommManager.Instance.SetDevice(address, name, false);
                ConnectPanel( true );
            }

        }

        public void ConnectPanel(bool bLoadSettings)
        {
            // The progress dialog stays until one of the worker's outcomes dismisses it.
            var dialog = ProgressDialog.Show(this, "Panel " + CommManager.Instance.ActiveName, "Connecting ...", false);
            new Thread(delegate()
                {
                    // A stored PIN skips the prompt; an empty one makes the worker wait for the
                    // dialog built below.
                    pin = CommManager.Instance.ActivePIN;
                    if ( pin == "" )
                    {
                        RunOnUiThread(delegate()
                            {
                                EditText input = new EditText(this);
                                input.SetSingleLine();
                                input.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(pin_length) });
                                input.SetRawInputType(Android.Text.InputTypes.NumberVariationPassword);
                                var alert = new AlertDialog.Builder(this);
                                alert.SetTitle("Enter PIN");
                                alert.SetView(input);
                                alert.SetNegativeButton("Cancel", delegate(object o2, DialogClickEventArgs e2 )
                                    {
                                        // A single NUL marks cancel, distinct from the empty start
                                        // value the worker waits on.
                                        pin = "\0"; 
                                    }
                                );
                                alert.SetPositiveButton("Submit", delegate(object o2, DialogClickEventArgs e2 )
                                    {
                                        // A shorter PIN is padded with NULs, e.g. '1234' becomes
                                        // '1234' plus two NULs, so even an empty submission is six
                                        // characters and never equals the cancel mark.
                                        if( input.Text.Length > pin_length ) pin = input.Text.Substring(0,pin_length);
                                        else pin = input.Text + new string('\x0000',pin_length-input.Text.Length);
                                    });
                                alert.Create();
                                // Back or a touch outside the prompt cancels it as the Cancel button does
                                alert.Show().CancelEvent += delegate { pin = "\0"; };
                            });

                        // Polls every 100 ms while the UI thread's dialog handlers write pin.
                        while (pin == "")
                        {
                            Thread.Sleep(100);

                        }

                        // The cancel mark turns back into empty, which aborts the connect below.
                        if (pin == "\x0000")
                        {
                            pin = "";
                            
                        }
                            

                    }

                    // Aborted: stop the connection page's loop timer and return to the first tab.
                    if (pin == "")
                    {
                        dialog.Dismiss();
                        RunOnUiThread(delegate()
                            {

                                BlueToothSignalViewPagerFragment f = (BlueToothSignalViewPagerFragment)adaptor.GetItem(0);
                                f.StopLoopTimer();
                                ActionBar.SetSelectedNavigationItem(0);
                            });
                        return;
                    }

                    // Any previous link is closed before a new attempt.
                    if (CommManager.HasInstance())
                        CommManager.Instance.Close();

                    // Up to three ConnectDevice attempts while not connected; an exception from
                    // any attempt ends the retries and shows its message.
                    int nRetry = 3;
                    try
                    {
                        while (!CommManager.IsConnected && nRetry-- > 0)
                            CommManager.Instance.ConnectDevice();
                    }
                    catch (Exception e)
                    {
                        dialog.Dismiss();
                        RunOnUiThread
                        (() =>
                            {
                                var alert = new AlertDialog.Builder(this);
                                alert.SetTitle("Connection Error");
                                alert.SetMessage("Unable to connect to " + CommManager.Instance.ActiveName + "\n" + e.Message);
                                alert.SetNeutralButton("Ok", (o2, e2) => { return; });

                                alert.Show();
                                BlueToothSignalViewPagerFragment f = (BlueToothSignalViewPagerFragment)adaptor.GetItem(0);
                                CommManager.Instance.Name = null;
                                f.StopLoopTimer();
                                ActionBar.SetSelectedNavigationItem(0);
                            }
                        );
                        return;
                    }
                    if (CommManager.IsConnected)
                    {
                        // All three WritePin failures leave nRetry at -1 (3→2, 2→1, 1→0, then 0 >
                        // 0 fails and still decrements to -1), while success on the third try
                        // leaves 0, so only nRetry < 0 means every attempt was refused.
                        nRetry = 3;
                        while (nRetry-- > 0 && !CommManager.Instance.WritePin(pin)) ;

                        if (nRetry < 0)
                        {
                            // The refused PIN is cleared in CommManager so the next connect
                            // prompts again.
                            pin = "";
                            CommManager.Instance.ActivePIN = pin;
                            dialog.Dismiss();
                            RunOnUiThread(() =>
                                {
                                    var alert = new AlertDialog.Builder(this);
                                    alert.SetTitle("Connection Error");
                                    alert.SetMessage("Incorrect PIN");
                                    alert.SetNeutralButton("Ok", (o2, e2) => { return; });

                                    alert.Show();
                                    BlueToothSignalViewPagerFragment f = (BlueToothSignalViewPagerFragment)adaptor.GetItem(0);
                                    CommManager.Instance.Close();
                                    CommManager.Instance.Name = null;
                                    f.StopLoopTimer();
                                    ActionBar.SetSelectedNavigationItem(0);
                                }
                            );
                        }
                        else
                        {
                            // The accepted PIN is stored for later reconnects such as OnResume's.
                            CommManager.Instance.ActivePIN = pin;
                            if (bLoadSettings)
                            {
                                RunOnUiThread(() =>
                                    {
                                        dialog.SetMessage("Loading current settings...");
                                    }
                                );
                                // LoadingData is raised for the full read, and saveset records
                                // this panel as the last one used.
                                CommManager.Instance.LoadingData = true;
                                saveset();
                                if( CommManager.Instance.ReadAll() )
                                {
                                    // SettingsUpdated runs on the UI thread after ReadAll
                                    // succeeds; the loop timer starts only when the dialog is
                                    // dismissed.
                                    RunOnUiThread(()=>{EzConnectStatus.Instance.SettingsUpdated();});
                                    CommManager.Instance.LoadingData = false;
                                    RunOnUiThread(() =>
                                        {
                                            dialog.Dismiss();
                                            BlueToothSignalViewPagerFragment f = (BlueToothSignalViewPagerFragment)adaptor.GetItem(0);
                                            f.StartLoopTimer();
                                        }
                                    );
                                }
                                else
                                {
                                    CommManager.Instance.LoadingData = false;
                                    dialog.Dismiss();
                                    RunOnUiThread(()=>
                                        {
                                            var alert = new AlertDialog.Builder(this);
                                            alert.SetTitle("Error Loading Settings");
                                            alert.SetMessage("Unable to load settings from: " + CommManager.Instance.ActiveName);
                                            alert.SetNeutralButton("Ok", (o2, e2) => { return; });

                                            alert.Show();
                                            BlueToothSignalViewPagerFragment f = (BlueToothSignalViewPagerFragment)adaptor.GetItem(0);
                                            // A failed settings read closes the link as well as
                                            // clearing the name.
                                            CommManager.Instance.Close();
                                            CommManager.Instance.Name = null;
                                            f.StopLoopTimer();
                                            ActionBar.SetSelectedNavigationItem(0);
                                        }
                                    );
                                }
                            }
                            else
                            {
                                // Without a settings read, the loop timer starts straight away.
                                RunOnUiThread(() =>
                                {
                                    dialog.Dismiss();
                                    BlueToothSignalViewPagerFragment f = (BlueToothSignalViewPagerFragment)adaptor.GetItem(0);
                                    f.StartLoopTimer();
                                }
                                );
                            }
                        }
                    }
                    else
                    {
                        // No exception was thrown, yet the panel is still not connected after
                        // three attempts.
                        dialog.Dismiss();
                        RunOnUiThread(() =>
                                {
                                    var alert = new AlertDialog.Builder(this);
                                    alert.SetTitle("Connection Error");
                                    alert.SetMessage("Unable to connect to " + CommManager.Instance.ActiveName);
                                    alert.SetNeutralButton("Ok", (o2, e2) => { return; });

                                    alert.Show();
                                    BlueToothSignalViewPagerFragment f = (BlueToothSignalViewPagerFragment)adaptor.GetItem(0);
                                    CommManager.Instance.Name = null;
                                    f.StopLoopTimer();
                                    ActionBar.SetSelectedNavigationItem(0);
                                }
                        );
                    }
                }
            ).Start();
        }
        
        public void SettingsChanged(bool settingsHaveChanged)
        {
            SettingsHaveChanged = settingsHaveChanged;
            // Pages with an index up to fragmentToCheck hold no settings: 0 and 1 on wide screens,
            // 0 to 2 when the pump status page exists. On a phone, page 3 (pump settings) shows
            // the warning bar and cancel/apply when the flag is set, and load/save when it is
            // clear.
            int fragmentToCheck = 1;
            if (Resources.Configuration.SmallestScreenWidthDp < 600)
            {
                fragmentToCheck++;
            }
            if (pager.CurrentItem <= fragmentToCheck)
            {
                _warningBarTextView.Visibility = ViewStates.Gone;
                _loadSaveSettingsButtonsLayout.Visibility = ViewStates.Gone;
                _cancelSaveSettingsButtonLayout.Visibility = ViewStates.Gone;
            }
            else if (settingsHaveChanged)
            {
                _warningBarTextView.Visibility = ViewStates.Visible;
                _loadSaveSettingsButtonsLayout.Visibility = ViewStates.Gone;
                _cancelSaveSettingsButtonLayout.Visibility = ViewStates.Visible;

            }

            else
            {
                _warningBarTextView.Visibility = ViewStates.Gone;
                _loadSaveSettingsButtonsLayout.Visibility = ViewStates.Visible;
                _cancelSaveSettingsButtonLayout.Visibility = ViewStates.Gone;
            }

            UpdateControls();

        }

        public void SetFocus()
        {
            // Forwards focus to the page now shown; the same BaseViewPagerFragment cast applies.
            BaseViewPagerFragment fragment = (BaseViewPagerFragment)adaptor.GetItem(pager.CurrentItem);
            fragment.SetFocus();
        }



        #region Mru Retriever

        protected void saveset()
        {
            // Writes CommManager's current name and address to the private "EZ Connect"
            // preferences; Commit writes them synchronously.
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("EZ Connect", FileCreationMode.Private);
            ISharedPreferencesEditor edit = prefs.Edit();
            edit.PutString("SelectedPanel", CommManager.Instance.Name);
            edit.PutString("PanelAddress", CommManager.Instance.Address);
            edit.Commit();
        }

        protected void retrieveset()
        {
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("EZ Connect", FileCreationMode.Private);
            // Missing keys come back null, and both values go to SetDevice with true, where
            // OnActivityResult passes false.
            string name = prefs.GetString("SelectedPanel",null);
            string address = prefs.GetString("PanelAddress",null);
            CommManager.Instance.SetDevice(address, name, true);
        }
        #endregion


        #region Gesture Listener
        /// <summary>
        /// Of the gesture callbacks, only OnFling handles its event, writing the fling velocities
        /// into the warning bar text and returning true; the others return false or do nothing.
        /// </summary>
        public bool OnDown(MotionEvent e)
        {
            return false;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {

            _warningBarTextView.Text = String.Format("Fling velocity: {0} x {1}", velocityX, velocityY);
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {

        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public void OnShowPress(MotionEvent e)
        {

        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }
        #endregion

    }
}
