using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the channel of contract T to net.tcp://{valueA}/{valueB}, valueA being the server
    /// as host:port and valueB the service's name. The channel opens on its first call.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            OperationKnownTypes.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono's WCF passes no known types to the serializers of synchronous operations, so an
    /// object[] sent as object fails. Apply makes each operation's own KnownTypes reach them.
    /// </summary>
    public static class OperationKnownTypes
    {
        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new Behavior(operation));
            }
        }

        class Behavior : DataContractSerializerOperationBehavior
        {
            readonly OperationDescription operation;

            public Behavior(OperationDescription operation) : base(operation)
            {
                this.operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, operation.KnownTypes);
            }
        }
    }
}
