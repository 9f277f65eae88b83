/*
 * Shows live pump status, board details and a level gauge, and exports the controller's event log
 * to a file that is then shared by email. Changes in EzConnectStatus refresh the gauge and lists
 * through Instance_Changed. Subscription happens in OnCreateView and removal in OnDestroyView. The
 * download button runs a background thread. It writes a 50-byte header from current settings, then
 * event records from EEPROM pages 0 to 254 and service records from page 255. Each record is
 * rebuilt into a 50-byte record ending in a CRC. The thread also marshals progress updates to the
 * UI thread.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using EzConnectMobile_Base;
using Android.Graphics;
using System.IO;
using System.Threading;


namespace EzConnectMobile_Droid
{
    class PumpStatusViewPagerFragment : BaseViewPagerFragment
    {
		/// <summary>
		/// 4080 = 255 pages × 16 records, the most event records the page loop can read.
		/// </summary>
		const int MAX_EVENTS = 4080;
		/// <summary>
		/// 128 service records of 4 bytes span 512 bytes of one response, the same span as 16 event
		/// records of 32 bytes.
		/// </summary>
		const int MAX_SERVICE_EVENTS = 128;
		const int EVENT_RECORDS_PER_PACKET = 16;

        ListView pump1ListView = null;
        ListView pump2ListView = null;
        TextView controlBoardId;
		TextView FirmwareRelease;
		TextView DeviceTime;
		public LinearGuageView GuageView {get;set;}
		/// <summary>
		/// Shared scratch record: CreateDownloadFile, LongToEventStream and the doBuild methods all
		/// write into whichever array is current, and doParseRecord replaces it for each record.
		/// </summary>
		byte[] EventStream;
		/// <summary>
		/// Holds the last CommManager response that the record builders read from.
		/// </summary>
		byte[] InBuff;
		ProgressDialog progressDialog;
		int TransferErrCnt;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			View view = inflater.Inflate(Resource.Layout.PumpStatus, container, false);
            controlBoardId = view.FindViewById<TextView>(Resource.Id.ControlBoardId);
			FirmwareRelease = view.FindViewById<TextView> (Resource.Id.FirmwareRelease);
			DeviceTime = view.FindViewById<TextView> (Resource.Id.DeviceTime);
			TextView appVersion = view.FindViewById<TextView> (Resource.Id.SoftwareRelease);
			appVersion.Text = MainActivity.currentMainActivity.PackageManager.GetPackageInfo(MainActivity.currentMainActivity.PackageName, 0).VersionName;


			LinearLayout gauge = view.FindViewById<LinearLayout> (Resource.Id.linearLayoutWithGuageView);
			GuageView = new LinearGuageView (this.Activity.BaseContext);
			this.UpdateGuage ();
			gauge.AddView (GuageView);

			EzConnectStatus.Instance.StatusChanged += Instance_Changed;
			EzConnectStatus.Instance.DataChanged += Instance_Changed;

            pump1ListView = view.FindViewById<ListView>(Resource.Id.Pump1ListView);
			if (this.pump1ListView != null) {
				pump1ListView.Adapter = new StatusItemAdapter(this.Activity, EzConnectStatus.Instance.Pump1Status);
			}

            pump2ListView = view.FindViewById<ListView>(Resource.Id.Pump2ListView);
			// Pump 2 is bound only on non-simplex units. UpdateViewPagerFragment later binds or
			// clears it when the simplex state changes.
			if (!EzConnectStatus.Instance.IsSimplex && this.pump2ListView != null) {
				pump2ListView.Adapter = new StatusItemAdapter(this.Activity, EzConnectStatus.Instance.Pump2Status);
			}
			Button syncButton = view.FindViewById<Button> (Resource.Id.syncClockButton);
			syncButton.SetAllCaps (false);
			syncButton.Click += delegate(object sender, EventArgs e) {
				CommManager.Instance.SyncClock = true;
			};
			Button downloadBtn = view.FindViewById<Button> (Resource.Id.downloadLogButton);
			downloadBtn.SetAllCaps (false);
			// Sets LoadingData before the download starts and clears it after the worker thread
			// finishes, whatever the result.
			downloadBtn.Click += delegate(object sender, EventArgs e) {
				// OK to load the data
				CommManager.Instance.LoadingData = true;
				// Make sure the filename does not already exist
				string filename;
				int ncnt = 0;
				// Tries "Tfr_<name>_yyyyMMdd.EZI", then "(1)", "(2)" and so on until the name is
				// free, so an earlier export from the same day is never overwritten.
				do {
					string newname = "Tfr_" + CommManager.Instance.ActiveName + "_";
					newname += DateTime.Now.ToString("yyyyMMdd");
					if (ncnt > 0)
						newname += "(" + ncnt + ")";
					newname += ".EZI";
					// See if newname exists
					var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
					filename = System.IO.Path.Combine (path, newname);
					ncnt++;
				} while (File.Exists (filename));
				//
				progressDialog = new ProgressDialog (MainActivity.currentMainActivity); 
				progressDialog.SetMessage ("Creating Control Header...");
				progressDialog.SetTitle ("Download Log");
				progressDialog.SetProgressStyle (ProgressDialogStyle.Horizontal);
				progressDialog.Max = MAX_EVENTS;
				progressDialog.SetCancelable (false);
				progressDialog.Show ();
				// File building and the EEPROM reads block, so they run off the UI thread. Every
				// dialog and window change is posted back with RunOnUiThread.
				var t = new Thread(() => {
					// Keep the screen from locking
					this.Activity.RunOnUiThread(() => 
						MainActivity.currentMainActivity.Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn));

					// Create the download file
					if (CreateDownloadFile(filename)) {
						this.Activity.RunOnUiThread(() => { 
							progressDialog.Dismiss(); 
							SendEmail(filename); 
						});
					}
					else {
						// On failure the partial file is deleted before the alert, so a failed
						// export leaves no file behind.
						this.Activity.RunOnUiThread(() => {
							progressDialog.Dismiss();
							File.Delete(filename);
							AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity)
								.SetTitle("Send Download Log")
								.SetMessage("Unable to download the log file.")
								.SetNeutralButton("Ok", delegate(object o, DialogClickEventArgs e1) {
									// Nothing to do
								});
							builder.Create();
							builder.Show();
						});
					}
					// Reset communications to continue updating the main screen
					CommManager.Instance.ResetOperatingMode();
					// Done loading data
					CommManager.Instance.LoadingData = false;
					// Clear the lock on the screen setting
					this.Activity.RunOnUiThread(() =>
						MainActivity.currentMainActivity.Window.SetFlags(0, WindowManagerFlags.KeepScreenOn));
				});
				t.Start();
			};
            return view;
        }

		/// <summary>
		/// Returns false if the file cannot be created or any step throws, for example when a
		/// setting string does not parse. The caller then deletes the file.
		/// </summary>
		bool CreateDownloadFile(string filename) {
			var set = EzConnectStatus.Instance.EzConnectSettings;

			FileStream fs;
			try{
				fs = File.Open (filename, FileMode.Create);
			}
			catch(Exception){
				// Could not create file
				return false;
			}
			BinaryWriter writer = new BinaryWriter(fs, System.Text.Encoding.ASCII);
			try{
				long longValue;
				short written;
				ushort date;

				EventStream = new byte[50];
				// 0-255 Header
				EventStream [0] = 0x40;	 // "@EZI"
				EventStream [1] = 0x45;
				EventStream [2] = 0x5A;
				EventStream [3] = 0x49;	
				// Big-endian into bytes 4-7. Bytes 8-9, 33-37 and 43 stay zero because the array
				// is new.
				longValue = long.Parse( set.GetSettingByRegisterEnum(SettingIdEnum.SerialNumber).StringValue); // CTRL_BOARD_ID
				LongToEventStream (longValue, 4);
				EventStream [8] = 0; // RSV_WORD4
				EventStream [9] = 0;
				EventStream [10] = 0x30; // "01.00"
				EventStream [11] = 0x31;
				EventStream [12] = 0x2E;
				EventStream [13] = 0x30;
				EventStream [14] = 0x30;
				// Each level is a big-endian 16-bit pair: high byte = value / 256, low byte = the
				// remainder. For example, 300 gives 1 and 44.
				written = (short)GetSettingsValue (SettingIdEnum.OpRange);
				EventStream [15] = (byte)(written / 256);
				EventStream [16] = (byte)(written - EventStream [15] * 256);
				written = (short)GetSettingsValue (SettingIdEnum.OverrideLevel);
				EventStream[17] = (byte)(written / 256);
				EventStream[18] = (byte)(written - EventStream[17] * 256);
				written = (short)GetSettingsValue (SettingIdEnum.StartLevel);
				EventStream[19] = (byte)(written / 256);
				EventStream[20] = (byte)(written - EventStream[19] * 256);
				written = (short)GetSettingsValue (SettingIdEnum.StopLevel);
				EventStream[21] = (byte)(written / 256);
				EventStream[22] = (byte)(written - EventStream[21] * 256);
				EventStream[23] = (byte)(PumpingDirectionEnum)set.GetSettingByRegisterEnum(SettingIdEnum.PumpDirection).Value;
				EventStream[24] = (byte)(PumpSequenceEnum)set.GetSettingByRegisterEnum(SettingIdEnum.PumpSequence).Value;
				// On and off times are converted to seconds and stored as 4-byte big-endian values
				// in bytes 25-28 and 29-32.
				longValue = CommManager.Instance.doFormatTextToSeconds(set.GetSettingByRegisterEnum(SettingIdEnum.TimeDoseOnTime).StringValue);
				LongToEventStream (longValue, 25);
				longValue = CommManager.Instance.doFormatTextToSeconds(set.GetSettingByRegisterEnum(SettingIdEnum.TimeDoseOffTime).StringValue);
				LongToEventStream (longValue, 29);
				written = (short)GetSettingsValue (SettingIdEnum.AlarmLevel);
				EventStream[38] = (byte)(written / 256);
				EventStream[39] = (byte)(written - EventStream[38] * 256);
				EventStream[40] = (byte)(PumpConfigurationEnum)set.GetSettingByRegisterEnum(SettingIdEnum.PumpConfig).Value;
				EventStream[41] = (byte)(PumpingOperationEnum)set.GetSettingByRegisterEnum(SettingIdEnum.Dosing).Value;
				EventStream[42] = (byte)(UnitsOfMeasureEnum)set.GetSettingByRegisterEnum(SettingIdEnum.SensorUnits).Value;
				EventStream[43] = 0; // Event ID
				date = doBuildConfigDate1 ();
				EventStream[44] = (byte)(date / 256);
				EventStream[45] = (byte)(date - EventStream[44]*256);
				date = doBuildConfigDate2 ();
				EventStream[46] = (byte)(date / 256);
				EventStream[47] = (byte)(date - EventStream[46]*256);
				// The header ends in two ASCII zeros instead of the CRC that event records carry
				// in these bytes.
				EventStream[48] = 0x30; // "00"
				EventStream[49] = 0x30;
				// Write the header file
				writer.Write(EventStream);
				if (!DownloadRecords(writer)) {
					fs.Close();
					return false;
				}
				fs.Close();
			}
			catch(Exception){
				fs.Close ();
				return false;
			}
			return true;
		}
		//--------------------------------------------------------------------------------------------
		short GetSettingsValue(SettingIdEnum id){
			string s = EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum(id).StringValue;
			double workValue = double.Parse(s);
			UnitsOfMeasureEnum units = (UnitsOfMeasureEnum)CommManager.Instance.RegisterValues[(int)SettingIdEnum.SensorUnits];
			if (units == UnitsOfMeasureEnum.TenthsOfInches)
				workValue *= 10.0;
			
			return (short)workValue;
		}

		/// <summary>
		/// Packs hour × 2048 + day × 64 + (year − 2000). Hour 13, day 5 and year offset 21 give
		/// 26624 + 320 + 21 = 26965.
		/// </summary>
		ushort doBuildConfigDate1(){

			ushort date;

			var dtNow = DateTime.Now;
			date = (ushort)(dtNow.Hour * 2048); 
			date += (ushort)(dtNow.Day * 64); 
			date += (ushort)(dtNow.Year - 2000);

			return date;
		}
		/// <summary>
		/// Packs second × 1024 + minute × 32 + month. Second 10, minute 3 and month 4 give 10240 +
		/// 96 + 4 = 10340.
		/// </summary>
		ushort doBuildConfigDate2(){

			ushort date;

			var dtNow = DateTime.Now;
			date = (ushort)(dtNow.Second * 1024); 
			date += (ushort)(dtNow.Minute * 32); 
			date += (ushort)(dtNow.Month);

			return date;
		}
		/// <summary>
		/// Writes workInt big-endian into EventStream[index..index+3]. 16909060 gives 1, remainder
		/// 131844; then 2, remainder 772; then 3 and 4.
		/// </summary>
		void LongToEventStream(long workInt, int index){

			long word;

			word = workInt / 16777216;
			EventStream [index] = (byte)(word);
			workInt -= (word * 16777216);
			word = workInt / 65536;
			EventStream [index + 1] = (byte)(word);
			workInt -= (word * 65536);
			word = workInt / 256;
			EventStream [index + 2] = (byte)(word);
			EventStream [index + 3] = (byte)(workInt - (word * 256));
		}

		/// <summary>
		/// Returns false only when an EEPROM read fails; reaching the end of the records is not an
		/// error.
		/// </summary>
		bool DownloadRecords(BinaryWriter writer) {
			int n, i;
			Activity.RunOnUiThread (() => progressDialog.SetMessage ("Downloading Event records..."));
			n = EVENT_RECORDS_PER_PACKET;
			// Sets ReadEvent both in the local register copy and on the device before any EEPROM
			// page is read.
			CommManager.Instance.RegisterValues [(int)SettingIdEnum.ReadEvent] = 1;
			CommManager.Instance.Write ((int)SettingIdEnum.ReadEvent, 1);

			TransferErrCnt = 0;
			// Setup loop to read all EventStream
			for (i = 0; (i < 255) && (n == EVENT_RECORDS_PER_PACKET); i++) 
			{
				if (!CommManager.Instance.ReadEEPROM (i)) {
					// Read error
					return false;
				}
				// n is left at the number of records parsed from this page, which the loop
				// condition above tests.
				n = 0;  // Default to no events transferred
				for (; n < EVENT_RECORDS_PER_PACKET; n++) {
					// Parse the event
					if (!doParseRecord (writer, true, n)) {
						// End of records
						break;
					}
					this.Activity.RunOnUiThread (() => progressDialog.IncrementProgressBy (1));
				}
				// Determine if more events to download
			}

			// Now do the service button records
			Activity.RunOnUiThread(() => {
				progressDialog.SetMessage("Downloading Service records...");
				progressDialog.Max = MAX_SERVICE_EVENTS;
				progressDialog.Progress = 0;
			});

			// Init
			TransferErrCnt = 0;
			// Service records sit on page 255 and are parsed until the end marker or 128 records.
			if (CommManager.Instance.ReadEEPROM (255)) {
				for (n = 0; n < MAX_SERVICE_EVENTS; n++) {
					// Parse the event
					if (!doParseRecord (writer, false, n)) {
						// End of records
						break;
					}
					this.Activity.RunOnUiThread (() => progressDialog.IncrementProgressBy (1));
				}
			} else {
				// Problem reading registers
				return false;
			}
			return true;
		}

		/// <summary>
		/// Takes the latest response, builds record n into a new zeroed EventStream, and writes it
		/// unless it is the end marker.
		/// </summary>
		bool doParseRecord(BinaryWriter writer, bool bEvent, int n){
			// Get buffer
			InBuff = CommManager.Instance.Response;
			EventStream = new byte[50];
			doBuildRecord (bEvent, n);
			// Check to see if this is the end
			if ((EventStream [44] == 0xFF) &&
				(EventStream [45] == 0xFF) &&
				(EventStream [46] == 0xFF) &&
				(EventStream [47] == 0xFF)) {
				return false;
			}
			// Write event
			TransferErrCnt = 0;
			writer.Write (EventStream);
			return true;
		}

		/// <summary>
		/// Event records take 32 bytes at n × 32 and spread them over the 50-byte layout, with the
		/// high bytes of 32-bit fields set to zero. Service records take 4 bytes at n × 4 and carry
		/// only event id 25 and the date. Arguments are evaluated left to right, so each doBuild
		/// call gets the high byte first.
		/// </summary>
		void doBuildRecord(bool bEvent, int n){

			int i;

			if (bEvent) {
				i = n * 32;
				EventStream [43] = InBuff [i++];
				EventStream [0] = InBuff [i++];
				EventStream [10] = 0;
				EventStream [11] = 0;
				EventStream [12] = InBuff [i++];
				EventStream [13] = InBuff [i++];
				EventStream [26] = 0;
				EventStream [27] = 0;
				EventStream [28] = InBuff [i++];
				EventStream [29] = InBuff [i++];
				EventStream [38] = InBuff [i++];
				EventStream [39] = InBuff [i++];
				EventStream [2] = InBuff [i++];
				EventStream [3] = InBuff [i++];
				EventStream [4] = InBuff [i++];
				EventStream [5] = InBuff [i++];
				EventStream [6] = 0;
				EventStream [7] = 0;
				EventStream [8] = InBuff [i++];
				EventStream [9] = InBuff [i++];
				EventStream [40] = InBuff [i++];
				EventStream [41] = InBuff [i++];
				EventStream [14] = InBuff [i++];
				EventStream [15] = InBuff [i++];
				EventStream [16] = InBuff [i++];
				EventStream [17] = InBuff [i++];
				EventStream [18] = 0;
				EventStream [19] = 0;
				EventStream [20] = InBuff [i++];
				EventStream [21] = InBuff [i++];
				EventStream [34] = 0;
				EventStream [35] = 0;
				EventStream [36] = InBuff [i++];
				EventStream [37] = InBuff [i++];
				EventStream [22] = 0;
				EventStream [23] = 0;
				EventStream [24] = InBuff [i++];
				EventStream [25] = InBuff [i++];
				EventStream [30] = 0;
				EventStream [31] = 0;
				EventStream [32] = InBuff [i++];
				EventStream [33] = InBuff [i++];
				doBuildYDH (InBuff [i++], InBuff [i++]);
				doBuildMMS (InBuff [i++], InBuff [i++]);
			} else {
				i = n * 4;
				EventStream [43] = 25;
				doBuildYDH (InBuff [i++], InBuff [i++]);
				doBuildMMS (InBuff [i++], InBuff [i++]);
			}
			// Load Common CRC bytes
			// Calculate CRC here
			ushort crc = 0xFFFF;
			// The CRC covers bytes 0-47, starts at 0xFFFF and is stored big-endian in bytes 48-49.
			for(int j = 0; j <= 47; j++)
				CommManager.Instance.CalcCRC(crc, EventStream[j], out crc);
			EventStream [48] =(byte) (crc / 256);
			EventStream [49] = (byte)(crc & 0xFF);
		}

		/// <summary>
		/// Moves the top 6 bits to bits 0-5, the middle 5 to bits 6-10 and the low 5 to bits 11-15.
		/// This gives the doBuildConfigDate1 layout: 21677 (21, 5, 13) becomes 26965.
		/// </summary>
		void doBuildYDH(byte inHigh, byte inLow){

			int workInt = inHigh * 256 + inLow;
			int workWord = workInt / 1024;
			int localData = workWord;
			workInt -= (workWord * 1024);
			workWord = workInt / 32;
			localData += (workWord * 64);
			workInt -= (workWord * 32);
			localData += (workInt * 2048);
			EventStream [44] = (byte)(localData / 256);
			EventStream [45] = (byte)(localData - EventStream [44] * 256);
		}
		/// <summary>
		/// Moves the top 4 bits to bits 0-3, the middle 6 to bits 4-9 and the low 6 to bits 10-15.
		/// For example, 16586 (4, 3, 10) becomes 4 + 48 + 10240 = 10292.
		/// </summary>
		void doBuildMMS(byte inHigh, byte inLow){

			int workInt = inHigh * 256 + inLow;
			int workWord = workInt / 4096;
			int localData = workWord;
			workInt -= (workWord * 4096);
			workWord = workInt / 64;
			localData += (workWord * 16);
			workInt -= (workWord * 64);
			localData += (workInt * 1024);
			EventStream [46] = (byte)(localData / 256);
			EventStream [47] = (byte)(localData - EventStream [46] * 256);
		}

		private void SendEmail(string filename){
			Intent emailIntent = new Intent (Intent.ActionSend);
			emailIntent.SetType ("message/rfc822");
			emailIntent.PutExtra (Intent.ExtraText, "The log file for panel: " + CommManager.Instance.ActiveName);  
			emailIntent.PutExtra (Intent.ExtraSubject, "Downloaded log");  
			Java.IO.File file = new Java.IO.File (filename);
			if (file.IsFile) {
				// Makes the file readable by all apps so that the chosen mail app can open the
				// file URI.
				file.SetReadable (true, false);
				var uri = Android.Net.Uri.FromFile (file);
				emailIntent.PutExtra (Intent.ExtraStream, uri);
				// Send email
				MainActivity.currentMainActivity._bIgnorePause = true;
				StartActivityForResult (Intent.CreateChooser (emailIntent, "Send Download File..."), 0);
				// The file is only marked for removal when the process exits, so the mail app can
				// still read it after the chooser returns.
				file.DeleteOnExit ();
			} else {
				AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity)
					.SetTitle("Send Download Log")
					.SetMessage("Unable to open the file: " + filename)
					.SetNeutralButton("Ok", delegate(object o, DialogClickEventArgs e) {
						// Nothing to do
					});
				builder.Create();
				builder.Show();
			}
		}

		/// <summary>
		/// Runs for both StatusChanged and DataChanged and does the same work as UpdateControls.
		/// </summary>
		void Instance_Changed(object sender, EventArgs e)
        {
			this.UpdateGuage ();
            this.UpdateViewPagerFragment();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Removes the handlers added in OnCreateView, so status events stop reaching this
            // fragment once its views are gone.
            EzConnectStatus.Instance.DataChanged -= Instance_Changed;
            EzConnectStatus.Instance.StatusChanged -= Instance_Changed;
        }

        private void UpdateViewPagerFragment()
        {
            // Pump 1 gets a new adapter only when Pump1StatusIsNull is set. Otherwise the existing
            // adapter is kept.
            if (this.pump1ListView != null && EzConnectStatus.Instance.Pump1StatusIsNull)
            {
				this.pump1ListView.Adapter = new StatusItemAdapter(this.Activity, EzConnectStatus.Instance.Pump1Status);
            }
            if (this.pump2ListView != null)
            {
                // Simplex units clear pump 2. Otherwise it is rebuilt when flagged or when it has
                // no adapter, which covers a switch away from simplex.
                if (EzConnectStatus.Instance.IsSimplex)
                {
                    this.pump2ListView.Adapter = null;
                }
                else if (EzConnectStatus.Instance.Pump2StatusIsNull || this.pump2ListView.Adapter == null)
                {
					this.pump2ListView.Adapter = new StatusItemAdapter(this.Activity, EzConnectStatus.Instance.Pump2Status);
                }
            }
			// Text
			if (this.controlBoardId != null) {
				this.controlBoardId.Text = EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.SerialNumber).StringValue;
				this.FirmwareRelease.Text = (string)EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.RevisionNbr).Value;
				this.DeviceTime.Text = (string)EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.CurrentDateTime).Value;
			}
        }
		/// <summary>
		/// Sets the scale from 0 to OpRange and places the current level and the four thresholds
		/// from their setting strings. UpdateLabels runs last, after all values are set.
		/// </summary>
		private void UpdateGuage(){
			if (this.GuageView != null) {
				this.GuageView.Units = EnumHelper.ParseUnitOfMeasureEnumFromString (EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.SensorUnits).StringValue);
				this.GuageView.MinValue = 0; // Always
				this.GuageView.MaxValue = Convert.ToDouble (EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.OpRange).StringValue);
				this.GuageView.CurrentValue = Convert.ToDouble (EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.CLevelFreq).StringValue);
				this.GuageView.AlarmSetting = Convert.ToDouble (EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.AlarmLevel).StringValue);
				this.GuageView.OverrideSetting = Convert.ToDouble (EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.OverrideLevel).StringValue);
				this.GuageView.TimerEnabledSetting = Convert.ToDouble (EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.StartLevel).StringValue);
				this.GuageView.RedundantSetting = Convert.ToDouble (EzConnectStatus.Instance.EzConnectSettings.GetSettingByRegisterEnum (SettingIdEnum.StopLevel).StringValue);
				this.GuageView.UpdateLabels ();
			}
		}
        public override void UpdateControls()
        {
			this.UpdateGuage ();
            this.UpdateViewPagerFragment();
        }
    }
}
