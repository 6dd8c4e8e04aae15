using System;
using System.Collections.Generic;
using SolbeTo.ViewModels;
using TellaZo.DataLayer.Model;
using LorreLio.Repositories.HandHeld;

namespace SolbeTo.Services
{
    public interface IDataChangesConversionService
    {
        (bool Result, string Path, string NewAccessions) Convert(string path, bool isExport);
        (bool Result, string Path, string TargetPath) Convert(string path, string targetPath, bool isExport);
        (bool result, string accFull, string path, string message) SplitNewAcessionsOut(string sourcePath);
        int GetCollectionId(string path);
        /// <summary>
        /// Lets callers branch on the data change schema version before converting.
        /// </summary>
        bool IsVersion5DataChange(string path);
        bool IsValidDatabaseFile(string path);
        /// <summary>
        /// When this is true, new accessions must be split out and processed before the rest.
        /// </summary>
        bool RequiresTwoStepProcessingForNewAccessionsAddedToChecklist(string path);
        List<CollObject> GetJobAccessions(int jobId);
        /// <summary>
        /// Repairs the database file in place, so call it before reading collection objects.
        /// </summary>
        void FixEmptyAccUuIdsInCollObject(string path);
        void ConvertItemConditionValues(string path);
    }
}
