/*
 * Holds the tables of field-matching rules that carry a client column's value into a server model
 * object or a server DataRow. Each entry pairs a client column name with a server field name and
 * supplies four delegates. One writes the value onto an object. One writes it straight into a
 * server row for the older synch path. A mark delegate stamps the Unmatched sentinel on the client
 * object, and a solve delegate later replaces a still-stamped value with the server's, so the mark
 * must run before the solve. Only Items and Inspections have entries; the other lists start empty,
 * and every list is public, static and mutable.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer2.Model;
using ExCollEvent = TellaZo.DataLayer.Model.ExCollEvent;
using ExCollItem = TellaZo.DataLayer.Model.ExCollItem;
using ExCollObject = TellaZo.DataLayer.Model.ExCollObject;
using ExImage = TellaZo.DataLayer.Model.ExImage;
using LorreLio.BusinessLayer.Post.Pocos;
using System.Collections.Generic;
using System.Data;

namespace LorreLio.BusinessLayer.Post
{
    public static class FieldMatching
    {
        /// <summary>
        /// Sentinel used by the mark and solve delegates: int fields get -99999 directly and string
        /// fields get "-99999" through ToString.
        /// </summary>
        public const int Unmatched = -99999;

        /// <summary>
        /// Has no rules yet, so accessions get no field translation here.
        /// </summary>
        public static List<FieldMatchingEntry<ExCollObject, CollObject>> Accessions = new List<FieldMatchingEntry<ExCollObject, CollObject>>();

        /// <summary>
        /// A single entry that maps the client's condition onto the server's Condition field,
        /// reading either the text column or the older integer column.
        /// </summary>
        public static List<FieldMatchingEntry<ExCollItem, CollItem>> Items = new List<FieldMatchingEntry<ExCollItem, CollItem>>()
        {
            new FieldMatchingEntry<ExCollItem, CollItem>
            {
                ClientFieldName = "ItemConditionText",
                ServerFieldName = "Condition",
                SetValueInServer = delegate(ExCollItem i, DataRow clientRow, string clientFieldName, bool fieldExists, DatabaseVersion version)
                {
                    // The text column is used only when the client has it and the database version
                    // supports the new item condition; otherwise the old integer column is
                    // remapped.
                    if(fieldExists && version.HandheldSupportsNewItemCondition())
                    {
                        // DBNull is tested before ToString so that a missing value becomes null
                        // rather than a string.
                        string text = clientRow[clientFieldName] is System.DBNull ? null : clientRow[clientFieldName].ToString();
                        if (text == null)
                        {
                            i.Condition = null;
                        }
                        else
                        {
                            // Matching is exact and case-sensitive: "Fair" sets
                            // (int)ItemConditionTypeNew.Fair, while any unlisted string such as
                            // "fair" matches no case and leaves i.Condition as it was.
                            switch(text)
                            {
                                case "Critical":
                                    i.Condition = (int) ItemConditionTypeNew.Critical;
                                    break;
                                case "Poor":
                                    i.Condition = (int) ItemConditionTypeNew.Poor;
                                    break;
                                case "Fair":
                                    i.Condition = (int) ItemConditionTypeNew.Fair;
                                    break;
                                case "Normal":
                                    i.Condition = (int) ItemConditionTypeNew.Normal;
                                    break;
                                case "Good":
                                    i.Condition = (int) ItemConditionTypeNew.Good;
                                    break;
                                case "Excellent":
                                    i.Condition = (int) ItemConditionTypeNew.Excellent;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // This path reads the fixed column "Condition" rather than
                        // clientFieldName.
                        if (clientRow["Condition"] == System.DBNull.Value)
                        {
                            i.Condition = null;
                        }
                        else
                        {
                            // Values are translated by name, so the old Good value is stored as
                            // the number of ItemConditionTypeNew.Good; any old value without a
                            // case leaves i.Condition unchanged.
                            switch (System.Convert.ToInt32(clientRow["Condition"]))
                            {
                                case (int) ItemConditionTypeOld.Poor:
                                    i.Condition = (int) ItemConditionTypeNew.Poor;
                                    break;
                                case (int) ItemConditionTypeOld.Fair:
                                    i.Condition = (int) ItemConditionTypeNew.Fair;
                                    break;
                                case (int) ItemConditionTypeOld.Good:
                                    i.Condition = (int) ItemConditionTypeNew.Good;
                                    break;
                                case (int) ItemConditionTypeOld.Excellent:
                                    i.Condition = (int) ItemConditionTypeNew.Excellent;
                                    break;
                            }
                        }
                    }
                },
                MarkClientDoesNotHaveField = delegate(ExCollItem i)
                {

                },
                SolveClientDoesNotHaveField = delegate(ExCollItem client, CollItem server)
                {

                },
                SetValueInServerOldSynch = delegate (DataRow clientRow, DataRow serverRow, bool fieldExists)
                {
                    // Same mapping as above, but writes straight into serverRow with hard-coded
                    // column names. The choice depends only on fieldExists, since no version is
                    // passed.
                    if (fieldExists)
                    {
                        string text = clientRow["ItemConditionText"] is System.DBNull ? null : clientRow["ItemConditionText"].ToString();
                        if (text == null)
                        {
                            // A null condition is written as DBNull so the server column stays
                            // empty rather than being skipped.
                            serverRow["Condition"] = System.DBNull.Value;
                        }
                        else
                        {
                            // Unlisted text matches no case and leaves serverRow["Condition"]
                            // untouched.
                            switch (text)
                            {
                                case "Critical":
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Critical;
                                    break;
                                case "Poor":
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Poor;
                                    break;
                                case "Fair":
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Fair;
                                    break;
                                case "Normal":
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Normal;
                                    break;
                                case "Good":
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Good;
                                    break;
                                case "Excellent":
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Excellent;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Falls back to the old integer column when the client has no text column.
                        if (clientRow["Condition"] == System.DBNull.Value)
                        {
                            serverRow["Condition"] = System.DBNull.Value;
                        }
                        else
                        {
                            // Maps old values onto new ones by name, as in SetValueInServer.
                            switch (System.Convert.ToInt32(clientRow["Condition"]))
                            {
                                case (int) ItemConditionTypeOld.Poor:
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Poor;
                                    break;
                                case (int) ItemConditionTypeOld.Fair:
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Fair;
                                    break;
                                case (int) ItemConditionTypeOld.Good:
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Good;
                                    break;
                                case (int) ItemConditionTypeOld.Excellent:
                                    serverRow["Condition"] = (int) ItemConditionTypeNew.Excellent;
                                    break;
                            }
                        }
                    }
                }
            }
        };

        public static List<FieldMatchingEntry<ExImage, Image>> Images = new List<FieldMatchingEntry<ExImage, Image>>();
        public static List<FieldMatchingEntry<ExCollEvent, CollEvent>> Events = new List<FieldMatchingEntry<ExCollEvent, CollEvent>>();
        public static List<FieldMatchingEntry<ExCollEventEntry, CollEventEntry>> EventEntries = new List<FieldMatchingEntry<ExCollEventEntry, CollEventEntry>>();

        /// <summary>
        /// Three entries, each with a full mark and solve pair. The first two rename the client
        /// column on the server side.
        /// </summary>
        public static List<FieldMatchingEntry<ExCollInsp, CollInsp>> Inspections = new List<FieldMatchingEntry<ExCollInsp, CollInsp>>()
        {
            new FieldMatchingEntry<ExCollInsp, CollInsp>
            {
                ClientFieldName = "RiskOfDamage",
                ServerFieldName = "DamageRisk",
                SetValueInServer = delegate(ExCollInsp i, DataRow row, string name, bool b, DatabaseVersion version)
                {
                    // The existence flag and version are ignored. DBNull becomes null; otherwise
                    // the value is converted, so a column holding 2 sets DamageRisk to 2.
                    i.DamageRisk = row[name] is System.DBNull ? (int?) null : System.Convert.ToInt32(row[name]);
                },
                SetValueInServerOldSynch = delegate(DataRow clientRow, DataRow serverRow, bool b)
                {
                    // Copies the raw cell, DBNull included, without conversion.
                    serverRow["DamageRisk"] = clientRow["RiskOfDamage"];
                },
                MarkClientDoesNotHaveField = delegate(ExCollInsp i)
                {
                    // Stamps the sentinel so that the solve step can tell the client never
                    // supplied this field.
                    i.DamageRisk = Unmatched;
                },
                SolveClientDoesNotHaveField = delegate(ExCollInsp client, CollInsp server)
                {
                    // Only a value still equal to -99999 is replaced by the server's. Any other
                    // value, null included, is kept as the client sent it.
                    if (client.DamageRisk == Unmatched)
                    {
                        client.DamageRisk = server.DamageRisk;
                    }
                }
            },
            new FieldMatchingEntry<ExCollInsp, CollInsp>
            {
                ClientFieldName = "RiskTargetOccupancy",
                ServerFieldName = "OccupancyRisk",
                SetValueInServer = delegate(ExCollInsp i, DataRow row, string name, bool b, DatabaseVersion version)
                {
                    // Same conversion as DamageRisk: DBNull becomes null and anything else becomes
                    // an int.
                    i.OccupancyRisk = row[name] is System.DBNull ? (int?)null : System.Convert.ToInt32(row[name]);
                },
                SetValueInServerOldSynch = delegate(DataRow clientRow, DataRow serverRow, bool b)
                {
                    // Raw copy into the renamed server column.
                    serverRow["OccupancyRisk"] = clientRow["RiskTargetOccupancy"];
                },
                MarkClientDoesNotHaveField = delegate(ExCollInsp i)
                {
                    // Sentinel mark for the solve step below.
                    i.OccupancyRisk = Unmatched;
                },
                SolveClientDoesNotHaveField = delegate(ExCollInsp client, CollInsp server)
                {
                    // Takes the server's OccupancyRisk only while the client still holds -99999.
                    if (client.OccupancyRisk == Unmatched)
                    {
                        client.OccupancyRisk = server.OccupancyRisk;
                    }
                }
            }, 

            new FieldMatchingEntry<ExCollInsp,CollInsp>
            {
                ClientFieldName = "RiskComment",
                ServerFieldName = "RiskComment",
                SetValueInServer = delegate(ExCollInsp i, DataRow row, string name, bool b, DatabaseVersion version)
                {
                    // A string field, so no numeric conversion; DBNull becomes null.
                    i.RiskComment = row[name] is System.DBNull ? null : row[name].ToString();
                },
                SetValueInServerOldSynch =  delegate(DataRow clientRow, DataRow serverRow, bool b)
                {
                    serverRow["RiskComment"] = clientRow["RiskComment"];
                },
                MarkClientDoesNotHaveField = delegate(ExCollInsp i)
                {
                    // String fields cannot hold the int sentinel, so its text form "-99999" is
                    // stored instead.
                    i.RiskComment = Unmatched.ToString();
                },
                SolveClientDoesNotHaveField = delegate(ExCollInsp client, CollInsp server)
                {
                    // Compared by string value, so a comment that is literally "-99999" is also
                    // replaced by the server's.
                    if (client.RiskComment == Unmatched.ToString())
                    {
                        client.RiskComment = server.RiskComment;
                    }
                }

            }

            
        };


    }
}
