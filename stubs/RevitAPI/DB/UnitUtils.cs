// Stand-in for the Revit API: conversion between internal units (feet, radians, rise over run)
// and display units.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public static class UnitUtils
    {
        private const double c_m = 0.3048;

        /// <summary>Display units per internal unit, and the unit types each display unit serves.</summary>
        private static readonly Dictionary<DisplayUnitType, Tuple<double, UnitType[]>> s_units = new Dictionary<DisplayUnitType, Tuple<double, UnitType[]>>
        {
            { DisplayUnitType.DUT_METERS, unit(c_m, UnitType.UT_Length, UnitType.UT_Reinforcement_Length) },
            { DisplayUnitType.DUT_CENTIMETERS, unit(c_m * 100, UnitType.UT_Length, UnitType.UT_Reinforcement_Length) },
            { DisplayUnitType.DUT_MILLIMETERS, unit(c_m * 1000, UnitType.UT_Length, UnitType.UT_Reinforcement_Length) },
            { DisplayUnitType.DUT_METERS_CENTIMETERS, unit(c_m, UnitType.UT_Length) },
            { DisplayUnitType.DUT_DECIMAL_FEET, unit(1, UnitType.UT_Length, UnitType.UT_Reinforcement_Length) },
            { DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, unit(1, UnitType.UT_Length, UnitType.UT_Reinforcement_Length) },
            { DisplayUnitType.DUT_DECIMAL_INCHES, unit(12, UnitType.UT_Length, UnitType.UT_Reinforcement_Length) },
            { DisplayUnitType.DUT_FRACTIONAL_INCHES, unit(12, UnitType.UT_Length, UnitType.UT_Reinforcement_Length) },
            { DisplayUnitType.DUT_SQUARE_METERS, unit(c_m * c_m) },
            { DisplayUnitType.DUT_SQUARE_CENTIMETERS, unit(c_m * c_m * 1e4) },
            { DisplayUnitType.DUT_SQUARE_MILLIMETERS, unit(c_m * c_m * 1e6) },
            { DisplayUnitType.DUT_SQUARE_FEET, unit(1) },
            { DisplayUnitType.DUT_SQUARE_INCHES, unit(144) },
            { DisplayUnitType.DUT_ACRES, unit(1.0 / 43560) },
            { DisplayUnitType.DUT_HECTARES, unit(c_m * c_m * 1e-4) },
            { DisplayUnitType.DUT_CUBIC_METERS, unit(c_m * c_m * c_m) },
            { DisplayUnitType.DUT_CUBIC_CENTIMETERS, unit(c_m * c_m * c_m * 1e6) },
            { DisplayUnitType.DUT_CUBIC_MILLIMETERS, unit(c_m * c_m * c_m * 1e9) },
            { DisplayUnitType.DUT_CUBIC_FEET, unit(1) },
            { DisplayUnitType.DUT_CUBIC_INCHES, unit(1728) },
            { DisplayUnitType.DUT_CUBIC_YARDS, unit(1.0 / 27) },
            { DisplayUnitType.DUT_LITERS, unit(c_m * c_m * c_m * 1000) },
            { DisplayUnitType.DUT_GALLONS_US, unit(1728.0 / 231) },
            { DisplayUnitType.DUT_RADIANS, unit(1, UnitType.UT_Angle) },
            { DisplayUnitType.DUT_DECIMAL_DEGREES, unit(180 / Math.PI, UnitType.UT_Angle) },
            { DisplayUnitType.DUT_DEGREES_AND_MINUTES, unit(180 / Math.PI, UnitType.UT_Angle) },
            { DisplayUnitType.DUT_GRADS, unit(200 / Math.PI, UnitType.UT_Angle) },
            { DisplayUnitType.DUT_PERCENTAGE, unit(100, UnitType.UT_Slope) },
            { DisplayUnitType.DUT_GENERAL, unit(1, UnitType.UT_Number) }
        };

        private static Tuple<double, UnitType[]> unit(double factor, params UnitType[] unitTypes) => Tuple.Create(factor, unitTypes);

        private static double factor(DisplayUnitType unit)
        {
            // Any display unit outside this table throws in this stub, even where Revit converts
            // it, such as units of force.
            if (!s_units.TryGetValue(unit, out var u))
                throw new ArgumentException("Unknown unit.");
            return u.Item1;
        }

        public static double ConvertToInternalUnits(double value, DisplayUnitType unit) => value / factor(unit);

        public static double ConvertFromInternalUnits(double value, DisplayUnitType unit) => value * factor(unit);

        /// <summary>
        /// This stub converts between any two listed units by the ratio of their factors, even
        /// meters into square feet; Revit throws for units of different kinds.
        /// </summary>
        public static double Convert(double value, DisplayUnitType currentDisplayUnit, DisplayUnitType desiredDisplayUnit) =>
            ConvertFromInternalUnits(ConvertToInternalUnits(value, currentDisplayUnit), desiredDisplayUnit);

        public static bool IsValidDisplayUnit(UnitType unitType, DisplayUnitType displayUnitType) =>
            s_units.TryGetValue(displayUnitType, out var u) && Array.IndexOf(u.Item2, unitType) >= 0;
    }
}
