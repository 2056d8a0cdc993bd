/*
 * Three editions, with Free as the default value 0.
 */
namespace EvbeDex.License.LicenseDetails
{
	public enum EditionType
	{
		Free,
		Professional,
		Enterprise
	}
}
