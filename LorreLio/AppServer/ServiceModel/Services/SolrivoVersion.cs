/*
 * Request to /floriaversion for a customer uuid, answered by a version string, a success flag and
 * an IsVersion2 flag.
 */
using System;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/floriaversion")]
	public class SolrivoVersion : IReturn<SolrivoVersionResponse>
	{
		public string CustomerUuid { get; set; }
	}

	public class SolrivoVersionResponse
	{
		public string Version { get; set; }
		public bool Success { get; set; }
		public bool IsVersion2 { get; set; }
	}
}
