/*
 * Declares a Code Contracts rule that every ISpecialStructure's ToBytes result must be non-null.
 */
using System.Diagnostics.Contracts;

namespace BundlesLibrary.IO
{
	[ContractClassFor(typeof (ISpecialStructure))]
	abstract class ContractClassForISpecialStructure : ISpecialStructure
	{
		public byte[] ToBytes()
		{
			Contract.Ensures(Contract.Result<byte[]>() != null);
			return null;
		}
	}
}
