namespace Evratra.Secretary.Common
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>
    /// Saves an object graph to a file and reads it back. It takes what [Serializable] promises:
    /// every field, public or not, less those marked [NonSerialized], with shared and circular
    /// references kept, and the actual type of each value behind an object-typed field. Stored as
    /// binary XML through the data contract serializer, which runs on every target, where the
    /// BinaryFormatter no longer does.
    /// </summary>
    public class Serializer
    {
        public void Serialize(string file, object graph)
        {
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
            using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(fs))
            {
                CreateSerializer().WriteObject(writer, new Envelope { Value = graph });
            }
        }

        public object DeSerialize(string file)
        {
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(fs, XmlDictionaryReaderQuotas.Max))
            {
                return ((Envelope)CreateSerializer().ReadObject(reader)).Value;
            }
        }

        private static DataContractSerializer CreateSerializer()
        {
            DataContractSerializerSettings settings = new DataContractSerializerSettings();
            settings.PreserveObjectReferences = true;
            settings.DataContractResolver = new TypeNameResolver();
            settings.MaxItemsInObjectGraph = int.MaxValue;
            return new DataContractSerializer(typeof(Envelope), settings);
        }

        /// <summary>
        /// The root, declared as object so that the graph's own type is written by name.
        /// </summary>
        [DataContract(Namespace = "")]
        private class Envelope
        {
            [DataMember]
            public object Value;
        }

        /// <summary>
        /// Names a type the serializer does not know by its full name and assembly, and finds it again from them.
        /// </summary>
        private class TypeNameResolver : DataContractResolver
        {
            public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace)
                    && knownTypeResolver.ResolveName(typeName.Value, typeNamespace.Value, declaredType, null) == type)
                    return true;
                XmlDictionary dictionary = new XmlDictionary();
                typeName = dictionary.Add(XmlConvert.EncodeLocalName(type.FullName));
                typeNamespace = dictionary.Add(type.Assembly.FullName);
                return true;
            }

            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                Type type = knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
                if (type != null)
                    return type;
                try
                {
                    return Assembly.Load(new AssemblyName(typeNamespace)).GetType(XmlConvert.DecodeName(typeName), false);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
