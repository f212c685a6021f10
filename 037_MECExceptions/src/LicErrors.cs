namespace MEC.Exceptions
{
	/// <summary>
	/// LicErrors is an Enumeration containing all the error values available
	/// to the LicException class.
	/// </summary>
	public enum LicErrors
	{
		Unknown              = 9901,
		FailedToCreateRegCount = 9902
	}
}
