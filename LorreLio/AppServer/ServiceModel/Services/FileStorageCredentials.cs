/*
 * Request to /storagecredentials that names a customer, a file name, a credential kind and a
 * public flag. The reply holds a name, a credential string, a URI, a UTC expiry and an Allowed
 * flag.
 */
using System;
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	/// <summary>
	/// Each value is pinned explicitly, so adding a member cannot renumber the existing ones. An
	/// unset RequestType defaults to Upload, the zero value.
	/// </summary>
	public enum FileStorageCredentialsTypeEnum
	{
		Upload = 0,
		Download = 1,
		UploadOfflineMap = 2,
		UploadV5 = 3,
		DownloadV5 = 4,
		UploadOfflineMapV5 = 5
	}

	[Route("/storagecredentials")]
	public class FileStorageCredentials : IReturn<FileStorageCredentialsResponse>
	{
		public string CustomerUuId { get; set; }
		public string FileName { get; set; }
		public FileStorageCredentialsTypeEnum RequestType { get; set; }
		public bool IsPublic { get; set; }
	}

	public class FileStorageCredentialsResponse
	{
		public string Name { get; set; }
		public string Credentials { get; set; }
		public Uri Uri { get; set; }
		public DateTime ValidUntilUtc { get; set; }
		public bool Allowed { get; set; }
	}
}
