/*
 * Defines two list types for holding setting items, and a static helper that turns pump, unit and
 * level-transmitter enums into display text and converts level values between inches, centimeters
 * and tenths of inches. Every nonzero conversion passes through a whole number of inches: the
 * value is first cast to an int count of inches, then scaled to the target unit and formatted.
 * This lets the fixed 40 or 100 inch transmitter ranges be shown in any unit.
 */
using System;
using System.Collections.Generic;


namespace EzConnectMobile_Base
{
    public class CLevelSettingsClass : List<SettingItem>
    {
        public CLevelSettingsClass()
        {
           
        }
    }
    
    /*
     * **************************************
     * Pump Settings
     * **************************************
     */
    public class PumpSettingsClass : List<SettingItem>
    {

        public PumpSettingsClass() 
        {
            
        }

    }

    public static class EnumHelper
    {
        /// <summary>
        /// Matches only the enum member names, so null, any other string, and the spaced display
        /// text "Tenths Of Inches" from ParseUnitOfMeasureStringFromEnum all fall back to Inches.
        /// </summary>
        public static UnitsOfMeasureEnum ParseUnitOfMeasureEnumFromString(String unitOfMeasureString)
        {
            if (unitOfMeasureString == UnitsOfMeasureEnum.Centimeters.ToString())
                return UnitsOfMeasureEnum.Centimeters;

            if (unitOfMeasureString == UnitsOfMeasureEnum.TenthsOfInches.ToString())
                return UnitsOfMeasureEnum.TenthsOfInches;

            return UnitsOfMeasureEnum.Inches;
        }

        /// <summary>
        /// OneAndTwo gives "1-2" and TwoAndOne gives "2-1"; Alternate and any value outside the
        /// enum give "Alternate".
        /// </summary>
        public static String ParsePumpSequenceStringFromEnum(PumpSequenceEnum pumpSequence)
        {
            switch (pumpSequence)
            {
                case PumpSequenceEnum.OneAndTwo:
                    return "1-2";

                case PumpSequenceEnum.TwoAndOne:
                    return "2-1";

                case PumpSequenceEnum.Alternate:
                default:
                    return "Alternate";
            }
        }


        public static String ParseUnitOfMeasureStringFromEnum(UnitsOfMeasureEnum unitOfMeasure)
        {
            switch (unitOfMeasure)
            {
                case UnitsOfMeasureEnum.Centimeters:
                    return "Centimeters";

                case UnitsOfMeasureEnum.TenthsOfInches:
                    return "Tenths Of Inches";

                case UnitsOfMeasureEnum.Inches:
                default:
                    return "Inches";
            }
        }
        public static String ParsePumpStatusStringFromEnum(PumpStatusEnum status)
        {
            return status == PumpStatusEnum.Idle ? "IDLE" : "RUNNING";
        }

        public static String ParsePumpHoaStringFromEnum(PumpHoaEnum status)
        {
            // Off and Hand get their own text; every other value, including one outside the enum,
            // shows as AUTO.
            return status == PumpHoaEnum.Off ? "OFF" : status == PumpHoaEnum.Hand ? "HAND" : "AUTO";
        }


        /// <summary>
        /// The range starts as whole inches in text and is converted in place. For example, LT_40
        /// to Centimeters is 40 * 2.54 + 0.5 = 102.1, truncated to "102", and LT_40 to
        /// TenthsOfInches is "40.0".
        /// </summary>
        public static String ParseLevelTransmitterStringFromEnum(LevelTransmitterEnum status, UnitsOfMeasureEnum toUnits)
        {
            var txtValue = status == LevelTransmitterEnum.LT_40 ? "40" : "100";
            ConvertUnits(ref txtValue, UnitsOfMeasureEnum.Inches, toUnits);
            return txtValue;
        }

        public static Double ParseLevelTransmitterFromEnum(LevelTransmitterEnum status, UnitsOfMeasureEnum toUnits)
        {
            // Parses the formatted text back, so the result carries its rounding, for example 102
            // rather than 101.6.
            return Double.Parse(ParseLevelTransmitterStringFromEnum(status, toUnits));
        }

        public static int ParseLevelTransmitterFromEnum(LevelTransmitterEnum status)
        {
            return (status == LevelTransmitterEnum.LT_40 ? 40 : 100);
        }



        /// <summary>
        /// Double.Parse throws on text that is not a number. A zero value returns false and leaves
        /// the text unchanged; otherwise the text is replaced and true is returned.
        /// </summary>
        static public bool ConvertUnits(ref string changedText, UnitsOfMeasureEnum fromUnits, UnitsOfMeasureEnum toUnits)
        {
            double tmpValue = Double.Parse(changedText);

            if (tmpValue == 0) return false;

            // Whole inches come first, so "100" centimeters becomes 100 / 2.54 + 0.5 = 39.87,
            // truncated to 39 inches, before any scaling.
            tmpValue = ConvertToInchesFromUnits(tmpValue, fromUnits);

            String format = "F0";
            if (toUnits == UnitsOfMeasureEnum.TenthsOfInches) format = "F1";

            changedText = ConvertToUnitsFromInches(tmpValue, toUnits).ToString(format);

            return true;

        }

        /// <summary>
        /// Centimeters are rounded to the nearest inch by adding 0.5 before truncating; any other
        /// unit is taken as inches, and the final cast drops its fraction, so 12.7 becomes 12.
        /// </summary>
        public static int ConvertToInchesFromUnits(double value, UnitsOfMeasureEnum fromUnits)
        {
            switch (fromUnits)
            {
                case UnitsOfMeasureEnum.Centimeters:
                    {
                        value = (int)(value / 2.54 + 0.5);
                       
                    }
                    break;
            }

            return (int)value;
        }

        /// <summary>
        /// Only Centimeters is scaled, rounded to a whole centimeter; inches and tenths of inches
        /// come back unchanged.
        /// </summary>
        public static double ConvertToUnitsFromInches(double value, UnitsOfMeasureEnum toUnits)
        {
            switch (toUnits)
            {
                case UnitsOfMeasureEnum.Centimeters:
                    value = (int)(value * 2.54 + 0.5);
                   
                    break;

                case UnitsOfMeasureEnum.TenthsOfInches:
                    break;

            }
            return value;
        }
    }
}
