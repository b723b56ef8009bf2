/*
 * Saves and reads per-command replay data in the command's RevitJournalData under a string key, as
 * base64 text from SerializationHelper. Writing and reading must use the same key and type.
 */
using System;

using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    internal static class AqsUtils
    {
        internal static T getReplayData<T>(this ExternalCommandBase command, string key) where T : class
        {
            string json_str;
            // A missing key returns null without logging anything.
            if (command.RevitJournalData.TryGetValue(key, out json_str) == false)
            {
                return null;
            }
            T tmp;
            try
            {
                SerializationHelper.deserializeFromBase64<T>(json_str, out tmp);
                return tmp;
            } catch(Exception exc)
            {
                // A failed deserialization is asserted, logged, and returned as null.
                Debug.rvt_assert(false);
                Application.Instance.logError("Failed to read options from journal", exc);
            }
            return null;
        }

        internal static void writeReplayDataToJournal<T>(
            this ExternalCommandBase command, 
            string key,
            T data) where T : class
        {
            try
            {
                // Serialization runs before the assignment, so if it fails, any earlier value
                // under the key stays in place; the error is only logged.
                var json_str = SerializationHelper.serializeToBase64(data);
                command.RevitJournalData[key] = json_str;
            }
            catch (Exception exc)
            {
                Application.Instance.logError("Failed to write options to journal", exc);
            }
        }
    }
}
