namespace ContentService.Interfaces
{
	using System.Threading.Tasks;
	using Portable.Entities;

	/// <summary>
	/// Grants or withdraws a profile's right to use the service.
	/// </summary>
	public interface IProfileValidator
	{
		/// <summary>
		///  Validate profile and grant ability to use it,
		///  or neglect if profile is not exist or do not suit confirmation
		/// </summary>
		/// <param name="profileId">Profile Account Id to check</param>
		/// <returns></returns>
		Task Validate(string profileId);

		/// <summary>
		///  Invalidate profile, suppressing the ability to use it
		///  and service all its resources
		/// </summary>
		/// <param name="profileId">profile Id</param>
		/// <returns></returns>
		Task Invalidate(string profileId);
	}
}
