/*
 * Holds one client-to-server field rule: the client column name, the server field name, and four
 * delegates that callers invoke to copy, mark or resolve that field.
 */
using TellaZo.DataLayer2.Model;
using System;
using System.Data;

namespace LorreLio.BusinessLayer.Post
{
    public class FieldMatchingEntry<T, TR>
    {
        public string ClientFieldName { get; set; }
        public string ServerFieldName { get; set; }
        public Action<T, DataRow, string, bool, DatabaseVersion> SetValueInServer { get; set; }
        public Action<DataRow, DataRow, bool> SetValueInServerOldSynch { get; set; }
        public Action<T> MarkClientDoesNotHaveField { get; set; }
        public Action<T, TR> SolveClientDoesNotHaveField { get; set; } 
    }
}
