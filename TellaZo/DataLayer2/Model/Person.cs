/*
 * Staff member record with login name, password hash, contact addresses, team and active period,
 * shown in the debugger by initials, username and full name. Clone returns a shallow copy whose
 * string and value fields can change without touching the original.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
    [DebuggerDisplay("initials = {initials}, username = {username}, fullName = {fullName}")]
    public class Person
    {
	    public Guid personUuid { get; set; }
	    public string initials { get; set; }
	    public string username { get; set; }
	    public string firstName { get; set; }
	    public string lastName { get; set; }
	    public string fullName { get; set; }
	    public string collectorName { get; set; }
	    public string emailWork { get; set; }
	    public string emailPrivate { get; set; }
	    public Guid staffTeamUuid { get; set; }
	    public string passwordHash { get; set; }
	    public DateTime activeFromUTC { get; set; }
	    public DateTime activeToUTC { get; set; }

	    public Person Clone()
	    {
		    return (Person) MemberwiseClone();
	    }
    }
}
