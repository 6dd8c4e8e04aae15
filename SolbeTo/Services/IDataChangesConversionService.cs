/*
 * Declares work on a data-change database file found at a path. It covers conversion, with or
 * without a target path, splitting new accessions into a separate path, reading the collection id,
 * checking version and validity, and two void fixes applied to the file.
 */
using System;
using System.Collections.Generic;
using SolbeTo.ViewModels;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    public interface IDataChangesConversionService
    {
        (bool result, string filename, string errors) Convert(string path, bool isExport);
        (bool success, string path, string message) Convert(string path, string targetPath, bool isExport);
        (bool success, string newAccessionsPath, string restPath, string message) SplitNewAcessionsOut(string sourcePath);
        int GetCollectionId(string path);
        bool IsVersion5DataChange(string path);
        bool IsValidDatabaseFile(string path);
        bool RequiresTwoStepProcessingForNewAccessionsAddedToChecklist(string path);
        List<CollObject> GetJobAccessions(int jobId);
        void FixEmptyAccUuIdsInCollObject(string path);
        void ConvertItemConditionValues(string path);
    }
}
