// Stand-in for the Revit API: conversion between internal units (feet) and display units.
using System;

namespace Autodesk.Revit.DB
{
    public static class UnitUtils
    {
        private static double factor(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS: return 0.3048;
                case DisplayUnitType.DUT_CENTIMETERS: return 30.48;
                case DisplayUnitType.DUT_MILLIMETERS: return 304.8;
                case DisplayUnitType.DUT_SQUARE_METERS: return 0.3048 * 0.3048;
                case DisplayUnitType.DUT_CUBIC_METERS: return 0.3048 * 0.3048 * 0.3048;
                default: throw new ArgumentException("Unknown unit.");
            }
        }

        public static double ConvertToInternalUnits(double value, DisplayUnitType unit) => value / factor(unit);

        public static double ConvertFromInternalUnits(double value, DisplayUnitType unit) => value * factor(unit);
    }
}
