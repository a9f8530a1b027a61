/*
 * Builds the empty table whose columns name and type the fields of a user as the
 * SetCompleteUserInfo overloads take them; callers add one row per user.
 */
using System;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        /// <summary>
        /// A new, empty table with one column for each user field that a driver's
        /// SetCompleteUserInfo takes.
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            // The table is named UserInformation, starts with no rows and has no primary key, so
            // two rows with the same enrollNumber are not rejected; templates and faceTemplates
            // hold raw bytes.
            DataTable table = new DataTable("UserInformation");
            table.Columns.Add("enrollNumber", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("password", typeof(int));
            table.Columns.Add("enabled", typeof(bool));
            table.Columns.Add("privilege", typeof(int));
            table.Columns.Add("RFIDCardnumber", typeof(string));
            table.Columns.Add("numberOfFingers", typeof(int));
            table.Columns.Add("templates", typeof(byte[]));
            table.Columns.Add("cardCustomID", typeof(int));
            table.Columns.Add("scheduleGroup", typeof(int));
            table.Columns.Add("faceTemplates", typeof(byte[]));
            return table;
        }
    }
}
