using System.IO;
using System.Runtime.Serialization;
using Titan.Dal.Models;

namespace Titan.Dal
{
    /// <summary>Reads and writes a case file (.zalronix): the case's object graph as XML.</summary>
    public static class CaseFile
    {
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(datCase));

        public static datCase Load(string path)
        {
            return Read(File.ReadAllBytes(path));
        }

        public static void Save(datCase caseObject, string path)
        {
            File.WriteAllBytes(path, Write(caseObject));
        }

        /// <summary>The case that a case file's content holds.</summary>
        public static datCase Read(byte[] content)
        {
            using (var stream = new MemoryStream(content))
            {
                return (datCase)Serializer.ReadObject(stream);
            }
        }

        /// <summary>The content of a case file holding the case.</summary>
        public static byte[] Write(datCase caseObject)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.WriteObject(stream, caseObject);
                return stream.ToArray();
            }
        }
    }
}
