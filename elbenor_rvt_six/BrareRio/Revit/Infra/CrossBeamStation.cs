/*
 * Keeps where a cross beam sits in its parent context, namely an axis id, a station value and a
 * station type, serialized into an element's infra dictionary under a fixed key and read back by
 * the static reader.
 */
using System;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Holds the information for a cross beam in parent context
    /// </summary>
    [Serializable]
    public class CrossBeamStation
    {
        public static CrossBeamStation ReadCrossBeamStation(Element element)
        {
            var dataAccess = new InfraElementDictionaryAccess(element);
            // The returned station is whatever the dictionary access writes to the out parameter;
            // this method does not check it.
            dataAccess.deserializeFromDictionary<CrossBeamStation>(Sof_Key, out CrossBeamStation station);
            return station;
        }

        #region properties
        public string AxisId;
        public double Station;

        public AssociatedItemType TypeOfStation;
        #endregion properties
        
        /// <summary>
        /// DisconnectCrossBeam removes this same key from each item's element to detach it.
        /// </summary>
        public static readonly string Sof_Key = "CROSSBEAM_STATION_POINT_DATA";
    }
}
