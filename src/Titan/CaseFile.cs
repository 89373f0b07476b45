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
            using (var stream = File.OpenRead(path))
            {
                return (datCase)Serializer.ReadObject(stream);
            }
        }

        public static void Save(datCase caseObject, string path)
        {
            using (var stream = File.Create(path))
            {
                Serializer.WriteObject(stream, caseObject);
            }
        }
    }
}

namespace Titan.Domain
{
}
