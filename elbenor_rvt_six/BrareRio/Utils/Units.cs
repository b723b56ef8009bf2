using System;
using System.Linq;

namespace BrareRio.Utils
{
    public static class Units
    {
        /// <summary>
        /// Exact number of meters in one international foot; the conversion methods below go
        /// through UnitUtils and do not read this constant.
        /// </summary>
        public const double FT_2_M_FAC = 0.3048;

        /// <returns>Internal units</returns>
        public static double toInternal(double val, Autodesk.Revit.DB.DisplayUnitType type)
        {
            // Internal length units are feet, so for DUT_METERS 1.0 becomes about 3.2808.
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(val, type);
        }

        /// <returns>External units</returns>
        public static double fromInternal(double val, Autodesk.Revit.DB.DisplayUnitType type)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(val, type);
        }

        /// <summary>
        /// Convert from meter to internal units.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ toInternal(Autodesk.Revit.DB.XYZ p)
        {
            // Each coordinate is scaled on its own, so this suits positions and vectors alike; 1 m
            // along X becomes about 3.2808 along X.
            return new Autodesk.Revit.DB.XYZ(
                toInternal(p.X, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS),
                toInternal(p.Y, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS),
                toInternal(p.Z, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS));
        }

        /// <summary>
        /// Convert from internal units to meters.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ fromInternal(Autodesk.Revit.DB.XYZ p)
        {
            return new Autodesk.Revit.DB.XYZ(
                fromInternal(p.X, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS),
                fromInternal(p.Y, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS),
                fromInternal(p.Z, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS));
        }

        /// <summary>
        /// Convert from internal units to meter.
        /// </summary>
        public static double ft2m(this double val)
        {
            // Example: 10 internal feet give 3.048 meters.
            return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS);
        }

        /// <summary>
        /// Convert from internal square units to square meter.
        /// </summary>
        public static double sqft2sqm(double val)
        {
            // Areas scale by the square of the length factor: 1 square foot is about 0.0929 square
            // meters.
            return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_SQUARE_METERS);
        }

        /// <summary>
        /// Convert from internal cubic units to cubic meter.
        /// </summary>
        public static double cubft2cubm(double val)
        {
            // Volumes scale by the cube of the length factor: 1 cubic foot is about 0.0283 cubic
            // meters.
            return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_CUBIC_METERS);
        }

        /// <summary>
        /// Convert meter to internal units
        /// </summary>
        public static double m2ft(this double val)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS);
        }

        /// <summary>
        /// Convert square meter to internal units.
        /// </summary>
        public static double sqm2sqft(double val)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_SQUARE_METERS);
        }

        /// <summary>
        /// Convert from cubic meter to cubic ft.
        /// </summary>
        public static double cubm2cubft(double val)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_CUBIC_METERS);
        }

        /// <summary>
        /// Example: 1 foot gives 304.8 millimeters.
        /// </summary>
        public static double ft2mm(double val)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS);
        }

        public static double mm2ft(double val)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS);
        }

        public static double ft2cm(double val)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(
                val, Autodesk.Revit.DB.DisplayUnitType.DUT_CENTIMETERS);
        }

        /// <summary>
        /// Despite the parameter name, the input is in centimeters; 30.48 cm gives 1 foot.
        /// </summary>
        public static double cm2ft(double mVal)
        {
            return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(
                mVal, Autodesk.Revit.DB.DisplayUnitType.DUT_CENTIMETERS);
        }

        /// <summary>
        /// Convert length in ft to length in meter.
        /// </summary>
        /// <param name="pt">Length in ft.</param>
        public static Autodesk.Revit.DB.XYZ pt2m(Autodesk.Revit.DB.XYZ pt)
        {
            // Same result as fromInternal(XYZ), which also converts each coordinate to meters.
            var x = ft2m(pt.X);
            var y = ft2m(pt.Y);
            var z = ft2m(pt.Z);

            return new Autodesk.Revit.DB.XYZ(x, y, z);
        }

        /// <summary>
        /// Convert length in meter to length in ft.
        /// </summary>
        /// <param name="pt">Length in meter.</param>
        public static Autodesk.Revit.DB.XYZ m2ft(Autodesk.Revit.DB.XYZ pt)
        {
            var x = m2ft(pt.X);
            var y = m2ft(pt.Y);
            var z = m2ft(pt.Z);
            return new Autodesk.Revit.DB.XYZ(x, y, z);
        }

        /// <summary>
        /// Convert rad to deg.
        /// </summary>
        /// <param name="rad">Angle in rad.</param>
        public static double rad2deg(double rad)
        {
            // Example: Math.PI gives 180 and Math.PI / 2 gives 90; no wrapping into a range is
            // done.
            return (rad / Math.PI) * 180.0;
        }

        /// <summary>
        /// Convert deg to rad.
        /// </summary>
        /// <param name="deg">Angle in deg.</param>
        public static double deg2rad(this double deg)
        {
            // Example: 90 gives Math.PI / 2, about 1.5708.
            return (deg / 180.0) * Math.PI;
        }
    }
}
