/*
 * Thrown when a version check runs before SchemaVersion has been set.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
	public class DatabaseVersionNotReadyException : Exception
	{
	}
}
