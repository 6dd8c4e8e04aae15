/*
 * Defines the two file storage credential kinds, download and upload.
 */
using ServiceStack.DataAnnotations;

namespace LorreLio.AppServer.ServiceModel.Services
{
    #region - ENUMERATORS -

    [EnumAsInt]
    public enum FileStorageCredentialsTypeEnum
    {
        /// <summary>
        /// With EnumAsInt, Download is 0 and Upload is 1, so reordering changes them.
        /// </summary>
        Download, Upload
    }

    #endregion
}
