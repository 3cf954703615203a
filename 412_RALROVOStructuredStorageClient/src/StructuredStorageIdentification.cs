/*
 * Value pair holding a storage server's id and address, both set together by the constructor.
 */
namespace RALROVO.StructuredStorage.Client
{
	public struct StructuredStorageIdentification
	{
		public string Id;
		public string Address;

		public StructuredStorageIdentification(string id, string address)
		{
			Id = id;
			Address = address;
		}
	}
}
