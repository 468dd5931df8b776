using System.Text.RegularExpressions;

public static class EmailValidator
{
	/// <summary>
	/// One "@", a non-empty local part, and a domain with a dot; no spaces.
	/// </summary>
	public static bool IsValidEmail(string email)
	{
		if (string.IsNullOrEmpty(email))
		{
			return false;
		}
		return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	}
}
