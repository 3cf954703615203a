using System.IO;

namespace RALROVO.ApplicationModel.Infrastructure.HelperStructures
{
    /// <summary>
    /// A standalone part holding plain bytes (written from its callers, 419's compiled
    /// VM image and library module image, 340's deploy, 357's DummyCopyDocument): stored and loaded
    /// as the stream's bytes as they are.
    /// </summary>
    public class BinaryDocument : IPersistentDocument
    {
        public byte[] Data { get; set; }

        public bool IsEmpty
        {
            get { return Data == null || Data.Length == 0; }
        }

        public static BinaryDocument CreateEmpty()
        {
            return new BinaryDocument { Data = new byte[0] };
        }

        public static BinaryDocument Create(byte[] data)
        {
            return new BinaryDocument { Data = data };
        }

        public virtual void LoadFrom(Stream documentData)
        {
            using (var buffer = new MemoryStream())
            {
                documentData.CopyTo(buffer);
                Data = buffer.ToArray();
            }
        }

        public virtual void StoreTo(Stream documentData)
        {
            if (Data != null)
                documentData.Write(Data, 0, Data.Length);
        }
    }
}
