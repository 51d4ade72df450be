using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to the application server's module at net.tcp://{server}/{module}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel created for the contract; it is also an IClientChannel.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string module)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(
                new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + "/" + module));
            KnownTypesSerializerBehavior.ApplyTo(fabrica.Endpoint);
            Channel = fabrica.CreateChannel();
        }
    }

    /// <summary>
    /// Hands each operation's own known types ([ServiceKnownType]) to its serializer. Mono's WCF
    /// drops them on synchronous operations, and then an object[] sent where the contract says
    /// object is refused.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private readonly IList<Type> tiposConocidos;

        public KnownTypesSerializerBehavior(OperationDescription operacion) : base(operacion)
        {
            tiposConocidos = operacion.KnownTypes;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> todos = new List<Type>(tiposConocidos);
            if (knownTypes != null)
            {
                todos.AddRange(knownTypes);
            }
            return base.CreateSerializer(type, name, ns, todos);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return CreateSerializer(type, name.Value, ns.Value, knownTypes);
        }

        /// <summary>
        /// Replaces the serializer behavior of every operation of the endpoint's contract.
        /// </summary>
        public static void ApplyTo(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new KnownTypesSerializerBehavior(operacion));
            }
        }
    }
}
