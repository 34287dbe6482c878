/*
 * Request bodies for registering, verifying, checking and removing an email address, each built
 * through a constructor that takes every field, plus status values and fixed error texts.
 */
namespace TorvaRa.Networking.EmailRegistration
{
	/// <summary>
	/// Declaration order sets the numbers: Unregistered is 0, Registered 1 and Verified 2, so
	/// inserting a member shifts the ones after it.
	/// </summary>
	public enum EmailStatus
	{
		Unregistered,
		Registered,
		Verified,
	}

	public class MKRequestRegisterEmail : MKRequestBody
	{
		public string email;
		public string firstName;
		public string lastName;
		public bool verify;

		/// <summary>
		/// No parameterless constructor is declared, so instances come only from this one, with all
		/// four values.
		/// </summary>
		public MKRequestRegisterEmail( string email, string firstName, string lastName, bool verify )
		{
			this.email = email;
			this.firstName = firstName;
			this.lastName = lastName;
			this.verify = verify;
		}
	}

	public class MKRequestEmailVerify : MKRequestBody
	{
		public string email;
		public string verificationCode;
		public MKRequestEmailVerify( string email, string verificationCode )
		{
			this.email = email;
			this.verificationCode = verificationCode;
		}
	}

	public class MKRequestEmailStatus : MKRequestBody
	{
		public string email;
		public MKRequestEmailStatus( string email )
		{
			this.email = email;
		}
	}

	public class MKRequestUnregisterEmail : MKRequestBody
	{
		public string email;
		public MKRequestUnregisterEmail( string email )
		{
			this.email = email;
		}
	}

	public static class EmailErrors
	{
		public const string INVALID_EMAIL = "Invalid email address.";
		public const string EMAIL_NOT_REGISTERED = "Unable to locate email address in database.";
		public const string INVALID_VERIFICATION = "Provided verification code does not match required value.";
	}
}
