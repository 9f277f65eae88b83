namespace EzConnectMobile_Droid {
    
    
    /// <summary>
    ///  Resource : base Resource Class
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        public static void UpdateIdValues() {
        }
        
        public class Array {
            
            // aapt resource value: 0x7F050000
            public const int hoa_state_array = 2131034112;
            
            // aapt resource value: 0x7F050006
            public const int level_transmitter = 2131034118;
            
            // aapt resource value: 0x7F050002
            public const int pump_configuration = 2131034114;
            
            // aapt resource value: 0x7F050005
            public const int pump_direction = 2131034117;
            
            // aapt resource value: 0x7F050001
            public const int pump_operation = 2131034113;
            
            // aapt resource value: 0x7F050003
            public const int pump_sequence = 2131034115;
            
            // aapt resource value: 0x7F050004
            public const int units_of_measure = 2131034116;
            
            static Array() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Array() {
            }
        }
        
        public class Attribute {
            static Attribute() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Attribute() {
            }
        }
        
        public class Drawable {
            
            // aapt resource value: 0x7F020000
            public const int ic_launcher = 2130837504;
            
            // aapt resource value: 0x7F020001
            public const int sjelogo = 2130837505;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public class Id {
            
            // aapt resource value: 0x7F060000
            public const int BlueToothSignalLinearLayout = 2131099648;
            
            // aapt resource value: 0x7F060014
            public const int CLevelSettingsListView = 2131099668;
            
            // aapt resource value: 0x7F06002A
            public const int ControlBoardId = 2131099690;
            
            // aapt resource value: 0x7F060029
            public const int ControlBoardIdLabel = 2131099689;
            
            // aapt resource value: 0x7F060030
            public const int DeviceTime = 2131099696;
            
            // aapt resource value: 0x7F06002F
            public const int DeviceTimeLabel = 2131099695;
            
            // aapt resource value: 0x7F060015
            public const int DummyEdit = 2131099669;
            
            // aapt resource value: 0x7F06002E
            public const int FirmwareRelease = 2131099694;
            
            // aapt resource value: 0x7F06002D
            public const int FirmwareReleaseLabel = 2131099693;
            
            // aapt resource value: 0x7F060024
            public const int Pump1ListView = 2131099684;
            
            // aapt resource value: 0x7F060025
            public const int Pump2ListView = 2131099685;
            
            // aapt resource value: 0x7F060026
            public const int PumpSettingsListView = 2131099686;
            
            // aapt resource value: 0x7F060022
            public const int PumpStatusLinearLayout = 2131099682;
            
            // aapt resource value: 0x7F060002
            public const int SelectedPanel = 2131099650;
            
            // aapt resource value: 0x7F060001
            public const int SelectedPanelLabel = 2131099649;
            
            // aapt resource value: 0x7F06002C
            public const int SoftwareRelease = 2131099692;
            
            // aapt resource value: 0x7F06002B
            public const int SoftwareReleaseLabel = 2131099691;
            
            // aapt resource value: 0x7F06001A
            public const int WarningBar = 2131099674;
            
            // aapt resource value: 0x7F060021
            public const int applySettingsButton = 2131099681;
            
            // aapt resource value: 0x7F06000D
            public const int bluetoothConnectionPercentLabel = 2131099661;
            
            // aapt resource value: 0x7F06000E
            public const int bluetoothConnectionPercentTextView = 2131099662;
            
            // aapt resource value: 0x7F06001F
            public const int cancelApplyButtons = 2131099679;
            
            // aapt resource value: 0x7F060020
            public const int cancelSettingsButton = 2131099680;
            
            // aapt resource value: 0x7F060005
            public const int connectButton = 2131099653;
            
            // aapt resource value: 0x7F060006
            public const int disconnectButton = 2131099654;
            
            // aapt resource value: 0x7F060033
            public const int downloadLogButton = 2131099699;
            
            // aapt resource value: 0x7F06000F
            public const int gridLayout1 = 2131099663;
            
            // aapt resource value: 0x7F060010
            public const int gridLayout2 = 2131099664;
            
            // aapt resource value: 0x7F060013
            public const int gridLayout3 = 2131099667;
            
            // aapt resource value: 0x7F060023
            public const int linearLayout2 = 2131099683;
            
            // aapt resource value: 0x7F060027
            public const int linearLayout4 = 2131099687;
            
            // aapt resource value: 0x7F060035
            public const int linearLayout5 = 2131099701;
            
            // aapt resource value: 0x7F060034
            public const int linearLayout6 = 2131099700;
            
            // aapt resource value: 0x7F060036
            public const int linearLayout7 = 2131099702;
            
            // aapt resource value: 0x7F060037
            public const int linearLayout8 = 2131099703;
            
            // aapt resource value: 0x7F060031
            public const int linearLayoutWithGuageView = 2131099697;
            
            // aapt resource value: 0x7F06001C
            public const int loadSaveButtons = 2131099676;
            
            // aapt resource value: 0x7F06001D
            public const int loadSettingsButton = 2131099677;
            
            // aapt resource value: 0x7F060028
            public const int logo = 2131099688;
            
            // aapt resource value: 0x7F060009
            public const int packetsFailedLabel = 2131099657;
            
            // aapt resource value: 0x7F06000A
            public const int packetsFailedTextView = 2131099658;
            
            // aapt resource value: 0x7F060007
            public const int packetsSentLabel = 2131099655;
            
            // aapt resource value: 0x7F060008
            public const int packetsSentTextView = 2131099656;
            
            // aapt resource value: 0x7F06000B
            public const int packetsSucceededLabel = 2131099659;
            
            // aapt resource value: 0x7F06000C
            public const int packetsSucceededTextView = 2131099660;
            
            // aapt resource value: 0x7F06001B
            public const int pager = 2131099675;
            
            // aapt resource value: 0x7F060017
            public const int paired_devices = 2131099671;
            
            // aapt resource value: 0x7F060004
            public const int renameButton = 2131099652;
            
            // aapt resource value: 0x7F06001E
            public const int saveSettingsButton = 2131099678;
            
            // aapt resource value: 0x7F060003
            public const int selectButton = 2131099651;
            
            // aapt resource value: 0x7F060012
            public const int space2 = 2131099666;
            
            // aapt resource value: 0x7F060011
            public const int space3 = 2131099665;
            
            // aapt resource value: 0x7F060018
            public const int statusItemLabel = 2131099672;
            
            // aapt resource value: 0x7F060038
            public const int statusItemNumberTextField = 2131099704;
            
            // aapt resource value: 0x7F060019
            public const int statusItemValue = 2131099673;
            
            // aapt resource value: 0x7F060032
            public const int syncClockButton = 2131099698;
            
            // aapt resource value: 0x7F060016
            public const int title_paired_devices = 2131099670;
            
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        public class Layout {
            
            // aapt resource value: 0x7F030000
            public const int BlueToothSignal = 2130903040;
            
            // aapt resource value: 0x7F030001
            public const int CLevelSettings = 2130903041;
            
            // aapt resource value: 0x7F030002
            public const int DeviceList = 2130903042;
            
            // aapt resource value: 0x7F030003
            public const int DeviceName = 2130903043;
            
            // aapt resource value: 0x7F030004
            public const int HeaderItem = 2130903044;
            
            // aapt resource value: 0x7F030005
            public const int Main = 2130903045;
            
            // aapt resource value: 0x7F030006
            public const int Pump = 2130903046;
            
            // aapt resource value: 0x7F030007
            public const int PumpSettings = 2130903047;
            
            // aapt resource value: 0x7F030008
            public const int PumpStatus = 2130903048;
            
            // aapt resource value: 0x7F030009
            public const int StatusItem = 2130903049;
            
            // aapt resource value: 0x7F03000A
            public const int StatusItemNumber = 2130903050;
            
            // aapt resource value: 0x7F03000B
            public const int StatusItemOffHandAuto = 2130903051;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public class String {
            
            // aapt resource value: 0x7F04000D
            public const int Alarm_Setpoint = 2130968589;
            
            // aapt resource value: 0x7F04000B
            public const int CLevel_Range = 2130968587;
            
            // aapt resource value: 0x7F04000C
            public const int Display_Range = 2130968588;
            
            // aapt resource value: 0x7F04000E
            public const int Override_Level = 2130968590;
            
            // aapt resource value: 0x7F04001C
            public const int Pump1 = 2130968604;
            
            // aapt resource value: 0x7F04001F
            public const int Pump1_Cycle_Count = 2130968607;
            
            // aapt resource value: 0x7F04001D
            public const int Pump1_HOA_State = 2130968605;
            
            // aapt resource value: 0x7F04001E
            public const int Pump1_Run_Time = 2130968606;
            
            // aapt resource value: 0x7F040018
            public const int Pump2 = 2130968600;
            
            // aapt resource value: 0x7F04001B
            public const int Pump2_Cycle_Count = 2130968603;
            
            // aapt resource value: 0x7F040019
            public const int Pump2_HOA_State = 2130968601;
            
            // aapt resource value: 0x7F04001A
            public const int Pump2_Run_Time = 2130968602;
            
            // aapt resource value: 0x7F040012
            public const int Pump_Config = 2130968594;
            
            // aapt resource value: 0x7F040011
            public const int Pump_Operation = 2130968593;
            
            // aapt resource value: 0x7F040013
            public const int Pump_Sequence = 2130968595;
            
            // aapt resource value: 0x7F04000A
            public const int Pumping_Direction = 2130968586;
            
            // aapt resource value: 0x7F040009
            public const int Sensor_Units = 2130968585;
            
            // aapt resource value: 0x7F04000F
            public const int Start_Level = 2130968591;
            
            // aapt resource value: 0x7F040010
            public const int Stop_Level = 2130968592;
            
            // aapt resource value: 0x7F040015
            public const int Timed_Dose_Off = 2130968597;
            
            // aapt resource value: 0x7F040014
            public const int Timed_Dose_On = 2130968596;
            
            // aapt resource value: 0x7F040017
            public const int Timed_Dose_Override_Off = 2130968599;
            
            // aapt resource value: 0x7F040016
            public const int Timed_Dose_Override_On = 2130968598;
            
            // aapt resource value: 0x7F040021
            public const int alarm_setting = 2130968609;
            
            // aapt resource value: 0x7F040000
            public const int app_name = 2130968576;
            
            // aapt resource value: 0x7F04002B
            public const int apply_settings_button = 2130968619;
            
            // aapt resource value: 0x7F04002A
            public const int cancel_settings_button = 2130968618;
            
            // aapt resource value: 0x7F040020
            public const int commit_change_warning = 2130968608;
            
            // aapt resource value: 0x7F040030
            public const int connect = 2130968624;
            
            // aapt resource value: 0x7F040001
            public const int hoa_state = 2130968577;
            
            // aapt resource value: 0x7F040002
            public const int hoa_state_select = 2130968578;
            
            // aapt resource value: 0x7F040008
            public const int level_transmitter_select = 2130968584;
            
            // aapt resource value: 0x7F040028
            public const int load_settings_button = 2130968616;
            
            // aapt resource value: 0x7F04002E
            public const int none_found = 2130968622;
            
            // aapt resource value: 0x7F04002D
            public const int none_paired = 2130968621;
            
            // aapt resource value: 0x7F040022
            public const int override_setting = 2130968610;
            
            // aapt resource value: 0x7F040004
            public const int pump_configuration_select = 2130968580;
            
            // aapt resource value: 0x7F040007
            public const int pump_direction_select = 2130968583;
            
            // aapt resource value: 0x7F040003
            public const int pump_operation_select = 2130968579;
            
            // aapt resource value: 0x7F040005
            public const int pump_sequence_select = 2130968581;
            
            // aapt resource value: 0x7F040024
            public const int redundant_off_setting = 2130968612;
            
            // aapt resource value: 0x7F040029
            public const int save_settings_button = 2130968617;
            
            // aapt resource value: 0x7F04002C
            public const int select_device = 2130968620;
            
            // aapt resource value: 0x7F040023
            public const int timer_enabled_setting = 2130968611;
            
            // aapt resource value: 0x7F04002F
            public const int title_paired_devices = 2130968623;
            
            // aapt resource value: 0x7F040026
            public const int unit_centimeters_label = 2130968614;
            
            // aapt resource value: 0x7F040025
            public const int unit_inches_label = 2130968613;
            
            // aapt resource value: 0x7F040027
            public const int unit_tenths_of_inches_label = 2130968615;
            
            // aapt resource value: 0x7F040006
            public const int units_of_measure_select = 2130968582;
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
    }
}
