/*
 * Draws a vertical level gauge as a custom Android view: a white bar with numbered ticks, a blue
 * fill from the current level down to the bottom, and callout boxes for the alarm, override, start
 * and stop levels plus an optional error box. Initialize sizes the view from the screen and
 * creates the five Setting objects. The property setters invalidate the view so OnDraw repaints
 * from the stored state. UpdateLabels refreshes labels and flashing colours from EzConnectStatus
 * and CommManager but does not invalidate, so a caller must trigger the redraw. Every vertical
 * position comes from CalculateLocationOnGuage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using EzConnectMobile_Base;
using Android.Util;

namespace EzConnectMobile_Droid
{
    public class LinearGuageView : View
    {
        /// <summary>
        /// Pixel bounds of the bar inside the view, set once in Initialize from the computed view
        /// size.
        /// </summary>
        int GUAGE_TOP;
        int GUAGE_BOTTOM;
        int GUAGE_LEFT;
        int GUAGE_RIGHT;

        UnitsOfMeasureEnum _units;
        Setting _alarmSetting;
        Setting _overrideSetting;
        Setting _timerEnabledSetting;
        Setting _redundantOffSetting;
        /// <summary>
        /// Drives the error callout. Its Value is never changed here, and it is always drawn in
        /// slot 0, which has no marker bar.
        /// </summary>
        Setting _cLevelError;

        double _maxValue;
        int _minValue;
        double _currentValue;

        Paint paint;
        /// <summary>
        /// Scale factor for text and callout sizes: 1 at a view width of 450 px or more, otherwise
        /// width/450.
        /// </summary>
        float _fontDivider = 1f;

        /// <summary>
        /// Flips on every UpdateLabels call, so repeated calls make active warnings alternate
        /// between two colour pairs.
        /// </summary>
        bool blink;

        public UnitsOfMeasureEnum Units
        {
            get { return _units; }
            set
            {
                _units = value;
                Invalidate();
            }
        }

        public double AlarmSetting
        {
            get { return _alarmSetting.Value; }
            set
            {
                _alarmSetting.Value = value;
                Invalidate();
            }
        }

        public double OverrideSetting
        {
            get { return _overrideSetting.Value; }
            set
            {
                _overrideSetting.Value = value;
                Invalidate();
            }
        }

        public double TimerEnabledSetting
        {
            get { return _timerEnabledSetting.Value; }
            set
            {
                _timerEnabledSetting.Value = value;
                Invalidate();
            }
        }

        public double RedundantSetting
        {
            get { return _redundantOffSetting.Value; }
            set
            {
                _redundantOffSetting.Value = value;
                Invalidate();
            }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                Invalidate();
            }
        }

        public int MinValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                Invalidate();
            }
        }

        public double CurrentValue
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;

                // This checks the device's sensor-unit setting, not the Units property. A raw 123
                // in tenths of inches is stored as 12.3.
                if ((UnitsOfMeasureEnum)EzConnectStatus.Instance.CLevelSettings[(int)LevelSettingsEnum.SensorUnits].Value == UnitsOfMeasureEnum.TenthsOfInches)
					_currentValue /= 10.0;
                
                Invalidate();
            }
        }

        public LinearGuageView(Context context) : base(context)
        {
            Initialize();
        }

        public LinearGuageView(Context context, IAttributeSet attr) : base(context, attr)
        {
            Initialize();
        }

        public LinearGuageView(Context context, IAttributeSet attr, int defStyle)
            : base(context, attr, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            int width = 450;
            int height = 580;

            DisplayMetrics displayMetrics = Resources.DisplayMetrics;

            // Portrait uses a third of the screen width and 40% of its height; landscape uses a
            // quarter and 60%. For example, 1080x1920 portrait gives a width of 1080/3+10=370 and
            // a height of 768. That makes _fontDivider 370/450≈0.82, GUAGE_RIGHT 75+74=149 and
            // GUAGE_BOTTOM 758.
            width = displayMetrics.WidthPixels / (displayMetrics.WidthPixels < displayMetrics.HeightPixels ? 3 : 4) + 10;
            height = (int)(displayMetrics.HeightPixels * (displayMetrics.WidthPixels < displayMetrics.HeightPixels ? .40 : .60));

            if (width < 450)
                _fontDivider = (float)width / 450;

            paint = new Paint();

            LayoutParameters = new ViewGroup.LayoutParams(width, height);
            GUAGE_TOP = 10;
            GUAGE_BOTTOM = height - 10;
            GUAGE_LEFT = 75;
            GUAGE_RIGHT = GUAGE_LEFT + (int)(Math.Truncate(width * .20));
            _maxValue = 40.0;
            _minValue = 0;
            _currentValue = 0.0;

            _alarmSetting = new Setting { Value = 0, LabelColor = Color.Red, TextColor = Color.White };
            _overrideSetting = new Setting { Value = 0, LabelColor = Color.Orange, TextColor = Color.Black };
            _timerEnabledSetting = new Setting { Value = 0, LabelColor = Color.DarkGreen, TextColor = Color.White };
            _redundantOffSetting = new Setting { Value = 0, LabelColor = Color.SaddleBrown, TextColor = Color.White };
            _cLevelError = new Setting { Value = 0, LabelColor = Color.Red, TextColor = Color.White };

            UpdateLabels();
        }

        /// <summary>
        /// Converts physical pixels to density-independent units by dividing by the screen density,
        /// so 300 px at density 2 gives 150.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }


        /// <summary>
        /// Reads the four setting labels and the live status flags, then picks colours. An active
        /// flag alternates between red/white and orange/black as blink toggles. The override label
        /// flashes in the reverse order of the others.
        /// </summary>
        public void UpdateLabels()
        {
            _alarmSetting.Label = EzConnectStatus.Instance.GetModifiedLabel(SettingIdEnum.AlarmLevel);
			_overrideSetting.Label = EzConnectStatus.Instance.GetModifiedLabel(SettingIdEnum.OverrideLevel);
			_timerEnabledSetting.Label = EzConnectStatus.Instance.GetModifiedLabel(SettingIdEnum.StartLevel);
			_redundantOffSetting.Label = EzConnectStatus.Instance.GetModifiedLabel(SettingIdEnum.StopLevel);

            _cLevelError.Label = null;
            // Update setting labels
            short[] values = CommManager.Instance.ParseBytes(-1);
            short overridePumpUp = values[2];
            short lowLevelAlarm = values[3];
            short cLevelError = values[4];
            short redundantHFLast = values[6];

            blink = !blink;
            if (lowLevelAlarm > 0)
            {
                _alarmSetting.LabelColor = (blink) ? Color.Red : Color.Orange;
                _alarmSetting.TextColor = (blink) ? Color.White : Color.Black;
            }
            else
            {
                _alarmSetting.LabelColor = Color.Red;
                _alarmSetting.TextColor = Color.White;
            }
            if (overridePumpUp > 0)
            {
                _overrideSetting.LabelColor = (blink) ? Color.Orange : Color.Red;
                _overrideSetting.TextColor = (blink) ? Color.Black : Color.White;
            }
            else
            {
                _overrideSetting.LabelColor = Color.Orange;
                _overrideSetting.TextColor = Color.Black;
            }
            // A C level error takes precedence over a redundant high float. If neither is set, the
            // Label is null and OnDraw skips the error box.
            if (cLevelError > 0)
            {
                _cLevelError.Label = "C Level Error";
                _cLevelError.LabelColor = (blink) ? Color.Red : Color.Orange;
                _cLevelError.TextColor = (blink) ? Color.White : Color.Black;
            }
            else if (redundantHFLast > 0)
            {
                _cLevelError.Label = "Redundant High Float";
                _cLevelError.LabelColor = (blink) ? Color.Red : Color.Orange;
                _cLevelError.TextColor = (blink) ? Color.White : Color.Black;
            }
            else
            {
                _cLevelError.Label = null;
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            paint.Color = Color.White;
            canvas.DrawRect(new RectF(GUAGE_LEFT, GUAGE_TOP, GUAGE_RIGHT, GUAGE_BOTTOM), paint);
            paint.SetTypeface(Typeface.SansSerif);
            paint.TextSize = 25 * _fontDivider;
            paint.TextAlign = Paint.Align.Right;
            // The tick step is (trunc(max/100)+1)*10. A max of 40 gives a step of 10 and ticks at
            // 0, 10, 20 and 30. A max of 250 gives a step of 30. Any tick closer than 10 units
            // below the max is skipped, and the max itself is labelled after the loop.
            for (int i = _minValue; i < _maxValue; i = i + (int)(Math.Truncate(_maxValue / 100) + 1) * 10)
            {
                if (i + 10 <= _maxValue)
                {
                    float level = CalculateLocationOnGuage(_minValue, _maxValue, i);
                    canvas.DrawText(i.ToString(), GUAGE_LEFT - 20, level + 10, paint);
                    canvas.DrawLine(GUAGE_LEFT - 15, level, GUAGE_LEFT - 5, level, paint);
                }
            }

            float maxLevel = CalculateLocationOnGuage(_minValue, _maxValue, _maxValue);
            canvas.DrawText(_maxValue.ToString(), GUAGE_LEFT - 20, maxLevel + 10, paint);
            canvas.DrawLine(GUAGE_LEFT - 15, maxLevel, GUAGE_LEFT - 5, maxLevel, paint);

            paint.Color = new Color(72, 127, 185);
            float currentLocation = CalculateLocationOnGuage(_minValue, _maxValue, _currentValue);
            // The fill runs from the current level down to the bottom. Values outside min..max are
            // not clamped and can extend past the bar.
            canvas.DrawRect(new RectF(GUAGE_LEFT, currentLocation, GUAGE_RIGHT, GUAGE_BOTTOM), paint);

            // Slot numbers go to the settings in ascending order of Value. The lowest value gets
            // slot 4, the bottom box, and the highest gets slot 1, the top box. The counter drops
            // even when a label is skipped, so the error box always ends up in slot 0, the centred
            // box.
            int lastOverrideMessage = 4;
            List<Setting> settings = new List<Setting>();
            settings.Add(_alarmSetting);
            settings.Add(_overrideSetting);
            settings.Add(_timerEnabledSetting);
            settings.Add(_redundantOffSetting);

            // Draw settings
            foreach (Setting setting in settings.OrderBy(s => s.Value))
            {
                // Labels of two characters or fewer are not drawn, but they still use up their
                // slot.
                if (setting.Label.Length > 2)
                    DrawSettingOnGuage(canvas, setting.Label, setting.Value, setting.LabelColor, setting.TextColor, lastOverrideMessage);
                lastOverrideMessage--;
            }
            if (_cLevelError.Label != null)
                DrawSettingOnGuage(canvas, _cLevelError.Label, _cLevelError.Value, _cLevelError.LabelColor, _cLevelError.TextColor, lastOverrideMessage);

            // DrawSettingOnGuage replaces the shared paint object, so colour, size and alignment
            // are set again before drawing the value text.
            paint.Color = Color.White;
            paint.TextSize = 25 * _fontDivider;
            paint.TextAlign = Paint.Align.Center;
            // The current reading is centred horizontally on the bar, 30 px below the top of the
            // fill.
            canvas.DrawText(_currentValue + " " + GetUnitsOfMeasureLabel(), GUAGE_LEFT + (int)(Math.Truncate((double)(GUAGE_RIGHT - GUAGE_LEFT) / 2)), currentLocation + 30, paint);
        }

        /// <summary>
        /// Draws one callout. For slots 1 to 4 it draws a 5 px marker bar at the setting's level, a
        /// rounded box at a fixed height for the slot, and a line joining them. Slot 0 draws only a
        /// box holding the label, with no marker or value.
        /// </summary>
        private void DrawSettingOnGuage(Canvas canvas, string label, double value, Color color, Color textColor, int location)
        {
            int height = (int)(55 * _fontDivider);
            int width = (int)(20 * _fontDivider);
            int offset = (int)(10 * _fontDivider);
            paint = new Paint();
            paint.Color = color;
            paint.StrokeWidth = 3f;
            float position = CalculateLocationOnGuage(_minValue, _maxValue, value);

            if (location != 0)
            {
                canvas.DrawRect(new RectF(GUAGE_LEFT - 5, position, GUAGE_RIGHT + 5, position + 5), paint);
                // A label with a space is split over two lines, so its box is made taller. This is
                // done only for slots 1 to 4.
                if (label.Contains(' '))
                    height = (int)(100 * _fontDivider);
            }

            var leftX = GUAGE_RIGHT + 5;
            // The marker's y value is saved here because position is reused below for the box's
            // top edge.
            var leftY = position + 3;
            switch (location)
            {
                case 1:
                    position = 0;
                    break;
                case 2:
                    // With a scale of 1, a GUAGE_BOTTOM of 758 and a height of 100, this gives
                    // 758*0.33-50=200.14, truncated to 200.
                    position = (int)Math.Truncate((float)GUAGE_BOTTOM * .33 - height / 2);
                    break;
                case 3:
                    position = (int)Math.Truncate((float)GUAGE_BOTTOM * .66 - height / 2);
                    break;
                case 4:
                    position = GUAGE_BOTTOM - height;
                    break;
                default:
                    position = (int)Math.Truncate((float)GUAGE_BOTTOM * .5 - height / 2);
                    break;
            }
            if (location == 0)
            {
                // The box extends to the view's right edge (Width). For slot 0 it starts at about
                // half of GUAGE_RIGHT, so it overlaps the bar.
                canvas.DrawRoundRect(new RectF(GUAGE_RIGHT / 2 + width, position, Width, position + height), 6, 6, paint);
            }
            else
            {
                canvas.DrawRoundRect(new RectF(GUAGE_RIGHT + width, position, Width, position + height), 6, 6, paint);
                var rightX = GUAGE_RIGHT + width;
                var rightY = position + (int)Math.Truncate((double)height / 2);
                canvas.DrawLine(leftX, leftY, rightX, rightY, paint);
            }


            paint.Color = textColor;
            paint.SetTypeface(Typeface.SansSerif);
            paint.TextSize = 30 * _fontDivider;
            paint.TextAlign = Paint.Align.Left;
            int textMargin = (int)(30 * _fontDivider);
            int textMargin2 = (int)(45 * _fontDivider);
            string[] splitArr = label.Split(' ');
            string stringFormat = "F0";
            // Values are shown with one decimal place only when the sensor units are tenths of
            // inches.
            if ((UnitsOfMeasureEnum)EzConnectStatus.Instance.GetSetting(SettingIdEnum.SensorUnits).Value == UnitsOfMeasureEnum.TenthsOfInches)
                stringFormat = "F1";
            if (location == 0)
            {
                canvas.DrawText(label, GUAGE_RIGHT / 2 + width + offset, position + offset + textMargin, paint);
            }
            else if (splitArr.Count() == 1)
            {
                canvas.DrawText(label + ": " + value.ToString(stringFormat) + " " + GetUnitsOfMeasureLabel(), GUAGE_RIGHT + width + offset, position + offset + textMargin, paint);
            }
            else
            {
                canvas.DrawText(splitArr[0], GUAGE_RIGHT + width + offset, position + offset + textMargin, paint);
                canvas.DrawText(splitArr[1] + ": " + value.ToString(stringFormat) + " " + GetUnitsOfMeasureLabel(), GUAGE_RIGHT + width + offset, position + offset + textMargin + textMargin2, paint);
            }
        }

        /// <summary>
        /// Maps a value linearly to a y coordinate, so min lands at GUAGE_BOTTOM and max at
        /// GUAGE_TOP. With TOP 10, BOTTOM 758, min 0, max 40 and value 10, the fraction is 0.25,
        /// giving 748-187+10=571.
        /// </summary>
        protected float CalculateLocationOnGuage(double min, double max, double value)
        {
            double percentValue = (value - min) / (max - min);
            return (float)(GUAGE_BOTTOM - GUAGE_TOP - (GUAGE_BOTTOM - GUAGE_TOP) * percentValue + GUAGE_TOP);
        }

        /// <summary>
        /// Units with no case here produce an empty string, so no unit text appears.
        /// </summary>
        private string GetUnitsOfMeasureLabel()
        {
            string value = string.Empty;
            switch (_units)
            {
                case UnitsOfMeasureEnum.Centimeters:
                    value = Resources.GetString(Resource.String.unit_centimeters_label);
                    break;
                case UnitsOfMeasureEnum.TenthsOfInches:
                    value = Resources.GetString(Resource.String.unit_tenths_of_inches_label);
                    break;
                case UnitsOfMeasureEnum.Inches:
                    value = Resources.GetString(Resource.String.unit_inches_label);
                    break;
            }
            return value;
        }
    }
}
