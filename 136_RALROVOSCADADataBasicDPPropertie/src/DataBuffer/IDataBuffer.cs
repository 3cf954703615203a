using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.DataBuffer
{
	/// <summary>
	/// Rozhraní pro objekt zajíšťující bufferování.
	/// Pokud je propojení bez možnosti zaznamenat data selže, uloží se do bufferu a po zajištění správného spojení se pokus opakuje.
	/// Buffer může být v paměti nebo v uloženo v souboru
	/// </summary>
	internal interface IDataBuffer<T>
	{
 		/// <summary>
		/// Maximální velikost bufferu
		/// </summary>
		int MaxBufferSize { get; set; }

		/// <summary>
		/// Uloží data do bufferu
		/// </summary>
		/// <returns>Uloženo v pořádku?</returns>
		bool SaveData(T dataToSave);

		/// <summary>
		/// Získá data danou metodu
		/// </summary>
		/// <returns>Vrací položku z bufferu</returns>
		T GetData();

		/// <summary>
		/// Jak dopadlo předchozí volání metody GetData()
		/// </summary>
		void TreatGetDataResponse(bool success);
	}
}
