using System;

namespace DatabaseHandler
{
	/// <summary>
	/// What a caller reaches of the memory bank database through MemoryBanksDatabaseHandler.Instance.
	/// </summary>
	public interface IMemoryBanksDatabaseHandler : IDisposable
	{
		/// <summary>
		/// Opens the memory bank database; must be called before any lookup.
		/// </summary>
		void ValidateDatabaseConnection();

		/// <summary>
		/// True when the memory bank of this id and version has a non-null IsSupported.
		/// </summary>
		bool CheckIfMemoryBankIsSupported(int memoryBankId, int memoryBankMajorVersion, int memoryBankMinorVersion);

		/// <summary>
		/// Offset and bytes to read of a parameter in a memory bank of this id and version, or null.
		/// </summary>
		MemoryBanksDatabaseHandler.ParameterValues GetParameterValues(int memoryBankId, int memoryBankMajorVersion, int memoryBankMinorVersion, string parameterName);

		/// <summary>
		/// Offset and bytes to read of a parameter in a memory bank of this id and major version, or null.
		/// </summary>
		MemoryBanksDatabaseHandler.ParameterValues GetParameterValues(int memoryBankId, int memoryBankMajorVersion, string parameterName);
	}
}
