/*
 * Holds a customer's user record. The user init and customer id are both marked PrimaryKey and
 * Required through ServiceStack attributes, and the record adds logon init, names and email.
 */
using ServiceStack.DataAnnotations;

namespace LorreLio.AppServer.ServiceModel.DataLayer
{
	public class CustomerUser
	{
		/// <summary>
		/// Handheld User Name
		/// </summary>
		[PrimaryKey]
		[Required]
		public string UserInit { get; set; }
		
		/// <summary>
		/// Customer Id
		/// </summary>
		[PrimaryKey]
		[Required]
		public int CustomerId { get; set; }

		public string LogonInit { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
	}
}
