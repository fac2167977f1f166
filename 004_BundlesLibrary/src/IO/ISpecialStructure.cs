using System.Diagnostics.Contracts;

namespace BundlesLibrary.IO
{
	/// <summary>
	/// Структура, представимая в виде байт.
	/// </summary>
	[ContractClass(typeof(ContractClassForISpecialStructure))]
	public interface ISpecialStructure
	{
		byte[] ToBytes();
	}
}
