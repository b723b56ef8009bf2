/*
 * Static helpers that move keyed data between two ICdb stores and read their error messages. Keys
 * are pairs: a kwh group and kwl entries within it. The sync and copy overloads look up the kwl
 * keys of one group and then act key by key through an overload taking a source and a target kwl,
 * here always the same value. readErrMsg lets a CdbErrorMessages read the cdb and copies its
 * records out.
 */
using System.Collections.Generic;

namespace BrareRio.DB
{
    public static partial class CdbHelper
    {
        public static void sync(ICdb from, ICdb to, int kwh)
        {
            var kwlSet = new HashSet<int>();
            // The key set comes from the target store, unlike the three-argument copy below, which
            // takes it from the source.
            to.getKeysForKwh(kwh, kwlSet);

            var keySet = new List<int>();
            // The HashSet holds no duplicates, so each kwl appears once in the list.
            foreach (var right in kwlSet)
                keySet.Add(right);

            sync(from, to, kwh, keySet);
        }

        public static void copy(ICdb from, ICdb to, int kwh, IEnumerable<int> kwl_keys)
        {
            foreach (var kwl in kwl_keys)
                copy(from, to, kwh, kwl, kwl);
        }

        public static void copy(ICdb from, ICdb to, int kwh, int kwl)
        {
            copy(from, to, kwh, kwl, kwl);
        }

        public static void copy(ICdb from, ICdb to, int kwh)
        {
            var keySet = new HashSet<int>();
            from.getKeysForKwh(kwh, keySet);
            foreach (var kwl in keySet)
                copy(from, to, kwh, kwl, kwl);
        }

        public static void getNextKey(ICdb cdb, ref int kwh, ref int kwl)
        {
            cdb.getNextKey(ref kwh, ref kwl);
        }

        public static IList<CdbErrorData> readErrMsg(ICdb cdb)
        {
            var _return = new List<CdbErrorData>();
            readErrMsg(cdb, _return);
            return _return;
        }

        public static void readErrMsg(ICdb cdb, IList<CdbErrorData> messages)
        {
            // The list is cleared first, so its earlier content is lost even when the cdb holds no
            // errors.
            messages.Clear();

            var errorMesssages = new CdbErrorMessages();
            errorMesssages.readErrors(cdb);

            foreach (var error in errorMesssages.getErrors())
            {
                messages.Add(error);
            }
        }

        /// <summary>
        /// Throws on a null cdb before any lookup.
        /// </summary>
        public static bool hasSystemInfoData(this ICdb cdb)
        {
            if (cdb == null)
            {
                throw new System.ArgumentNullException();
            }

            // True when an entry exists under kwh 10, kwl 0.
            return cdb.exists(10, 0);
        }
    }
}
